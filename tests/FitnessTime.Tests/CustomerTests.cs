/*
 * Drives the customer pages as a verified, signed-in customer made by Site.Customer. It covers
 * joining and leaving programs, premium requests, appointments, the calculator, the weight
 * history, hiring trainers, notifications by customer type and profile settings. It also checks
 * that sessions which are not an active customer's are refused.
 */
using Xunit;

namespace FitnessTime.Tests;

[Collection("site")]
public class CustomerTests(Site site)
{
    [Fact]
    public async Task DashboardJoinsAndLeavesProgramsAndRequestsPremium()
    {
        var customer = await site.Customer();
        var page = await customer.Browser.Get("/Customer/Index");
        Assert.Contains(customer.Email, page);
        // A new customer starts with no program joined.
        Assert.Contains("<td>Aerobics</td><td>Not joined</td>", page);
        // Each join returns the same reply; afterwards every program row must read Joined, and
        // leaving all four puts Cardio back to Not joined.
        foreach (var program in new[] { "A", "Y", "P", "C" })
            Assert.Equal("Kam ho gya", await customer.Browser.Post("/Customer/Join" + program));
        page = await customer.Browser.Get("/Customer/Index");
        foreach (var program in new[] { "Aerobics", "Yoga", "Physical", "Cardio" })
            Assert.Contains($"<td>{program}</td><td>Joined</td>", page);
        Assert.Contains("action=\"/Customer/LeaveC\"", page);
        foreach (var program in new[] { "A", "Y", "P", "C" })
            Assert.Equal("Kam ho gya", await customer.Browser.Post("/Customer/Leave" + program));
        Assert.Contains("<td>Cardio</td><td>Not joined</td>", await customer.Browser.Get("/Customer/Index"));

        Assert.Equal("Kam ho gya", await customer.Browser.Post("/Customer/ReqPremium"));
        Assert.Contains("Premium membership requested.", await customer.Browser.Get("/Customer/Index"));
        // Splitting at the Premium Requests heading counts the email only if it appears in that
        // section, not anywhere earlier on the page.
        Assert.Contains(customer.Email, (await (await site.Admin()).Get("/Admin/CustomerRequests")).Split("Premium Requests")[1]);
    }

    [Fact]
    public async Task PremiumDashboardShowsEveryProgramJoined()
    {
        // A premium customer has all four programs joined from the start and gets no leave forms
        // at all.
        var page = await (await site.Customer(premium: true)).Browser.Get("/Customer/Index");
        foreach (var program in new[] { "Aerobics", "Yoga", "Physical", "Cardio" })
            Assert.Contains($"<td>{program}</td><td>Joined</td>", page);
        Assert.DoesNotContain("/Customer/Leave", page);
    }

    [Fact]
    public async Task AppointmentRequestReachesTheNutritionists()
    {
        var customer = await site.Customer();
        var nutritionist = await site.Staff("Nutritionist");
        Assert.Contains("Appointment Requested...", await customer.Browser.Post("/Customer/Appointment", "Details=Advice for " + customer.Email));
        Assert.Contains("Advice for " + customer.Email, await nutritionist.Browser.Get("/Nutritionist/NewRequests"));
    }

    [Fact]
    public async Task CalculatorRecommendsByAgeAndWeight()
    {
        var customer = await site.Customer();
        // Height stays at 170 so that only age and weight change; each age and weight pair must
        // draw its own advice, down to the youngest and lightest case.
        foreach (var (age, weight, advice) in new[] {
            (51, 70, "You Should Join Cardio and Aerobics..."), (45, 95, "You Should Join Aerobics and Physical Fitness Programs"),
            (45, 80, "You Should Join Yoga, Aerobics and Physical Fitness Programs"), (18, 95, "You Should Join Yoga and Physical Fitness Programs"),
            (10, 40, "You Should Join Yoga Only"), (8, 30, "You just walk around :)") })
            Assert.Contains(advice, await customer.Browser.Post("/Customer/Calculator", $"Weight={weight}", "Height=170", $"Age={age}"));
    }

