/*
 * Serves the user-area pages for carrier records and for registrations against them: a list page
 * with carriers, registrations and skills, a detail page with one carrier and its applicant count,
 * and a registration form with an optional resume upload. The GET form action issues a random
 * validation code, both as an HttpOnly cookie and in the ViewBag. The POST action checks that code
 * against the cookie, checks a honeypot field and, if enabled, reCAPTCHA. It then stores the
 * registration, saves the resume and emails the applicant and the admin from stored mail
 * templates. Status messages reach the next view through TempData across redirects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;//login
using LanleRia.Entities;// entities
using LanleRia.BLL;//businesss logic layr
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace LanleRia.Areas.User.Controllers
{
    public class CarriersController : Controller
    {
        List<Entities.CarrierRegistrations> lstCarrierRegistrations = new List<Entities.CarrierRegistrations>();
        /// <summary>
        /// Business-layer services are created with each controller instance and called directly by
        /// the actions; no action relies on another having run first.
        /// </summary>
        BLL.CarrierRegistrations _CarrierRegistrations = new BLL.CarrierRegistrations();
        BLL.Carriers _Carriers = new BLL.Carriers();
        BLL.MailTemplates _MailTemplates = new BLL.MailTemplates();
        BLL.AppInfo _appinfo = new BLL.AppInfo();
        BLL.Users _Users = new BLL.Users();
        BLL.PageDetails _PageDetails = new BLL.PageDetails();
        BLL.Skills _Skills = new BLL.Skills();
        LanleRia.Entities.Skills objSkills = new LanleRia.Entities.Skills();
        /// <summary>
        /// CarrierList fills this before putting it in the ViewBag; the other actions never read
        /// it.
        /// </summary>
        List<Entities.Skills> lstSkills = new List<Entities.Skills>();

        public ActionResult Index()
        {

            return View();
        }

        /// <summary>
        /// Loads the complete carrier, registration and skill lists without applying Categorie,
        /// Search, sort or paging. The paging, sort and search values go to the view exactly as
        /// received, except that SortOrder is lower-cased.
        /// </summary>
        public ActionResult CarrierList(string Categorie = "", string Search = "", string SortColumn = "UpdatedDate DESC", string SortOrder = "DESC", int PageNo = 1, int Items = 16)
        {

            string OrderBy = SortColumn != "" ? SortColumn + " " + SortOrder : "";
            int Total = 0;
            List<Entities.CarrierRegistrations> lstCarrierRegistrations = new List<Entities.CarrierRegistrations>();
            List<Entities.Carriers> lstCarriers = new List<Entities.Carriers>();


            int count = 0;

            int TotalCar = 0;
            try
            {
                // count is passed by ref to both GetCarriersList and GetSkillsList, so the skills
                // call starts with whatever value the carriers call left in it. If an earlier call
                // throws, the later ones are skipped.
                lstCarriers = _Carriers.GetCarriersList(ref count);
                lstCarrierRegistrations = _CarrierRegistrations.GetCarrierRegistrationsList(ref TotalCar);
                lstSkills = _Skills.GetSkillsList(ref count);
            }
            catch (Exception ex)
            {
                // On failure, any list that was not loaded keeps its empty initial value, so the
                // view still gets non-null lists along with this dismissible alert that shows the
                // exception text.
                TempData["message"] = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">" + ex.Message + "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button></ div>";


            }

            ViewBag.total = Total;

            ViewBag.pageno = PageNo;
            ViewBag.items = Items;
            ViewBag.lstCarrierRegistrations = lstCarrierRegistrations;
            ViewBag.lstCarriers = lstCarriers;
            ViewBag.lstSkills = lstSkills;

            ViewBag.sortcolumn = SortColumn;
            ViewBag.sortorder = SortOrder.ToLower();
            ViewBag.Search = Search;



            return View();
        }

        public ActionResult CarriersDetails(long id = 0, long mid = 0)
        {

            try
            {
                Entities.Carriers _objCarriers = new Entities.Carriers();
                int count = 0;
                // Both this call and the next write to the same count variable, so the -1 check
                // below sees the value left by GetCarrierRegistrationsCount, not by
                // GetCarriersById.
                _objCarriers = _Carriers.GetCarriersById(id, ref count);

                int TotalApplicant = _Carriers.GetCarrierRegistrationsCount(id, ref count);
                // A count of -1 or a null carrier counts as failure. In that case objCarriers and
                // TotalApplicants are not set, and the view gets only the error message.
                if (count != -1 && _objCarriers != null)
                {

                    ViewBag.objCarriers = _objCarriers;
                    ViewBag.TotalApplicants = TotalApplicant;
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed processing your request.";
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;

            }
            // Set on every path, including errors, so the view always gets the requested ids back.
            ViewBag.id = id;
            ViewBag.mid = mid;

            return View();
        }

        [HttpPost]
        public async Task<ActionResult> AddCarrierRegistrations(Entities.CarrierRegistrations objCarrierRegistrations, HttpPostedFileBase file1, string Honeypot = "", string recaptchaToken = "", string ValidationCode = "")
        {
            // The client address is stored on the registration before any validation runs.
            string UserHostAddress = System.Web.HttpContext.Current.Request.UserHostAddress;

            objCarrierRegistrations.IpAddress = UserHostAddress;

            int appInfoResult = 0;
            // The app info and carrier lookups run outside the try, so an exception from them is
            // not turned into a TempData message. The carrier found here supplies JobTitle for the
            // admin email.
            Entities.AppInfo objAppInfo = _appinfo.GetAppInfoDetails(ref appInfoResult);

            Entities.Carriers _objCarriers = new Entities.Carriers();
            int count = 0;
            _objCarriers = _Carriers.GetCarriersById(objCarrierRegistrations.CarrierId, ref count);

            try
            {
                var codeCookie = Request.Cookies["FormValidationCode"];
                // Rejects the post if the hidden honeypot field has any non-whitespace text, or if
                // the code posted with the form is not exactly the one the GET action stored in
                // the FormValidationCode cookie. A missing or empty cookie also fails.
                if (!string.IsNullOrWhiteSpace(Honeypot) || codeCookie == null || string.IsNullOrEmpty(codeCookie.Value) || codeCookie.Value != ValidationCode)
                {
                    TempData["message"] = "<div class=\"error1 closable\">Security validation failed.</div>";
                    // Redirects to the GET form without an id, so the form is shown again with
                    // CarrierId 0 and a freshly issued validation code.
                    return RedirectToAction("AddCarrierRegistrations", "Carriers");
                }

                string captchaResponse = Request["g-recaptcha-response"];
                // If either appSettings key is missing, ToString throws, and the catch below
                // reports the exception text.
                string SecretKey = ConfigurationManager.AppSettings["ReCaptcha.SecretKey"].ToString();
                WebClient webClient = new System.Net.WebClient();

                string RecaptchaValid = System.Configuration.ConfigurationManager.AppSettings["RecaptchaValid"].ToString();
                bool isValid = false;
                // "No" skips the check and "Yes" asks the reCAPTCHA verification service. Any
                // other setting value leaves isValid false, so every submission is rejected.
                if (RecaptchaValid == "No")
                {
                    isValid = true;
                }
                else if (RecaptchaValid == "Yes")
                {
                    var result = webClient.DownloadString(string.Format("https://www.google.com/recaptcha/api/siteverify?secret={0}&response={1}", SecretKey, captchaResponse));
                    var obj = JObject.Parse(result);
                    isValid = (bool)obj.SelectToken("success");
                }

                if (!isValid)
                {
                    TempData["message"] = "<div class=\"error1 closable\">Google reCAPTCHA validation failed. Please try again.</div>";
                    return RedirectToAction("AddCarrierRegistrations", "Carriers");
                }


                string resumeFileName = "";
                // Without a file, or with an empty one, resumeFileName stays empty and nothing is
                // saved later.
                if (file1 != null && file1.ContentLength > 0)
                {

                    //If cv file available

                    if (!new[] { ".pdf", ".doc", ".docx", ".odt", ".rtf", ".txt" }.Contains(Path.GetExtension(file1.FileName).ToLowerInvariant()))
                    {
                        TempData["message"] = "<div class=\"error1 closable\">Please attach the resume as a PDF, Word, OpenDocument, RTF or text file.</div>";
                        return RedirectToAction("AddCarrierRegistrations", "Carriers");
                    }
                    // The stored name is the encoded first name, a hyphen, a timestamp of day,
                    // month, year, 12-hour hour, minutes and seconds, and the original extension
                    // with its original case.
                    resumeFileName = BLL.Common.EncodeURL(objCarrierRegistrations.FirstName) + "-" + DateTime.Now.ToString("ddMMyyyyhhmmss") + Path.GetExtension(file1.FileName);

                }
                // ResumeURL is empty when no resume was uploaded.
                objCarrierRegistrations.ResumeURL = resumeFileName;
                if (objCarrierRegistrations.FirstName != "")
                {

                    long Ret = _CarrierRegistrations.FECarrierRegistrationInsert(objCarrierRegistrations);
                    // Only return codes 1 and 2 count as a stored registration. Any other value
                    // falls through to the failure message below without sending mail.
                    if (Ret == 1 || Ret == 2)
                    {
                        // A non-empty name is only set when file1 was present, so file1 is not
                        // null here.
                        if (resumeFileName != null && resumeFileName != "")
                        {
                            //save resume file
                            file1.SaveAs(System.Configuration.ConfigurationManager.AppSettings["uploadPath"] + "\\CarrierRegistrations\\" + resumeFileName);

                        }

                        TempData["messageType"] = "success";
                        TempData["message"] = "Record Inserted Successfully.";
                        int templateResult = 0;

                        //For User
                        Entities.MailTemplates objMailUser = _MailTemplates.GetMailTemplateById("User Carrier Registrations", 0, out templateResult);

                        if (objMailUser != null)
                        {
                            StringBuilder MailBodyUser = new StringBuilder();
                            MailBodyUser.Append(objMailUser.Description);
                            // StringBuilder.Replace swaps every occurrence of each placeholder.
                            // Only the name is HTML-encoded; the other values go into the body as
                            // they are.
                            MailBodyUser.Replace("[usersiteurl]", objAppInfo.BaseUrl);
                            MailBodyUser.Replace("[FBUrl]", objAppInfo.FacebookUrl);
                            MailBodyUser.Replace("[TWUrl]", objAppInfo.TwitterUrl);
                            MailBodyUser.Replace("[YUrl]", objAppInfo.YoutubeUrl);
                            MailBodyUser.Replace("[GUrl]", objAppInfo.GooglePlusUrl);
                            MailBodyUser.Replace("[TPhone]", objAppInfo.CompanyPhone);
                            MailBodyUser.Replace("[TEmail]", objAppInfo.CompanyEmail);
                            MailBodyUser.Replace("[SiteName]", objAppInfo.SiteName);
                            MailBodyUser.Replace("[UserName]", HttpUtility.HtmlEncode(objCarrierRegistrations.FirstName + " " + objCarrierRegistrations.LastName));
                            MailBodyUser.Replace("[Email]", objCarrierRegistrations.Email);
                            Common.SendMailBravo(objCarrierRegistrations.Email, objMailUser.Subject, MailBodyUser.ToString());

                        }
                        templateResult = 0;
                        //For Admin
                        Entities.MailTemplates objMailadmin = _MailTemplates.GetMailTemplateById("Career Registration for Admin", 0, out templateResult);
                        if (objMailadmin != null)
                        {

                            StringBuilder MailBodyadmin = new StringBuilder();
                            MailBodyadmin.Append(objMailadmin.Description);

                            MailBodyadmin.Replace("[usersiteurl]", objAppInfo.BaseUrl);
                            MailBodyadmin.Replace("[Name]", HttpUtility.HtmlEncode(Common.UppercaseFirst(objCarrierRegistrations.FirstName)));
                            MailBodyadmin.Replace("[Email]", objCarrierRegistrations.Email);
                            MailBodyadmin.Replace("[Phone]", objCarrierRegistrations.Phone);
                            MailBodyadmin.Replace("[linkedurl]", objCarrierRegistrations.linkedURL);
                            MailBodyadmin.Replace("[website]", objCarrierRegistrations.WebsiteURL);
                            // If the carrier lookup returned null, this line throws after the
                            // insert and the applicant email. The catch then shows the exception
                            // text instead of redirecting to ThankYou.
                            MailBodyadmin.Replace("[JobTitle]", _objCarriers.JobTitle);
                            MailBodyadmin.Replace("[FBUrl]", objAppInfo.FacebookUrl);
                            MailBodyadmin.Replace("[TWUrl]", objAppInfo.TwitterUrl);
                            MailBodyadmin.Replace("[YUrl]", objAppInfo.YoutubeUrl);
                            MailBodyadmin.Replace("[GUrl]", objAppInfo.GooglePlusUrl);
                            MailBodyadmin.Replace("[TPhone]", objAppInfo.CompanyPhone);
                            MailBodyadmin.Replace("[TEmail]", objAppInfo.CompanyEmail);
                            MailBodyadmin.Replace("[SiteName]", objAppInfo.SiteName);

                            Common.SendMailBravo(ConfigurationManager.AppSettings["adminemailid"], objMailadmin.Subject, MailBodyadmin.ToString());
                        }
                        // Reaching ThankYou is the only outcome that means the registration was
                        // stored.
                        return RedirectToAction("ThankYou", "Carriers");

                    }

                }



                // Reached when FirstName is empty or the insert returned a code other than 1 or 2.
                Entities.AppInfo objAppInfo1 = _appinfo.GetAppInfoDetails(ref appInfoResult);

                objCarrierRegistrations.CreatedBy = objCarrierRegistrations.FirstName;
                objCarrierRegistrations.UpdatedBy = HttpContext.User.Identity.Name.ToString();

                if (!string.IsNullOrEmpty(resumeFileName))
                {
                    string filePath = Path.Combine(ConfigurationManager.AppSettings["uploadPath"], "CarrierRegistrations", resumeFileName);
                    file1.SaveAs(filePath);
                }

                // Every path that reaches this line ends with the same failure message and a
                // redirect back to the form.
                TempData["message"] = "<div class=\"error1 closable\">Failed uploading Enquiry Details.</div>";
                return RedirectToAction("AddCarrierRegistrations", "Carriers");
            }
            catch (Exception Ex)
            {
                // Exceptions from the validation, insert, file save or mail steps end here, and
                // the raw exception message is placed inside the HTML message.
                TempData["message"] = "<div class=\"error1 closable\">" + Ex.Message + "</div>";
                return RedirectToAction("AddCarrierRegistrations", "Carriers");

            }



        }

        public ActionResult ThankYou()
        {
            return View();
        }

        [HttpGet]
        public ActionResult AddCarrierRegistrations(long id = 0)
        {
            #region "CSRF"
            // Format "N" gives 32 hex digits with no hyphens, and the first 16 become the code.
            // Each GET replaces the cookie, so only the most recently loaded form in a browser can
            // pass the POST check.
            string codeModel = Guid.NewGuid().ToString("N").Substring(0, 16);
            // HttpOnly keeps page scripts from reading the cookie. Secure is set only when the
            // current request came over HTTPS, so the cookie still works on plain HTTP.
            HttpCookie cookieModel = new HttpCookie("FormValidationCode", codeModel)
            {
                HttpOnly = true,
                Secure = Request.IsSecureConnection
            };
            Response.Cookies.Add(cookieModel);
            ViewBag.ValidationCode = codeModel;
            #endregion


            // Handed to the view. The POST reads the carrier through
            // objCarrierRegistrations.CarrierId rather than this parameter.
            ViewBag.CarrierId = id;

            return View();
        }

        /// <summary>
        /// NonAction keeps this public method from being reachable as a route. Each call writes one
        /// block of START marker, page name, error text and END marker, with a timestamp on both
        /// markers.
        /// </summary>
        [NonAction]
        public void logreport(string error = "", string pageName = "", string filepath = "")
        {
            if (System.IO.File.Exists(filepath))
            {
                using (StreamWriter sw = new StreamWriter(filepath, true))
                {
                    sw.WriteLine("-------------------START-------------" + DateTime.Now.ToString());
                    sw.WriteLine("Page :" + pageName);
                    sw.WriteLine(error); 
                    sw.WriteLine("-------------------END-------------" + DateTime.Now.ToString());

                }
            }
            else
            {
                // Runs only when the file does not exist, so CreateText starts a new file. An
                // empty or invalid path makes it throw.
                StreamWriter swnew = System.IO.File.CreateText(filepath);

                swnew.WriteLine("-------------------START-------------" + DateTime.Now.ToString());
                swnew.WriteLine("Page :" + pageName);
                swnew.WriteLine(error);
                swnew.WriteLine("-------------------END-------------" + DateTime.Now.ToString());
                swnew.Close();

            }
        }
    }
}
