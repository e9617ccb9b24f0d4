/*
 * Serves the gym administrator's pages and AJAX endpoints: a monthly finance dashboard, forms for
 * news, fees, expenses, equipment and staff, lists of members to review, and account status
 * changes. Each action except Logout first requires Session["Id"] to be set and
 * Session["Authority"] to equal "Admin". Without that, page actions redirect to Home/SignIn and
 * JSON actions answer "Please Login again...". Each action opens its own FitnessTimeEntity
 * context, changes tracked entities and persists them with a single SaveChanges. Income rows
 * written by Verify, VerifyFee and MemAccept carry the Name values that Index, ExploreStaff and
 * SearchPeople later filter on, and the fee row with key 1 prices all of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using FitnessTime.Models;

namespace FitnessTime.Controllers
{
    /// <summary>
    /// GET form actions set ViewBag.Error to false. POST form actions that finish set it to true
    /// and put their outcome text, whether success or refusal, into ModelState under the key
    /// "Error", so the returned view receives the message through ModelState.
    /// </summary>
    public class AdminController : Controller
    {
        // GET: Admin
        public ActionResult Index()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                // One context serves every dashboard query. Each query is materialised with ToList
                // before its Any check and Sum, so the totals are computed in memory over the
                // loaded rows.
                FitnessTimeEntity db = new FitnessTimeEntity();

                //Calculation of This Month's Incom
                List<Income> Incomes = (from m in db.Incomes
                                      where m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                      select m).ToList<Income>();
                // Each monthly filter compares both Month and Year against DateTime.Today, so rows
                // from the same month of an earlier year are excluded. A month with no matching
                // rows reports 0 instead of summing an empty list.
                if (Incomes.Any())
                {
                    ViewBag.Income = Incomes.Sum(m => m.Amount); //For Sure Any Way
                }
                else
                {
                    ViewBag.Income = 0;
                }

                //Calculation of This Month's Expenses
                List<Expense> Expenses = (from m in db.Expenses
                                       where m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                       select m).ToList<Expense>();
                // Expense is the month's total over every expense Type. The Staff, Bills and
                // Others figures below split the same month by Type.
                if (Expenses.Any())
                {
                    ViewBag.Expense = Expenses.Sum(m => m.Amount); //For Sure Any Way
                }
                else
                {
                    ViewBag.Expense = 0;
                }

                //Calculation of This Month's Monthly Income
                List<Income> MonthlyIncomes = (from m in db.Incomes
                                      where (m.Name == "Regular" || m.Name == "Premium Monthly") && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                      select m).ToList<Income>();
                // Monthly fee income is the rows VerifyFee writes: "Regular" for ordinary members
                // and "Premium Monthly" for premium ones. Admission and premium registration rows
                // are left out of this figure.
                if (MonthlyIncomes.Any())
                {
                    ViewBag.Monthly = MonthlyIncomes.Sum(m => m.Amount); //For Sure Any Way
                }
                else
                {
                    ViewBag.Monthly = 0;
                }

                //Calculation of This Month's Admission Income
                List<Income> AdmissionIncomes = (from m in db.Incomes
                                       where m.Name == "Admission" && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                       select m).ToList<Income>();
                // Admission income comes from the rows Verify adds when a new account is
                // activated. Each row is priced at the Admission fee in force at that moment, not
                // at the current fee.
                if (AdmissionIncomes.Any())
                {
                    ViewBag.Admissions = AdmissionIncomes.Sum(m => m.Amount);
                }
                else
                {
                    ViewBag.Admissions = 0;
                }

                //Calculation of This Month's Premium Income
                List<Income> PremiumIncomes = (from m in db.Incomes
                                      where m.Name == "Premium" && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                      select m).ToList<Income>();
                // Only rows named exactly "Premium" match, which are the one-off registration
                // charges MemAccept records. The comparison is exact, so "Premium Monthly" rows
                // are not counted here.
                if (PremiumIncomes.Any())
                {
                    ViewBag.Premium = PremiumIncomes.Sum(m => m.Amount);
                }
                else
                {
                    ViewBag.Premium = 0;
                }

                //Calculation of This Month's Staff Expense
                List<Expense> StaffExpenses = (from m in db.Expenses
                                       where m.Type == "Pay" && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                       select m).ToList<Expense>();
                // An expense whose Type is "Pay" counts as staff cost. AddExpenses stores whatever
                // Type the form posts, so the split depends on those exact strings.
                if (StaffExpenses.Any())
                {
                    ViewBag.Staff = StaffExpenses.Sum(m => m.Amount); //For Sure Any Way
                }
                else
                {
                    ViewBag.Staff = 0;
                }

                //Calculation of This Month's Bill Expense
                List<Expense> BillExpenses = (from m in db.Expenses
                                        where m.Type == "Bill" && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                        select m).ToList<Expense>();
                // Bills are expenses whose Type is exactly "Bill".
                if (BillExpenses.Any())
                {
                    ViewBag.Bills = BillExpenses.Sum(m => m.Amount); //For Sure Any Way
                }
                else
                {
                    ViewBag.Bills = 0;
                }

                //Calculation of This Month's Other Expense
                List<Expense> OtherExpenses = (from m in db.Expenses
                                        where m.Type != "Pay" && m.Type != "Bill" && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year
                                        select m).ToList<Expense>();
                // Others collects every expense of this month whose Type is neither "Pay" nor
                // "Bill".
                if (OtherExpenses.Any())
                {
                    ViewBag.Others = OtherExpenses.Sum(m => m.Amount);
                }
                else
                {
                    ViewBag.Others = 0;
                }
                
                // Profit subtracts the two dynamic ViewBag totals assigned above, so it must come
                // after them. For example, income 50000 and expenses 32000 give 18000, and a month
                // with no rows gives 0 - 0 = 0.
                ViewBag.Profit = ViewBag.Income - ViewBag.Expense;

                //Calculation of Month's Overall Income
                List<IncomeHistory> IncH = (from m in db.Incomes.OrderBy(m=>m.Date)
                                            group m by new { m.Date.Year, m.Date.Month } into m
                                            select new IncomeHistory()
                                            {
                                                // Grouping by year and month yields one entry per
                                                // calendar month that has at least one income row; a
                                                // month with no income gets no entry rather than a
                                                // zero. forMonth takes a date from the group only to
                                                // label that month, and income sums all of the
                                                // month's amounts.
                                                forMonth = m.Select(y => y.Date).FirstOrDefault(),
                                                income = m.Sum(x=>x.Amount)
                                            }
                                                ).ToList();
                // Unlike the figures above, this history covers every month on record, not only
                // the current one.
                ViewBag.IncomeHistory = IncH;


                //Calculation of Month's Overall Expense
                List<ExpenseHistory> ExpH = (from m in db.Expenses.OrderBy(m => m.Date)
                                            group m by new { m.Date.Year, m.Date.Month } into m
                                            select new ExpenseHistory()
                                            {
                                                // This is built the same way as the income history.
                                                // The two lists can therefore differ in length when
                                                // a month has income but no expense, or expense but
                                                // no income.
                                                forMonth = m.Select(y => y.Date).FirstOrDefault(),
                                                expense = m.Sum(x => x.Amount)
                                            }
                                                ).ToList();
                ViewBag.ExpenseHistory = ExpH;

                // Newest purchase comes first. EquipMe stamps PurchaseDate with DateTime.Now, so
                // the most recently added item heads the list.
                List<Equipment> e = (from m in db.Equipments.OrderByDescending(m => m.PurchaseDate) select m).ToList<Equipment>();
                if (e.Any())
                {
                    ViewBag.Equipment = e;
                }
                else
                {
                    // With no equipment the view gets null rather than an empty list.
                    ViewBag.Equipment = null;
                }
                
                return View();
            }
            else
            {
                // A missing session or a non-admin authority sends the browser to the sign-in
                // page.
                return RedirectToAction("SignIn", "Home");
            }
        }


        //////////////////////////////// CREATE NEWS SECTION

        [HttpGet]
        public ActionResult CreateNews()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                // Starting with ViewBag.Error false gives the form no outcome message on first
                // display.
                ViewBag.Error = false;
                return View();
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }
        [HttpPost]
        public ActionResult CreateNews(News NewsToPost)
        {
            // Validation is checked before the session. An invalid post is therefore redisplayed
            // with its values even when no admin is signed in, and the session is checked only for
            // valid input.
            if (ModelState.IsValid)
            {
                if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
                {
                    FitnessTimeEntity fitdb = new FitnessTimeEntity();
                    // Date and FromId are filled on the server: the timestamp is the moment of
                    // posting and the author is the signed-in admin's session Id, whatever the
                    // form sent.
                    NewsToPost.Date = DateTime.Now;
                    NewsToPost.Id = 1;
                    NewsToPost.FromId = Convert.ToInt32(Session["Id"]);
                    fitdb.News.Add(NewsToPost);
                    fitdb.SaveChanges();
                    ViewBag.Error = true;
                    ModelState.AddModelError("Error", "News Sent...");
                    // After saving, the view is returned without a model, carrying only the "News
                    // Sent..." message.
                    return View();
                }
                else
                {
                    return RedirectToAction("SignIn", "Home");
                }
            }
            else
            {
                return View(NewsToPost);
            }
        }

        //////////////////////////////// UPDATE FEE

        [HttpGet]
        public ActionResult UpdateFee()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                ViewBag.Error = false;
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                // The fee schedule is a single row found by key 1. Verify, MemAccept, ExploreStaff
                // and SearchPeople read that same row, so its values drive admission charges,
                // premium charges and amounts due.
                Fee FeeToUpdate = fitdb.Fees.Find(1);
                return View(FeeToUpdate);
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }
        [HttpPost]
        public ActionResult UpdateFee(Fee feeToUpdate)
        {
            // Unlike CreateNews, this post does not consult ModelState before writing.
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                // The posted values are copied onto the tracked row instead of attaching the
                // posted object, so exactly these seven fields change. Income rows already
                // recorded keep the amounts that applied when they were added.
                Fee FeeToUpdate = fitdb.Fees.Find(1);
                FeeToUpdate.Aerobics = feeToUpdate.Aerobics;
                FeeToUpdate.Admission = feeToUpdate.Admission;
                FeeToUpdate.Yoga = feeToUpdate.Yoga;
                FeeToUpdate.Physical = feeToUpdate.Physical;
                FeeToUpdate.Cardio = feeToUpdate.Cardio;
                FeeToUpdate.PremiumMonthly = feeToUpdate.PremiumMonthly;
                FeeToUpdate.PremiumRegistration = feeToUpdate.PremiumRegistration;
                fitdb.SaveChanges();
                ViewBag.Error = true;
                ModelState.AddModelError("Error", "Fees Updated...");
                // The updated row is returned so the form shows the saved values with the "Fees
                // Updated..." message.
                return View(FeeToUpdate);
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }


        //////////////////////////////// PROFILE SETTINGS

        [HttpGet]
        public ActionResult ProfileSettings()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                ViewBag.Error = false;
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                // The profile shown is always the signed-in admin's own row, looked up by the
                // session Id.
                int AdminId = Convert.ToInt32(Session["Id"]);
                User u = fitdb.Users.Find(AdminId);
                return View(u);
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }


        //////////////////////////////// ADD EXPENSES SECTION

        [HttpGet]
        public ActionResult AddExpenses()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                // The expense form starts without an outcome message.
                ViewBag.Error = false;
                return View();
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }
        [HttpPost]
        public ActionResult AddExpenses(Expense NewExpense)
        {
            // The expense is saved without a ModelState check.
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                NewExpense.Id = 1;
                // Date is set to now, so the expense falls in the current month's dashboard
                // figures. Its Type comes from the form and decides whether Index counts it as
                // staff, bills or other.
                NewExpense.Date = DateTime.Now;
                fitdb.Expenses.Add(NewExpense);
                fitdb.SaveChanges();
                ViewBag.Error = true;
                ModelState.AddModelError("Error", "Expense Added...");
                return View();
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }


        //////////////////////////// PROFILE SETTINGS SECTION
        //PROFILE SETTINGS

        [HttpPost]
        public ActionResult ProfileSettings(User UserToUpdate)
        {
            // The session is checked before validation here, the opposite order from CreateNews.
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                if (ModelState.IsValid)
                {
                    FitnessTimeEntity fitdb = new FitnessTimeEntity();
                    // Id is taken from the session and overwrites any posted value, so this action
                    // can only change the signed-in admin's own row.
                    UserToUpdate.Id = Convert.ToInt32(Session["Id"]);
                    // SingleOrDefault returns null when no user has the email and throws if more
                    // than one already does.
                    User UserIsAny = (from User in fitdb.Users where User.Email == UserToUpdate.Email select User).SingleOrDefault();
                    // If the email belongs to this same user, or to nobody, the update goes ahead.
                    // If it belongs to a different user, the change is refused and the posted
                    // values are shown again.
                    if (UserIsAny != null)
                    {
                        if(UserIsAny.Id == UserToUpdate.Id)
                        {
                            User u = fitdb.Users.Find(UserToUpdate.Id);
                            u.Name = UserToUpdate.Name;
                            u.Email = UserToUpdate.Email;
                            u.PhoneNumber = UserToUpdate.PhoneNumber;
                            u.Address = UserToUpdate.Address;
                            u.DateOfJoining = UserToUpdate.DateOfJoining;
                            // Authority, Status, Password and Type are copied from the form as
                            // well. The form therefore has to post the current values for them to
                            // stay unchanged.
                            u.Authority = UserToUpdate.Authority;
                            u.Status = UserToUpdate.Status;
                            u.Password = UserToUpdate.Password;
                            u.Type = UserToUpdate.Type;
                            u.Gender = UserToUpdate.Gender;
                            // The session name is refreshed so later requests in this session show
                            // the new name.
                            Session["Name"] = UserToUpdate.Name;
                            // Checking for new picture
                            HttpPostedFileBase file = Request.Files[0];
                            // Only the first posted file is read. ContentLength above zero means
                            // data was sent, and ProfilePicture.IsImage must also accept it;
                            // otherwise the stored Picture is kept.
                            if (file.ContentLength > 0 && ProfilePicture.IsImage(file))
                            {
                                string extension = Path.GetExtension(file.FileName);
                                // The name is a ten-digit minute timestamp from "yyMMddHHmm", an
                                // underscore, a 36-character hyphenated GUID and the upload's own
                                // extension, for example the digits, "_", the GUID, ".png". The
                                // GUID keeps two uploads in the same minute apart.
                                string serverFile = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + extension;
                                string path = Server.MapPath("~/images/Profile/");
                                // The file goes under ~/images/Profile/, and only the bare file
                                // name is stored in u.Picture and in the session.
                                file.SaveAs(path + serverFile);
                                u.Picture = serverFile;
                                Session["Picture"] = u.Picture;
                            }
                            // One SaveChanges persists the field changes and the new picture name
                            // together.
                            fitdb.SaveChanges();

                            ViewBag.Error = true;
                            ModelState.AddModelError("Error", "Your changes have been saved.");
                            return View();
                        }
                        else
                        {
                            // The refusal returns the posted model so the user's edits stay in the
                            // form.
                            ViewBag.Error = true;
                            ModelState.AddModelError("Error", "This Email Address is already in use.");
                            return View(UserToUpdate);
                        }
                    }
                    else
                    {
                        // No user holds the new email, so this branch applies the same update as
                        // the one above to the signed-in admin's row.
                        User u = fitdb.Users.Find(UserToUpdate.Id);
                        u.Name = UserToUpdate.Name;
                        u.Email = UserToUpdate.Email;
                        u.PhoneNumber = UserToUpdate.PhoneNumber;
                        u.Address = UserToUpdate.Address;
                        u.DateOfJoining = UserToUpdate.DateOfJoining;
                        u.Authority = UserToUpdate.Authority;
                        u.Status = UserToUpdate.Status;
                        u.Password = UserToUpdate.Password;
                        u.Type = UserToUpdate.Type;
                        u.Gender = UserToUpdate.Gender;
                        Session["Name"] = UserToUpdate.Name;
                        // Checking for new picture
                        HttpPostedFileBase file = Request.Files[0];
                        // The picture handling here repeats the branch above: no usable image
                        // leaves the current picture in place.
                        if (file.ContentLength > 0 && ProfilePicture.IsImage(file))
                        {
                            string extension = Path.GetExtension(file.FileName);
                            string serverFile = DateTime.Now.ToString("yyMMddHHmm") + "_" + Guid.NewGuid().ToString("D") + extension;
                            string path = Server.MapPath("~/images/Profile/");
                            file.SaveAs(path + serverFile);
                            u.Picture = serverFile;
                            Session["Picture"] = u.Picture;
                        }
                        fitdb.SaveChanges();

                        ViewBag.Error = true;
                        ModelState.AddModelError("Error", "Your changes have been saved.");
                        return View();
                    }
                }
                else
                {
                    // Invalid input is redisplayed with the posted values and nothing is read from
                    // or written to the database.
                    return View(UserToUpdate);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }

        //CHANGE PASSWORD

        [HttpPost]
        public JsonResult ChangePass(string o, string n, string c)
        {
            // JSON endpoints return message strings instead of redirecting, so the calling page
            // has to show the text.
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                int id = Convert.ToInt32(Session["Id"]);
                User u = fitdb.Users.Find(id);
                // o is compared with the stored password first. Only when it matches is n compared
                // with c, and only then is Password replaced. Each returned string names the step
                // that stopped the change.
                if (u.Password == o)
                {
                    if (n == c)
                    {
                        u.Password = n;
                        fitdb.SaveChanges();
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
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
        }



        //EQUIPMENT METHOD

        [HttpPost]
        public JsonResult EquipMe(string a, string b, string d)
        {
            // a, b and d arrive as strings and are stored as the new equipment's Name, Details and
            // Price.
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity fitdb = new FitnessTimeEntity();
                Equipment Eq = new Equipment();
                Eq.Id = 0;
                Eq.Name = a;
                Eq.Details = b;
                Eq.PurchaseDate = DateTime.Now;
                // Convert.ToInt32 turns a null d into 0 and throws FormatException on non-numeric
                // text. That happens before Add, so nothing is saved in that case.
                Eq.Price = Convert.ToInt32(d);
                fitdb.Equipments.Add(Eq);
                fitdb.SaveChanges();
                return Json("Successfully Added...", JsonRequestBehavior.AllowGet);
            }
            else
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
        }

        //CREATE STAFF ACCOUNT

        [HttpGet]
        public ActionResult AddStaff()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                // The staff form starts without an outcome message.
                ViewBag.Error = false;
                return View();
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }
        [HttpPost]
        public ActionResult AddStaff(User NewUser)
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                if (ModelState.IsValid)
                {
                    FitnessTimeEntity fitdb = new FitnessTimeEntity();
                    // A new account is allowed only when no existing user has the same email.
                    // SingleOrDefault throws if duplicates already exist.
                    User UserIsAny = (from User in fitdb.Users where User.Email == NewUser.Email select User).SingleOrDefault();
                    if (UserIsAny == null)
                    {
                        NewUser.Id = 1;
                        // The server fills the joining date with now, Address with "UNKNOWN",
                        // Status with "Active" and Picture with "Default.png". An Active account
                        // never appears in CustomerRequests, and it shows in ExploreStaff when its
                        // posted Authority is neither "Admin" nor "Customer".
                        NewUser.DateOfJoining = DateTime.Now;
                        NewUser.Address = "UNKNOWN";
                        NewUser.Status = "Active";
                        NewUser.Picture = "Default.png";
                        fitdb.Users.Add(NewUser);
                        fitdb.SaveChanges();
                        ViewBag.Error = true;
                        ModelState.AddModelError("Error", "Added Successfully...");
                        return View();
                    }
                    else
                    {
                        // A taken email returns the posted values with the refusal message.
                        ViewBag.Error = true;
                        ModelState.AddModelError("Error", "This Email is already in use...");
                        return View(NewUser);
                    }
                }
                else
                {
                    return View(NewUser);
                }

            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }


        [HttpGet]
        public ActionResult CustomerRequests()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity db = new FitnessTimeEntity();
                // Customers whose Type is "Requested" are pending premium requests, which
                // MemAccept or Reject then answer. They reach the view through ViewBag, or null
                // when there are none.
                List<User> MembershipUsers = (from o in db.Users where o.Authority == "Customer" && o.Type == "Requested" select o).ToList<User>();
                if (MembershipUsers.Any())
                {
                    ViewBag.MembershipUsers = MembershipUsers; //For Sure Any Way
                }
                else
                {
                    ViewBag.MembershipUsers = null;
                }
                // The variable is reused for a second list: customers with Status "New" who wait
                // for Verify. This list becomes the view's model, or null when empty.
                MembershipUsers = (from o in db.Users where o.Authority == "Customer" && o.Status == "New" select o).ToList<User>();
                if (MembershipUsers.Any())
                {
                    return View(MembershipUsers);
                }
                else
                {
                    MembershipUsers = null;
                    return View(MembershipUsers);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }

        //EXPLORE STAFF SECTION

        [HttpGet]
        public ActionResult ExploreStaff()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity db = new FitnessTimeEntity();
                // Staff here means every user who is not "New" and whose Authority is neither
                // "Admin" nor "Customer". Blocked accounts are included.
                List<User> MembershipUsers = (from o in db.Users where o.Status != "New" && o.Authority != "Admin" && o.Authority != "Customer" select o).ToList<User>();
                List<FinanceUser> Staff = new List<FinanceUser>();
                foreach(User newStaff in MembershipUsers)
                {
                    // Each user is copied into a FinanceUser so the list can also carry the amount
                    // due this month.
                    FinanceUser NewUser = new FinanceUser();
                    NewUser.Id = newStaff.Id;
                    NewUser.Name = newStaff.Name;
                    NewUser.Email = newStaff.Email;
                    NewUser.Password = newStaff.Password;
                    NewUser.Address = newStaff.Address;
                    NewUser.PhoneNumber = newStaff.PhoneNumber;
                    NewUser.Gender = newStaff.Gender;
                    NewUser.DateOfJoining = newStaff.DateOfJoining;
                    NewUser.Authority = newStaff.Authority;
                    NewUser.Type = newStaff.Type;
                    NewUser.Status = newStaff.Status;
                    NewUser.Picture = newStaff.Picture;
                    NewUser.Amount = 0;

                    //Checking if user paid this month's fee or not
                    Fee fee = db.Fees.Find(1);
                    // A user counts as paid when any income row of theirs this month is named
                    // neither "Admission" nor "Premium", which covers the "Regular" and "Premium
                    // Monthly" rows VerifyFee writes. A paid user owes 0.
                    if (db.Incomes.Where(m => m.Uid == NewUser.Id && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year && m.Name != "Admission" && m.Name != "Premium").Any())
                    {
                        NewUser.Amount = 0;
                    }
                    else if (NewUser.Type == "Premium")
                    {
                        // An unpaid premium user owes the flat PremiumMonthly fee, whatever
                        // activities they belong to.
                        NewUser.Amount = fee.PremiumMonthly;
                    }
                    else
                    {
                        // Any other unpaid user owes the fee of each activity table holding at
                        // least one row with their Uid. For example, rows in Aerobics and Cardio
                        // with fees 1500 and 2000 give 3500, and a user in no activity owes 0.
                        if (db.Aerobics.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Aerobics;
                        }
                        if (db.Yogas.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Yoga;
                        }
                        if (db.Physicals.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Physical;
                        }
                        if (db.Cardios.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Cardio;
                        }
                    }

                    Staff.Add(NewUser);
                }
                // With no matching users the view receives null rather than an empty list.
                if (Staff.Any())
                {
                    return View(Staff);
                }
                else
                {
                    Staff = null;
                    return View(Staff);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }


        //SEARCH PEOPLE SECTION

        [HttpGet]
        public ActionResult SearchPeople()
        {
            if (Session["Id"] != null && Session["Authority"].Equals("Admin") == true)
            {
                FitnessTimeEntity db = new FitnessTimeEntity();
                // This applies the ExploreStaff calculation to customers instead: every customer
                // whose Status is not "New", blocked ones included.
                List<User> MembershipUsers = (from o in db.Users where o.Status != "New" && o.Authority == "Customer" select o).ToList<User>();
                List<FinanceUser> Staff = new List<FinanceUser>();
                foreach (User newStaff in MembershipUsers)
                {
                    FinanceUser NewUser = new FinanceUser();
                    NewUser.Id = newStaff.Id;
                    NewUser.Name = newStaff.Name;
                    NewUser.Email = newStaff.Email;
                    NewUser.Password = newStaff.Password;
                    NewUser.Address = newStaff.Address;
                    NewUser.PhoneNumber = newStaff.PhoneNumber;
                    NewUser.Gender = newStaff.Gender;
                    NewUser.DateOfJoining = newStaff.DateOfJoining;
                    NewUser.Authority = newStaff.Authority;
                    NewUser.Type = newStaff.Type;
                    NewUser.Status = newStaff.Status;
                    NewUser.Picture = newStaff.Picture;
                    NewUser.Amount = 0;

                    //Checking if user paid this month's fee or not
                    Fee fee = db.Fees.Find(1);
                    // The same paid rule applies. Once VerifyFee records a fee this month, the
                    // customer shows 0 until the month changes.
                    if (db.Incomes.Where(m => m.Uid == NewUser.Id && m.Date.Month == DateTime.Today.Month && m.Date.Year == DateTime.Today.Year && m.Name != "Admission" && m.Name != "Premium").Any())
                    {
                        NewUser.Amount = 0;
                    }
                    else if (NewUser.Type == "Premium")
                    {
                        NewUser.Amount = fee.PremiumMonthly;
                    }
                    else
                    {
                        if (db.Aerobics.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Aerobics;
                        }
                        if (db.Yogas.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Yoga;
                        }
                        if (db.Physicals.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Physical;
                        }
                        if (db.Cardios.Where(m => m.Uid == NewUser.Id).Any())
                        {
                            NewUser.Amount = NewUser.Amount + fee.Cardio;
                        }
                    }

                    Staff.Add(NewUser);
                }
                // An empty result is passed to the view as null.
                if (Staff.Any())
                {
                    return View(Staff);
                }
                else
                {
                    Staff = null;
                    return View(Staff);
                }
            }
            else
            {
                return RedirectToAction("SignIn", "Home");
            }
        }

        //Verification About new User

        [HttpPost]
        public JsonResult Verify()
        {
            // This guard is the inverse of the one used above, with an early return.
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            // The user key comes from the request's "Id" value and is parsed with Convert.ToInt32.
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            Fee f = db.Fees.Find(1);
            // Activation and the admission charge are saved by one SaveChanges, so both persist or
            // neither does. With an Admission fee of 2000, verifying records an "Admission" income
            // of 2000 dated now, and Index counts it under Admissions this month.
            u.Status = "Active";
            Income i = new Income();
            i.Id = 1;
            i.Name = "Admission";
            i.Amount = f.Admission;
            i.Date = DateTime.Now;
            i.Uid = Convert.ToInt32(id);
            db.Incomes.Add(i);
            db.SaveChanges();
            // Every status-changing JSON action returns this same fixed string on success.
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }



        //Verification FeeChange User

        [HttpPost]
        public JsonResult VerifyFee(string id, string am)
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            int intId = Convert.ToInt32(id);
            // am is the amount the caller sends. It is not looked up from Fees, so the recorded
            // payment can differ from the due amount shown in the lists.
            int intAm = Convert.ToInt32(am);
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(intId);
            Income i = new Income();
            i.Id = 1;
            // The row's Name follows the user's current Type. Index adds both names to the Monthly
            // figure, and the paid rule in ExploreStaff and SearchPeople matches them.
            if (u.Type == "Premium")
            {
                i.Name = "Premium Monthly";
            }
            else
            {
                i.Name = "Regular";
            }
            i.Amount = intAm;
            i.Date = DateTime.Now;
            i.Uid = intId;
            db.Incomes.Add(i);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }




        //Accept membership for premium

        [HttpPost]
        public JsonResult MemAccept()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            Fee f = db.Fees.Find(1);
            // Accepting switches Type to "Premium" and charges PremiumRegistration as a "Premium"
            // income. From then on an unpaid month shows PremiumMonthly as due.
            u.Type = "Premium";
            Income i = new Income();
            i.Id = 1;
            i.Name = "Premium";
            i.Amount = f.PremiumRegistration;
            i.Date = DateTime.Now;
            i.Uid = Convert.ToInt32(id);
            db.Incomes.Add(i);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        //Reject membership for premium

        [HttpPost]
        public JsonResult Reject()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            // Rejecting sets Type back to "Regular", which takes the user out of the "Requested"
            // list. No income is recorded.
            u.Type = "Regular";
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        //Block Account



        [HttpPost]
        public JsonResult Block()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            // A blocked user keeps a Status other than "New", so they still appear in ExploreStaff
            // or SearchPeople.
            u.Status = "Block";
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        //Notify to pay dues Account



        [HttpPost]
        public JsonResult Notify()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            FitnessTimeEntity db = new FitnessTimeEntity();
            // One News row addressed to "Customers" is written, not one per user. It is signed
            // with the admin's session Id.
            News n = new News();
            n.FromId = Convert.ToInt32(Session["Id"]);
            n.Id = 1;
            n.Subject = "Please pay your Dues Soon...";
            n.Details = "This is to remind you to pay your pending dues to avoid from any inconvenience including Account Blockage... You are requested to cooperate with managing authorities to keep the environment happy :)";
            n.For = "Customers";
            n.Date = DateTime.Now;
            db.News.Add(n);
            db.SaveChanges();
            return Json("Notifcation to pay dues has been sent to all customers...", JsonRequestBehavior.AllowGet);
        }

        //Unblock Account



        [HttpPost]
        public JsonResult Unblock()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            // Unblocking restores Status to "Active", the same value Verify sets.
            u.Status = "Active";
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }

        //Delete Account



        [HttpPost]
        public JsonResult Delete()
        {
            if (Session["Id"] == null || Session["Authority"].Equals("Admin") == false)
            {
                return Json("Please Login again...", JsonRequestBehavior.AllowGet);
            }
            string id = Request["Id"];
            FitnessTimeEntity db = new FitnessTimeEntity();
            User u = db.Users.Find(Convert.ToInt32(id));
            // The user row is removed outright rather than marked through Status.
            db.Users.Remove(u);
            db.SaveChanges();
            return Json("Kam ho gya", JsonRequestBehavior.AllowGet);
        }


        //Logout method

        public ActionResult Logout()
        {
            // Logout has no admin check. It clears each session key, including Id and Authority,
            // so every guarded action redirects or answers "Please Login again..." afterwards.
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
