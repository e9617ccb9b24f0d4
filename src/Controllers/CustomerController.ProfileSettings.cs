/*
 * Shows a signed-in, active customer's profile page along with a list of notices. It checks
 * session values, then builds notices from two sources: messages made from the customer's upcoming
 * accepted or rejected appointments, and stored News rows filtered by audience. The audience
 * depends on whether the session marks the customer as Premium. The combined list and its count go
 * into ViewBag, and the user record is loaded and passed as the view model. Any other session
 * state redirects to sign-in.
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
        [HttpGet]
        public ActionResult ProfileSettings()
        {
            // All three session checks must pass: Id is present, Authority is "Customer" and
            // Status is "Active"; otherwise control falls through to the redirect at the end.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                var UserId = Convert.ToInt32(Session["Id"]);

                // Appointment notices are added to this list first and stored news is appended
                // later, so appointment notices come ahead of general news.
                var allnews = new List<News>();

                var db = new FitnessTimeEntity();
                // This default query over all News is replaced in both branches below, so only the
                // audience-filtered queries are used.
                var notifications = db.News.OrderByDescending(m => m.Date);
                // Premium customers get news aimed at "Premium"; every other type gets news aimed
                // at "Regular". Both also get "All" and "Customers".
                if (Session["Type"].Equals("Premium"))
                {
                    notifications = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime compares dates only, so an appointment earlier today still
                    // counts as upcoming. This branch lists the latest appointments first.
                    var appos = db.Appointments
                    .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == UserId)
                    .OrderByDescending(m => m.Date)
                    .ToList();
                    if (appos.Any())
                    {
                        foreach (var appo in appos)
                        {
                            var notice = new News();

                            // Only "Accepted" and "Rejected" summaries produce a notice;
                            // appointments with any other summary are skipped.
                            if (appo.Summary == "Accepted")
                            {
                                // These notices are built in memory and never saved; each one gets
                                // Id 1 and For "Specific" so the view can tell them apart from
                                // stored news.
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been scheduled at " + appo.Time + " on " + appo.Date.ToLongDateString() + " with " + appo.User1.Name + ".";
                                notice.Details = appo.Details;
                                notice.For = "Specific";
                                notice.Date = appo.Date;
                                notice.FromId = appo.Nid;
                                allnews.Add(notice);
                            }
                            else if (appo.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + appo.User1.Name + ".";
                                notice.Details = appo.Details;
                                notice.For = "Specific";
                                notice.Date = appo.Date;
                                notice.FromId = appo.Nid;
                                allnews.Add(notice);
                            }



                        }
                    }

                }
                else
                {
                    notifications = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    // This branch orders appointments earliest first, unlike the Premium branch.
                    var appos = db.Appointments
                            .Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == UserId)
                            .OrderBy(m => m.Date)
                            .ToList();

                    if (appos.Any())
                    {
                        foreach (var appo in appos)
                        {
                            var notice = new News();

                            if (appo.Summary == "Accepted")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been scheduled at " + appo.Time + " on " + appo.Date.ToLongDateString() + " with " + appo.User1.Name + ".";
                                notice.Details = appo.Details;
                                notice.For = "Specific";
                                notice.Date = appo.Date;
                                notice.FromId = appo.Nid;
                                // This branch also attaches the appointment's related User1 entity
                                // to the notice.
                                notice.User = appo.User1;
                                allnews.Add(notice);
                            }
                            else if (appo.Summary == "Rejected")
                            {
                                notice.Id = 1;
                                notice.Subject = "You Appointment has been denied by: " + appo.User1.Name + ".";
                                notice.Details = appo.Details;
                                notice.For = "Specific";
                                notice.Date = appo.Date;
                                notice.FromId = appo.Nid;
                                notice.User = appo.User1;
                                allnews.Add(notice);
                            }



                        }
                    }
                }

                // If both sources are empty, the view gets a null list and a count of 0 rather
                // than an empty list.
                if (notifications.Any() || allnews.Any())
                {
                    // AddRange runs the news query and appends its rows. For example, 2
                    // appointment notices plus 5 news rows gives a NewsCount of 7.
                    allnews.AddRange(notifications);
                    ViewBag.AllNews = allnews;
                    ViewBag.NewsCount = allnews.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }

                var db1 = new FitnessTimeEntity();

                // Find looks the user up by primary key in a second context and returns null if no
                // row matches.
                var UserMod = db1.Users.Find(UserId);

                ViewBag.Error = false;

                return View(UserMod);
            }
            return RedirectToAction("SignIn", "Home");
        }
    }
}
