/*
 * Serves a signed-in customer's program enrollment and daily progress page. Every action first
 * checks the session keys Id, Authority and Status, and either returns a JSON "Please Login
 * again..." message or redirects to Home/SignIn if they don't pass. The join actions insert a
 * Physical or Cardio row stamped with the session Id and the current time. The leave actions
 * delete the customer's Yoga, Physical or Cardio row if one exists. DailyProgress merges
 * appointment notices with news chosen by the session Type, and works out the weight change from
 * the stored history.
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
        /// Removes the customer's Yoga enrollment and returns a fixed JSON string whether or not a
        /// row existed.
        /// </summary>
        [HttpPost]
        public JsonResult LeaveY()
        {
            // Session["Id"] is checked first, so the Authority and Status comparisons only run
            // once an Id is present; || stops at the first failing test.
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);
            // SingleOrDefault returns null when no row has this Uid and throws when more than one
            // does, so each customer is expected to have at most one Yoga row.
            Yoga y = db.Yogas.SingleOrDefault(m => m.Uid == uid);
            if (y != null)
            {
                db.Yogas.Remove(y);
                db.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Enrolls the customer in the Physical program by adding a row keyed to the session Id,
        /// with JoiningDate set to the server's local time.
        /// </summary>
        [HttpPost]
        public JsonResult JoinP()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            Physical p = new Physical();
            p.Id = 1;
            p.JoiningDate = DateTime.Now;
            p.Uid = Convert.ToInt32(Session["Id"]);
            db.Physicals.Add(p);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Mirrors LeaveY for the Physicals table: it saves only when a matching row was found.
        /// </summary>
        [HttpPost]
        public JsonResult LeaveP()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);
            Physical p = db.Physicals.SingleOrDefault(m => m.Uid == uid);
            if (p != null)
            {
                db.Physicals.Remove(p);
                db.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same flow as JoinP, writing to the Cardios table instead.
        /// </summary>
        [HttpPost]
        public JsonResult JoinC()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            Cardio c = new Cardio();
            c.Id = 1;
            c.JoiningDate = DateTime.Now;
            c.Uid = Convert.ToInt32(Session["Id"]);
            db.Cardios.Add(c);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Same flow as LeaveP, applied to the Cardios table.
        /// </summary>
        [HttpPost]
        public JsonResult LeaveC()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);         
            Cardio c = db.Cardios.SingleOrDefault(m => m.Uid == uid);
            if (c != null)
            {
                db.Cardios.Remove(c);
                db.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }


        /// <summary>
        /// Builds ViewBag.AllNews, NewsCount, previousHistory and Weight for the daily progress
        /// view, or redirects to sign-in when the session check fails.
        /// </summary>
        [HttpGet]
        public ActionResult DailyProgress()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                int id = Convert.ToInt32(Session["Id"]);
                List<FitnessTime.Models.News> allNews = new List<FitnessTime.Models.News>();
                FitnessTimeEntity db = new FitnessTimeEntity();
                //Getting News
                var News = db.News.OrderByDescending(m => m.Date);
                // The Type session value picks both the news audience and the appointment
                // ordering. "Premium" sees news for All, Customers or Premium; every other value
                // sees All, Customers or Regular.
                if (Session["Type"].Equals("Premium"))
                {
                    News = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime compares calendar days only, so an appointment earlier today
                    // still counts as upcoming. Premium lists are ordered newest date first.
                    List<Appointment> appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderByDescending(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var item in appointments)
                        {
                            FitnessTime.Models.News notice = new FitnessTime.Models.News();
                            // Appointments are turned into notices only when Summary is "Accepted"
                            // or "Rejected"; any other Summary is skipped and adds nothing to
                            // allNews.
                            if (item.Summary == "Accepted")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                notice.Details = item.Details;
                                notice.For = "Specific";
                                notice.Date = item.Date;
                                notice.FromId = item.Nid;
                                allNews.Add(notice);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                notice.Details = item.Details;
                                notice.For = "Specific";
                                notice.Date = item.Date;
                                notice.FromId = item.Nid;

                                allNews.Add(notice);
                            }
                        }
                    }
                }
                else
                {
                    News = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    // The regular branch orders appointments by ascending date, so the nearest
                    // appointment comes first.
                    List<Appointment> appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderBy(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var item in appointments)
                        {
                            FitnessTime.Models.News notice = new FitnessTime.Models.News();
                            if (item.Summary == "Accepted")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                notice.Details = item.Details;
                                notice.For = "Specific";
                                notice.Date = item.Date;
                                notice.FromId = item.Nid;
                                // Only this branch attaches the User1 entity to the notice as well
                                // as copying its Name into Subject.
                                notice.User = item.User1;
                                allNews.Add(notice);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                notice.Details = item.Details;
                                notice.For = "Specific";
                                notice.Date = item.Date;
                                notice.FromId = item.Nid;
                                notice.User = item.User1;

                                allNews.Add(notice);
                            }
                        }
                    }
                }
                // When both the query and the notice list are empty, AllNews is set to null rather
                // than an empty list, so the view must handle null.
                if (News.Any() || allNews.Any())
                {
                    // Appointment notices were added first, so they come before the date-sorted
                    // news in the final list.
                    allNews.AddRange(News);
                    ViewBag.AllNews = allNews;
                    ViewBag.NewsCount = allNews.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }

                //Getting Progress
                var History = new FitnessTimeEntity().WeightProgresses.Where(m => m.Uid == id).OrderBy(m => m.Date);
                // History is queried through a separate context and ordered by ascending Date.
                if (History.Any())
                {
                    List<WeightProgress> list = History.ToList();
                    // This runs the query a second time rather than reusing list.
                    ViewBag.previousHistory = History.ToList();
                    // Weight is the earliest weight minus the latest. For example, entries of 80
                    // and then 75 give 5, so a positive value means weight lost. A single entry
                    // gives 0.
                    ViewBag.Weight = list[0].Weight - list[list.Count - 1].Weight;
                }
                else
                {
                    ViewBag.previousHistory = null;
                    ViewBag.Weight = null;
                }
                // Error is always false on this path. It is set here only so the view can read it.
                ViewBag.Error = false;
                return View();
            }
            return RedirectToAction("SignIn", "Home");
        }

    }
}
