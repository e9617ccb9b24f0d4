/*
 * Drives the admin pages of the running site over HTTP and checks their effects, sometimes from
 * other roles' pages. The areas covered are the dashboard, news, fees, staff, customer
 * verification, dues, blocking and deleting, profile settings and access control. All test classes
 * write to one database, so money figures are checked as differences between a page read before
 * the posts and one read after.
 */
using Xunit;

namespace FitnessTime.Tests;

/// <summary>
/// Shares the single Site with the other classes in this collection; xUnit runs one collection's
/// tests one after another, so before and after readings never interleave.
/// </summary>
[Collection("site")]
public class AdminTests(Site site)
{
    [Fact]
    public async Task DashboardListsEquipmentAddedThroughEquipMe()
    {
        var admin = await site.Admin();
        Assert.Contains("action=\"/Admin/EquipMe\"", await admin.Get("/Admin/Index"));
        Assert.Equal("Successfully Added...", await admin.Post("/Admin/EquipMe?a=Rowing+Machine&b=Air+resistance&d=1500"));
        Assert.Contains("<td>Rowing Machine</td><td>Air resistance</td>", await admin.Get("/Admin/Index"));
    }

    [Fact]
    public async Task AddExpensesCountsThisMonthsRowsByType()
    {
        var admin = await site.Admin();
        // The baseline figures; other tests add rows to the same tables, so only the change is
        // checked.
        var before = await admin.Get("/Admin/Index");
        Assert.Contains("Expense Added...", await admin.Post("/Admin/AddExpenses", "Type=Pay", "Amount=100"));
        await admin.Post("/Admin/AddExpenses", "Type=Bill", "Amount=200");
        await admin.Post("/Admin/AddExpenses", "Type=Rent", "Amount=300");
        var lastMonth = DateTime.Now.AddMonths(-1);
        // Dated a month back, so it must stay out of this month's figures but still get a row in
        // the month-by-month history.
        site.Sql($"INSERT INTO Expenses (Type, Amount, Date) VALUES ('Bill', 5000, '{lastMonth:yyyy-MM-dd HH:mm:ss}')");
        var lastYear = DateTime.Now.AddYears(-1);
        // Same month, one year back: it needs its own history row with 7000, so the history groups
        // rows by month and year, not by month alone.
        site.Sql($"INSERT INTO Expenses (Type, Amount, Date) VALUES ('Bill', 7000, '{lastYear:yyyy-MM-dd HH:mm:ss}')");
        var after = await admin.Get("/Admin/Index");
        // Pay goes under Staff Pay, Bill under Bills and Rent under Other Expenses; Expenses rises
        // by 100 + 200 + 300 = 600 and Profit falls by 600, since no income is added. The older
        // 5000 and 7000 rows move none of these figures.
        foreach (var (label, added) in new[] { ("Staff Pay", 100), ("Bills", 200), ("Other Expenses", 300), ("Expenses", 600), ("Profit", -600) })
            Assert.Equal(Pages.Figure(before, label) + added, Pages.Figure(after, label));
        Assert.Contains($"<td>{lastMonth:MMMM yyyy}</td><td>5000</td>", after);
        Assert.Contains($"<td>{lastYear:MMMM yyyy}</td><td>7000</td>", after);
    }

    [Fact]
    public async Task CreateNewsReachesTheReadersItIsFor()
    {
        var customer = await site.Customer();
        var trainer = await site.Staff("Trainer");
        // A For value of Customers must reach the customer's notifications and must not reach the
        // trainer's.
        Assert.Contains("News Sent...", await (await site.Admin()).Post("/Admin/CreateNews", "Subject=Pool closed", "Details=Until Monday", "For=Customers"));
        Assert.Contains("Pool closed", await customer.Browser.Get("/Customer/Notifications"));
        Assert.DoesNotContain("Pool closed", await trainer.Browser.Get("/Trainer/Notifications"));
    }

    [Fact]
    public async Task UpdateFeeSavesTheSevenFees()
    {
        var admin = await site.Admin();
        // All seven fees go in one form; afterwards the fee page must show each saved value in a
        // text input, with exactly this attribute order.
        string[] fees = ["Admission=1100", "Aerobics=510", "Yoga=520", "Physical=530", "Cardio=540", "PremiumRegistration=2100", "PremiumMonthly=3100"];
        Assert.Contains("Fees Updated...", await admin.Post("/Admin/UpdateFee", fees));
        var page = await admin.Get("/Admin/UpdateFee");
        foreach (var fee in fees.Select(f => f.Split('=')))
            Assert.Contains($"name=\"{fee[0]}\" type=\"text\" value=\"{fee[1]}\"", page);
    }

