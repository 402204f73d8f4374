/*
 * Handles admin-area sign-in, sign-out, password change and reset, profile display, account
 * activation through emailed GUID links, and a few JSON helpers. Login looks up the user by email
 * through the BLL Users service and encrypts the typed password to compare it with the stored
 * value. On a match it fills several Session keys and issues a forms-authentication ticket in a
 * cookie named "UserCookie". LogOn GET reads Session["userrole"] to route signed-in users, while
 * LogOff and the nested AuthorizeAttribute rely on the same cookie name. Messages reach the next
 * request through TempData or the current view through ViewBag, and most actions end by
 * redirecting to LogOn or Profile.
 */
using LanleRia.BLL;
using LanleRia.Entities;
using LanleRia.Models;
using LanleRia.Models.SessionClass;
using System;
using System.Configuration;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Users = LanleRia.Entities.Users;

namespace LanleRia.Areas.Admin.Controllers
{
    /// <summary>
    /// MVC creates a new controller for each request, so the two BLL service fields below are fresh
    /// per request and share no state between users. Inside this class, both [Authorize] and
    /// [AuthorizeAttribute] bind to the nested AuthorizeAttribute at the bottom, because C# finds a
    /// nested type before types imported by using directives.
    /// </summary>
    public class AccountController : Controller
    {
        //
        // GET: /Account/LogOn

        LanleRia.BLL.Users _user = new LanleRia.BLL.Users();
        LanleRia.BLL.MailTemplates _MailTemplates = new LanleRia.BLL.MailTemplates();


        /// <summary>
        /// Only routes users who are already signed in; anyone else, or a role with no branch
        /// below, gets the login view. The role comes from Session, not from the ticket, so a valid
        /// cookie with an expired session falls through to the view.
        /// </summary>
        public ActionResult LogOn(string str = "", string t = "")
        {

            // The Session["userrole"] null check must come before the ToString call on the next
            // line, which would otherwise throw for a signed-in user whose session has been reset.
            if (User.Identity.IsAuthenticated && User.Identity.Name != null && Session["userrole"] != null)
            {
                string userRole = Session["userrole"].ToString();
                // The str != "noaccess" guard prevents a redirect loop. The redirect carries
                // str=noaccess, so the second request skips this branch and renders the view with
                // the no-access message.
                if (userRole == "EndUser" && str != "noaccess")
                {
                    return RedirectToAction("Logon", "Account", new { str = "noaccess", t = "emp" });
                }
                else if (userRole == "Employer")
                {
                    return RedirectToAction("Index", "PageDetails", new { id = 47 });
                }
                else if (userRole == "Student")
                {
                    return RedirectToAction("Index", "PageDetails", new { id = 46 });
                }
            }

            if (str == "session") ViewBag.Message = "<div class=\"alert alert-danger alert-dismissable\">Session Expired.</div>";
            if (str == "noaccess") ViewBag.Message = "<div class=\"alert alert-danger alert-dismissable\">Admin need to provide role access.</div>";
            // The value of t goes to the view unchanged, for example "emp" from the EndUser
            // redirect above.
            ViewBag.t = t;
            return View();
        }

