using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FitnessTime.Models;

namespace FitnessTime.Controllers
{
    /// <summary>
    /// These are the pages and JSON endpoints for a signed-in, active user with the Nutritionist
    /// authority. Each action repeats the same session checks before doing any work.
    /// </summary>
    public class NutritionistController : Controller
    {
        // GET: Nutritionst Home
        public ActionResult Index()
        {
            // Id is null-checked first. The Authority and Status checks below call Equals on
            // session values, which would throw if the user had never signed in.
            if (Session["Id"] != null)
            {
                // Authority and Status are read without a null check, so they must be set whenever
                // Id is set. Any failed check redirects to SignIn.
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                     
                        // Every page action reloads the news meant for "All" or "Staff", newest
                        // first, so each view has the list and its count.
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;

                        int id = Convert.ToInt32(Session["Id"]);
                        // TruncateTime compares dates only, so an accepted appointment later today
                        // still counts as current. For example, a 09:00 appointment still appears
                        // at 17:00 on the same day.
                        var CurrentAppointments = (from m in new FitnessTimeEntity().Appointments
                                                   where DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now)
                                                   && m.Nid == id
                                                   && m.Summary == "Accepted"
                                                   orderby m.Date descending
                                                   select m).ToList();

                        if (CurrentAppointments.Any())
                        {
                            return View(CurrentAppointments);
                        }
                        else
                        {
                            // With no matches the view gets a null model instead of an empty list,
                            // so the view has to handle null.
                            CurrentAppointments = null;
                            return View(CurrentAppointments);
                        }
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // GET: Nutritionst ProfileSettings
        [HttpGet]
        public ActionResult ProfileSettings()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        #region Default
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;
                        #endregion

                        // This is a separate context from the one used for news. Changes are
                        // tracked and saved through this one only.
                        FitnessTimeEntity db = new FitnessTimeEntity();
                        //Get User against Id
                        int id = Convert.ToInt32(Session["Id"]);
                        User currentUser = db.Users.Find(id);

                        // A false ViewBag.Error means there is no message to show on first load.
                        ViewBag.Error = false;

                        return View(currentUser);
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // POST: Nutritionst ProfileSettings
        [HttpPost]
        public ActionResult ProfileSettings(User UserToUpdate)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        #region Default
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;
                        #endregion

                        FitnessTimeEntity db = new FitnessTimeEntity();
                        // The Id always comes from the session, and any posted Id is overwritten.
                        // The update can only ever reach the signed-in user's own row.
                        UserToUpdate.Id = Convert.ToInt32(Session["Id"]);
                        // This finds whoever owns the submitted email. SingleOrDefault throws if
                        // more than one user has the same email, so emails are assumed to be
                        // unique.
                        User User = db.Users.SingleOrDefault(m => m.Email == UserToUpdate.Email);

                        // No user has this email, so it is free and the update goes ahead. This
                        // branch repeats the matching-owner branch above.
                        if (User != null)
                        {
                            // The email belongs to the signed-in user, so it is unchanged or
                            // re-entered. Only an email owned by a different user is rejected, in
                            // the else branch.
                            if (User.Id == UserToUpdate.Id)
                            {
                                //Update User
                                User UpdatedUser = db.Users.Find(UserToUpdate.Id);
                                UpdatedUser.Name = UserToUpdate.Name;
                                UpdatedUser.Email = UserToUpdate.Email;
                                UpdatedUser.PhoneNumber = UserToUpdate.PhoneNumber;
                                UpdatedUser.Address = UserToUpdate.Address;
                                UpdatedUser.DateOfJoining = UserToUpdate.DateOfJoining;
                                UpdatedUser.Password = UserToUpdate.Password;
                                UpdatedUser.Type = UserToUpdate.Type;
                                UpdatedUser.Gender = UserToUpdate.Gender;
                                // Session Name is updated before saving, so it changes even if
                                // SaveChanges later throws.
                                Session["Name"] = UserToUpdate.Name;

                                #region SaveChanges
                                // The first uploaded file is taken as the picture. A ContentLength
                                // of 0 means no new file was chosen, and the stored Picture stays
                                // as it is.
                                HttpPostedFileBase file = Request.Files[0];
                                if (file.ContentLength != 0 && ProfilePicture.IsImage(file))
                                {
                                    #region SaveToWebFolder
                                    string ext = System.IO.Path.GetExtension(file.FileName);
                                    string CurrentDate = DateTime.Now.ToString("yyMMddHHmm");
                                    string GUID = Guid.NewGuid().ToString("D");
                                    // The name is a ten-digit minute stamp, an underscore, a
                                    // 36-character GUID and the original extension. With ".png"
                                    // that is 10 + 1 + 36 + 4 = 51 characters. The GUID keeps two
                                    // uploads in the same minute apart.
                                    string FileName = CurrentDate + "_" + GUID + ext;
                                    string Server_Location = Server.MapPath("~/images/Profile/");
                                    file.SaveAs(Server_Location + FileName);
                                    UpdatedUser.Picture = FileName;
                                    // The session copy is refreshed so later pages show the new
                                    // picture without signing in again.
                                    Session["Picture"] = UpdatedUser.Picture;
                                    #endregion
                                }

                                db.SaveChanges();
                                #endregion

                                // ViewBag.Error only signals that a message is present, and
                                // success messages use it too.
                                ViewBag.Error = true;
                                ModelState.AddModelError("Error", "Your changes have been saved.");
                                return View();
                            }
                            else
                            {
                                ViewBag.Error = true;
                                ModelState.AddModelError("Error", "This Email Address is already in use.");
                                return View(UserToUpdate);
                            }
                        }
                        else
                        {
                            //Update User Info
                            User UpdatedUser = db.Users.Find(UserToUpdate.Id);
                            UpdatedUser.Name = UserToUpdate.Name;
                            UpdatedUser.Email = UserToUpdate.Email;
                            UpdatedUser.PhoneNumber = UserToUpdate.PhoneNumber;
                            UpdatedUser.Address = UserToUpdate.Address;
                            UpdatedUser.DateOfJoining = UserToUpdate.DateOfJoining;
                            UpdatedUser.Password = UserToUpdate.Password;
                            UpdatedUser.Type = UserToUpdate.Type;
                            UpdatedUser.Gender = UserToUpdate.Gender;
                            Session["Name"] = UserToUpdate.Name;

                            #region SaveChanges
                            HttpPostedFileBase file = Request.Files[0];
                            if (file.ContentLength != 0 && ProfilePicture.IsImage(file))
                            {
                                #region SaveToWebFolder
                                string ext = System.IO.Path.GetExtension(file.FileName);
                                string CurrentDate = DateTime.Now.ToString("yyMMddHHmm");
                                string GUID = Guid.NewGuid().ToString("D");
                                string FileName = CurrentDate + "_" + GUID + ext;
                                string Server_Location = Server.MapPath("~/images/Profile/");
                                file.SaveAs(Server_Location + FileName);
                                UpdatedUser.Picture = FileName;
                                Session["Picture"] = UpdatedUser.Picture;
                                #endregion
                            }

                            db.SaveChanges();
                            #endregion

                            ViewBag.Error = true;
                            ModelState.AddModelError("Error", "Your changes have been saved.");
                            return View();
                        }
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // POST: Change Password
        [HttpPost]
        public JsonResult ChangePass(string o, string n, string c)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        FitnessTimeEntity db = new FitnessTimeEntity();
                        int id = Convert.ToInt32(Session["Id"]);
                        User User = db.Users.Find(id);

                        // The stored password must match the old one before n is compared with its
                        // confirmation c. Every outcome is a plain JSON string.
                        if (User.Password == o)
                        {
                            // The password is written only when both new entries agree.
                            if (n == c)
                            {
                                User.Password = n;
                                db.SaveChanges();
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
                    else
                        return Json("Please Login again...", JsonRequestBehavior.AllowGet);
                }
                else
                    return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            else
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
        }

        // POST: Nutritionst Accept Request
        [HttpPost]
        public JsonResult AcceptReq(string a, string b, string c, string d, string e)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        FitnessTimeEntity db = new FitnessTimeEntity();
                        // e carries the request Id. Convert.ToInt32 returns 0 for null and throws
                        // FormatException on non-numeric text.
                        int id = Convert.ToInt32(e);
                        AppointmentRequest DeleteRequest = db.AppointmentRequests.Find(id);
                        // If the request is already gone, the reply matches the success reply, and
                        // no appointment is created.
                        if (DeleteRequest == null)
                        {
                            return Json("Kam hogya.", JsonRequestBehavior.AllowGet);
                        }
                        // The removal and the new appointment are stored together by the single
                        // SaveChanges below.
                        db.AppointmentRequests.Remove(DeleteRequest);

                        Appointment NewAppointment = new Appointment();
                        NewAppointment.Id = 1;
                        NewAppointment.Time = c;
                        // b is parsed with the current culture. A null b gives DateTime.MinValue,
                        // and unparseable text throws.
                        NewAppointment.Date = Convert.ToDateTime(b);
                        NewAppointment.Summary = "Accepted";
                        NewAppointment.Details = a;
                        // The nutritionist comes from the session, while the client Id d is taken
                        // from the posted data.
                        NewAppointment.Nid = Convert.ToInt32(Session["Id"]);
                        NewAppointment.Cid = Convert.ToInt32(d);
                        db.Appointments.Add(NewAppointment);
                        db.SaveChanges();
                        return Json("Kam hogya.", JsonRequestBehavior.AllowGet);
                    }
                    else
                        return Json("Please Login again...", JsonRequestBehavior.AllowGet);
                }
                else
                    return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            else
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
        }

        // POST: Nutritionst Reject Request
        [HttpPost]
        public JsonResult RejectReq(string a, string b, string c, string d, string e)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        FitnessTimeEntity db = new FitnessTimeEntity();
                        int id = Convert.ToInt32(e);
                        // The lookup and removal work exactly as in AcceptReq. Only the Summary
                        // differs.
                        AppointmentRequest DeleteRequest = db.AppointmentRequests.Find(id);
                        if (DeleteRequest == null)
                        {
                            return Json("Kam hogya", JsonRequestBehavior.AllowGet);
                        }
                        db.AppointmentRequests.Remove(DeleteRequest);

                        Appointment NewAppointment = new Appointment();
                        NewAppointment.Id = 1;
                        NewAppointment.Time = c;
                        NewAppointment.Date = Convert.ToDateTime(b);
                        // Index lists only "Accepted" appointments, so a rejected one is stored
                        // but never shown there.
                        NewAppointment.Summary = "Rejected";
                        NewAppointment.Details = a;
                        NewAppointment.Nid = Convert.ToInt32(Session["Id"]);
                        NewAppointment.Cid = Convert.ToInt32(d);
                        db.Appointments.Add(NewAppointment);
                        db.SaveChanges();
                        return Json("Kam hogya", JsonRequestBehavior.AllowGet);
                    }
                    else
                        return Json("Please Login again...", JsonRequestBehavior.AllowGet);
                }
                else
                    return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            else
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
        }

        // GET: Nutritionst SendTips
        [HttpGet]
        public ActionResult SendTips()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;

                        ViewBag.Error = false;
                        return View();
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        [HttpPost]
        public ActionResult SendTips(Tip NewTip)
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;

                        FitnessTimeEntity db = new FitnessTimeEntity();
                        // Date and FromId are set on the server and override anything posted in
                        // the form.
                        NewTip.Date = DateTime.Now;
                        NewTip.Id = 1;
                        NewTip.FromId = Convert.ToInt32(Session["Id"]);

                        db.Tips.Add(NewTip);
                        db.SaveChanges();

                        ViewBag.Error = true;
                        ModelState.AddModelError("Error", "Tip Sent...");
                        return View();
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // GET: Nutritionst Notifications
        [HttpGet]
        public ActionResult Notifications()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        // This query is deferred. Any() and each ToList() below run it against the
                        // database again.
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m);
                        if (AllNews.Any())
                        {
                            ViewBag.AllNews = AllNews.ToList();
                            ViewBag.NewsCount = AllNews.ToList().Count;
                            return View(AllNews.ToList());
                        }
                        else
                        {
                            // When there is no news, ViewBag.AllNews and NewsCount are left unset
                            // and the model is null.
                            AllNews = null;
                            return View(AllNews);
                        }
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // GET: Nutritionist NewRequests
        [HttpGet]
        public ActionResult NewRequests()
        {
            if (Session["Id"] != null)
            {
                if (Session["Authority"].Equals("Nutritionist"))
                {
                    if (Session["Status"].Equals("Active"))
                    {
                        #region Default
                        var AllNews = (from m in new FitnessTimeEntity().News
                                       where m.For == "All" || m.For == "Staff"
                                       orderby m.Date descending
                                       select m).ToList();
                        ViewBag.AllNews = AllNews;
                        ViewBag.NewsCount = AllNews.Count;
                        #endregion

                        // This lists every appointment request, newest first, with no filter on
                        // the signed-in nutritionist.
                        var Requests = (from m in new FitnessTimeEntity().AppointmentRequests
                                        orderby m.Date descending
                                        select m);
                        if (Requests.Any())
                        {
                            return View(Requests.ToList());
                        }
                        else
                        {
                            // An empty result is passed to the view as a null model.
                            Requests = null;
                            return View(Requests);
                        }
                    }
                    else
                        return RedirectToAction("SignIn", "Home");
                }
                else
                    return RedirectToAction("SignIn", "Home");
            }
            else
                return RedirectToAction("SignIn", "Home");
        }

        // GET: Nutritionist Logout
        public ActionResult Logout()
        {
            // Each session key is set to null one by one. Clearing Id alone is enough to fail
            // every check in this controller.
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
