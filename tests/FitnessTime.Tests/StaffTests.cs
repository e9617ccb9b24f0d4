/*
 * Checks the trainer and nutritionist pages. It covers a trainer's list of customers who hire
 * them, staff news, tips that reach customers and appointment requests being accepted or rejected.
 * It also covers profile settings and refusing customer sessions. Coach accounts use the Trainer
 * pages, as Trainer accounts do.
 */
using Xunit;

namespace FitnessTime.Tests;

[Collection("site")]
public class StaffTests(Site site)
{
    [Fact]
    public async Task TrainersHomeListsTheCustomersWhoHireThem()
    {
        var customer = await site.Customer();
        // Both the Trainer and Coach authorities must list the customer on /Trainer/Index only
        // while that customer has them hired.
        foreach (var trainer in new[] { await site.Staff("Trainer"), await site.Staff("Coach") })
        {
            Assert.DoesNotContain(customer.Email, await trainer.Browser.Get("/Trainer/Index"));
            await customer.Browser.Post("/Customer/Hire/" + trainer.Id);
            Assert.Contains(customer.Email, await trainer.Browser.Get("/Trainer/Index"));
            await customer.Browser.Post("/Customer/Layoff/" + trainer.Id);
            Assert.DoesNotContain(customer.Email, await trainer.Browser.Get("/Trainer/Index"));
        }
    }

    [Fact]
    public async Task StaffNotificationsShowNewsForAllAndStaff()
    {
        var admin = await site.Admin();
        // News for Customers must not reach staff, while All and Staff must.
        foreach (var type in new[] { "All", "Staff", "Customers" })
            await admin.Post("/Admin/CreateNews", $"Subject=To {type} today", "Details=News", "For=" + type);
        foreach (var staff in new[] { ("Trainer", await site.Staff("Trainer")), ("Nutritionist", await site.Staff("Nutritionist")) })
        {
            var page = await staff.Item2.Browser.Get($"/{staff.Item1}/Notifications");
            Assert.Contains("To All today", page);
            Assert.Contains("To Staff today", page);
            Assert.DoesNotContain("To Customers today", page);
        }
    }

    [Fact]
    public async Task TipsReachTheCustomersDashboard()
    {
        var customer = await site.Customer();
        foreach (var staff in new[] { ("Trainer", await site.Staff("Trainer")), ("Nutritionist", await site.Staff("Nutritionist")) })
        {
            // Each tip must show up on the customer's dashboard.
            Assert.Contains("Tip Sent...", await staff.Item2.Browser.Post($"/{staff.Item1}/SendTips", $"Details=Stretch first, says {staff.Item2.Email}"));
            Assert.Contains($"Stretch first, says {staff.Item2.Email}", await customer.Browser.Get("/Customer/Index"));
        }
    }

    [Fact]
    public async Task AcceptedRequestIsScheduledAndRejectedOneDenied()
    {
        var customer = await site.Customer();
        var nutritionist = await site.Staff("Nutritionist");
        var day = DateTime.Today.AddDays(3);
        // One request is accepted and one rejected; the query passes the answer text, date, time,
        // customer id and request id as a to e.
        foreach (var (answer, details) in new[] { ("AcceptReq", "Bring your reports"), ("RejectReq", "Fully booked") })
        {
            await customer.Browser.Post("/Customer/Appointment", $"Details={answer} for {customer.Email}");
            var requests = await nutritionist.Browser.Get("/Nutritionist/NewRequests");
            Assert.Contains($"action=\"/Nutritionist/AcceptReq\"", requests);
            Assert.Contains($"formaction=\"/Nutritionist/RejectReq\"", requests);
            var id = Site.IdOf(requests, $"{answer} for {customer.Email}", "e");
            // Only the start of the reply is checked.
            Assert.StartsWith("Kam hogya", await nutritionist.Browser.Post($"/Nutritionist/{answer}?a={details}&b={day:yyyy-MM-dd}&c=10:30&d={customer.Id}&e={id}"));
            Assert.DoesNotContain($"{answer} for {customer.Email}", await nutritionist.Browser.Get("/Nutritionist/NewRequests"));
        }
        var home = await nutritionist.Browser.Get("/Nutritionist/Index");
        Assert.Contains($"<td>Carl Customer</td><td>{day:dddd, dd MMMM yyyy}</td><td>10:30</td><td>Bring your reports</td>", home);
        Assert.DoesNotContain("Fully booked", home);
        // Emptying News first means the appointment messages below cannot be coming from that
        // table's rows.
        site.Sql("DELETE FROM News");
        var notes = await customer.Browser.Get("/Customer/Notifications");
        Assert.Contains($"You Appointment has been scheduled at 10:30 on {day:dddd, dd MMMM yyyy} with Sam Nutritionist.", notes);
        Assert.Contains("You Appointment has been denied by: Sam Nutritionist.", notes);
    }

    [Fact]
    public async Task StaffProfileSettings()
    {
        await Pages.ProfileWorks(await site.Staff("Coach"), "Trainer", Site.AdminEmail);
        await Pages.ProfileWorks(await site.Staff("Nutritionist"), "Nutritionist", Site.AdminEmail);
    }

    [Fact]
    public async Task StaffPagesSendCustomersToSignIn()
    {
        var customer = await site.Customer();
        foreach (var page in new[] { "Trainer/Index", "Trainer/Notifications", "Trainer/SendTips", "Trainer/ProfileSettings", "Nutritionist/Index",
            "Nutritionist/NewRequests", "Nutritionist/Notifications", "Nutritionist/SendTips", "Nutritionist/ProfileSettings" })
            Assert.Equal("Redirect: /Home/SignIn", await customer.Browser.Get("/" + page));
        // A customer posting to a staff action gets a message, not a redirect.
        Assert.Equal("Please Login again...", await customer.Browser.Post("/Nutritionist/AcceptReq?a=x&b=2030-01-01&c=1&d=1&e=1"));
    }
}
