/*
 * Builds the signed-in customer's dashboard, or sends the caller to sign-in when the session does
 * not hold an active customer. News is picked by the session's customer type and preceded by
 * notices built from the customer's upcoming accepted or rejected appointments. Access flags for
 * the four class kinds come from the database user's Type, not the session value. Tips are loaded
 * newest first, and the user entity becomes the view model. One context serves news and
 * appointments, a second serves the user, class and tip lookups.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FitnessTime.Models;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
        public ActionResult Index()
        {
            // Session["Id"] is tested first, so Authority and Status are compared only once an id
            // is in the session.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                int uid = Convert.ToInt32(Session["Id"]);

                var appNews = new List<News>();
                var context = new FitnessTimeEntity();
                var allNews = context.News.OrderByDescending(m => m.Date);
                // The session's Type chooses which audience tags of news are shown: Premium sees
                // "All", "Customers" and "Premium", and anyone else sees "All", "Customers" and
                // "Regular".
                if (Session["Type"].Equals("Premium"))
                {
                    allNews = context.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime drops the time of day on both sides, so an appointment earlier
                    // today still counts as upcoming. The Premium branch orders these newest date
                    // first.
                    var appointments = context.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == uid).OrderByDescending(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var item in appointments)
                        {
                            var news = new News();
                            // Only "Accepted" and "Rejected" summaries yield a notice; an
                            // appointment with any other summary is left out of the feed.
                            if (item.Summary == "Accepted")
                            {
                                // Each built notice gets Id 1 and is not added to the context
                                // here, so it exists only for this view. Date, sender and sender
                                // user are copied from the appointment.
                                news.Id = 1;
                                news.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                news.Details = item.Details;
                                news.For = "Specific";
                                news.Date = item.Date;
                                news.FromId = item.Nid;
                                news.User = item.User1;
                                appNews.Add(news);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                news.Id = 1;
                                news.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                news.Details = item.Details;
                                news.For = "Specific";
                                news.Date = item.Date;
                                news.FromId = item.Nid;
                                news.User = item.User1;
                                appNews.Add(news);
                            }
                        }
                    }
                }
                else
                {
                    allNews = context.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    // Unlike the Premium branch, regular customers get their upcoming appointments
                    // in ascending date order.
                    var appointments = context.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == uid).OrderBy(m => m.Date).ToList();
                    if (appointments.Any())
                    {
                        foreach (var item in appointments)
                        {
                            var news = new News();
                            if (item.Summary == "Accepted")
                            {
                                news.Id = 1;
                                news.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                news.Details = item.Details;
                                news.For = "Specific";
                                news.Date = item.Date;
                                news.FromId = item.Nid;
                                news.User = item.User1;
                                appNews.Add(news);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                news.Id = 1;
                                news.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                news.Details = item.Details;
                                news.For = "Specific";
                                news.Date = item.Date;
                                news.FromId = item.Nid;
                                news.User = item.User1;
                                appNews.Add(news);
                            }
                        }
                    }
                }

                // Database news is appended after the appointment notices, so those notices lead
                // the feed. For example, two accepted appointments and three matching news rows
                // give NewsCount 5, with the two notices first. AddRange runs the news query.
                if (allNews.Any() || appNews.Any())
                {
                    appNews.AddRange(allNews);
                    ViewBag.AllNews = appNews;
                    ViewBag.NewsCount = appNews.Count;
                }
                else
                {
                    // With no notices and no news, the view receives null rather than an empty
                    // list.
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }


                var context1 = new FitnessTimeEntity();
                // Find loads the user by the session id. Its stored Type, not Session["Type"],
                // decides the class flags below.
                var user = context1.Users.Find(uid);
                if (user.Type == "Premium")
                {
                    // A Premium user is granted all four class kinds without checking the
                    // enrolment tables.
                    ViewBag.Aerobics = true;
                    ViewBag.Yoga = true;
                    ViewBag.Physical = true;
                    ViewBag.Cardio = true;
                }
                else
                {
                    // These queries are built but not run here; each Any() below sends its own
                    // existence query for rows tied to this user id.
                    var isAero = context1.Aerobics.Where(m => m.Uid == uid);
                    var isYoga = context1.Yogas.Where(m => m.Uid == uid);
                    var isPhysical = context1.Physicals.Where(m => m.Uid == uid);
                    var isCardio = context1.Cardios.Where(m => m.Uid == uid);

                    if (isAero.Any())
                    {
                        ViewBag.Aerobics = true;
                    }
                    else
                    {
                        ViewBag.Aerobics = false;
                    }
                    if (isYoga.Any())
                    {
                        ViewBag.Yoga = true;
                    }
                    else
                    {
                        ViewBag.Yoga = false;
                    }
                    if (isPhysical.Any())
                    {
                        ViewBag.Physical = true;
                    }
                    else
                    {
                        ViewBag.Physical = false;
                    }
                    if (isCardio.Any())
                    {
                        ViewBag.Cardio = true;
                    }
                    else
                    {
                        ViewBag.Cardio = false;
                    }
                }


                // Any() and ToList() each run the query, and ViewBag.Tips is null when no tip
                // exists.
                var allTips = context1.Tips.OrderByDescending(m => m.Date);
                if (allTips.Any())
                {
                    ViewBag.Tips = allTips.ToList();
                }
                else
                {
                    ViewBag.Tips = null;
                }

                // The user entity is passed as the model, so the view reads profile data from it
                // and the feed and flags from ViewBag.
                return View(user);
            }
            else
            {
                // Reached when there is no logged-in id or the session is not an active customer.
                return RedirectToAction("SignIn", "Home");
            }
        }
    }
}
