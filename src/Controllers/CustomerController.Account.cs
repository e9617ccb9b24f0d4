/*
 * Handles a signed-in customer's account actions: saving profile edits with an optional new
 * picture, changing the password with a JSON reply, and signing out by clearing session keys.
 * Profile saving and password changes first require a session Id, with Authority "Customer" and
 * Status "Active". If that check fails, the profile post redirects to sign-in and the password
 * post returns a message asking the user to log in again. Before it saves, the profile post
 * rebuilds the news list its view shows. That list merges announcements filtered by membership
 * type with entries built from the customer's upcoming accepted or rejected appointments. Logout
 * nulls the session keys the other actions read.
 */
using FitnessTime.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
        /// <summary>
        /// Saves profile edits and re-renders the same view. The news panel data (ViewBag.AllNews
        /// and ViewBag.NewsCount) is filled before the user is touched, so every view returned here
        /// carries it, including the duplicate-email error.
        /// </summary>
        [HttpPost]
        public ActionResult ProfileSettings(User UserToUpdate)
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                var id = Convert.ToInt32(Session["Id"]);

                // Holds in-memory entries built from appointments. Announcements are appended
                // after them, so appointment notices come first in the list.
                List<News> news = new List<News>();

                var db = new FitnessTimeEntity();

                // This ordering is only a default. Both branches below replace it with a query
                // filtered by audience.
                var allNews = db.News.OrderByDescending(m => m.Date);

                // Premium customers see news tagged All, Customers or Premium. Every other type
                // sees All, Customers or Regular.
                if (Session["Type"].Equals("Premium"))
                {
                    allNews = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime compares dates only, so an appointment dated today still counts
                    // as upcoming later the same day. This branch lists appointments newest first;
                    // the other branch lists them oldest first.
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderByDescending(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            News news1 = new News();
                            // Only the Accepted and Rejected summaries produce an entry, and any
                            // other summary is skipped. Every generated entry uses Id 1 and For
                            // "Specific", and none is saved to the database.
                            if (appointment.Summary == "Accepted")
                            {
                                news1.Id = 1;
                                news1.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                news1.Details = appointment.Details;
                                news1.For = "Specific";
                                news1.Date = appointment.Date;
                                news1.FromId = appointment.Nid;
                                news.Add(news1);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                news1.Id = 1;
                                news1.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                news1.Details = appointment.Details;
                                news1.For = "Specific";
                                news1.Date = appointment.Date;
                                news1.FromId = appointment.Nid;
                                news.Add(news1);
                            }
                        }
                    }
                }
                else
                {
                    allNews = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderBy(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            News news1 = new News();
                            if (appointment.Summary == "Accepted")
                            {
                                news1.Id = 1;
                                news1.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                news1.Details = appointment.Details;
                                news1.For = "Specific";
                                news1.Date = appointment.Date;
                                news1.FromId = appointment.Nid;
                                // This branch also attaches the appointment's other user to the
                                // entry.
                                news1.User = appointment.User1;
                                news.Add(news1);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                news1.Id = 1;
                                news1.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                news1.Details = appointment.Details;
                                news1.For = "Specific";
                                news1.Date = appointment.Date;
                                news1.FromId = appointment.Nid;
                                news1.User = appointment.User1;
                                news.Add(news1);
                            }
                        }
                    }
                }
                // Any() on allNews runs a query, and AddRange enumerates it again. With two
                // appointment notices and three announcements, NewsCount is 5. When both are
                // empty, the view gets null rather than an empty list.
                if (allNews.Any() || news.Any())
                {
                    news.AddRange(allNews);
                    ViewBag.AllNews = news;
                    ViewBag.NewsCount = news.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }

                // The user is loaded and saved through this second context, not through db.
                var context = new FitnessTimeEntity();
                // The Id comes from the session, not the form, so the update always targets the
                // signed-in customer.
                UserToUpdate.Id = id;
                // A match that belongs to another user means the email is taken. SingleOrDefault
                // throws if more than one user has this email.
                var userCheck = context.Users.SingleOrDefault(m => m.Email == UserToUpdate.Email);

                if (userCheck != null)
                {
                    // An equal Id means the customer kept their own address, so the update goes
                    // ahead.
                    if (userCheck.Id == UserToUpdate.Id)
                    {
                        var user = context.Users.Find(UserToUpdate.Id);
                        user.Name = UserToUpdate.Name;
                        user.Email = UserToUpdate.Email;
                        user.PhoneNumber = UserToUpdate.PhoneNumber;
                        user.Address = UserToUpdate.Address;
                        user.DateOfJoining = UserToUpdate.DateOfJoining;
                        // The stored password is replaced with the posted value as well.
                        user.Password = UserToUpdate.Password;
                        user.Gender = UserToUpdate.Gender;

                        Session["Name"] = UserToUpdate.Name;

                        // The form is expected to post a file field. An empty field has
                        // ContentLength 0 and leaves the current picture unchanged.
                        HttpPostedFileBase file = Request.Files[0];
                        if (file.ContentLength != 0 && ProfilePicture.IsImage(file))
                        {
                            string ext = Path.GetExtension(file.FileName);
                            // The name is ten digits of year, month, day, hour and minute, then an
                            // underscore, a hyphenated GUID and the original extension. The GUID
                            // keeps two uploads in the same minute from colliding.
                            string pictureName = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + ext;
                            string path = Server.MapPath("~/images/Profile/");
                            file.SaveAs(path + pictureName);
                            user.Picture = pictureName;
                            Session["Picture"] = user.Picture;
                        }

                        context.SaveChanges();
                        // The flag is set for success too. The message reaches the view through
                        // ModelState under the key "Error".
                        ViewBag.Error = true;
                        ModelState.AddModelError("Error", "Your changes have been saved.");
                        return View();
                    }

                    ViewBag.Error = true;
                    ModelState.AddModelError("Error", "This Email Address is already in use.");
                    return View(UserToUpdate);
                }

                // Reached when no user holds the posted email, meaning the customer switched to an
                // unused address. The same field copy and picture handling then apply.
                var userNew = context.Users.Find(UserToUpdate.Id);
                userNew.Name = UserToUpdate.Name;
                userNew.Email = UserToUpdate.Email;
                userNew.PhoneNumber = UserToUpdate.PhoneNumber;
                userNew.Address = UserToUpdate.Address;
                userNew.DateOfJoining = UserToUpdate.DateOfJoining;
                userNew.Password = UserToUpdate.Password;
                userNew.Gender = UserToUpdate.Gender;

                Session["Name"] = UserToUpdate.Name;

                HttpPostedFileBase file1 = Request.Files[0];
                if (file1.ContentLength != 0 && ProfilePicture.IsImage(file1))
                {
                    string ext = Path.GetExtension(file1.FileName);
                    string pictureName = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + ext;
                    string path = Server.MapPath("~/images/Profile/");
                    file1.SaveAs(path + pictureName);
                    userNew.Picture = pictureName;
                    Session["Picture"] = userNew.Picture;
                }

                context.SaveChanges();
                ViewBag.Error = true;
                ModelState.AddModelError("Error", "Your changes have been saved.");
                return View();
            }
            return RedirectToAction("SignIn", "Home");

        }

        /// <summary>
        /// Checks o against the stored password, then requires n to equal c before storing n. Every
        /// outcome is a plain JSON string, and only a full match saves.
        /// </summary>
        [HttpPost]
        public JsonResult ChangePass(string o, string n, string c)
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                var context = new FitnessTimeEntity();
                var id = Convert.ToInt32(Session["Id"]);
                var user = context.Users.Find(id);
                // This is an exact string comparison with the stored value. A mismatch returns at
                // once, without comparing n and c.
                if (user.Password == o)
                {
                    if (n == c)
                    {
                        user.Password = n;
                        context.SaveChanges();
                        return Json("Password Changed.", JsonRequestBehavior.AllowGet);
                    }
                    return Json("Password and Confirm Password must be the same...", JsonRequestBehavior.AllowGet);
                }
                return Json("Old Password isn't correct...", JsonRequestBehavior.AllowGet);
            }
            return Json("Please Login again...", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Nulls each customer session key individually instead of ending the session. Once Id is
        /// null, the guards in the actions above fail and send the user back to sign-in.
        /// </summary>
        public ActionResult Logout()
        {
            Session["Id"] = null;
            Session["Name"] = null;
            Session["Email"] = null;
            Session["Gender"] = null;
            Session["Phone"] = null;
            Session["Address"] = null;
            Session["Picture"] = null;
            Session["Authority"] = null;
            Session["Type"] = null;
            Session["Status"] = null;
            Session["DOB"] = null;
            return RedirectToAction("Index", "Home");
        }
    }
}
