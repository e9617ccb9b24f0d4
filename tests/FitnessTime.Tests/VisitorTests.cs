/*
 * Drives the site's public pages as a visitor: home-page links, sign-up outcomes and validation,
 * and sign-in routing and refusals. Each test posts forms through a new Browser and checks page
 * text or a "Redirect: " result. The shared Site fixture of the "site" collection supplies fresh
 * emails, the admin account and ready-made customers and staff.
 */
using Xunit;

namespace FitnessTime.Tests;

[Collection("site")]
public class VisitorTests(Site site)
{
    [Fact]
    public async Task HomePageLinksToSignInAndSignUp()
    {
        var page = await new Browser().Get("/");
        Assert.Contains("href=\"/Home/SignIn\"", page);
        Assert.Contains("href=\"/Home/SignUp\"", page);
    }

    [Fact]
    public async Task SignUpReportsEachOutcome()
    {
        var visitor = new Browser();
        var email = site.NewEmail("visitor");
        string[] fields = ["Name=Vera Visitor", "Email=" + email, "Password=password1", "PhoneNumber=0300-1234567"];
        Assert.Contains("You must Agree to our terms of use...", await visitor.Post("/Home/SignUp", [.. fields, "Agree=false"]));
        // Sending Agree as true then false, as a checked box plus its hidden field would, still
        // succeeds, so the first value is the one that counts.
        Assert.Contains("Signed Up Successfully...", await visitor.Post("/Home/SignUp", [.. fields, "Agree=true", "Agree=false"]));
        // The order matters: the refused post above must not have registered the email, while the
        // success just before makes this repeat a duplicate.
        Assert.Contains("This email is already in use...", await visitor.Post("/Home/SignUp", [.. fields, "Agree=true"]));
        Assert.Contains(email, await (await site.Admin()).Get("/Admin/CustomerRequests"));
    }

    [Fact]
    public async Task SignUpShowsTheUsersValidationMessages()
    {
        // Every field breaks its rule at once, so all four messages must show together with no
        // success text.
        var page = await new Browser().Post("/Home/SignUp", "Name=Vera", "Email=not-an-email", "Password=short", "PhoneNumber=12", "Agree=true");
        Assert.Contains("Enter Full Name", page);
        Assert.Contains("Invalid Email Address", page);
        Assert.Contains("Password Length must be between 8 and 15", page);
        Assert.Contains("Enter a Valid Phone Number", page);
        Assert.DoesNotContain("Signed Up Successfully...", page);
    }

    [Fact]
    public async Task SignInSendsEachRoleToItsHome()
    {
        Assert.Equal("Redirect: /Admin", await new Browser().Post("/Home/SignIn", "Email=" + Site.AdminEmail, "Password=" + Site.AdminPassword));
        Assert.Equal("Redirect: /Customer", await (await site.Customer()).SignIn());
        // Coach shares the Trainer home.
        foreach (var (authority, home) in new[] { ("Trainer", "/Trainer"), ("Coach", "/Trainer"), ("Nutritionist", "/Nutritionist") })
            Assert.Equal("Redirect: " + home, await (await site.Staff(authority)).SignIn());
    }

    [Fact]
    public async Task SignInRefusesWithTheReason()
    {
        var customer = await site.SignUp();
        // A fresh sign-up is unverified, so sign-in asks for the fee first.
        Assert.Contains("Please pay your Admission Fee to Activate your account.", await customer.SignIn());
        var admin = await site.Admin();
        // Verifying before blocking makes the blocked message, not the fee one, the reason shown
        // next.
        await admin.Post("/Admin/Verify?Id=" + customer.Id);
        await admin.Post("/Admin/Block?Id=" + customer.Id);
        Assert.Contains("Your Account is Blocked. Contact Admin to avoid inconvenience...", await customer.SignIn());
        Assert.Contains("Incorrect Password!", await new Browser().Post("/Home/SignIn", "Email=" + customer.Email, "Password=password2"));
        Assert.Contains("User Doesn't Exist...", await new Browser().Post("/Home/SignIn", "Email=" + site.NewEmail("nobody"), "Password=password1"));
    }
}