    [Fact]
    public async Task AddStaffCreatesAnAccountOnce()
    {
        var admin = await site.Admin();
        // A fresh address, so the first post is accepted and the identical second post meets the
        // duplicate-email check.
        var email = site.NewEmail("coach");
        string[] staff = ["Name=Cora Coach", "Email=" + email, "Password=password1", "PhoneNumber=03001234567", "Gender=Female", "Authority=Coach", "Type=Part Time"];
        Assert.Contains("Added Successfully...", await admin.Post("/Admin/AddStaff", staff));
        Assert.Contains("This Email is already in use...", await admin.Post("/Admin/AddStaff", staff));
        Assert.Matches($@"<td>Cora Coach</td><td>{email}</td><td>03001234567</td><td>Coach</td>", await admin.Get("/Admin/ExploreStaff"));
    }

    [Fact]
    public async Task CustomerRequestsVerifyAcceptAndRejectBookTheirFees()
    {
        var admin = await site.Admin();
        // Fixed fees make the booked amounts known: 1000 on verification and 2000 when a premium
        // request is accepted.
        await admin.Post("/Admin/UpdateFee", "Admission=1000", "Aerobics=500", "Yoga=500", "Physical=500", "Cardio=500", "PremiumRegistration=2000", "PremiumMonthly=3000");
        var before = await admin.Get("/Admin/Index");
        var customer = await site.SignUp();
        Assert.Contains("action=\"/Admin/Verify\"", await admin.Get("/Admin/CustomerRequests"));
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/Verify?Id=" + customer.Id));
        Assert.Equal("Redirect: /Customer", await customer.SignIn());
        await customer.Browser.Post("/Customer/ReqPremium");
        Assert.Contains("action=\"/Admin/MemAccept\"", await admin.Get("/Admin/CustomerRequests"));
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/MemAccept?Id=" + customer.Id));
        var after = await admin.Get("/Admin/Index");
        // Verify booked the admission fee and MemAccept booked the premium registration fee, each
        // under its own dashboard figure.
        Assert.Equal(Pages.Figure(before, "Admissions") + 1000, Pages.Figure(after, "Admissions"));
        Assert.Equal(Pages.Figure(before, "Premium") + 2000, Pages.Figure(after, "Premium"));
        Assert.Contains($"{customer.Email}</td><td>03001234567</td><td>Customer</td><td>Premium</td>", await admin.Get("/Admin/SearchPeople"));

        // A second customer whose premium request is rejected stays Regular on the people list.
        var other = await site.Customer();
        await other.Browser.Post("/Customer/ReqPremium");
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/Reject?Id=" + other.Id));
        Assert.Contains($"{other.Email}</td><td>03001234567</td><td>Customer</td><td>Regular</td>", await admin.Get("/Admin/SearchPeople"));
    }

    [Fact]
    public async Task DuesAreTheJoinedProgramsFeesUntilVerifyFeeBooksThem()
    {
        var admin = await site.Admin();
        // With these fees, the regular customer's two joined programs are expected to come to 850
        // in dues, and the premium customer owes the 3300 premium monthly fee.
        await admin.Post("/Admin/UpdateFee", "Admission=1000", "Aerobics=410", "Yoga=420", "Physical=430", "Cardio=440", "PremiumRegistration=2000", "PremiumMonthly=3300");
        var regular = await site.Customer();
        await regular.Browser.Post("/Customer/JoinA");
        await regular.Browser.Post("/Customer/JoinC");
        var premium = await site.Customer(premium: true);
        // A payment of the same 850 dated a year back; the dues still read 850, so an old payment
        // doesn't clear the current dues.
        site.Sql($"INSERT INTO Incomes (Name, Amount, Date, Uid) VALUES ('Regular', 850, '{DateTime.Now.AddYears(-1):yyyy-MM-dd HH:mm:ss}', {regular.Id})");
        var people = await admin.Get("/Admin/SearchPeople");
        Assert.Contains("action=\"/Admin/VerifyFee\"", people);
        Assert.Matches($@"{regular.Email}</td>.*?<td>Dues: 850</td>", people);
        Assert.Matches($@"{premium.Email}</td>.*?<td>Dues: 3300</td>", people);
        var monthly = Pages.Figure(await admin.Get("/Admin/Index"), "Monthly Fees");
        // VerifyFee takes the customer id and an amount; after both calls each customer's dues
        // read 0, and Monthly Fees has risen by 850 + 3300 = 4150.
        Assert.Equal("Kam ho gya", await admin.Post($"/Admin/VerifyFee?id={regular.Id}&am=850"));
        Assert.Equal("Kam ho gya", await admin.Post($"/Admin/VerifyFee?id={premium.Id}&am=3300"));
        people = await admin.Get("/Admin/SearchPeople");
        Assert.Matches($@"{regular.Email}</td>.*?<td>Dues: 0</td>", people);
        Assert.Matches($@"{premium.Email}</td>.*?<td>Dues: 0</td>", people);
        Assert.Equal(monthly + 850 + 3300, Pages.Figure(await admin.Get("/Admin/Index"), "Monthly Fees"));
    }

