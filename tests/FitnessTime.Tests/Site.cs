/*
 * Runs the program once for every class in the site collection. The constructor moves any existing
 * database aside, starts start.sh on port 8090 and waits until the home page answers; Dispose
 * stops it and puts the old database back. Output holds everything the program prints. Browser is
 * a cookie-keeping HTTP client and Person pairs an account with its own Browser. The factories
 * build accounts in the order the site requires: sign up, verify through an admin, optionally
 * accept premium, then sign in.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace FitnessTime.Tests;

// Starts the program as start.sh does, on its own port and a fresh database, for every test class.
public sealed class Site : IDisposable
{
    public const string Url = "http://127.0.0.1:8090";
    public const string AdminEmail = "admin@fitnesstime.local", AdminPassword = "admin12345";
    /// <summary>
    /// Climbs five directories from the test output folder to the folder that holds start.sh and
    /// src.
    /// </summary>
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
    static readonly string Db = Path.Combine(Root, "src/App_Data/FitnessTime.db");
    readonly Process host;
    readonly StringBuilder output = new StringBuilder();
    /// <summary>
    /// Counter behind NewEmail, raised with Interlocked.
    /// </summary>
    int users;

    public Site()
    {
        // Overwrites any older backup so the program starts on a new database; Dispose moves this
        // file back.
        if (File.Exists(Db)) File.Move(Db, Db + ".bak", true);
        var start = new ProcessStartInfo("bash", "start.sh") { WorkingDirectory = Root, RedirectStandardOutput = true, RedirectStandardError = true };
        // Must match the port in Url.
        start.Environment["PORT"] = "8090";
        host = Process.Start(start);
        // The lock is needed because the events arrive on other threads, and Output reads under
        // the same lock.
        host.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        host.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        host.BeginOutputReadLine();
        host.BeginErrorReadLine();
        // Polls the home page once a second; the filter swallows failures while i < 300, so the
        // 301st failure, after about five minutes, escapes and fails the fixture.
        for (var i = 0; ; i++)
        {
            try { new Browser().Get("/").Wait(); return; }
            catch (Exception) when (i < 300) { Thread.Sleep(1000); }
        }
    }

    public string Output { get { lock (output) return output.ToString(); } }

    public void Dispose()
    {
        // Kills the whole process tree, because the server runs under bash.
        host.Kill(true);
        host.WaitForExit();
        File.Delete(Db);
        if (File.Exists(Db + ".bak")) File.Move(Db + ".bak", Db);
    }

    // Runs SQL on the program's database, for rows that no page can make (an earlier month's).
    public void Sql(string sql) => Process.Start("sqlite3", new[] { Db, sql }).WaitForExit();

    public string NewEmail(string who) => $"{who}{Interlocked.Increment(ref users)}@fitness.test";

    public async Task<Browser> Admin()
    {
        var admin = new Browser();
        // The reply is ignored; the session cookie left in admin is what callers need.
        await admin.Post("/Home/SignIn", "Email=" + AdminEmail, "Password=" + AdminPassword);
        return admin;
    }

    public async Task<Person> SignUp(Browser admin = null)
    {
        var email = NewEmail("customer");
        // The new account waits on the admin's requests page, where IdOf reads its id next to the
        // email.
        await new Browser().Post("/Home/SignUp", "Name=Carl Customer", "Email=" + email, "Password=password1", "PhoneNumber=03001234567", "Agree=true");
        // Reuses the caller's admin session when one is given.
        admin ??= await Admin();
        return new Person(email, IdOf(await admin.Get("/Admin/CustomerRequests"), email));
    }

    // An active customer, signed in; a Premium one has had its request accepted.
    public async Task<Person> Customer(bool premium = false)
    {
        var admin = await Admin();
        var person = await SignUp(admin);
        await admin.Post("/Admin/Verify?Id=" + person.Id);
        if (premium)
        {
            await person.SignIn();
            await person.Browser.Post("/Customer/ReqPremium");
            await admin.Post("/Admin/MemAccept?Id=" + person.Id);
        }
        // Fails the calling test unless the account now signs in to the customer area.
        Assert.Equal("Redirect: /Customer", await person.SignIn());
        return person;
    }

    public async Task<Person> Staff(string authority)
    {
        var email = NewEmail(authority.ToLower());
        var admin = await Admin();
        await admin.Post("/Admin/AddStaff", "Name=Sam " + authority, "Email=" + email, "Password=password1", "PhoneNumber=03001234567",
            "Gender=Male", "Authority=" + authority, "Type=Full Time");
        // Staff ids come from the ExploreStaff list.
        var person = new Person(email, IdOf(await admin.Get("/Admin/ExploreStaff"), email));
        await person.SignIn();
        return person;
    }

    // The id in the first form after a text (a person's email, a request's details) on a list page.
    public static int IdOf(string page, string text, string field = "id") =>
        int.Parse(Regex.Match(page, Regex.Escape(text) + $@".*?name=""{field}"" value=""(\d+)""", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value);
}

/// <summary>
/// Password starts as the password1 that SignUp and Staff register. It can be changed so a test can
/// sign in with a new password.
/// </summary>
public class Person(string email, int id)
{
    public string Email = email, Password = "password1";
    public int Id = id;
    public Browser Browser = new Browser();

    public Task<string> SignIn() => Browser.Post("/Home/SignIn", "Email=" + Email, "Password=" + Password);
}

// A cookie-keeping client that reads each reply as a user would see it.
public class Browser
{
    /// <summary>
    /// With redirects off, Read sees each 302 and can report it. Each Browser has its own cookie
    /// container, so its session stays separate from other Browsers.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
        { BaseAddress = new Uri(Site.Url), Timeout = TimeSpan.FromMinutes(5) };

    public async Task<string> Get(string path) => await Read(await http.GetAsync(path));

    /// <summary>
    /// Each field is "key=value"; Split('=', 2) keeps any later '=' inside the value.
    /// </summary>
    public async Task<string> Post(string path, params string[] fields) =>
        await Read(await http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => f.Split('=', 2)).Select(f => KeyValuePair.Create(f[0], f[1])))));

    public async Task<string> PostWithFile(string path, params string[] fields)
    {
        var form = new MultipartFormDataContent();
        foreach (var f in fields.Select(f => f.Split('=', 2))) form.Add(new StringContent(f[1]), f[0]);
        // The file part begins with a GIF header and is named me.gif, a .gif extension that
        // ProfilePicture.IsImage accepts.
        form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes("GIF89a")), "file", "me.gif");
        return await Read(await http.PostAsync(path, form));
    }

    static async Task<string> Read(HttpResponseMessage reply)
    {
        var body = await reply.Content.ReadAsStringAsync();
        // A 302 becomes "Redirect: " plus its Location, and its body is discarded.
        if (reply.StatusCode == HttpStatusCode.Found) return "Redirect: " + reply.Headers.Location;
        // Any other non-success status throws, with the body in the message.
        if (!reply.IsSuccessStatusCode) throw new HttpRequestException($"{reply.StatusCode}: {body}");
        // A JSON reply is read as a single string, and HTML entities are decoded, so tests can
        // compare plain text.
        return reply.Content.Headers.ContentType?.MediaType == "application/json" ? System.Text.Json.JsonSerializer.Deserialize<string>(body) : WebUtility.HtmlDecode(body);
    }
}

/// <summary>
/// Ties the site collection to one Site instance, shared by every class marked Collection("site").
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<Site> { }

/// <summary>
/// Page scrapers and one shared profile check used by the tests of every role.
/// </summary>
public static class Pages
{
    // A figure in a two-column table row, as the admin's dashboard and dues lists show them.
    public static int Figure(string page, string label) =>
        int.Parse(Regex.Match(page, $@"<td>{label}</td><td>(-?\d+)</td>").Groups[1].Value);

    // Profile settings, the picture upload, the email-in-use message, change password and log out, as each role has them.
    public static async Task ProfileWorks(Person person, string controller, string takenEmail)
    {
        var page = await person.Browser.Get($"/{controller}/ProfileSettings");
        // Collects every input's name=value from the form; this needs the name attribute to come
        // before the value in each tag.
        var fields = Regex.Matches(page, @"<input[^>]*name=""(\w+)""[^>]*value=""([^""]*)""").Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToList();
        string[] renamed = [.. fields.Where(f => !f.StartsWith("Name=")), "Name=Renamed Person"];
        Assert.Contains("Your changes have been saved.", await person.Browser.PostWithFile($"/{controller}/ProfileSettings", renamed));
        page = await person.Browser.Get($"/{controller}/ProfileSettings");
        Assert.Contains("value=\"Renamed Person\"", page);
        // The saved picture path must end in an underscore-joined name with the .gif extension.
        Assert.Matches(@"/images/Profile/\w+_[\w-]+\.gif", page);
        Assert.Contains("This Email Address is already in use.", await person.Browser.PostWithFile($"/{controller}/ProfileSettings",
            [.. renamed.Where(f => !f.StartsWith("Email=")), "Email=" + takenEmail]));
        // ChangePass reads o as the old password, n as the new one and c as the confirmation; a
        // wrong old password is checked before a mismatch.
        Assert.Equal("Old Password isn't correct...", await person.Browser.Post($"/{controller}/ChangePass?o=wrong&n=password9&c=password9"));
        Assert.Equal("Password and Confirm Password must be the same...", await person.Browser.Post($"/{controller}/ChangePass?o={person.Password}&n=password9&c=password8"));
        Assert.Equal("Password Changed.", await person.Browser.Post($"/{controller}/ChangePass?o={person.Password}&n=password9&c=password9"));
        // After logging out, the role's home page redirects to sign-in.
        Assert.Equal("Redirect: /", await person.Browser.Get($"/{controller}/Logout"));
        Assert.Equal("Redirect: /Home/SignIn", await person.Browser.Get($"/{controller}/Index"));
        var old = person.Password;
        person.Password = "password9";
        // Signs in with the new password, then sets the old one back so later sign-ins with this
        // Person still work.
        Assert.StartsWith("Redirect: /", await person.SignIn());
        await person.Browser.Post($"/{controller}/ChangePass?o=password9&n={old}&c={old}");
        person.Password = old;
    }
}
