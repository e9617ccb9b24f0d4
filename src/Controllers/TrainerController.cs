/*
 * Serves pages for signed-in staff whose session Authority is Trainer or Coach and whose Status is
 * Active: a customer list, a news list, a tip form, a profile editor, a JSON password change and
 * sign-out. Every action except Logout repeats the same three nested session checks. When any
 * check fails, the page actions redirect to Home's SignIn and ChangePass returns a JSON message.
 * The session keys Id, Authority and Status are read throughout, Name, Type and Picture are
 * rewritten after a profile save, and Logout nulls them all. Each action opens its own
 * FitnessTimeEntity contexts rather than sharing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FitnessTime.Models;
namespace FitnessTime.Controllers
{
    /// <summary>
    /// The controller holds no fields; all per-user state lives in the ASP.NET session, so each
    /// action re-checks it before doing anything.
    /// </summary>
    public class TrainerController : Controller
    {
        /// <summary>
        /// Collects the User1 of every Trainer row whose Tid equals the session Id, in query order,
        /// and renders them as the model. A customer linked by two rows appears twice. With no
        /// rows, the view gets a null model rather than an empty list.
        /// </summary>
        public ActionResult Index()
        {
            // The checks run in this order: signed in, then role, then Active status. A failure at
            // any level falls through to the redirect at the end of the method.
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        // News for All or Staff, newest first, is loaded on a separate context
                        // from the db context used below for the Trainer rows.
                        var NewNewsList = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date).ToList();
                        ViewBag.AllNews = NewNewsList;
                        ViewBag.NewsCount = NewNewsList.Count;
                        FitnessTimeEntity db = new FitnessTimeEntity();
                        // The session stores the id as an object; Convert.ToInt32 turns it into
                        // the int that the Tid comparison needs.
                        int id = Convert.ToInt32(Session["Id"]);
                        List<Trainer> Hirings = db.Trainers.Where(m => m.Tid == id).ToList();
                        List<User> Customers = new List<User>();
                        if (Hirings.Any())
                        {
                            foreach (Trainer Hiring in Hirings)
                            {
                                Customers.Add(Hiring.User1);
                            }
                            return View(Customers);
                        }
                        else
                        {
                            Customers = null;
                            return View(Customers);
                        }
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpGet]
        public ActionResult Notifications()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var Notification = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date);
                        if (Notification.Any())
                        {
                            ViewBag.AllNews = Notification.ToList();
                            ViewBag.NewsCount = Notification.ToList().Count;
                            return View(Notification.ToList());
                        }
                        else
                        {
                            // With no news, the model is null and ViewBag.AllNews and
                            // ViewBag.NewsCount stay unset.
                            Notification = null;
                            return View(Notification);
                        }
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpGet]
        public ActionResult SendTips()
        {

            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var NewNewsList = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date).ToList();
                        ViewBag.AllNews = NewNewsList;
                        ViewBag.NewsCount = NewNewsList.Count;
                        // ViewBag.Error false tells the view that no status message is pending;
                        // the POST sets it true together with a model error that carries the
                        // message.
                        ViewBag.Error = false;
                        return View();
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpPost]
        public ActionResult SendTips(Tip NewTip)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var NewNewsList = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date).ToList();
                        ViewBag.AllNews = NewNewsList;
                        ViewBag.NewsCount = NewNewsList.Count;
                        FitnessTimeEntity Database = new FitnessTimeEntity();
                        NewTip.Date = DateTime.Now;
                        NewTip.Id = 1;
                        NewTip.FromId = Convert.ToInt32(Session["Id"]);
                        Database.Tips.Add(NewTip);
                        Database.SaveChanges();
                        ViewBag.Error = true;
                        // The success text travels as a model error under the key Error, with
                        // ViewBag.Error true. The view is returned without a model, so the form
                        // renders empty for the next tip.
                        ModelState.AddModelError("Error", "Tip Sent...");
                        return View();
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpGet]
        public ActionResult ProfileSettings()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var NewNewsList = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date).ToList();
                        ViewBag.AllNews = NewNewsList;
                        ViewBag.NewsCount = NewNewsList.Count;
                        FitnessTimeEntity Database = new FitnessTimeEntity();
                        int id = Convert.ToInt32(Session["Id"]);
                        User UserInfo = Database.Users.Find(id);
                        ViewBag.Error = false;
                        return View(UserInfo);
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpPost]
        public ActionResult ProfileSettings(User UserToUpdate)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var NewNewsList = new FitnessTimeEntity().News.Where(m => m.For == "All" || m.For == "Staff").OrderByDescending(m => m.Date).ToList();
                        ViewBag.AllNews = NewNewsList;
                        ViewBag.NewsCount = NewNewsList.Count;
                        FitnessTimeEntity UserDb = new FitnessTimeEntity();
                        UserToUpdate.Id = Convert.ToInt32(Session["Id"]);
                        // SingleOrDefault throws if more than one user has this email, so this
                        // branch works only while emails are unique in the table.
                        if (UserDb.Users.SingleOrDefault(m => m.Email == UserToUpdate.Email) == null)
                        {
                            // Find returns a tracked entity, so assigning its properties and
                            // calling SaveChanges writes an update without Add or Attach.
                            User Profile = UserDb.Users.Find(UserToUpdate.Id);
                            Profile.Name = UserToUpdate.Name;
                            Profile.Email = UserToUpdate.Email;
                            Profile.PhoneNumber = UserToUpdate.PhoneNumber;
                            Profile.Address = UserToUpdate.Address;
                            Profile.DateOfJoining = UserToUpdate.DateOfJoining;
                            Profile.Password = UserToUpdate.Password;
                            Profile.Type = UserToUpdate.Type;
                            Profile.Gender = UserToUpdate.Gender;
                            /*
                             set sessions 
                            */

                            Session["Name"] = UserToUpdate.Name;
                            Session["Type"] = UserToUpdate.Type;
                            // Indexing Files[0] needs the form to post a file field. A zero-length
                            // file means no new picture was chosen, and the stored Picture is
                            // kept.
                            var ImageFile = Request.Files[0];
                            if (ImageFile.ContentLength != 0 && ProfilePicture.IsImage(ImageFile))
                            {
                                var FileExtension = System.IO.Path.GetExtension(ImageFile.FileName);
                                // The name is a ten-digit yyMMddHHmm timestamp, an underscore, a
                                // hyphenated GUID and the upload's extension. The GUID keeps two
                                // uploads in the same minute from colliding.
                                string filename = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + FileExtension;
                                var location = Server.MapPath("~/images/Profile/");
                                // Only the bare file name is stored in Profile.Picture and the
                                // session; the folder comes from MapPath of ~/images/Profile/.
                                ImageFile.SaveAs(location + filename);

                                Profile.Picture = filename;
                                Session["Picture"] = Profile.Picture;
                            }
                            // Every property change, including Picture, is written in this single
                            // SaveChanges call.
                            UserDb.SaveChanges();
                            ViewBag.Error = true;
                            ModelState.AddModelError("Error", "Your changes have been saved.");
                            // View() is returned without a model, so after saving the form comes
                            // back without the user's values.
                            return View();
                        }
                        else
                        {
                            // This repeats the lookup from the check above; it cannot be null
                            // here, because that check found a match.
                            User ProfileExists = UserDb.Users.SingleOrDefault(m => m.Email == UserToUpdate.Email);
                            // For example, a user with Id 7 resubmitting their own email finds
                            // user 7, the ids match, and the save proceeds. If user 9 holds that
                            // email, the error branch runs instead.
                            if (ProfileExists.Id == UserToUpdate.Id)
                            {
                                User Profile = UserDb.Users.Find(UserToUpdate.Id);
                                Profile.Name = UserToUpdate.Name;
                                Profile.Email = UserToUpdate.Email;
                                Profile.PhoneNumber = UserToUpdate.PhoneNumber;
                                Profile.Address = UserToUpdate.Address;
                                Profile.DateOfJoining = UserToUpdate.DateOfJoining;
                                Profile.Password = UserToUpdate.Password;
                                Profile.Type = UserToUpdate.Type;
                                Profile.Gender = UserToUpdate.Gender;
                                /*
                                 change sessions 
                                */
                                Session["Name"] = UserToUpdate.Name;
                                Session["Type"] = UserToUpdate.Type;
                                var ImageFile = Request.Files[0];
                                if (ImageFile.ContentLength != 0 && ProfilePicture.IsImage(ImageFile))
                                {
                                    var FileExtension = System.IO.Path.GetExtension(ImageFile.FileName);
                                    string filename = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + FileExtension;
                                    var location = Server.MapPath("~/images/Profile/");
                                    ImageFile.SaveAs(location + filename);
                                    Profile.Picture = filename;
                                    Session["Picture"] = Profile.Picture;
                                }
                                UserDb.SaveChanges();
                                ViewBag.Error = true;
                                ModelState.AddModelError("Error", "Your changes have been saved.");
                                return View();
                            }
                            else
                            {
                                // The posted values go back so the email can be corrected; the
                                // database is left untouched.
                                ViewBag.Error = true;
                                ModelState.AddModelError("Error", "This Email Address is already in use.");
                                return View(UserToUpdate);
                            }
                        }
                    }
                }
            }
            return RedirectToAction("SignIn", "Home");
        }
        [HttpPost]
        public JsonResult ChangePass(string o, string n, string c)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Trainer") || Session["Authority"].Equals("Coach"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        FitnessTimeEntity Database = new FitnessTimeEntity();
                        int id = Convert.ToInt32(Session["Id"]);
                        // Find loads the row for the session Id, which the session check above has
                        // already confirmed is present.
                        User UserInfo = Database.Users.Find(id);
                        if (UserInfo.Password == o)
                        {
                            if (n == c)
                            {
                                UserInfo.Password = n;
                                // SaveChanges runs only after both comparisons pass; a mismatch
                                // leaves the stored password unchanged.
                                Database.SaveChanges();
                                return Json("Password Changed.", JsonRequestBehavior.AllowGet);
                            }
                            else
                            {
                                return Json("Password and Confirm Password must be the same...", JsonRequestBehavior.AllowGet);
                            }
                        }
                        else
                        {
                            return Json("Old Password isn't correct...", JsonRequestBehavior.AllowGet);
                        }
                    }
                }
            }
            // Any failed session check yields this message instead of the sign-in redirect used by
            // the page actions.
            return Json("Please Login again...", JsonRequestBehavior.AllowGet);
        }
        /// <summary>
        /// Has no session checks, so it also runs when signed out. It nulls each session key this
        /// controller uses, plus Email, Gender, Phone, Address and DOB, instead of abandoning the
        /// session, then redirects to Home's Index.
        /// </summary>
        public ActionResult Logout()
        {
            /*
             remove all sessions
            */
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
