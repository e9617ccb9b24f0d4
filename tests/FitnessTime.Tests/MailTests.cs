/*
 * Checks the forgot-password flow by searching the mail text the program prints, which Site
 * captures in Output. A reset link is mailed first; opening the link mails a new password, and
 * from then on only that new password signs in.
 */
using System.Text.RegularExpressions;
using Xunit;

namespace FitnessTime.Tests;

[Collection("site")]
public class MailTests(Site site)
{
    [Fact]
    public async Task ForgotPassMailsANewPasswordThatSignsIn()
    {
        var customer = await site.Customer();
        Assert.Contains("action=\"/Home/ForgotPass\"", await new Browser().Get("/Home/SignIn"));
        Assert.Equal("A link for a new password has been sent to your email.", await new Browser().Get("/Home/ForgotPass?e=" + customer.Email));
        // Takes the link path after Site.Url from a mail addressed to this customer; Singleline
        // lets .*? run across lines.
        var link = Regex.Match(site.Output, $@"To: {Regex.Escape(customer.Email)}.*?Open this link for a new password: <a href=""{Site.Url}(/[^""]+)""", RegexOptions.Singleline);
        Assert.True(link.Success, site.Output);
        // The old password still works until the link is opened.
        Assert.Equal("Redirect: /Customer", await customer.SignIn());
        Assert.Equal("New Password has been sent to your email.", await new Browser().Get(link.Groups[1].Value));
        var mail = Regex.Match(site.Output, $@"To: {Regex.Escape(customer.Email)}.*?Your New Password is: <b>(\w+)</b>", RegexOptions.Singleline);
        Assert.True(mail.Success, site.Output);
        // Once the link is opened, the old password is refused.
        Assert.Contains("Incorrect Password!", await customer.SignIn());
        customer.Password = mail.Groups[1].Value;
        Assert.Equal("Redirect: /Customer", await customer.SignIn());
    }

    [Fact]
    public async Task ForgotPassRefusesAnUnknownEmail()
    {
        Assert.Equal("This Email is not registered.", await new Browser().Get("/Home/ForgotPass?e=" + site.NewEmail("nobody")));
    }
}
