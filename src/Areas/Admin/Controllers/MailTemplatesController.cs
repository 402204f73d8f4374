/*
 * Serves the admin pages for mail templates: a paged, searchable, sortable list, add, edit and
 * view pages, and JSON endpoints for deleting a template and changing its status. Every action
 * first passes through the nested filter, which reads role names from an encrypted cookie and
 * redirects when they are missing or not allowed. Actions call the BLL.MailTemplates instance and
 * branch on its numeric result codes. Page actions report outcomes through TempData and a redirect
 * to Index, while the JSON actions return a success flag with text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using LanleRia.Entities;
using LanleRia.BLL;
using System.Web.Security;

namespace LanleRia.Areas.Admin.Controllers
{
    /// <summary>
    /// Inside this class the bare name AuthorizeAttribute means the nested filter below, not the
    /// MVC attribute of the same name.
    /// </summary>
    [MailTemplatesController.AuthorizeAttribute]
    public class MailTemplatesController : Controller
    {
        private BLL.MailTemplates _MailTemplate = new BLL.MailTemplates();
        /// <summary>
        /// Starts empty, so a failed lookup in MailTemplatesList still hands the view an empty list
        /// instead of null.
        /// </summary>
        List<Entities.MailTemplates> lstMailTemplate = new List<Entities.MailTemplates>();

        [AuthorizeAttribute]
        public ActionResult Index()
        {
            return View();
        }

        [AuthorizeAttribute]
        public ActionResult MailTemplatesList(string Search = "", string SortColumn = "UpdatedTime", string SortOrder = "DESC", int PageNo = 1, int Items = 20)
        {
            // An empty SortColumn skips validation and yields an empty OrderBy. Any other value is
            // checked because it is joined straight into the ordering text passed to the data
            // layer.
            if (SortColumn != "")
            {
                if (!IsColumnName(SortColumn))
                {
                    SortColumn = "UpdatedTime";
                }
                // The order is compared case-insensitively and kept as sent, so "asc" passes
                // unchanged, while "up" becomes "DESC".
                if (!String.Equals(SortOrder, "ASC", StringComparison.OrdinalIgnoreCase) && !String.Equals(SortOrder, "DESC", StringComparison.OrdinalIgnoreCase))
                {
                    SortOrder = "DESC";
                }
            }
            // Example: SortColumn "Title" with SortOrder "asc" gives "Title asc". A SortColumn of
            // "Title; x" fails IsColumnName, which gives "UpdatedTime asc".
            string OrderBy = SortColumn != "" ? SortColumn + " " + SortOrder : "";
            int totalrecord = 0;
            try
            {
                lstMailTemplate = _MailTemplate.GetMailTemplatesListByVariable(Search, OrderBy, PageNo, Items, out totalrecord);
            }
            catch (Exception ex)
            {
                // On failure the total stays 0 and the list stays empty, so the view still
                // renders, with the error message.
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }
            ViewBag.total = totalrecord;
            ViewBag.pageno = PageNo;
            ViewBag.items = Items;
            ViewBag.lstMailTemplate = lstMailTemplate;
            ViewBag.sortcolumn = SortColumn;
            // The view receives the order lowercased, although OrderBy used it as sent.
            ViewBag.sortorder = SortOrder.ToLower();
            ViewBag.Search = Search;
            return View();
        }

        private static bool IsColumnName(string name)
        {
            // Accepts only a non-empty run of ASCII letters, digits and underscores that does not
            // start with a digit. "Updated_Time2" passes, while "2Col", "Name DESC" and names with
            // non-ASCII letters fail.
            if (String.IsNullOrEmpty(name) || char.IsDigit(name[0]))
            {
                return false;
            }
            foreach (char c in name)
            {
                bool isAsciiLetter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
                bool isAsciiDigit = c >= '0' && c <= '9';
                if (!isAsciiLetter && !isAsciiDigit && c != '_')
                {
                    return false;
                }
            }
            return true;
        }

        [AuthorizeAttribute]
        public ActionResult AddMailTemplate()
        {
            return View();
        }

        [AuthorizeAttribute]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult AddMailTemplate(Entities.MailTemplates objMailTemplate)
        {
            try
            {
                // The signed-in user's name is stamped on the record before it is saved.
                objMailTemplate.UpdatedBy = HttpContext.User.Identity.Name.ToString();
                long result = _MailTemplate.InsertMailTemplates(objMailTemplate);
                // The data layer answers 1 for an insert and 2 for an update. Any other value is
                // reported as a failure, and every branch ends with a redirect to Index.
                if (result == 1)
                {
                    TempData["messageType"] = "success";
                    TempData["message"] = "Inserted Record Sucessfully";
                    return RedirectToAction("Index", "MailTemplates");
                }
                else if (result == 2)
                {
                    TempData["messageType"] = "warning";
                    TempData["message"] = "Updated Record Sucessfully";
                    return RedirectToAction("Index", "MailTemplates");
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed Transaction";
                    return RedirectToAction("Index", "MailTemplates");
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
                return RedirectToAction("Index", "MailTemplates");
            }
        }

        [AuthorizeAttribute]
        public ActionResult EditMailTemplate(long MailTemplateId = 0)
        {
            try
            {
                int result = 0;
                // Result 1 means the template was found. Otherwise the user is sent back to Index,
                // so the view only renders when ViewBag holds a template.
                var MailTemplate = _MailTemplate.GetMailTemplateById("", MailTemplateId, out result);
                if(result == 1)
                {
                    ViewBag.objMailTemplates = MailTemplate;
                    ViewBag.status = result;
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed Transaction";
                    return RedirectToAction("Index", "MailTemplates");
                }
            }
            catch(Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
                return RedirectToAction("Index", "MailTemplates");
            }
            return View();
        }

        [AuthorizeAttribute]
        public ActionResult ViewMailTemplate(long MailTemplateId = 0)
        {
            try
            {
                int result = 0;
                var MailTemplate = _MailTemplate.GetMailTemplateById("", MailTemplateId, out result);
                if(result == 1)
                {
                    // This view reads the template from objTemplates, while the edit view reads it
                    // from objMailTemplates.
                    ViewBag.objTemplates = MailTemplate;
                    ViewBag.status = result;
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Failed Transaction";
                    return RedirectToAction("Index", "MailTemplates");
                }
            }
            catch(Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
                return RedirectToAction("Index", "MailTemplates");
            }
            return View();
        }

        [AuthorizeAttribute]
        [HttpPost]
        public JsonResult DeleteMailTemplate(long MailTemplateId)
        {
            try
            {
                // Only a result of exactly 1 counts as deleted. The JSON shape stays the same in
                // every branch so the caller can read success and responseText alike.
                long result = _MailTemplate.DeleteMailTemplate(MailTemplateId);
                if (result == 1)
                {
                    return Json(new { success = true, messageType = "success", responseText = "Record Deleted successfully" });
                }
                else
                {
                    return Json(new { success = false, messageType = "error", responseText = "Record Deleting Failed" });
                }

            }
            catch (Exception ex)
            {
                return Json(new { success = false, messageType = "error", responseText = ex.Message });
            }

        }

        [AuthorizeAttribute]
        [HttpPost]
        public JsonResult MailTemplatestatus(long MailTemplateId)
        {
            try
            {
                long status = _MailTemplate.UpdateMailTemplate(MailTemplateId);

                int result = 0;
                // The template is read back after the update, so the message reflects the IsActive
                // value now stored.
                var MailTemplate = _MailTemplate.GetMailTemplateById("", MailTemplateId, out result);

                if (status == 1)
                {
                    string message = MailTemplate.IsActive == true ? "Enable Status Successfully" : "Disable Status Successfully";
                    return Json(new { success = true, messageType = "success", responseText = message });
                }
                else
                {
                    return Json(new { success = false, messageType = "error", responseText = "Failed updating user status" });
                }
            }
            catch (Exception)
            {
                // Unlike the other actions, the exception text is not returned here.
                return Json(new { success = false, messageType = "error", responseText = "Failed transaction." });
            }
        }


        /// <summary>
        /// Runs before each action. Setting filterContext.Result stops the action from running and
        /// sends the redirect instead.
        /// </summary>
        public class AuthorizeAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {
                string roleName = null;
                // The role names come from the UserData of the forms ticket stored in this cookie.
                var authCookie = filterContext.HttpContext.Request.Cookies["UserCookie"];
                if (authCookie != null)
                {
                    var authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                    if (authTicket != null)
                    {
                        roleName = authTicket.UserData;
                    }
                }
                // A missing cookie, an undecryptable ticket or empty UserData all lead to the
                // LogOn page.
                if (String.IsNullOrEmpty(roleName))
                {
                    var urlHelper = new UrlHelper(filterContext.RequestContext);
                    filterContext.Result = new RedirectResult(urlHelper.Action("LogOn", "Account", new { Area = "Admin" }));
                }
                else
                {
                    // The trailing comma leaves an empty entry in the allowed list, so a role
                    // string such as "Employer," still passes.
                    var roles = "SuperAdmin,Employer,SubAdmin,Recruiter,";

                    // Each of the user's comma-joined roles must stand whole in this list.
                    if (roleName.Split(',').Except(roles.Split(',')).Any())
                    {
                        var urlHelper = new UrlHelper(filterContext.RequestContext);
                        filterContext.Result = new RedirectResult(urlHelper.Action("Unauthorized", "Account", new { Area = "Admin" }));
                    }

                    else
                    {
                        base.OnActionExecuting(filterContext);
                    }
                }
            }
        }
    }
}
