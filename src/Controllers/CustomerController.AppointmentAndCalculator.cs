/*
 * Two GET actions for a signed-in, active customer each build the same notification feed and
 * render their own view; any other visitor is redirected to the Home sign-in page. The feed joins
 * stored News rows, filtered by the customer's membership type, with entries made on the fly from
 * the customer's own appointments dated today or later whose Summary is "Accepted" or "Rejected".
 * Both actions read the session keys Id, Authority, Status and Type, and pass the feed to the view
 * through ViewBag.AllNews and ViewBag.NewsCount.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using FitnessTime.Models;
using System.Web.Mvc;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
        /// <summary>
        /// Builds the notification feed for the appointment page and renders the view named after
        /// this action.
        /// </summary>
        [HttpGet]
        public ActionResult Appointment()
        {
            // The && order matters: Authority and Status are only read once Id is known to be set
            // in the session.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                // The session id is the customer key matched against Appointments.Cid below.
                var id = Convert.ToInt32(Session["Id"]);
                var allNews = new List<News>();
                var db = new FitnessTimeEntity();
                // Both branches below replace this query, so it only fixes the variable's
                // ordered-query type and is never run as written.
                var news = db.News.OrderByDescending(m => m.Date);
                // Only the exact value "Premium" takes this branch; every other Type value,
                // including a missing one, falls to the else branch.
                if (Session["Type"].Equals("Premium"))
                {
                    // Premium customers see News addressed to All, Customers or Premium, newest
                    // first.
                    news = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime compares calendar days only, so an appointment at 08:00 today
                    // is still listed at 15:00 the same day; this branch lists the latest
                    // appointment first.
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderByDescending(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            // This News object is never added to db.News, so it exists only for
                            // the view and is not saved.
                            var n = new News();
                            // Appointments with any other Summary value, such as one not yet
                            // answered, add nothing to the feed.
                            if (appointment.Summary == "Accepted")
                            {
                                // Every entry built from an appointment gets Id 1, so these
                                // entries cannot be told apart by Id.
                                n.Id = 1;
                                // User1 is the appointment's related user whose Name appears in
                                // the message; ToLongDateString formats the date in the server's
                                // current culture.
                                n.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                // FromId takes the appointment's Nid so the view can link the
                                // entry to its sender.
                                n.FromId = appointment.Nid;
                                allNews.Add(n);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                allNews.Add(n);
                            }
                        }
                    }
                }
                else
                {
                    // Customers who are not Premium see News addressed to All, Customers or
                    // Regular.
                    news = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    // Unlike the Premium branch, this branch orders appointments ascending, so the
                    // soonest one comes first.
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderBy(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            var n = new News();
                            if (appointment.Summary == "Accepted")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                // Only this branch sets User on the entry; in the Premium branch
                                // it stays unset.
                                n.User = appointment.User1;
                                allNews.Add(n);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                n.User = appointment.User1;
                                allNews.Add(n);
                            }
                        }
                    }
                }
                // news.Any() runs a query of its own, separate from the one AddRange runs next.
                if (news.Any() || allNews.Any())
                {
                    // Appointment entries stay in front and stored News follow newest first; for
                    // example, 2 appointment entries plus 5 news rows give a NewsCount of 7.
                    allNews.AddRange(news);
                    ViewBag.AllNews = allNews;
                    ViewBag.NewsCount = allNews.Count;
                }
                else
                {
                    // With nothing to show, the view gets null rather than an empty list and must
                    // handle that.
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }
                // Neither action ever sets Error to true.
                ViewBag.Error = false;
                return View();
            }
            // Missing session id, wrong authority or an inactive status all end here.
            return RedirectToAction("SignIn", "Home");
        }

        /// <summary>
        /// Builds exactly the same feed as Appointment; the only difference is that View() renders
        /// the view named Calculator.
        /// </summary>
        [HttpGet]
        public ActionResult Calculator()
        {
            // As in Appointment, Authority and Status are only read after the session Id is
            // confirmed present.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                var id = Convert.ToInt32(Session["Id"]);
                var allNews = new List<News>();
                var db = new FitnessTimeEntity();
                // Overwritten in both branches below and never executed as written.
                var news = db.News.OrderByDescending(m => m.Date);
                if (Session["Type"].Equals("Premium"))
                {
                    news = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // Date-only comparison keeps today's appointments regardless of the current
                    // time; Premium order is latest first.
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderByDescending(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            var n = new News();
                            // Only "Accepted" and "Rejected" produce entries; any other Summary is
                            // skipped.
                            if (appointment.Summary == "Accepted")
                            {
                                // Every entry built from an appointment gets Id 1.
                                n.Id = 1;
                                n.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                allNews.Add(n);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                allNews.Add(n);
                            }
                        }
                    }
                }
                else
                {
                    news = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    // Non-Premium customers get their upcoming appointments soonest first.
                    var appointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id).OrderBy(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var appointment in appointments)
                        {
                            var n = new News();
                            if (appointment.Summary == "Accepted")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been scheduled at " + appointment.Time + " on " + appointment.Date.ToLongDateString() + " with " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                // User is set here but not in the Premium branch.
                                n.User = appointment.User1;
                                allNews.Add(n);
                            }
                            else if (appointment.Summary == "Rejected")
                            {
                                n.Id = 1;
                                n.Subject = "You Appointment has been denied by: " + appointment.User1.Name + ".";
                                n.Details = appointment.Details;
                                n.For = "Specific";
                                n.Date = appointment.Date;
                                n.FromId = appointment.Nid;
                                n.User = appointment.User1;
                                allNews.Add(n);
                            }
                        }
                    }
                }
                // Appointment entries alone are enough to show the feed, even when no News rows
                // match.
                if (news.Any() || allNews.Any())
                {
                    // Appointment entries come first, then the matching News rows newest first.
                    allNews.AddRange(news);
                    ViewBag.AllNews = allNews;
                    ViewBag.NewsCount = allNews.Count;
                }
                else
                {
                    // The view receives null, not an empty list, when there is nothing to show.
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }
                ViewBag.Error = false;
                return View();
            }
            return RedirectToAction("SignIn", "Home");
        }
    }
}
