/*
 * Handles the public pages of the site: sign-up, sign-in and a two-step password reset by email.
 * Each action opens its own FitnessTimeEntity context to read and write the Users set. Sign-up
 * adds a user with fixed default fields once the email is free and the terms are agreed. Sign-in
 * compares email and password, copies the user's fields into Session and routes by Authority and
 * Status. The reset is called twice: first with only an email, which mails a link carrying a
 * token, then with that token, which mails and saves a new password.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using FitnessTime.Models;

namespace FitnessTime.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        [HttpGet]
        public ActionResult SignUp()
        {
            return View();
        }
        [HttpPost]
        public ActionResult SignUp(User NewUser,bool Agree=false)
        {
            if (ModelState.IsValid)
            {
                var db = new FitnessTimeEntity();
                // SingleOrDefault returns null when the email is free and throws if more than one
                // stored user shares it.
                var user = db.Users.SingleOrDefault(User => User.Email == NewUser.Email);
                if (Agree == true)
                {
                    if (user == null)
                    {
                        // Only the fields bound from the form come from the visitor; every other
                        // field below is set to the same default for each new user.
                        NewUser.Id = 1;
                        NewUser.Address = "Not Specified";
                        NewUser.Gender = "Not Specified";
                        NewUser.DateOfJoining = DateTime.Now;
                        NewUser.Authority = "Customer";
                        NewUser.Type = "Regular";
                        NewUser.Status = "New";
                        NewUser.Picture = "Default.png";

                        db.Users.Add(NewUser);
                        db.SaveChanges();
                        // Success goes out through the same "Error" model-state key that the view
                        // uses for failures.
                        ModelState.AddModelError("Error", "Signed Up Successfully...");
                        return View();
                    }
                    else
                    {
                        ModelState.AddModelError("Error", "This email is already in use...");
                        return View();
                    }
                }
                // Reached whenever Agree is false, whether or not the email is already taken.
                ModelState.AddModelError("Error", "You must Agree to our terms of use...");
                return View();
            }
            // An invalid model returns the posted user so the form is refilled; every other branch
            // returns an empty view.
            return View(NewUser);
        }

        [HttpGet]
        public ActionResult SignIn()
        {
            return View();
        }

        /// <summary>
        /// e is the account email and t the token from the mailed link; a null or non-matching t
        /// only sends the link, and a matching t sends and saves a new password.
        /// </summary>
        public JsonResult ForgotPass(string e, string t = null)
        {
            FitnessTimeEntity db = new FitnessTimeEntity();
            var UserToReset = db.Users.SingleOrDefault(m => m.Email == e);
            if (UserToReset != null)
            {
                var chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
                var stringChars = new char[8];
                using (var random = new RNGCryptoServiceProvider())
                {
                    var buffer = new byte[4];
                    for (int i = 0; i < stringChars.Length; i++)
                    {
                        random.GetBytes(buffer);
                        // Each character takes four random bytes read as an unsigned integer,
                        // modulo 62 (the length of chars); for example 130 % 62 = 6 picks 'G'.
                        stringChars[i] = chars[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)chars.Length)];
                    }
                }
                var newPassword = new String(stringChars);
                // The mailed link carries this token; it holds until the password changes, so only the mailbox's owner can reset it
                var token = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(UserToReset.Id + UserToReset.Password))).Replace("-", "");
                // The new password is only set on the tracked entity and reaches the database only
                // through the SaveChanges call below, which the link step never reaches, so the
                // stored password stays as it was until the token step.
                UserToReset.Password = newPassword;
                var toEmail = UserToReset.Email;
                var link = Url.Action("ForgotPass", "Home", new { e = toEmail, t = token }, Request.Url.Scheme);
                // t == token picks which mail goes out; with t null the comparison is false, so
                // the link is sent.
                var body = t == token ? "Your New Password is: <b>" + newPassword + "</b>" : "Open this link for a new password: <a href=\"" + link + "\">" + link + "</a>";
                try
                {
                    var fromAddress = new MailAddress("sender@mail.example", "FitnessTime - We Care About You...");
                    var toAddress = new MailAddress(toEmail);
                    const string fromPassword = "<smtp-password>";
                    var smtp = new SmtpClient
                    {
                        Host = WebConfigurationManager.AppSettings["SmtpHost"],
                        Port = Convert.ToInt32(WebConfigurationManager.AppSettings["SmtpPort"]),
                        EnableSsl = Convert.ToBoolean(WebConfigurationManager.AppSettings["SmtpSsl"]),
                        DeliveryMethod = SmtpDeliveryMethod.Network,
                        UseDefaultCredentials = false,
                        Credentials = new NetworkCredential(fromAddress.Address, fromPassword)
                    };
                    var mail = new MailMessage(fromAddress, toAddress);
                    mail.IsBodyHtml = true;
                    mail.Subject = "Reset Password";
                    mail.Body = body;
                    // Timeout is in milliseconds, so the send may wait up to 200 seconds.
                    smtp.Timeout = 200000;
                    smtp.Send(mail);
                    // Returning here skips SaveChanges, so the link step changes nothing in the
                    // database.
                    if (t != token)
                    {
                        return Json("A link for a new password has been sent to your email.", JsonRequestBehavior.AllowGet);
                    }
                    db.SaveChanges();
                    return Json("New Password has been sent to your email.", JsonRequestBehavior.AllowGet);
                }
                catch (Exception)
                {
                    // A failure in building or sending the mail, or in SaveChanges, lands here; a
                    // send failure leaves the stored password unchanged.
                    return Json("An Error Occurred", JsonRequestBehavior.AllowGet);
                }
            }
            return Json("This Email is not registered.", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public ActionResult SignIn(User UserToLogin)
        {
            if (ModelState.IsValid)
            {
                FitnessTimeEntity db = new FitnessTimeEntity();
                // FirstOrDefault takes the first account with this email; the password is then
                // checked by plain, case-sensitive string equality.
                var user = db.Users.FirstOrDefault(User => User.Email == UserToLogin.Email);
                if (user != null)
                {
                    if (user.Email == UserToLogin.Email && user.Password == UserToLogin.Password)
                    {
                        // Session is filled before the status checks, so these keys are set even
                        // when a blocked or new account is sent back to the sign-in view below.
                        Session["Id"] = user.Id;
                        Session["Name"] = user.Name;
                        Session["Email"] = user.Email;
                        Session["Gender"] = user.Gender;
                        Session["Phone"] = user.PhoneNumber;
                        Session["Address"] = user.Address;
                        Session["Picture"] = user.Picture;
                        Session["Authority"] = user.Authority;
                        Session["Type"] = user.Type;
                        Session["Status"] = user.Status;
                        Session["DOB"] = user.DateOfJoining;
                        // Admin is tested before Block, so an Admin account is redirected whatever
                        // its Status.
                        if (user.Authority.Equals("Admin"))
                        {
                            return RedirectToAction("Index", "Admin");
                        }
                        else if (user.Status.Equals("Block"))
                        {
                            ModelState.AddModelError("Error", "Your Account is Blocked. Contact Admin to avoid inconvenience...");
                            return View();
                        }
                        else if (user.Authority.Equals("Customer") && user.Status.Equals("New"))
                        {
                            ModelState.AddModelError("Error", "Please pay your Admission Fee to Activate your account.");
                            return View();
                        }
                        else if (user.Authority.Equals("Customer") && user.Status.Equals("Active"))
                        {
                            return RedirectToAction("Index", "Customer");
                        }
                        else if (user.Authority.Equals("Nutritionist") && user.Status.Equals("Active"))
                        {
                            return RedirectToAction("Index", "Nutritionist");
                        }
                        else if (user.Authority.Equals("Trainer") && user.Status.Equals("Active"))
                        {
                            return RedirectToAction("Index", "Trainer");
                        }
                        else if (user.Authority.Equals("Coach") && user.Status.Equals("Active"))
                        {
                            // Coach accounts are sent to the Trainer controller's Index, the same
                            // as Trainer accounts.
                            return RedirectToAction("Index", "Trainer");
                        }
                    }
                    else
                    {
                        ModelState.AddModelError("Error", "Incorrect Password!");
                        return View();
                    }
                }
                else
                {
                    ModelState.AddModelError("Error", "User Doesn't Exist...");
                    return View();
                }
                // Reached by any Authority and Status pair that no branch above matches, for
                // example a Trainer with Status "New", which gets the view with no message.
                return View();
            }
            return View(UserToLogin);
        }
    }
}
