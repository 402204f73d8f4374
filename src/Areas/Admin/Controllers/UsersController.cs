/*
 * Backs the admin pages for managing users: listing, creating, editing, viewing, role access,
 * status changes, deletion, password tasks and AJAX checks for email and user name. Every action
 * carries the nested filter, which reads role names from the encrypted "UserCookie" forms ticket
 * and redirects before the action runs. Actions call the BLL service objects held in fields and
 * read numeric return codes as outcomes. Redirected pages get their results through TempData, and
 * AJAX callers get JSON. User ids in links are encrypted with Common.EncryptString and read back
 * with Common.UnEncryptString.
 */
using LanleRia.BLL;
using LanleRia.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;
using Users = LanleRia.Entities.Users;
using MailTemplates = LanleRia.Entities.MailTemplates;

namespace LanleRia.Areas.Admin.Controllers
{
    public class UsersController : Controller
    {
        #region "global declaration"
        /// <summary>
        /// Each action uses these service objects directly. Every controller instance creates its
        /// own set.
        /// </summary>
        private BLL.Users _user = new BLL.Users();
        private BLL.Roles _roles = new BLL.Roles();
        private BLL.MailTemplates _MailTemplates = new BLL.MailTemplates();
        /// <summary>
        /// lstRoles and userRoles start as empty lists, so a view still gets an empty list, not
        /// null, when a load throws inside an action's try block.
        /// </summary>
        private Entities.Roles objRoles = new Entities.Roles();
        private List<Entities.Roles> lstRoles = new List<Entities.Roles>();
        private List<Entities.Roles> userRoles = new List<Entities.Roles>();

        /// <summary>
        /// This nested type shadows System.Web.Mvc.AuthorizeAttribute inside this controller, so
        /// every [AuthorizeAttribute] below means this cookie-based filter.
        /// </summary>
        public class AuthorizeAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {
                string roleName = null;
                var cookie = filterContext.HttpContext.Request.Cookies["UserCookie"];
                if (cookie != null)
                {
                    // FormsAuthentication.Decrypt rebuilds the ticket from the cookie value. Its
                    // UserData holds the comma-separated role names this filter checks.
                    var ticket = System.Web.Security.FormsAuthentication.Decrypt(cookie.Value);
                    if (ticket != null)
                    {
                        roleName = ticket.UserData;
                    }
                }
                // A missing cookie, an empty ticket or empty UserData all end in the same redirect
                // to Account/LogOn with id "Admin".
                if (string.IsNullOrEmpty(roleName))
                {
                    UrlHelper urlHelper = new UrlHelper(filterContext.RequestContext);
                    filterContext.Result = new RedirectResult(urlHelper.Action("LogOn", "Account", new { id = "Admin" }));
                }
                else
                {
                    // The trailing comma makes Split produce an empty entry in the allowed set, so
                    // a role string such as "SuperAdmin," also passes.
                    var roles = "SuperAdmin,Recruiter,StaffAdmin,";
                    // Every listed role must be allowed. "Recruiter" leaves nothing after Except
                    // and passes, while "Recruiter,Guest" leaves "Guest" and is sent to
                    // Unauthorized.
                    if (roleName.Split(',').Except(roles.Split(',')).Any())
                    {
                        UrlHelper urlHelper = new UrlHelper(filterContext.RequestContext);
                        filterContext.Result = new RedirectResult(urlHelper.Action("Unauthorized", "Account", new { id = "Admin" }));
                    }
                    else
                        base.OnActionExecuting(filterContext);
                }
            }
        }
        #endregion

        [AuthorizeAttribute]
        // GET: /User/
        public ActionResult Index(string RoleName = "")
        {
            int TotalRecord = 0;
            try
            {
                // Roles come from _user.GetUserRolesList here, while AddUser and EditUsers use
                // _roles.GetRolesList.
                lstRoles = _user.GetUserRolesList(ref TotalRecord);
            }
            catch
            {
                // The failure message is ready-made HTML and sets no messageType, unlike the
                // actions that store ex.Message.
                TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";
            }
            ViewBag.Title = "Admin Panel User List";
            // RoleName is only passed back to the view unchanged. No filtering by role happens in
            // this action.
            ViewBag.RoleName = RoleName;
            ViewBag.lstRoles = lstRoles;
            return View();
        }

