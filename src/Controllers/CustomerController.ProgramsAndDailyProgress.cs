using FitnessTime.Models;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Net.Mail;

namespace FitnessTime.Controllers
{
    public partial class CustomerController : Controller
    {
       
        [HttpPost]
        public JsonResult LeaveY()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity sf = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);
            Yoga y = sf.Yogas.SingleOrDefault(m => m.Uid == uid);
            if (y != null)
            {
                sf.Yogas.Remove(y);
                sf.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult JoinP()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity sf = new FitnessTimeEntity();
            Physical p = new Physical();
            p.Id = 1;
            p.JoiningDate = DateTime.Now;
            p.Uid = Convert.ToInt32(Session["Id"]);
            sf.Physicals.Add(p);
            sf.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult LeaveP()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity sf = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);
            Physical p = sf.Physicals.SingleOrDefault(m => m.Uid == uid);
            if (p != null)
            {
                sf.Physicals.Remove(p);
                sf.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult JoinC()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity sf = new FitnessTimeEntity();
            Cardio c = new Cardio();
            c.Id = 1;
            c.JoiningDate = DateTime.Now;
            c.Uid = Convert.ToInt32(Session["Id"]);
            sf.Cardios.Add(c);
            sf.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        [HttpPost]
        public JsonResult LeaveC()
        {
            if (Session["Id"] == null || !Session["Authority"].Equals("Customer") || !Session["Status"].Equals("Active"))
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity sf = new FitnessTimeEntity();
            int uid = Convert.ToInt32(Session["Id"]);         
            Cardio c = sf.Cardios.SingleOrDefault(m => m.Uid == uid);
            if (c != null)
            {
                sf.Cardios.Remove(c);
                sf.SaveChanges();
            }
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }


        [HttpGet]
        public ActionResult DailyProgress()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Customer") && Session["Status"].Equals("Active"))
            {
                int mId = Convert.ToInt32(Session["Id"]);
                List<FitnessTime.Models.News> alN = new List<FitnessTime.Models.News>();
                FitnessTimeEntity e = new FitnessTimeEntity();
                //Getting News
                var News = e.News.OrderByDescending(m => m.Date);
                if (Session["Type"].Equals("Premium"))
                {
                    News = e.News.Where(m => m.For == ("All") || m.For == ("Customers") || m.For == ("Premium")).OrderByDescending(m => m.Date);
                    List<Appointment> anot = e.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(System.DateTime.Now) && m.Cid == (mId)).OrderByDescending(m => m.Date).ToList();
                    if (anot.Any())
                    {
                        foreach (var item in anot)
                        {
                            FitnessTime.Models.News obj = new FitnessTime.Models.News();
                            if (item.Summary == "Accepted")
                            {
                                obj.Id = 1;
                                obj.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                obj.Details = item.Details;
                                obj.For = "Specific";
                                obj.Date = item.Date;
                                obj.FromId = item.Nid;
                                alN.Add(obj);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                obj.Id = 1;
                                obj.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                obj.Details = item.Details;
                                obj.For = "Specific";
                                obj.Date = item.Date;
                                obj.FromId = item.Nid;

                                alN.Add(obj);
                            }
                        }
                    }
                }
                else
                {
                    News = e.News.Where(m => m.For == ("All") || m.For == ("Customers") || m.For == ("Regular")).OrderByDescending(m => m.Date);
                    List<Appointment> anot = e.Appointments.Where(m => DbFunctions.TruncateTime(m.Date) >= DbFunctions.TruncateTime(System.DateTime.Now) && m.Cid == (mId)).OrderBy(m => m.Date).ToList();
                    if (anot.Any())
                    {
                        foreach (var item in anot)
                        {
                            FitnessTime.Models.News obj = new FitnessTime.Models.News();
                            if (item.Summary == "Accepted")
                            {
                                obj.Id = 1;
                                obj.Subject = "You Appointment has been scheduled at " + item.Time + " on " + item.Date.ToLongDateString() + " with " + item.User1.Name + ".";
                                obj.Details = item.Details;
                                obj.For = "Specific";
                                obj.Date = item.Date;
                                obj.FromId = item.Nid;
                                obj.User = item.User1;
                                alN.Add(obj);
                            }
                            else if (item.Summary == "Rejected")
                            {
                                obj.Id = 1;
                                obj.Subject = "You Appointment has been denied by: " + item.User1.Name + ".";
                                obj.Details = item.Details;
                                obj.For = "Specific";
                                obj.Date = item.Date;
                                obj.FromId = item.Nid;
                                obj.User = item.User1;

                                alN.Add(obj);
                            }
                        }
                    }
                }
                if (News.Any() || alN.Any())
                {
                    alN.AddRange(News);
                    ViewBag.AllNews = alN;
                    ViewBag.NewsCount = (alN).Count;
                }
                else
                {
                    ViewBag.AllNews = null;
                    ViewBag.NewsCount = 0;
                }

                //Getting Progress
                int id = Convert.ToInt32(Session["Id"]);
                var History = new FitnessTimeEntity().WeightProgresses.Where(m => m.Uid == (id)).OrderBy(m => m.Date);
                if (History.Any())
                {
                    List<WeightProgress> list = History.ToList();
                    ViewBag.previousHistory = History.ToList();
                    ViewBag.Weight = list[0].Weight - list[list.Count - 1].Weight;
                }
                else
                {
                    ViewBag.previousHistory = null;
                    ViewBag.Weight = null;
                }
                ViewBag.Error = false;
                return View();
            }
            return RedirectToAction("SignIn", "Home");
        }

    }
}