        //
        // POST: /Account/LogOn
        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {

            // Every failure path stores a TempData message and ends at the redirect back to LogOn
            // GET. Only a correct password for an approved user whose role matches one of the
            // branches returns a role-specific page.
            try
            {
                int ResultType = 0;
                // ResultType is not checked here; a lookup counts as found only when it returns an
                // object with a nonzero UserId.
                Users objuser = _user.GetUserByEmail(model.Email, out ResultType);
                if (objuser != null && objuser.UserId != 0)
                {
                    // EndUser accounts get the same message as a wrong password, so this page does
                    // not reveal that the email exists.
                    if (objuser.RoleName == "EndUser")
                    {
                        TempData["messageType"] = "error";
                        TempData["message"] = "Email or password is incorrect.";
                    }
                    else
                    {
                        if (objuser.IsApproved == true)
                        {
                            int rt_Password = 0;
                            string _getpwd = _user.GetPassword(objuser.UserId, out rt_Password);

                            // rt_Password equal to 1 means the stored password was read; any other
                            // code is reported as a wrong password.
                            if (rt_Password == 1)
                            {
                                // The typed password is trimmed and then encrypted, and the result
                                // is compared with the stored string. This works only if
                                // EncryptPassword gives the same output for the same input,
                                // because the same call stores passwords in ChangePassword,
                                // ForgotPassword and UserValidate.
                                string _enpwd = LanleRia.BLL.Password.EncryptPassword(model.Password.Trim());
                                if (_enpwd == _getpwd)
                                {
                                    // The identity read here belongs to the incoming request, not
                                    // to objuser, because the new ticket only takes effect on
                                    // later requests.
                                    Session["username"] = HttpContext.User.Identity.Name.ToString();
                                    Session["UserName"] = objuser.FirstName;
                                    Session["name"] = objuser.FirstName;
                                    Session["email"] = objuser.Email;
                                    Session["userrole"] = objuser.RoleName;
                                    Session["userid"] = objuser.UserId;

                                    // empid and vendorid always start at 0 on login, whatever the
                                    // role.
                                    Session["empid"] = 0;
                                    Session["vendorid"] = 0;


                                    // The ticket uses version 1 and names the user by email. It is
                                    // valid for two days, is persistent when RememberMe is set,
                                    // and carries the role name as its user data. The cookie's
                                    // 48-hour expiry below matches that lifetime.
                                    var authTicket = new FormsAuthenticationTicket(1, objuser.Email, DateTime.UtcNow, DateTime.UtcNow.AddDays(2), model.RememberMe, objuser.RoleName);
                                    var encryptedTicket = FormsAuthentication.Encrypt(authTicket);
                                    var authCookie = new HttpCookie("UserCookie", encryptedTicket);
                                    authCookie.Expires = DateTime.Now.AddHours(48);

                                    // Two cookies end up on the response. "UserCookie" is what the
                                    // nested AuthorizeAttribute and LogOff check.
                                    // RedirectFromLoginPage sets the standard forms cookie, which
                                    // makes User.Identity.IsAuthenticated true on later requests.
                                    ControllerContext.HttpContext.Response.Cookies.Add(authCookie);
                                    FormsAuthentication.RedirectFromLoginPage(objuser.Email, model.RememberMe);

                                    // Contains is used, so any role name that includes one of
                                    // these words matches. A role that matches none leaves the
                                    // chain signed in and is sent back to LogOn.
                                    if (objuser.RoleName.Contains("Employer"))
                                    {
                                        return RedirectToAction("Index", "PageDetails", new { id = 47 });
                                    }
                                    else if (objuser.RoleName.Contains("EndUser"))
                                    {
                                        return RedirectToAction("Index", "PageDetails", new { id = 48 });
                                    }
                                    else if (objuser.RoleName.Contains("Student"))
                                    {
                                        return RedirectToAction("Index", "PageDetails", new { id = 46 });
                                    }
                                }
                                else
                                {
                                    TempData["messageType"] = "error";
                                    TempData["message"] = "Email or password is incorrect.";
                                }
                            }
                            else
                            {
                                TempData["messageType"] = "error";
                                TempData["message"] = "Email or password is incorrect.";
                            }
                        }
                        else
                        {
                            TempData["messageType"] = "success";
                            TempData["message"] = "Your status has been deactivated.Please contact to admin.";
                        }
                    }
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Email or password is incorrect.";
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                // The exception text itself becomes the message shown after the redirect.
                TempData["message"] = ex.Message;
            }
            // Ltype is carried over from the posted model into the query string of the login page.
            return RedirectToAction("LogOn", "Account", new { Ltype = model.Ltype });
        }


        /// <summary>
        /// Only Employer roles produce loginType "emp"; every other role, or an empty session,
        /// passes an empty Ltype.
        /// </summary>
        public ActionResult LogOff()
        {
            HttpCookie cookie = Request.Cookies["UserCookie"];
            string roleName = Session["userrole"]?.ToString();
            string loginType = "";

            if (!string.IsNullOrEmpty(roleName))
            {
                if (roleName.Contains("Employer"))
                {
                    loginType = "emp";
                }
            }

            // Decrypting the cookie only distinguishes an unreadable value from a readable one.
            // Both the catch block and the normal path run the same cookie, sign-out and session
            // cleanup and the same redirect.
            try
            {
                if (cookie != null)
                {
                    FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(cookie.Value);
                }
            }
            catch (CryptographicException ex)
            {
                ClearAuthCookie();
                FormsAuthentication.SignOut();
                ClearSession();
                return RedirectToAction("LogOn", "Account", new { Ltype = loginType });
            }

            ClearAuthCookie();  // Clear Auth Cookie
            FormsAuthentication.SignOut();  // Sign out from Forms Authentication
            ClearSession();  // Clear session variables

            return RedirectToAction("LogOn", "Account", new { Ltype = loginType });
        }
        /// <summary>
        /// A server cannot delete a browser cookie directly. It sends a cookie with the same name
        /// and path and a past expiry, and the browser then discards it. This happens only when the
        /// request actually carried the cookie.
        /// </summary>
        private void ClearAuthCookie()
        {
            if (Request.Cookies["UserCookie"] != null)
            {
                HttpCookie cookie = new HttpCookie("UserCookie")
                {
                    Expires = DateTime.Now.AddDays(-1),  // Set the past date to remove the cookie
                    Path = FormsAuthentication.FormsCookiePath  // Set the path to the same as the one used in Forms Authen
                };
                Response.Cookies.Add(cookie);
            }
        }

        /// <summary>
        /// Abandon ends the session, so the next request starts a new one. Setting HttpContext.User
        /// to null makes the rest of this request see no signed-in user.
        /// </summary>
        private void ClearSession()
        {
            Session.Clear();
            Session.RemoveAll();
            Session.Abandon();

            HttpContext.User = null;
        }


        #region "change password"
        /// <summary>
        /// Follows the same check as login, encrypting the trimmed old password and comparing it
        /// with the stored one, then stores the encrypted new password. The user is identified by
        /// model.UserId from the posted form. A UserId of 0 redirects to Profile with no message
        /// set.
        /// </summary>
        [Authorize]
        [HttpPost]
        [SessionExpireFilter]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            try
            {
                if (model.UserId != 0)
                {
                    int rt_Password = 0;
                    string _getpwd = _user.GetPassword(model.UserId, out rt_Password);

                    if (rt_Password == 1)
                    {
                        string _enpwd = LanleRia.BLL.Password.EncryptPassword(model.OldPassword.Trim());

                        if (_enpwd == _getpwd)
                        {
                            string _endpwd = LanleRia.BLL.Password.EncryptPassword(model.NewPassword);
                            long iRt = _user.ChangePassword(model.UserId, _endpwd);
                            // ChangePassword returning 1 means the update succeeded. Any other
                            // value gets the same combined message as a wrong current password.
                            if (iRt == 1)
                            {
                                TempData["messageType"] = "success";
                                TempData["message"] = "Password changed successfully.";
                            }
                            else
                            {
                                TempData["messageType"] = "error";
                                TempData["message"] = "The current password is incorrect or the new password is invalid.";
                            }
                        }
                        else
                        {
                            TempData["messageType"] = "error";
                            TempData["message"] = "The current password is incorrect or the new password is invalid.";
                        }
                    }
                    else
                    {
                        TempData["messageType"] = "error";
                        TempData["message"] = "The current password is incorrect or the new password is invalid.";
                    }
                }
                return RedirectToAction("Profile", "Account");
            }
            catch
            {
                // This path sets only the HTML message and no messageType, unlike the other
                // branches.
                TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";
                return RedirectToAction("Profile", "Account");
            }
        }