    [Fact]
    public async Task BlockUnblockDeleteAndNotify()
    {
        var admin = await site.Admin();
        var customer = await site.Customer();
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/Block?Id=" + customer.Id));
        Assert.Contains("Your Account is Blocked.", await customer.SignIn());
        Assert.Contains("action=\"/Admin/Unblock\"", await admin.Get("/Admin/SearchPeople"));
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/Unblock?Id=" + customer.Id));
        Assert.Equal("Redirect: /Customer", await customer.SignIn());

        Assert.Equal("Notifcation to pay dues has been sent to all customers...", await admin.Post("/Admin/Notify"));
        Assert.Contains("Please pay your Dues Soon...", await customer.Browser.Get("/Customer/Notifications"));

        // Gives the customer a hired trainer, an accepted appointment and a booked fee before the
        // Delete, which must still succeed and leave no account to sign in with.
        var trainer = await site.Staff("Trainer");
        await customer.Browser.Post("/Customer/Hire?id=" + trainer.Id);
        await customer.Browser.Post("/Customer/Appointment", "Details=Diet plan for " + customer.Email);
        var nutritionist = await site.Staff("Nutritionist");
        // The request's id is in a form field named e on the nutritionist's list.
        var request = Site.IdOf(await nutritionist.Browser.Get("/Nutritionist/NewRequests"), "Diet plan for " + customer.Email, "e");
        await nutritionist.Browser.Post($"/Nutritionist/AcceptReq?a=Bring+reports&b=2030-01-02&c=10:00&d={customer.Id}&e={request}");
        await admin.Post($"/Admin/VerifyFee?id={customer.Id}&am=500");
        Assert.Equal("Kam ho gya", await admin.Post("/Admin/Delete?Id=" + customer.Id));
        Assert.DoesNotContain(customer.Email, await admin.Get("/Admin/SearchPeople"));
        Assert.Contains("User Doesn't Exist...", await customer.SignIn());
    }

    [Fact]
    public async Task AdminProfileSettings()
    {
        // The seeded admin as a Person, because ProfileWorks signs in again, changes the password
        // and then restores it.
        var admin = new Person(Site.AdminEmail, 1) { Password = Site.AdminPassword };
        await admin.SignIn();
        await Pages.ProfileWorks(admin, "Admin", (await site.Customer()).Email);
    }

    [Fact]
    public async Task AdminPagesSendOtherSessionsToSignIn()
    {
        var customer = await site.Customer();
        // Each admin page must redirect both a customer's session and a browser with no cookies to
        // sign-in.
        foreach (var page in new[] { "Index", "CreateNews", "UpdateFee", "AddExpenses", "AddStaff", "CustomerRequests", "ExploreStaff", "SearchPeople", "ProfileSettings" })
        {
            Assert.Equal("Redirect: /Home/SignIn", await customer.Browser.Get("/Admin/" + page));
            Assert.Equal("Redirect: /Home/SignIn", await new Browser().Get("/Admin/" + page));
        }
        foreach (var action in new[] { "Verify", "VerifyFee", "MemAccept", "Reject", "Block", "Unblock", "Delete", "Notify" })
        {
            // The POST actions answer with a message instead. The query carries Id, id and am so
            // that whichever names an action reads are all present, and it uses the customer's own
            // id, so any action that did run would change a real account.
            Assert.Equal("Please Login again...", await customer.Browser.Post($"/Admin/{action}?Id={customer.Id}&id={customer.Id}&am=1"));
            Assert.Equal("Please Login again...", await new Browser().Post($"/Admin/{action}?Id={customer.Id}&id={customer.Id}&am=1"));
        }
        // The customer still signs in normally, so neither Block nor Delete took effect.
        Assert.Equal("Redirect: /Customer", await customer.SignIn());
    }
}