    [Fact]
    public async Task DailyProgressKeepsTheWeightHistory()
    {
        var customer = await site.Customer();
        // Two entries, 92.5 then 90: both stay listed, and the loss since the first entry is 92.5
        // - 90 = 2.5 kg.
        Assert.Contains("Your Weight has been Updated...", await customer.Browser.Post("/Customer/DailyProgress", "Weight=92.5"));
        await customer.Browser.Post("/Customer/DailyProgress", "Weight=90");
        var page = await customer.Browser.Get("/Customer/DailyProgress");
        Assert.Contains("<td>92.5</td>", page);
        Assert.Contains("<td>90</td>", page);
        Assert.Contains("Weight lost since your first entry: 2.5 kg", page);
    }

    [Fact]
    public async Task TrainersAreHiredAndLaidOff()
    {
        var customer = await site.Customer();
        var coach = await site.Staff("Coach");
        // The hire form carries the trainer's id in its path; once the trainer is hired it gives
        // way to a layoff form, and a layoff brings the hire form back.
        var hire = $"action=\"/Customer/Hire/{coach.Id}\"";
        Assert.Contains(hire, await customer.Browser.Get("/Customer/Trainers"));
        Assert.Equal("Kam ho gya", await customer.Browser.Post("/Customer/Hire/" + coach.Id));
        var page = await customer.Browser.Get("/Customer/Trainers");
        Assert.Contains($"action=\"/Customer/Layoff/{coach.Id}\"", page);
        Assert.DoesNotContain(hire, page);
        Assert.Equal("Kam ho gya", await customer.Browser.Post("/Customer/Layoff/" + coach.Id));
        Assert.Contains(hire, await customer.Browser.Get("/Customer/Trainers"));
    }

    [Fact]
    public async Task NotificationsFollowTheCustomersType()
    {
        var regular = await site.Customer();
        var premium = await site.Customer(premium: true);
        var admin = await site.Admin();
        // One news item for each audience: a regular customer sees All and Regular, a premium
        // customer sees Premium but not Regular, and Staff reaches neither.
        foreach (var type in new[] { "All", "Regular", "Premium", "Staff" })
            await admin.Post("/Admin/CreateNews", $"Subject=For {type} readers", "Details=News", "For=" + type);
        var page = await regular.Browser.Get("/Customer/Notifications");
        Assert.Contains("For All readers", page);
        Assert.Contains("For Regular readers", page);
        Assert.DoesNotContain("For Premium readers", page);
        Assert.DoesNotContain("For Staff readers", page);
        page = await premium.Browser.Get("/Customer/Notifications");
        Assert.Contains("For Premium readers", page);
        Assert.DoesNotContain("For Regular readers", page);
        // News also shows on a premium customer's calculator page.
        Assert.Contains("News: ", await premium.Browser.Get("/Customer/Calculator"));
    }

    [Fact]
    public async Task CustomerProfileSettings()
    {
        await Pages.ProfileWorks(await site.Customer(), "Customer", Site.AdminEmail);
    }

    [Fact]
    public async Task CustomerPagesSendOtherSessionsToSignIn()
    {
        // Signed up but never verified; its pages must redirect just as a trainer's do.
        var unpaid = await site.SignUp();
        await unpaid.SignIn();
        var trainer = await site.Staff("Trainer");
        foreach (var page in new[] { "Index", "Appointment", "Calculator", "DailyProgress", "Trainers", "Notifications", "ProfileSettings" })
        {
            Assert.Equal("Redirect: /Home/SignIn", await unpaid.Browser.Get("/Customer/" + page));
            Assert.Equal("Redirect: /Home/SignIn", await trainer.Browser.Get("/Customer/" + page));
        }
        foreach (var action in new[] { "Hire/" + trainer.Id, "Layoff/" + trainer.Id, "ReqPremium", "JoinA", "LeaveA", "JoinY", "LeaveY", "JoinP", "LeaveP", "JoinC", "LeaveC" })
        {
            // POST actions answer these sessions with a message rather than a redirect.
            Assert.Equal("Please Login again...", await unpaid.Browser.Post("/Customer/" + action));
            Assert.Equal("Please Login again...", await trainer.Browser.Post("/Customer/" + action));
        }
        // A GET on a join action gets an error status instead of a page or a redirect, and
        // Browser.Read throws that as HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(async () => await (await site.Customer()).Browser.Get("/Customer/JoinA"));
    }
}
