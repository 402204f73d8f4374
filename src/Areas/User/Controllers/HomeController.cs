/*
 * Serves the public user area's home page, thank-you page and contact form. Index makes one
 * business-layer call that fills many lists and page objects through ref parameters, then copies
 * them into ViewBag for the view. ContactUsNew creates a random code, stores it in an HttpOnly
 * cookie and also hands it to the view. The ContactUs post only accepts a submission whose posted
 * code matches that cookie, so the form must be loaded before it is posted. The post checks, in
 * order, the honeypot field, model state, reCAPTCHA and the cookie code before it saves the
 * enquiry and possibly sends a confirmation mail.
 */
using LanleRia.BLL;
using LanleRia.Entities;
using System;
using System.Web.Mvc;
using System.Text;
using System.Configuration;
using System.Web;
using System.Collections.Generic;
using System.Threading.Tasks;
using PageDetails = LanleRia.Entities.PageDetails;

namespace LanleRia.Areas.User.Controllers
{
    public class HomeController : Controller
    {
        #region Global Declarations
        /// <summary>
        /// These business-layer objects are fields of the controller, and MVC builds a new
        /// controller for each request, so they are never shared between requests.
        /// </summary>
        BLL.AppInfo _AppInfo = new BLL.AppInfo();
        BLL.Enquiries _Enquiries = new BLL.Enquiries();
        #endregion

        #region Home
        // GET: User/Home
        public ActionResult Index(string str = "", string type = "", string ttype = "", long ChapterId = 0,string cname="",string w="")
        {
            #region Variables

            // Every output starts as an empty object, so the view gets empty lists rather than
            // null when the loader adds nothing.
            List<MenuItems> list = new List<MenuItems>();
            List<MenuItems> list2 = new List<MenuItems>();
            List<MenuItems> list3 = new List<MenuItems>();
            List<MenuItems> list4 = new List<MenuItems>();
            List<MenuItems> FooterMenuItems = new List<MenuItems>();
            List<MenuItems> QuickLinkItems = new List<MenuItems>();
            Entities.AppInfo objAppInfo = new Entities.AppInfo();
            PageDetails objIntelligentWorldInnerPages = new PageDetails();
            PageDetails objRealWorldInnerPages = new PageDetails();
            PageDetails objRealApplicationsInnerPages = new PageDetails();
            PageDetails objCustomPatnersInnerPages = new PageDetails();
            int iResult1 = 0;
            #endregion

            #region Get List

            try
            {
                // A single call fills all eleven page values by reference; if it throws, the page
                // is not built and the user goes to the error page instead.
                _AppInfo.FEFinalGetListInitialLoad(ref objIntelligentWorldInnerPages
                    , ref objRealWorldInnerPages
                    , ref objRealApplicationsInnerPages
                    , ref list
                    , ref list2
                    , ref list3
                    , ref list4
                    , ref FooterMenuItems
                    , ref objAppInfo
                    , ref QuickLinkItems
                    , ref objCustomPatnersInnerPages
                    , ref iResult1
                    );
            }
            catch (Exception ex)
            {
                // TempData keeps the message through the redirect so the error page can show it
                // once.
                TempData["message"] = "<div class=\"error1 closable\">" + ex.Message + "</div>";
                return RedirectToAction("Error404", "Error");
            }
            #endregion

            ViewBag.objAppInfo = objAppInfo;

            ViewBag.lstMenuItems = list;
            ViewBag.lstMenuItems2 = list2;
            ViewBag.lstMenuItems3 = list3;
            ViewBag.lstMenuItems4 = list4;
            ViewBag.FooterMenuItems = FooterMenuItems;
            ViewBag.QuickLinkItems = QuickLinkItems;
            ViewBag.str = str;
            ViewBag.ChapterId = ChapterId;
            ViewBag.cname = cname;
            ViewBag.w = w;

            // The view reads these objects by their ViewBag key names, which differ from the local
            // variable names, so renaming a key means changing the view as well.
            ViewBag.objRealWorldInnerPages = objIntelligentWorldInnerPages;
            ViewBag.objRealTransformingInnerPages = objRealWorldInnerPages;
            ViewBag.objRealApplicationsInnerPages = objRealApplicationsInnerPages;
            ViewBag.objCustomPatnersInnerPages = objCustomPatnersInnerPages;

            // With no view name given, MVC renders the view named after the action, Index.
            return View();

            
        }
        /// <summary>
        /// All successful contact posts redirect here, and any success text arrives through
        /// TempData.
        /// </summary>
        public ActionResult Thankyou()
        {
            return View();
        }