        #endregion
        #region "My Profile"

        /// <summary>
        /// The identity name is the email placed in the ticket at login, so it is used for the
        /// email lookup. ResultType 1 means the user was found. If an exception occurs, the view
        /// still renders, but without ViewBag.objuser.
        /// </summary>
        [AuthorizeAttribute]
        public ActionResult Profile()
        {
            try
            {
                int ResultType = 0;
                Users objuser = _user.GetUserByEmail(HttpContext.User.Identity.Name.ToString(), out ResultType);
                if (ResultType == 1)
                {
                    ViewBag.objuser = objuser;
                }
                else
                {
                    TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";
                    return RedirectToAction("Index", "Home");
                }
            }
            catch
            {
                TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";

            }

            return View();
        }



        /// <summary>
        /// Resets the password to a random value and emails it in plain text, then always returns
        /// to LogOn with Ftype passed through.
        /// </summary>
        [HttpPost]
        public ActionResult ForgotPassword(string Email = "", string Ftype = "")
        {
            try
            {
                int ResultType = 0;
                Users objuser = new Users();
                objuser = _user.GetUserByEmail(Email, out ResultType);
                // The email is treated as unknown only when UserId is 0 and the returned Email
                // differs. The code assumes a non-null object; a null result would throw here and
                // surface through the catch block as the exception message.
                if (objuser.UserId == 0 && objuser.Email != Email)
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Email is not valid.";
                }
                else
                {

                    // Only locked-out Student accounts are unlocked before the reset. Other roles
                    // keep their lock, and the unlock result is not checked.
                    if (objuser.IsLockedOut == true && objuser.RoleName.Contains("Student"))
                    {
                        long rt = _user.UnlockUser(objuser.UserId);
                    }
                    // The 8-character plain value is kept for the email, and only its encrypted
                    // form is stored.
                    string randomString = LanleRia.BLL.Common.GetRandomString(8);
                    string _endpwd = LanleRia.BLL.Password.EncryptPassword(randomString);
                    long iRt = _user.ChangePassword(objuser.UserId, _endpwd);
                    if (iRt == 1)
                    {
                        // The template is looked up by the name "Forgot Password" and the number
                        // 5. If none is found, no mail is sent, but the success message below is
                        // still shown.
                        LanleRia.Entities.MailTemplates mt = _MailTemplates.GetMailTemplateById("Forgot Password", 5, out ResultType);
                        if (mt != null)
                        {

                            var sbody = new StringBuilder();
                            sbody.Append(mt.Description);
                            // Each placeholder in the template body is replaced in turn. Only the
                            // user's name is HTML-encoded. A missing appSettings key makes
                            // ToString throw, which ends in the catch block.
                            sbody.Replace("[usersiteurl]", ConfigurationManager.AppSettings["baseurl"].ToString());
                            sbody.Replace("[baseurl]", ConfigurationManager.AppSettings["baseurl"].ToString());
                            sbody.Replace("[TEmail]", ConfigurationManager.AppSettings["adminemailid"].ToString());
                            sbody.Replace("[NewUserEmail]", objuser.Email);
                            sbody.Replace("[UserName]", HttpUtility.HtmlEncode(objuser.FirstName + " " + objuser.LastName));
                            sbody.Replace("[Password]", randomString);

                            LanleRia.BLL.Common.SendMailBravo(objuser.Email, mt.Subject, sbody.ToString());
                        }
                        TempData["messageType"] = "success";
                        TempData["message"] = "Password details sent to Email Id registered.";
                    }
                    else
                    {
                        TempData["messageType"] = "error";
                        TempData["message"] = "Failed generating password.";
                    }

                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            return RedirectToAction("LogOn", "Account", new { Ftype = Ftype });
        }

       

        /// <summary>
        /// The user is looked up by user name. The links this action builds pass FirstName as name
        /// and either the registration GUID or "reactivate" as id. FirstName is read before the
        /// null check below, so a null result throws and ends in "Failed transaction". A null
        /// FirstName is reported as a removed account.
        /// </summary>
        public ActionResult UserValidate(string name, string id = "")
        {
            try
            {
                int ResultType = 0;
                Users objuser = _user.GetUserByUserName(name, out ResultType);
                if (objuser.FirstName != null)
                {
                    // ResultType -1 is treated as a failed lookup, and an invalid-link message is
                    // shown.
                    if (ResultType != -1 && objuser != null)
                    {
                        //reactivate option
                        if (id == "reactivate")
                        {

                            // Reactivation assigns a new GUID and marks the account as not
                            // activated. It then emails a link back to this action that carries
                            // that GUID as id. UpdateRegistrationGUID returning -1 means the
                            // update failed.
                            Guid RegistrationGUID = LanleRia.BLL.Common.generateGUID();
                            objuser.IsActivated = false;
                            objuser.RegistrationGUID = RegistrationGUID;
                            long rr = _user.UpdateRegistrationGUID(objuser.UserId, "false", RegistrationGUID);
                            if (rr != -1)
                            {

                                StringBuilder sbody = new StringBuilder();
                                sbody.Append("<p>Dear " + HttpUtility.HtmlEncode(objuser.FirstName) + ", <br /><br />Request for reactivation is accepted, please find the activation link <a href=\"" + ConfigurationManager.AppSettings["baseurl"] + "Account/UserValidate?name=" + HttpUtility.UrlEncode(objuser.FirstName) + "&id=" + RegistrationGUID.ToString() + "\">here</a>. <br />");
                                sbody.Append("Thank You,<br />Professional </p>");
                                LanleRia.BLL.Common.SendMail(objuser.Email, "Account Reactivation Link - Professional ", sbody.ToString());

                                ViewBag.message = "<div >Activation details sent to mail.</div>";
                            }
                            else
                            {
                                ViewBag.message = "<div >Failed reactivating account.</div>";
                            }
                        }
                        else
                        {
                            // Activation needs an account that is not yet activated and has a
                            // non-empty GUID. The id must equal the GUID's default string form,
                            // which is the same form the link at the reactivation step is built
                            // from.
                            if (objuser.IsActivated == false && objuser.RegistrationGUID != Guid.Empty)
                            {
                                if (objuser.RegistrationGUID.ToString() == id)
                                {
                                    // A new 8-character password is stored encrypted. The GUID is
                                    // then cleared to Guid.Empty and the account marked activated,
                                    // so the check above stops the same link from working twice.
                                    // The plain password goes out by email.
                                    string GeneratePass = LanleRia.BLL.Password.GetUniqueKey(8);
                                    string _endpwd = LanleRia.BLL.Password.EncryptPassword(GeneratePass);
                                    long cr = _user.ChangePassword(objuser.UserId, _endpwd);
                                    // If the password update returns -1, ViewBag.message stays
                                    // unset and the view shows no message.
                                    if (cr != -1)
                                    {
                                        long rr = _user.UpdateRegistrationGUID(objuser.UserId, "true", Guid.Empty);

                                        StringBuilder sbody = new StringBuilder();
                                        sbody.Append("<p>Dear " + HttpUtility.HtmlEncode(objuser.FirstName) + ", <br /><br />Your account is activated and password is reset, please find the details below. <br />");
                                        sbody.Append("<br />Email: " + objuser.Email + "<br />Password: " + GeneratePass + " <br /><br /><a href=\"" + ConfigurationManager.AppSettings["baseurl"] + "Account/Logon\">Click here to Login.</a><br /><br />");
                                        sbody.Append("Thank You,<br />Professional </p>");
                                        LanleRia.BLL.Common.SendMail(objuser.Email, "Activation Details From Professional ", sbody.ToString());
                                        ViewBag.message = "<div >Hi " + HttpUtility.HtmlEncode(objuser.FirstName) + ", <br/> Your account is activated successfully. Futher details are posted to mail registered.</div>";
                                    }
                                }
                                else
                                {
                                    // A mismatched id offers a relative link back to this action
                                    // with id=reactivate.
                                    ViewBag.message = "<div >Activation link is not valid. Please try <a href=\"UserValidate?name=" + HttpUtility.UrlEncode(objuser.FirstName) + "&id=reactivate\">reactivating</a> account.</div>";
                                }
                            }
                            else
                            {
                                ViewBag.message = "<div >User is already activated. <br/>Please click here to <a class=\"red-t\" href='Account/LogOn'>login</a></div>";
                            }
                        }
                    }
                    else
                    {
                        ViewBag.message = "<div >Invalid activation link. Please try again from mail.</div>";
                    }
                }
                else
                {
                    ViewBag.message = "<div >Your account has been removed. So please contact to admin.</div>";
                }
            }
            catch
            {
                ViewBag.message = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";
            }

            return View();

        }

        /// <summary>
        /// An email counts as available when no user has it (UserId 0) or when it belongs to the
        /// user being edited. For example, with UserId 5: an email owned by 5 gives true, one owned
        /// by 9 gives false, and an unknown email gives true.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult CheckProfileEmailAvailability(long UserId, string Email)
        {
            try
            {
                int ResultType = 0;
                Users objuser = _user.GetUserByEmail(Email, out ResultType);
                bool IsAvailable = objuser.UserId != UserId && objuser.UserId != 0 ? false : true;
                return Json(new { success = true, IsAvailable = IsAvailable, Message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch
            {
                return Json(new { success = false, Message = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>" }, JsonRequestBehavior.AllowGet);
            }
        }
        #endregion

        public CaptchaImageResult ShowCaptchaImage()
        {
            return new CaptchaImageResult();
        }

        [HttpPost]
        public JsonResult GetCaptcha()
        {
            try
            {
                // If the session holds no "captchastring", ToString throws and the caller receives
                // success=false with the exception message.
                string captchastring = HttpContext.Session["captchastring"].ToString();
                return Json(new { success = true, captchastring = captchastring, Message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = "error", Message = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Passes the posted string to Password.UnEncryptPassword and returns the result as pwd;
        /// any exception comes back in Message. Its [Authorize] is the nested cookie check.
        /// </summary>
        [Authorize]
        [HttpPost]
        public JsonResult GerPassword(string Password)
        {
            try
            {
                string pwd = LanleRia.BLL.Password.UnEncryptPassword(Password);
                return Json(new { success = true, pwd = pwd, Message = "" }, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                return Json(new { success = false, error = "error", Message = ex.Message }, JsonRequestBehavior.AllowGet);
            }
        }

        /// <summary>
        /// Returns constant JSON. Reaching a controller with session state renews the session's
        /// sliding timeout, so calling this action periodically keeps the session from expiring.
        /// </summary>
        [HttpGet]
        public ActionResult KeepSessionAlive()
        {
            return Json(new { success = true }, JsonRequestBehavior.AllowGet);
        }
         
        public ActionResult Unauthorized()
        {
            return View();
        }

        /// <summary>
        /// Runs as an action filter, not an authorization filter, and checks only that "UserCookie"
        /// is present and decrypts to a ticket. The ticket's expiry and role are not read, so a
        /// readable cookie for any role passes.
        /// </summary>
        public class AuthorizeAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {
                var cookie = filterContext.HttpContext.Request.Cookies["UserCookie"];
                if (cookie == null || FormsAuthentication.Decrypt(cookie.Value) == null)
                {
                    UrlHelper urlHelper = new UrlHelper(filterContext.RequestContext);
                    // Setting Result stops the action from running, and the user is sent to LogOn
                    // with Ltype "Admin".
                    filterContext.Result = new RedirectResult(urlHelper.Action("LogOn", "Account", new { Ltype = "Admin" }));
                }

                // The base call runs on both paths; when Result is already set, it does not undo
                // the redirect.
                base.OnActionExecuting(filterContext);
            }
        }
    }
}
