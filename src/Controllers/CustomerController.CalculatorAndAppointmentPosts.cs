/*
 * Handles two POST actions for signed-in, active customers. One suggests exercise programs from
 * age and weight, and the other stores an appointment request. Before doing its own work, each
 * action rebuilds the same news feed for the view. It picks stored news by the session's Type,
 * turns the customer's upcoming accepted or rejected appointments into unsaved News items placed
 * at the front, appends the stored news, and publishes the list and its count through ViewBag.
 * Both actions read session keys Id, Authority, Status and Type, redirect to Home/SignIn when the
 * check fails, and report their outcome as a model error under the key "Error".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FitnessTime.Models;
using System.Data.Entity;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
        /// <summary>
        /// Returns advice by testing age bands from the top down, so the first match wins. Age 45
        /// with Weight 95 gets the aerobics and physical fitness message, but Age 45 with Weight 80
        /// falls through to the Age &gt; 20 message. Age exactly 50 is not &gt; 50, so it is tested
        /// against the later rules.
        /// </summary>
        [HttpPost]
        public ActionResult Calculator(Calculator calculations)
        {
            // The && operators short-circuit, so Authority and Status are only read once Id is
            // present. Any failing condition skips the whole block and reaches the redirect at the
            // end.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") == true &&
                    Session["Status"].Equals("Active") == true)
            {
                // Used below to limit appointments to this customer through Cid.
                int id = Convert.ToInt32(Session["Id"]);
                // Appointment items are added here first, and stored news is appended after them,
                // so appointment notices always lead the feed.
                List<FitnessTime.Models.News> NewsList = new List<FitnessTime.Models.News>();
                FitnessTimeEntity Entities = new FitnessTimeEntity();
                // Both branches below replace this query, so the query that is finally enumerated
                // is always filtered by audience.
                var News = Entities.News.OrderByDescending(m => m.Date);
                if (Session["Type"].Equals("Premium") == true)
                {
                    // Premium customers see news addressed to "All", "Customers" or "Premium".
                    News = Entities.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    // TruncateTime compares dates only, so an appointment earlier today still
                    // counts as upcoming. This branch orders appointments newest first, while the
                    // other branch orders them oldest first, which sets the order of the
                    // appointment notices.
                    List<Appointment> ListAppointments =
                                                    (from A in Entities.Appointments
                                                     where DbFunctions.TruncateTime(A.Date) >= DbFunctions.TruncateTime(DateTime.Now) && A.Cid == id
                                                     select A).OrderByDescending(m => m.Date).ToList();
                    if (ListAppointments.Any())
                    {
                        foreach (var Appointment in ListAppointments)
                        {
                            FitnessTime.Models.News AppointmentNews = new FitnessTime.Models.News();
                            // Only the summaries "Accepted" and "Rejected" produce a notice; an
                            // appointment with any other summary is skipped.
                            if (Appointment.Summary == "Accepted")
                            {
                                // Every generated notice gets Id 1. These objects are not added to
                                // any context, so the value only reaches the view.
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been scheduled at " + Appointment.Time + " on " + Appointment.Date.ToLongDateString()
                                    + " with " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                // The notice records the appointment's Nid as its sender.
                                AppointmentNews.FromId = Appointment.Nid;
                                NewsList.Add(AppointmentNews);
                            }
                            else if (Appointment.Summary == "Rejected")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been denied by: " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                NewsList.Add(AppointmentNews);
                            }
                        }
                    }
                }
                else
                {
                    // Customers whose Type is not "Premium" see news addressed to "All",
                    // "Customers" or "Regular".
                    News = Entities.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    List<Appointment> ListAppointments =
                                                     (from A in Entities.Appointments
                                                      where DbFunctions.TruncateTime(A.Date) >= DbFunctions.TruncateTime(DateTime.Now) && A.Cid == id
                                                      select A).OrderBy(m => m.Date).ToList();
                    if (ListAppointments.Any())
                    {
                        foreach (var Appointment in ListAppointments)
                        {
                            FitnessTime.Models.News AppointmentNews = new FitnessTime.Models.News();
                            if (Appointment.Summary == "Accepted")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been scheduled at " + Appointment.Time + " on " + Appointment.Date.ToLongDateString()
                                    + " with " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                // Unlike the premium branch, this branch also attaches the
                                // appointment's User1 to the notice.
                                AppointmentNews.User = Appointment.User1;
                                NewsList.Add(AppointmentNews);
                            }
                            else if (Appointment.Summary == "Rejected")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been denied by: " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                AppointmentNews.User = Appointment.User1;
                                NewsList.Add(AppointmentNews);
                            }
                        }
                    }
                }
                // News.Any() runs a query against the database. If there is neither stored news
                // nor an appointment notice, the view receives null and a count of 0 instead of an
                // empty list.
                if (News.Any() || NewsList.Any())
                {
                    // Enumerating the query here fetches the stored rows again, in descending date
                    // order, after the appointment notices.
                    NewsList.AddRange(News);
                    ViewBag.AllNews = NewsList;
                    ViewBag.NewsCount = NewsList.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }
                // The advice is delivered as a model error rather than as a validation failure.
                // The view is expected to show it when ViewBag.Error is true.
                if (calculations.Age > 50)
                    ModelState.AddModelError("Error", "You Should Join Cardio and Aerobics...");
                else if (calculations.Age > 40 && calculations.Weight > 90)
                    ModelState.AddModelError("Error", "You Should Join Aerobics and Physical Fitness Programs");
                else if (calculations.Age > 20)
                    ModelState.AddModelError("Error", "You Should Join Yoga, Aerobics and Physical Fitness Programs");
                else if (calculations.Age > 15)
                    ModelState.AddModelError("Error", "You Should Join Yoga and Physical Fitness Programs");
                else if (calculations.Age > 8)
                    ModelState.AddModelError("Error", "You Should Join Yoga Only");
                else
                    ModelState.AddModelError("Error", "You just walk around :)");
                // Tells the view to display the "Error" entry; the returned view receives no
                // model.
                ViewBag.Error = true;
                return View();
            }

            // Reached when there is no session Id or the role or status does not match.
            return RedirectToAction("SignIn", "Home");
        }

        /// <summary>
        /// Runs the same session check and feed build as Calculator, then saves the posted request
        /// and confirms it through the "Error" model entry.
        /// </summary>
        [HttpPost]
        public ActionResult Appointment(AppointmentRequest NewRequest)
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") == true &&
              Session["Status"].Equals("Active") == true)
            {
                int id = Convert.ToInt32(Session["Id"]);
                List<FitnessTime.Models.News> NewsList = new List<FitnessTime.Models.News>();
                FitnessTimeEntity Entities = new FitnessTimeEntity();
                // From here to the end of the feed build, this action repeats Calculator's logic,
                // including the premium-only newest-first order and the User attachment in the
                // non-premium branch.
                var News = Entities.News.OrderByDescending(m => m.Date);
                if (Session["Type"].Equals("Premium") == true)
                {
                    News = Entities.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);
                    List<Appointment> ListAppointments =
                                                    (from A in Entities.Appointments
                                                     where DbFunctions.TruncateTime(A.Date) >= DbFunctions.TruncateTime(DateTime.Now) && A.Cid == id
                                                     select A).OrderByDescending(m => m.Date).ToList();
                    // With no upcoming appointments, the feed holds only stored news.
                    if (ListAppointments.Any())
                    {
                        foreach (var Appointment in ListAppointments)
                        {
                            FitnessTime.Models.News AppointmentNews = new FitnessTime.Models.News();
                            if (Appointment.Summary == "Accepted")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been scheduled at " + Appointment.Time + " on " + Appointment.Date.ToLongDateString()
                                    + " with " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                NewsList.Add(AppointmentNews);
                            }
                            else if (Appointment.Summary == "Rejected")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been denied by: " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                NewsList.Add(AppointmentNews);
                            }
                        }
                    }
                }
                else
                {
                    // Non-premium audience filter; it matches the one used in Calculator.
                    News = Entities.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);
                    List<Appointment> ListAppointments =
                                                     (from A in Entities.Appointments
                                                      where DbFunctions.TruncateTime(A.Date) >= DbFunctions.TruncateTime(DateTime.Now) && A.Cid == id
                                                      select A).OrderBy(m => m.Date).ToList();
                    if (ListAppointments.Any())
                    {
                        foreach (var Appointment in ListAppointments)
                        {
                            FitnessTime.Models.News AppointmentNews = new FitnessTime.Models.News();
                            // Again, only "Accepted" and "Rejected" appointments become notices.
                            if (Appointment.Summary == "Accepted")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been scheduled at " + Appointment.Time + " on " + Appointment.Date.ToLongDateString()
                                    + " with " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                AppointmentNews.User = Appointment.User1;
                                NewsList.Add(AppointmentNews);
                            }
                            else if (Appointment.Summary == "Rejected")
                            {
                                AppointmentNews.Id = 1;
                                AppointmentNews.Subject = "You Appointment has been denied by: " + Appointment.User1.Name + ".";
                                AppointmentNews.Details = Appointment.Details;
                                AppointmentNews.For = "Specific";
                                AppointmentNews.Date = Appointment.Date;
                                AppointmentNews.FromId = Appointment.Nid;
                                AppointmentNews.User = Appointment.User1;
                                NewsList.Add(AppointmentNews);
                            }
                        }
                    }
                }
                // If the feed is empty, AllNews is null and the count is 0, exactly as in
                // Calculator.
                if (News.Any() || NewsList.Any())
                {
                    NewsList.AddRange(News);
                    ViewBag.AllNews = NewsList;
                    ViewBag.NewsCount = NewsList.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }
                // A second context is used for the insert; the context used to read the feed is
                // never saved.
                FitnessTimeEntity Ent = new FitnessTimeEntity();
                // The posted Date, Id and Uid are replaced, so the stored request carries the
                // server time and the session's customer id.
                NewRequest.Date = DateTime.Now;
                NewRequest.Id = 1;
                NewRequest.Uid = Convert.ToInt32(Session["Id"]);
                Ent.AppointmentRequests.Add(NewRequest);
                // If SaveChanges throws, the exception propagates and neither the confirmation nor
                // the view is produced.
                Ent.SaveChanges();
                ViewBag.Error = true;
                // The confirmation uses the same "Error" key and ViewBag.Error flag as
                // Calculator's advice.
                ModelState.AddModelError("Error", "Appointment Requested...");
                return View();
            }

            // Same redirect as Calculator for a missing or non-matching session.
            return RedirectToAction("SignIn", "Home");
        }
    }
}