        [AuthorizeAttribute]
        // GET: /User/
        public ActionResult UserList(string Search = "", long UserId = 0, string RoleIds = "", long IsActivated = 2, string SortColumn = "UpdatedDate", string SortOrder = "DESC", int PageNo = 1, int Items = 25)
        {
            // Builds the ORDER BY-style text from the column and direction, for example
            // "UpdatedDate" and "DESC" give "UpdatedDate DESC". An empty column gives an empty
            // expression.
            string SortExpression = (SortColumn != "") ? SortColumn + " " + SortOrder : "";
            int TotalRecord = 0;
            List<Users> lstuser = new List<Users>();
            try
            {
                // IsActivated (default 2), RoleIds and paging are passed through unchanged.
                // TotalRecord comes back by ref for the pager.
                lstuser = _user.GetUserListByVariable(UserId, RoleIds, IsActivated, Search, SortExpression, PageNo, Items, ref TotalRecord);
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            ViewBag.total = TotalRecord;
            ViewBag.pageno = PageNo;
            ViewBag.items = Items;
            ViewBag.lstuser = lstuser;
            ViewBag.sortcolumn = SortColumn;
            // The sort order goes to the view lowercased, for example "DESC" becomes "desc". The
            // sort column is passed as given.
            ViewBag.sortorder = SortOrder.ToLower();

            return View();
        }

        [AuthorizeAttribute]
        // GET: /User/
        public ActionResult AddUser()
        {
            int TotalRecord = 0;
            try
            {
                lstRoles = _roles.GetRolesList(ref TotalRecord);
            }
            catch
            {
                TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>";
            }
            ViewBag.lstRoles = lstRoles;
            return View();
        }

        [AuthorizeAttribute]
        [HttpPost]
        public ActionResult CreateUser(Users objUser, List<UserEducations> lstQualification, List<UserEmploymentHistory> lstUserExperiances, HttpPostedFileBase ImageUrl, string type = "", string OldCounsellorStatus = "", string q = "")
        {
            long UserId = 0;
            string userrole = Session["userrole"] != null ? Session["userrole"].ToString() : string.Empty;


            try
            {
                #region "create user"
                // Server-side fields overwrite whatever the form posted. Both audit values come
                // from the posted UserId, so a new user (UserId 0) is recorded as "0".
                objUser.CreatedDate = System.DateTime.UtcNow;
                objUser.UpdatedDate = System.DateTime.UtcNow;
                objUser.CreatedBy = objUser.UpdatedBy = objUser.UserId.ToString();
                objUser.IsActive = true;
                objUser.IsApproved = true;
                objUser.IsLockedOut = true;
                // The role is fixed to "32" whatever roles were chosen in the form.
                objUser.RoleIds = "32";
                objUser.RegistrationGUID = Common.generateGUID();

                long InsertUserId = 0;
                string RandomPassword = "";
                // RandomPassword keeps the plain text so the welcome mail can include it. Only
                // objUser.Password gets the encrypted form.
                RandomPassword = objUser.Password;
                // A new user with no posted password gets a generated 8-character key. An existing
                // user with no posted password keeps Password null, and any posted password is
                // encrypted as given.
                if ((RandomPassword == null) && (objUser.UserId == 0))
                {
                    RandomPassword = Password.GetUniqueKey(8);
                    objUser.Password = Password.EncryptPassword(RandomPassword);
                }
                else if (RandomPassword != null)
                {
                    objUser.Password = Password.EncryptPassword(RandomPassword);
                }

                //education
                string QualificationXML = "";
                // Education and employment rows are serialised to XML only when present. Otherwise
                // an empty string is sent, so InsertUser gets both sets in one call.
                if (lstQualification != null && lstQualification.Count > 0)
                {
                    QualificationXML = Common.CreateXMLForObject(lstQualification);
                }

                //experiance
                string ExperianceXML = "";
                if (lstUserExperiances != null && lstUserExperiances.Count > 0)
                {
                    ExperianceXML = Common.CreateXMLForObject(lstUserExperiances);
                }

                //user ceate
                UserId = _user.InsertUser(objUser, QualificationXML, ExperianceXML, ref InsertUserId);

                // InsertUser's return code picks the branch. 1 sends the "New User" mail and opens
                // UserDocuments, 2 goes straight to EditUsers, and any other value counts as a
                // failure. InsertUserId holds the affected id for both redirects.
                if (UserId == 1)
                {
                    //sendmail

                    int RecordCount = 0;
                    // Template lookup uses the name "New User" and the value 3. If no template is
                    // found (null), no mail is sent, but the user is still counted as saved.
                    MailTemplates objTemplates = _MailTemplates.GetMailTemplateById("New User", 3, out RecordCount);
                    if (objTemplates != null)
                    {
                        StringBuilder sbbody = new StringBuilder();
                        sbbody.Append(objTemplates.Description);
                        // Both URL placeholders get the same "baseurl" app setting. Only the
                        // user's name is HTML-encoded; the email and password are inserted as they
                        // are.
                        sbbody.Replace("[usersiteurl]", System.Configuration.ConfigurationManager.AppSettings["baseurl"].ToString());
                        sbbody.Replace("[baseurl]", System.Configuration.ConfigurationManager.AppSettings["baseurl"].ToString());
                        sbbody.Replace("[NewUserEmail]", objUser.Email);
                        sbbody.Replace("[UserName]", HttpUtility.HtmlEncode(objUser.FirstName + " " + objUser.LastName));
                        sbbody.Replace("[Password]", RandomPassword);
                        Common.SendMailBravo(objUser.Email, objTemplates.Subject, sbbody.ToString());
                    }
                    TempData["messageType"] = "success";
                    TempData["message"] = "Successfully Updated Record.";
                    // The new id is encrypted before it goes into the link, and EditUsers and
                    // ViewUsers decrypt it.
                    return RedirectToAction("Index", "UserDocuments", new { uid = Common.EncryptString(InsertUserId.ToString()) });
                }
                else if (UserId == 2)
                {
                    TempData["messageType"] = "success";
                    TempData["message"] = "Successfully Updated Record.";
                    return RedirectToAction("EditUsers", "Users", new { uid = Common.EncryptString(InsertUserId.ToString()) });
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed uploading Record.";
                    return RedirectToAction("Index", "Users");
                }
                #endregion
            }

            catch (Exception ex)
            {
                TempData["messageType"] = "Failed Transaction.";
                TempData["message"] = ex.Message;
                return RedirectToAction("Index", "Users");
            }

        }

        // GET: /User/
        [AuthorizeAttribute]
        [HttpGet]
        public ActionResult EditUsers(string uid)
        {
            List<Users> lstUsers = new List<Users>();
            // Decryption runs outside the try block. Only the number conversion and the loads
            // below fall back to an empty Users when they fail.
            string UserId = Common.UnEncryptString(uid);
            int TotalRecord = 0;
            int TotalRecord1 = 0;
            Users objUsers = new Users();
            try
            {
                objUsers = _user.GetUserDetailsById(Convert.ToInt64(UserId), ref TotalRecord);
                lstRoles = _roles.GetRolesList(ref TotalRecord1);

            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }

            ViewBag.objUsers = objUsers;
            ViewBag.lstUsers = lstUsers;
            ViewBag.lstRoles = lstRoles;
            // The encrypted uid goes back to the view so that later posts and links can carry the
            // same token.
            ViewBag.uid = uid;
            return View();
        }

        [AuthorizeAttribute]
        [HttpGet]
        // GET: /User/
        public ActionResult ViewUsers(string uid)
        {
            // ViewUsers loads the same data as EditUsers but does not pass uid back to the view.
            string UserId = Common.UnEncryptString(uid);
            List<Users> lstUsers = new List<Users>();
            int TotalRecord = 0;
            int TotalRecord1 = 0;
            Users objUsers = new Users();
            try
            {
                objUsers = _user.GetUserDetailsById(Convert.ToInt64(UserId), ref TotalRecord);
                lstRoles = _roles.GetRolesList(ref TotalRecord1);

            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }

            ViewBag.objUsers = objUsers;
            ViewBag.lstUsers = lstUsers;
            ViewBag.lstRoles = lstRoles;
            return View();
        }

        [AuthorizeAttribute]
        [HttpPost]
        // POST: /User/
        public ActionResult UpdateUser(Users _objuser, string Type = "")
        {
            try
            {
                int Count = 0;
                // Looks up who owns the posted email so that two users cannot end up with the same
                // address.
                Users objUsers = _user.GetUserByEmail(_objuser.Email, out Count);
                // The update goes ahead when the email belongs to this user or to nobody (UserId
                // 0). Editing user 7 with an email held by user 9 is refused.
                if (objUsers.UserId == _objuser.UserId || objUsers.UserId == 0)
                {
                    // UpdatedBy is taken from the signed-in identity name, not from the form.
                    _objuser.UpdatedBy = HttpContext.User.Identity.Name.ToString();
                    long _Users = _user.UpdateUser(_objuser);
                    TempData["message"] = _Users == 1 ? "<div class=\"alert alert-success alert-dismissable\">Updated details successfully.</div>" : "<div class=\"alert alert-danger alert-dismissable\">Failed editing profile.</div>";
                }
                else
                {
                    TempData["message"] = "<div class=\"alert alert-danger alert-dismissable\">We have a account with email.</div>";
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            // The redirect depends only on Type. It happens whether the update worked, was refused
            // or threw.
            if (Type == "Profile")
            {
                return RedirectToAction("Profile", "Account");
            }
            else
            {
                return RedirectToAction("Index", "Users");
            }
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* CHANGE PASSWORD */
        public ActionResult ChangePassword(ChangePasswordModel model, string ReturnUrl)
        {
            try
            {
                // A UserId of 0 skips the change without any message, but still redirects.
                if (model.UserId != 0)
                {
                    string NewPassword = "";
                    // The new password is encrypted before it is stored, the same way CreateUser
                    // does it. A result of 1 is counted as success.
                    NewPassword = Password.EncryptPassword(model.NewPassword);
                    long ChangePwd = _user.ChangePassword(model.UserId, NewPassword);
                    if (ChangePwd == 1)
                    {
                        TempData["messageType"] = "success";
                        TempData["message"] = "Password changed successfully.";
                    }
                    else
                    {
                        TempData["messageType"] = "error";
                        TempData["message"] = "New password is invalid.";
                    }
                }
                return RedirectToReturnUrl(ReturnUrl);
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
                return RedirectToReturnUrl(ReturnUrl);
            }

        }

        private ActionResult RedirectToReturnUrl(string returnUrl)
        {
            // Url.IsLocalUrl accepts only app-relative or same-host paths. An empty or outside URL
            // falls back to the Users index.
            if (Url.IsLocalUrl(returnUrl))
            {
                return new RedirectResult(returnUrl);
            }
            return RedirectToAction("Index", "Users");
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* To Get Password */
        public JsonResult GetPassword(string Password = "")
        {
            string strResult = "";
            try
            {
                // Returns the decrypted form of the posted value as JSON. When decryption throws,
                // the exception message is wrapped in dismissible alert markup instead.
                strResult = global::LanleRia.BLL.Password.UnEncryptPassword(Password);
                return Json(new { IsSuccess = true, Result = strResult });
            }
            catch (Exception ex)
            {
                strResult = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">" + ex.Message + "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button></ div>";
                return Json(new { IsSuccess = false, Result = strResult });
            }
        }
        [AuthorizeAttribute]
        [HttpPost]
        /* To Activate and Inactivate User Status */
        public JsonResult UserStatus(long UserId)
        {
            try
            {
                // Only the id is sent, with no target status, and a return value of 1 counts as
                // success.
                long IsSuccess = _user.UpdateUserStatus(UserId);
                if (IsSuccess == 1)
                {
                    return Json(new { IsSuccess = true, Result = "success", Message = "status Updated successfully" });
                }
                else
                {
                    return Json(new { IsSuccess = false, Result = "error", Message = "Failed updating user status" });
                }
            }
            catch (Exception ex)
            {
                return Json(new { IsSuccess = false, Result = "error", Message = ex.Message });
            }
        }

        [AuthorizeAttribute]
        // GET: /User/
        public ActionResult UserAccess(long UserId = 0)
        {
            try
            {
                int TotalRecord = 0;
                // The same TotalRecord variable is passed to both calls, so the second call
                // overwrites the count from the first.
                userRoles = _user.GetUserRolesListById(UserId, ref TotalRecord);
                lstRoles = _user.GetUserRolesList(ref TotalRecord);
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            ViewBag.lstRoles = lstRoles;
            // The user's current roles go to the view as userRoleslst, and the full list goes as
            // lstRoles.
            ViewBag.userRoleslst = userRoles;
            return View();
        }
        [AuthorizeAttribute]
        [HttpPost]
        /* User Update */
        public ActionResult UpdateUserAccess(UserRoles _objuser)
        {
            try
            {
                // A result of 1 means success, and every outcome redirects to the Users index.
                long iUser = _user.UpdateUserAccess(_objuser);
                if (iUser == 1)
                {
                    TempData["messageType"] = "success";
                    TempData["message"] = "Updated details successfully.";
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed editing profile.";
                }

            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            return RedirectToAction("Index", "Users");
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* user Delete */
        public JsonResult UserDelete(long UserId)
        {
            try
            {
                long IsSuccess = _user.DeleteUser(UserId);
                if (IsSuccess == 1)
                {
                    return Json(new { IsSuccess = true, Result = "success", Message = "Record Deleted successfully" });
                }
                else
                {
                    return Json(new { IsSuccess = false, Result = "error", Message = "Failed Deleting the Record" });
                }
            }
            catch
            {
                return Json(new { IsSuccess = false, Result = "error", Message = "Failed transaction." });
            }
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* Check Email availability */
        public JsonResult CheckProfileEmailAvailability(string Email)
        {
            int TotalRecord = 0;
            try
            {
                Users objUsers = _user.GetUserByEmail(Email, out TotalRecord);
                bool isAvailable = (objUsers.UserId == 0) ? true : false;
                bool IsValidEmail = (objUsers.Email != Email) ? true : false;
                return Json(new { IsSuccess = true, available = isAvailable, IsValidEmail = IsValidEmail });
            }
            catch
            {
                return Json(new { IsSuccess = false, Result = "<div class=\"error closable\">Failed Transaction</div>" });
            }
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* Check Email availability */
        public JsonResult CheckEmailAvailability(string Email)
        {
            int TotalRecord = 0;
            try
            {
                Users objUsers = _user.GetUserByEmail(Email, out TotalRecord);
                // A null result or an empty user (UserId 0) both mean the email is free.
                bool isAvailable = ((objUsers == null) || (objUsers.UserId == 0)) ? true : false;
                return Json(new { IsSuccess = true, available = isAvailable, Result = "" });
            }
            catch
            {
                return Json(new { IsSuccess = false, Result = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>" });
            }
        }

        [AuthorizeAttribute]
        [HttpPost]
        /* check user name available */
        public JsonResult CheckUserNameAvailability(string UserName)
        {
            int TotalRecord = 0;
            try
            {
                Users objUsers = _user.GetUserByUserName(UserName, out TotalRecord);
                // This uses the same null-or-zero rule as the email check, but looks users up by
                // user name.
                bool isAvailable = ((objUsers == null || objUsers.UserId == 0)) ? true : false;
                return Json(new { IsSuccess = true, available = isAvailable, Result = "" });
            }
            catch
            {
                return Json(new { IsSuccess = false, Result = "<div class=\"alert alert-danger alert-dismissable\">Failed transaction.</div>" });
            }
        }
        [AuthorizeAttribute]
        // GET: /User/
        public ActionResult UsersMenu(string uid = "", string tab = "")
        {
            // Only passes uid and tab on to the view. This action does no lookup and no
            // decryption.
            ViewBag.uid = uid;
            ViewBag.tab = tab;
            return View();
        }
    }
}