        #endregion

        #region Contact

        public ActionResult ContactUsNew()
        {
            // A GUID in "N" format is 32 hex digits; the first 16 are kept, so the code is always
            // 16 hex characters.
            string validationCode = Guid.NewGuid().ToString("N").Substring(0, 16);
            // HttpOnly stops page script from reading the cookie; Secure is set only on HTTPS
            // requests, so the cookie is still sent over plain HTTP.
            HttpCookie cookie = new HttpCookie("FormValidationCode", validationCode)
            {
                HttpOnly = true,
                Secure = Request.IsSecureConnection 
            };
            Response.Cookies.Add(cookie);
            // The same code goes to the view so the form can post it back as ValidationCode, where
            // it is compared with this cookie.
            ViewBag.ValidationCode = validationCode;
            return View();
        }

        /// <summary>
        /// The post also needs a valid anti-forgery token from the rendered form.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<ActionResult> ContactUs(Entities.Enquiries objEnquiry, string Notifications = "", string recaptchaToken = "",string Honeypot="", string ValidationCode = "")
        {
            #region LogReport

            // Rejected submissions are logged by adding one LogReport to this list, which is
            // serialised to XML and stored through InsertLogReport.
            List<LogReport> list = new List<LogReport>();
            LogReport objLogReport = new LogReport();

            BLL.Users _Users = new BLL.Users();
            long result = 0;

            BLL.MailTemplates _MailTemplates = new BLL.MailTemplates();
            #endregion
            try
            {
                #region Honeypot Check

                // A real user leaves the hidden honeypot field empty, so any non-whitespace value
                // is logged as a bot and sent back to the form.
                if (!string.IsNullOrWhiteSpace(Honeypot))
                {
                    objLogReport.LogTitle = "ContactUs";
                    objLogReport.LogDescription = "Honeypot Bot activity detected - (" + objEnquiry.Name + " )";
                    list.Add(objLogReport);

                    if (list != null && list.Count != 0)
                    {
                        LogReport objLog = new LogReport();
                        objLog.XMLLogCounts = Common.CreateXMLForObject(list);
                        result = _Users.InsertLogReport(objLog);
                        objLog = null;
                    }

                    ModelState.AddModelError("", "Bot activity detected.");
                    return RedirectToAction("ContactUsNew", "Home");
                }
                #endregion
                #region reCaptcha V3 Validation

                var formModel = Request.Form;
                if (formModel["ClientValidationStatus"] == "true")
                {
                    ModelState.Clear();
                }
                // An invalid model is logged with the submitted name and sent back to the form
                // without any TempData message.
                if (!ModelState.IsValid)
                {
                    objLogReport.LogTitle = "ContactUs";
                    objLogReport.LogDescription = "Validate model state Failed - (" + objEnquiry.Name + ")";
                    list.Add(objLogReport);

                    if (list != null && list.Count != 0)
                    {
                        LogReport objLog = new LogReport();
                        objLog.XMLLogCounts = Common.CreateXMLForObject(list);
                        result = _Users.InsertLogReport(objLog);
                        objLog = null;
                    }

                    return RedirectToAction("ContactUsNew", "Home");
                }

                string SiteKey = ConfigurationManager.AppSettings["ReCaptcha.SiteKey"];
                string ShowCapcha = ConfigurationManager.AppSettings["ShowCapcha"];
                // The reCAPTCHA token comes from the standard g-recaptcha-response field and is
                // checked together with the request's host name.
                var response = Request["g-recaptcha-response"];
                var hostname = Request.Url.Host;
                bool isCaptchaValid = await Common.ValidateCaptchaAsync(response, hostname);


                // When the ShowCapcha setting is exactly "No", the captcha result is ignored and
                // the check always passes.
                if (ShowCapcha == "No")
                {
                    isCaptchaValid = true;
                }

                if (!isCaptchaValid)
                {
                    ModelState.AddModelError(string.Empty, "reCAPTCHA validation failed. Please try again.");
                    TempData["message"] = "<div class=\"error closable\">reCAPTCHA validation failed. Please try again.</div>";
                    return RedirectToAction("ContactUsNew", "Home");
                }
                #endregion

                #region FormValidationCode
                // The cookie check runs only after the captcha passes; a missing cookie, an empty
                // cookie or a posted code that differs all give the same failure message.
                var codeCookie = Request.Cookies["FormValidationCode"];
                if (codeCookie == null || string.IsNullOrEmpty(codeCookie.Value))
                {
                    ModelState.AddModelError("", "Security validation failed.");
                    TempData["message"] = "<div class=\"error closable\">Security validation failed.</div>";
                    return RedirectToAction("ContactUsNew", "Home");
                }

                if (codeCookie.Value != ValidationCode)
                {
                    ModelState.AddModelError("", "Security validation failed.");
                    TempData["message"] = "<div class=\"error closable\">Security validation failed.</div>";
                    return RedirectToAction("ContactUsNew", "Home");
                }
                #endregion

                // Any name other than the empty string takes this path, which saves the enquiry
                // and may send mail. For example, a result of 1 sends the mail and shows a success
                // message, 2 shows an update message without mail, and any other value goes to
                // Thankyou with no message.
                if(objEnquiry.Name != "")
                {
                    #region Database saving code and mail

                    long isEnquiryExisting = 0;
                    long isExisting;

                    isExisting = _Enquiries.InsertEnquiries(objEnquiry, ref isEnquiryExisting);

                    if (isExisting == 1)
                    {
                        int iOutPutTemplateResult = 0;
                        // The user template is looked up by the name "User Enquiry"; if it is
                        // missing, no mail is sent, but the user still gets the success message.
                        Entities.MailTemplates objMailTemplatesUser = _MailTemplates.GetMailTemplateById("User Enquiry", 0, out iOutPutTemplateResult);
                        if (objMailTemplatesUser != null)
                        {
                            int iOutPutAppInfo = 0;
                            Entities.AppInfo objAppInfo = _AppInfo.GetAppInfoDetails(ref iOutPutAppInfo);
                            var sbBody = new StringBuilder();
                            sbBody.Append(objMailTemplatesUser.Description);
                            // Only the user's name is HTML-encoded and capitalised; the site URLs,
                            // phone, email and site name from the app info are inserted as stored.
                            sbBody.Replace("[usersiteurl]", objAppInfo.BaseUrl)
                                .Replace("[UserName]", HttpUtility.HtmlEncode(Common.UppercaseFirst(objEnquiry.Name)))
                                .Replace("[FBUrl]", objAppInfo.FacebookUrl)
                                .Replace("[TWUrl]", objAppInfo.TwitterUrl)
                                .Replace("[YUrl]", objAppInfo.YoutubeUrl)
                                .Replace("[GUrl]", objAppInfo.GooglePlusUrl)
                                .Replace("[TPhone]", objAppInfo.CompanyPhone)
                                .Replace("[TEmail]", objAppInfo.CompanyEmail)
                               .Replace("[SiteName]", objAppInfo.SiteName);

                            // The confirmation goes to the email address taken from the submitted
                            // form.
                            Common.SendMailBravo(objEnquiry.Email, objMailTemplatesUser.Subject, sbBody.ToString());
                        }
                        TempData["message"] = "<div class=\"success closable\">Sent your enquiry successfully</div>";
                        return RedirectToAction("Thankyou", "Home");
                    }
                    else if (isExisting == 2)
                    {
                        TempData["message"] = "<div class=\"success closable\">Updated Enquiry Details Successfully</div>";
                        return RedirectToAction("Thankyou", "Home");
                    }
                    else
                    {
                        return RedirectToAction("Thankyou", "Home");
                    }
                    #endregion
                }
                #region Database saving code

                // This block is reached only when Name is the empty string; it saves the enquiry
                // with the same result codes as above but never sends mail.
                if (ModelState.IsValid)
                {
                    long isEnquiryExisting = 0;
                    long isExisting;

                    isExisting = _Enquiries.InsertEnquiries(objEnquiry, ref isEnquiryExisting);

                    if (isExisting == 1)
                    {
                        TempData["message"] = "<div class=\"success closable\">Sent your enquiry successfully</div>";
                        return RedirectToAction("Thankyou", "Home");
                    }
                    else if (isExisting == 2)
                    {
                        TempData["message"] = "<div class=\"success closable\">Updated Enquiry Details Successfully</div>";
                        return RedirectToAction("Thankyou", "Home");
                    }
                    else
                    {
                        return RedirectToAction("Thankyou", "Home");
                    }
                }
                else
                {
                    TempData["message"] = "<div class=\"error closable\">Failed uploading Enquiry Details.</div>";
                    return RedirectToAction("ContactUsNew", "Home");
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception during the checks, the save or the mailing sends the user back to
                // the form with the exception message.
                TempData["message"] = "<div class=\"error closable\">" + ex.Message + "</div>";
                return RedirectToAction("ContactUsNew", "Home");
            }
        } 
        #endregion
    }
}
