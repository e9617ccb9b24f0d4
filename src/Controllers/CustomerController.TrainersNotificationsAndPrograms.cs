/*
 * Serves an active, signed-in customer's trainer and notification pages and the AJAX actions
 * behind them. Both pages build the same notice list: stored News filtered by the customer's
 * Session type, with notices built in memory from the customer's Accepted or Rejected appointments
 * dated today or later placed ahead of it. Trainers also splits Trainer and Coach accounts into
 * those the customer has hired and the rest. The POST actions each open their own
 * FitnessTimeEntity, then add or remove one Trainer, Aerobic or Yoga row or change the user's
 * Type, save, and answer with a JSON string. Every action first checks the Session id, role and
 * status, and does nothing else when that check fails.
 */
using FitnessTime.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
        /// <summary>
        /// Renders the not-yet-hired trainers as the model, and fills ViewBag with the notice list
        /// and count, built the same way as in Notifications, and with the hired trainers.
        /// </summary>
        public ActionResult Trainers()
        {
            // Session["Id"] is tested first, so the Equals calls run only once an id is in the
            // session. A visitor who fails any of the three tests is redirected to Home/SignIn.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                int cid = Convert.ToInt32(Session["Id"]);
                List<News> allNews = new List<News>();
                FitnessTimeEntity db = new FitnessTimeEntity();
                var news = from m in db.News
                           orderby m.Date descending
                           select m;
                // The Session "Type" value picks the News audiences. Premium sees For values All,
                // Customers and Premium, and any other type sees All, Customers and Regular.
                if (Session["Type"].Equals("Premium"))
                {
                    news = from m in db.News
                           where m.For == "All" || m.For == "Customers" || m.For == "Premium"
                           orderby m.Date descending
                           select m;
                    // TruncateTime compares calendar dates inside the database query, so an
                    // appointment at 08:00 today still qualifies when it is 15:00 now. Premium
                    // customers get these latest date first.
                    List<Appointment> appoints = db.Appointments
                        .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == cid)
                        .OrderByDescending(m => m.Date)
                        .ToList();
                    if (appoints.Any())
                    {
                        // Only the Summary values Accepted and Rejected produce a notice, and
                        // every other value is skipped. Each notice exists only in memory and is
                        // never added to the context. All of them carry Id 1 and For "Specific",
                        // so Id cannot tell them apart. Date and FromId come from the
                        // appointment's Date and Nid.
                        foreach (Appointment appoint in appoints)
                        {
                            News notice = new News();
                            if (appoint.Summary == "Accepted")
                            {
                                notice.Id = 1;
                                // The text names the appointment's User1, and reading its Name
                                // loads that related user.
                                notice.Subject = "You Appointment has been scheduled at " + appoint.Time + " on " + appoint.Date.ToLongDateString() + " with " + appoint.User1.Name + ".";
                                notice.Details = appoint.Details;
                                notice.For = "Specific";
                                notice.Date = appoint.Date;
                                notice.FromId = appoint.Nid;
                                allNews.Add(notice);
                            }
                            else if (appoint.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + appoint.User1.Name + ".";
                                notice.Details = appoint.Details;
                                notice.For = "Specific";
                                notice.Date = appoint.Date;
                                notice.FromId = appoint.Nid;
                                allNews.Add(notice);
                            }
                        }
                    }
                }
                else
                {
                    news = from m in db.News
                           where m.For == "All" || m.For == "Customers" || m.For == "Regular"
                           orderby m.Date descending
                           select m;
                    // Non-Premium customers get the same notices sorted earliest first. For
                    // example, appointments on the 5th and the 9th are listed 5th first here and
                    // 9th first in the Premium branch. Notices built in this branch also carry the
                    // appointment's User1 as their User.
                    List<Appointment> appoints = db.Appointments
                        .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == cid)
                        .OrderBy(m => m.Date)
                        .ToList();
                    if (appoints.Any())
                    {
                        foreach (Appointment appoint in appoints)
                        {
                            News notice = new News();
                            if (appoint.Summary == "Accepted")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been scheduled at " + appoint.Time + " on " + appoint.Date.ToLongDateString() + " with " + appoint.User1.Name + ".";
                                notice.Details = appoint.Details;
                                notice.For = "Specific";
                                notice.Date = appoint.Date;
                                notice.FromId = appoint.Nid;
                                notice.User = appoint.User1;
                                allNews.Add(notice);
                            }
                            else if (appoint.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + appoint.User1.Name + ".";
                                notice.Details = appoint.Details;
                                notice.For = "Specific";
                                notice.Date = appoint.Date;
                                notice.FromId = appoint.Nid;
                                notice.User = appoint.User1;
                                allNews.Add(notice);
                            }
                        }
                    }
                }
                // news is still an unexecuted query, so Any and AddRange each query the database.
                // The final list holds the appointment notices first, then stored News newest
                // first. When both are empty, ViewBag gets null and a count of 0.
                if (news.Any() || allNews.Any())
                {
                    allNews.AddRange(news);
                    ViewBag.AllNews = allNews;
                    ViewBag.NewsCount = allNews.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }

                // A fresh context loads the hiring data. hiredTrainers and users below both come
                // from this same context, and the Except step depends on that.
                db = new FitnessTimeEntity();
                // Each Trainer row links a customer (Uid) to a hired user, and its User navigation
                // is that hired user.
                List<Trainer> trainers = db.Trainers.Where(m => m.Uid == cid).ToList();
                List<User> hiredTrainers = new List<User>();
                foreach (Trainer trainer in trainers)
                {
                    hiredTrainers.Add(trainer.User);
                }
                if (hiredTrainers.Any())
                {
                    ViewBag.HiredTrainers = hiredTrainers;
                }
                else
                {
                    ViewBag.HiredTrainers = null;
                }
                // Loads every Trainer or Coach account, newest DateOfJoining first, and Except
                // then removes the hired ones in memory. The context returns one tracked instance
                // per row, so a user reached through trainer.User is the same object found in this
                // list and gets removed. Except also drops duplicates and keeps the first-seen
                // order.
                List<User> users = (from m in db.Users
                                    where m.Authority == "Trainer" || m.Authority == "Coach"
                                    orderby m.DateOfJoining descending
                                    select m)
                                    .ToList()
                                    .Except(hiredTrainers)
                                    .ToList();
                // When everyone is hired, or no trainers exist, the model is null rather than an
                // empty list, so the view must handle null.
                if (users.Any())
                {
                    return View(users);
                }
                else
                {
                    users = null;
                    return View(users);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }

        /// <summary>
        /// Returns the combined notice list both as the model and in ViewBag, and returns a null
        /// model with a count of 0 when there are no appointment notices and no matching News.
        /// </summary>
        [HttpGet]
        public ActionResult Notifications()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                int cid = Convert.ToInt32(Session["Id"]);
                List<News> allNews = new List<News>();
                FitnessTimeEntity db = new FitnessTimeEntity();
                var news = from m in db.News
                           orderby m.Date descending
                           select m;
                if (Session["Type"].Equals("Premium"))
                {
                    news = from m in db.News
                           where m.For == "All" || m.For == "Customers" || m.For == "Premium"
                           orderby m.Date descending
                           select m;
                    List<Appointment> appoints = db.Appointments
                        .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == cid)
                        .OrderByDescending(m => m.Date)
                        .ToList();
                    if (appoints.Any())
                    {
                        foreach (Appointment appoint in appoints)
                        {
                            News item = new News();
                            if (appoint.Summary == "Accepted")
                            {
                                item.Id = 1;
                                item.Subject = "You Appointment has been scheduled at " + appoint.Time + " on " + appoint.Date.ToLongDateString() + " with " + appoint.User1.Name + ".";
                                item.Details = appoint.Details;
                                item.For = "Specific";
                                item.Date = appoint.Date;
                                item.FromId = appoint.Nid;
                                item.User = appoint.User1;
                                allNews.Add(item);
                            }
                            else if (appoint.Summary == "Rejected")
                            {
                                item.Id = 1;
                                item.Subject = "You Appointment has been denied by: " + appoint.User1.Name + ".";
                                item.Details = appoint.Details;
                                item.For = "Specific";
                                item.Date = appoint.Date;
                                item.FromId = appoint.Nid;
                                item.User = appoint.User1;
                                allNews.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    news = from m in db.News
                           where m.For == "All" || m.For == "Customers" || m.For == "Regular"
                           orderby m.Date descending
                           select m;
                    List<Appointment> appoints = db.Appointments
                        .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == cid)
                        .OrderBy(m => m.Date)
                        .ToList();
                    if (appoints.Any())
                    {
                        foreach (Appointment appoint in appoints)
                        {
                            News item = new News();
                            if (appoint.Summary == "Accepted")
                            {
                                item.Id = 1;
                                item.Subject = "You Appointment has been scheduled at " + appoint.Time + " on " + appoint.Date.ToLongDateString() + " with " + appoint.User1.Name + ".";
                                item.Details = appoint.Details;
                                item.For = "Specific";
                                item.Date = appoint.Date;
                                item.FromId = appoint.Nid;
                                item.User = appoint.User1;
                                allNews.Add(item);
                            }
                            else if (appoint.Summary == "Rejected")
                            {
                                item.Id = 1;
                                item.Subject = "You Appointment has been denied by: " + appoint.User1.Name + ".";
                                item.Details = appoint.Details;
                                item.For = "Specific";
                                item.Date = appoint.Date;
                                item.FromId = appoint.Nid;
                                item.User = appoint.User1;
                                allNews.Add(item);
                            }
                        }
                    }
                }
                // Same merge as in Trainers: appointment notices first, then stored News newest
                // first. Any and AddRange each run the query.
                if (news.Any() || allNews.Any())
                {
                    allNews.AddRange(news);
                    ViewBag.AllNews = allNews;
                    ViewBag.NewsCount = allNews.Count;
                    return View(allNews);
                }
                else
                {
                    allNews = null;
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                    return View(allNews);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }

        /// <summary>
        /// Records that the signed-in customer hires the user whose id arrives as a string, and
        /// answers with a JSON message either way.
        /// </summary>
        [HttpPost]
        public JsonResult Hire(string id)
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int myId = Convert.ToInt32(Session["Id"]);
            Trainer t = new Trainer();
            t.Id = 1;
            t.Uid = myId;
            // Convert.ToInt32 throws FormatException for a non-numeric id, and a null string
            // converts to 0.
            t.Tid = Convert.ToInt32(id);
            t.Date = DateTime.Now;
            // Both navigation properties are set from users loaded by this same context, alongside
            // the Uid and Tid foreign keys.
            t.User = db.Users.Find(Convert.ToInt32(id));
            t.User1 = db.Users.Find(myId);
            // No lookup for an existing customer–trainer pair is made before adding, so each call
            // inserts another row.
            db.Trainers.Add(t);
            db.SaveChanges();
            // The same fixed success string is returned by every action here that completes.
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult Layoff(string id)
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int Uid = Convert.ToInt32(Session["Id"]);
            int Tid = Convert.ToInt32(id);
            // SingleOrDefault returns null when the pair has no row, which makes the call a no-op
            // that still reports success. It throws if more than one row exists for the same pair.
            Trainer t = db.Trainers.SingleOrDefault(m => m.Uid == Uid && m.Tid == Tid);
            if (t != null)
            {
                db.Trainers.Remove(t);
                db.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult ReqPremium()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            // Find looks up the user by primary key, using the Session id.
            User u = db.Users.Find(Convert.ToInt32(Session["Id"]));
            // Marks the account as Requested. Session["Type"] is not changed here, so within this
            // session the pages keep filtering by the previous type.
            u.Type = "Requested";
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult JoinA()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            // Adds an Aerobic membership row stamped with the current time for the signed-in
            // customer. No check for an existing row is made first.
            Aerobic a = new Aerobic();
            a.Id = 1;
            a.JoiningDate = DateTime.Now;
            a.Uid = Convert.ToInt32(Session["Id"]);
            db.Aerobics.Add(a);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult LeaveA()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int id = Convert.ToInt32(Session["Id"]);
            // Looks up the customer's Aerobic row by Uid. When none exists, nothing is saved and
            // success is still returned. SingleOrDefault throws if the customer has more than one
            // row.
            Aerobic a = db.Aerobics.SingleOrDefault(m => m.Uid == id);
            if (a != null)
            {
                db.Aerobics.Remove(a);
                db.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }
        [HttpPost]
        public JsonResult JoinY()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            // Works like JoinA, adding a Yoga row stamped with the current time, with no check for
            // an existing one.
            Yoga y = new Yoga();
            y.Id = 1;
            y.JoiningDate = DateTime.Now;
            y.Uid = Convert.ToInt32(Session["Id"]);
            db.Yogas.Add(y);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }
    }
}
