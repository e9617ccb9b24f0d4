/*
 * Handles a customer's posted daily weight: after checking the session, it builds a news list for
 * the view with upcoming appointment notices first and audience-filtered news after them, loads
 * the customer's weight history and overall change, then saves the new entry and re-renders the
 * page with a confirmation message. The history and change are read before the new weight is
 * added, so neither includes the entry being saved in this request.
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
        [HttpPost]
        public ActionResult DailyProgress(WeightProgress todaysWeight)
        {
            // Any missing Id, a non-customer authority or a non-active status sends the user to
            // the sign-in page instead.
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active")) {
                int id = Convert.ToInt32(Session["Id"]);
                List<News> AppointmentNews = new List<News>();
                FitnessTimeEntity db = new FitnessTimeEntity();
                //Getting News
                IOrderedQueryable<News> allNews = db.News.OrderByDescending(m => m.Date);
                // Premium and other customers differ in three ways: the news audience value
                // ("Premium" or "Regular"), the order of appointment notices (newest or oldest
                // first), and whether each notice carries the appointment's User1 as its User.
                if (Session["Type"].Equals("Premium"))
                {
                    // This replaces the unfiltered query above, so only news for all, customers or
                    // premium members is shown, newest first.
                    allNews = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Premium").OrderByDescending(m => m.Date);

                    //Notifying for Appointment
                    List<Appointment> MyAppointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id)
                        .OrderByDescending(m => m.Date).ToList();
                    // Appointments come from the query above: this customer's, dated today or
                    // later, with times truncated so an appointment earlier today still counts.
                    if (MyAppointments.Any())
                    {
                        foreach (Appointment myAppointment in MyAppointments)
                        {
                            News notification = new News();
                            // Only "Accepted" and "Rejected" summaries produce a notice; any other
                            // summary adds nothing to the list.
                            if (myAppointment.Summary == "Accepted")
                            {
                                //Success NEWS
                                notification.Id = 1;
                                // The notice is built in memory for display only and is never
                                // added to the database context.
                                notification.Subject = "You Appointment has been scheduled at "+ myAppointment.Time +" on " + myAppointment.Date.ToLongDateString() + " with " + myAppointment.User1.Name + ".";
                                notification.Details = myAppointment.Details;
                                notification.For = "Specific";
                                notification.Date = myAppointment.Date;
                                notification.FromId = myAppointment.Nid;
                                AppointmentNews.Add(notification);
                            }
                            else if (myAppointment.Summary == "Rejected")
                            {
                                //Denied News
                                notification.Id = 1;
                                notification.Subject = "You Appointment has been denied by: " + myAppointment.User1.Name + ".";
                                notification.Details = myAppointment.Details;
                                notification.For = "Specific";
                                notification.Date = myAppointment.Date;
                                notification.FromId = myAppointment.Nid;
                                AppointmentNews.Add(notification);
                            }
                        }
                    }
                }
                else
                {
                    // Non-premium customers see news for all, customers or regular members.
                    allNews = db.News.Where(m => m.For == "All" || m.For == "Customers" || m.For == "Regular").OrderByDescending(m => m.Date);

                    //Notifying for Appointment
                    List<Appointment> MyAppointments = db.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(DateTime.Now) && m.Cid == id)
                        .OrderBy(m => m.Date).ToList();
                    if (MyAppointments.Any())
                    {
                        foreach (Appointment myAppointment in MyAppointments)
                        {
                            if (myAppointment.Summary == "Accepted")
                            {
                                //Success NEWS
                                News notification = new News();
                                notification.Id = 1;
                                notification.Subject = "You Appointment has been scheduled at " + myAppointment.Time + " on " + myAppointment.Date.ToLongDateString() + " with " + myAppointment.User1.Name + ".";
                                notification.Details = myAppointment.Details;
                                notification.For = "Specific";
                                notification.Date = myAppointment.Date;
                                notification.FromId = myAppointment.Nid;
                                notification.User = myAppointment.User1;
                                AppointmentNews.Add(notification);
                            }
                            else if (myAppointment.Summary == "Rejected")
                            {
                                //Denied News
                                News notification = new News();
                                notification.Id = 1;
                                notification.Subject = "You Appointment has been denied by: " + myAppointment.User1.Name + ".";
                                notification.Details = myAppointment.Details;
                                notification.For = "Specific";
                                notification.Date = myAppointment.Date;
                                notification.FromId = myAppointment.Nid;
                                notification.User = myAppointment.User1;
                                AppointmentNews.Add(notification);
                            }
                        }
                    }
                }
                // Appointment notices stay at the front and the filtered news is appended after
                // them; with nothing in either, the view gets a null list and a count of zero.
                if (allNews.Any() || AppointmentNews.Any())
                {
                    AppointmentNews.AddRange(allNews);
                    ViewBag.AllNews = AppointmentNews;
                    ViewBag.NewsCount = AppointmentNews.Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }
                // A fresh context is used for the weight history and for saving the new entry.
                db = new FitnessTimeEntity();
                IOrderedQueryable<WeightProgress> weights = db.WeightProgresses.Where(m => m.Uid == id).OrderBy(m => m.Date);
                if (weights.Any())
                {
                    List<WeightProgress> allWeights = weights.ToList();
                    ViewBag.previousHistory = weights.ToList();
                    // The change is the oldest weight minus the newest, so a drop gives a positive
                    // number: entries of 80, 78 and 75 give 80 - 75 = 5.
                    ViewBag.Weight = allWeights[0].Weight - allWeights[allWeights.Count - 1].Weight;
                }
                else
                {
                    ViewBag.previousHistory = null;
                    // With no history, both values are null rather than an empty list or zero.
                    ViewBag.Weight = null;
                }
                // The owner comes from the session, not from the posted form, and the date is set
                // to the current server time.
                todaysWeight.Uid = Convert.ToInt32(Session["Id"]);
                todaysWeight.Id = 1;
                todaysWeight.Date = DateTime.Now;
                db.WeightProgresses.Add(todaysWeight);
                db.SaveChanges();
                ViewBag.Error = true;
                // The confirmation text goes through ModelState under the key "Error", with
                // ViewBag.Error set to true, even though the save succeeded.
                ModelState.AddModelError("Error", "Your Weight has been Updated...");
                return View();
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }
    }
}
