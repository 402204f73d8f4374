/*
 * Serves the admin screens for skill records. There is a list page with search, sorting and
 * paging, plus POST actions that insert a skill, fetch one for editing, change its status, delete
 * it and reorder it. Every action is guarded by the nested filter, which reads roles from the
 * forms-authentication cookie and redirects before the action runs. All data work goes through one
 * BLL.Skills instance, and the actions turn its numeric return codes into messages. Full-page
 * actions report through TempData or ViewBag, while the POST helpers answer with JSON holding a
 * type flag and either data or a message.
 */
using LanleRia.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace LanleRia.Areas.Admin.Controllers
{
    public class SkillsController : Controller
    {
        // GET: /Skills/

        #region Global Variables

        BLL.Skills _Skills = new BLL.Skills();

        #endregion

        #region Filter

        /// <summary>
        /// Runs before each marked action. A missing or empty role string sends the user to the
        /// admin log-on page, and any role outside the allowed list sends them to the unauthorized
        /// page. Setting Result in either case means the action itself never runs.
        /// </summary>
        public class AuthorizeAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {

                string roleName = null;

                var cookie = filterContext.HttpContext.Request.Cookies["UserCookie"];

                if (cookie != null)
                {
                    var ticket = System.Web.Security.FormsAuthentication.Decrypt(cookie.Value);

                    if (ticket != null)
                    {
                        // UserData holds the user's roles as a comma-separated string.
                        roleName = ticket.UserData;
                    }
                }

                if (string.IsNullOrEmpty(roleName))
                {

                    var urlHelper = new UrlHelper(filterContext.RequestContext);
                    filterContext.Result = new RedirectResult(urlHelper.Action("LogOn", "Account", new { area = "Admin" }));
                    return;
                }

                // The trailing comma makes Split give 'SuperAdmin' and an empty entry, so a role
                // string like 'SuperAdmin,' still passes.
                string roles = "SuperAdmin,";

                // Every listed role must be allowed: 'SuperAdmin' passes, while
                // 'SuperAdmin,Editor' leaves 'Editor' after Except and is redirected.
                if (roleName.Split(',').Except(roles.Split(',')).Any())
                {
                    var urlHelper = new UrlHelper(filterContext.RequestContext);
                    filterContext.Result = new RedirectResult(urlHelper.Action("Unauthorized", "Account", new { area = "Admin" }));
                    return;
                }

                base.OnActionExecuting(filterContext);

            }
        }

        #endregion

        #region Page

        [SkillsController.Authorize]

        public ActionResult Index()
        {
            return View();
        }

        #region GetRecords & Search

        /// <summary>
        /// Defaults to sorting by UpdatedDate descending, page 1, 25 rows. The raw SortColumn and
        /// the lower-cased SortOrder go back to the view, while only the checked clause from
        /// BuildSortClause reaches the business layer.
        /// </summary>
        [SkillsController.Authorize]
        public ActionResult SkillsList(string Search = "", string SortColumn = "UpdatedDate", string SortOrder = "DESC", int PageNo = 1, int Items = 25)
        {

            string sc = BuildSortClause(SortColumn, SortOrder);
            int CountRecords = 0;
            List<Entities.Skills> LstSkillsList = new List<Entities.Skills>();

            try
            {
                // CountRecords is filled by ref with the total match count used for paging. If the
                // call throws, the list stays empty, the count stays 0 and the error shows through
                // TempData.
                LstSkillsList = _Skills.GetSkillsListByVariable(Search, sc, PageNo, Items, ref CountRecords);
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }

            ViewBag.total = CountRecords;
            ViewBag.pageno = PageNo;
            ViewBag.items = Items;
            ViewBag.lstSkillsList = LstSkillsList;
            ViewBag.sortcolumn = SortColumn;
            ViewBag.sortorder = SortOrder.ToLower();
            ViewBag.Search = Search;

            return View();
        }

        /// <summary>
        /// Builds a clause made only of a declared public property name of Entities.Skills followed
        /// by ASC or DESC. An empty or unmatched column gives an empty string.
        /// </summary>
        private static string BuildSortClause(string sortColumn, string sortOrder)
        {
            if (string.IsNullOrEmpty(sortColumn))
            {
                return "";
            }

            // The lookup ignores case, and property.Name returns the declared spelling, so
            // 'updateddate' with 'asc' would become 'UpdatedDate ASC' if that property exists.
            PropertyInfo property = typeof(Entities.Skills).GetProperty(sortColumn, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            if (property == null)
            {
                return "";
            }

            // Anything other than ASC in any case, including null, falls back to DESC.
            string direction = string.Equals(sortOrder, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC" : "DESC";
            return property.Name + " " + direction;
        }

        #endregion

        #region Insert & Edit Record

        [SkillsController.Authorize]
        [HttpPost]
        public ActionResult InsertSkills(Skills objSkills)
        {
            try
            {
                // Both audit names come from the session user, or an empty string when none is
                // stored. Both dates take the current UTC time, and new records start active.
                objSkills.UpdatedBy = Session["UserName"] != null ? Session["UserName"].ToString() : "";
                objSkills.CreatedBy = Session["UserName"] != null ? Session["UserName"].ToString() : "";
                objSkills.UpdatedDate = DateTime.UtcNow;
                objSkills.CreatedDate = DateTime.UtcNow;
                objSkills.IsActive = true;

                long Result = _Skills.InsertSkills(objSkills);

                // The business layer reports 1 for a new row and 2 when it updated an existing
                // one; any other value is shown as a data error.
                if (Result == 1)
                {
                    TempData["messageType"] = "success";
                    TempData["message"] = "Inserted Record Sucessfully";
                }
                else if (Result == 2)
                {
                    TempData["messageType"] = "warning";
                    TempData["message"] = "Updated Record Sucessfully";
                }
                else
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Data Error";
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = ex.Message;
            }

            // The outcome message sits in TempData, so it survives this redirect and is read on
            // the Index request.
            return RedirectToAction("Index", "Skills");
        }

        [SkillsController.Authorize]
        [HttpPost]
        public ActionResult EditSkills(long SkillId)
        {
            string Html = "";
            try
            {

                int res = 0;

                // res is set by ref, and only 1 means the record was found and its entity is
                // returned for the edit form.
                Skills objSkills = _Skills.GetSkillsListById(SkillId, ref res);

                if (res == 1)
                {
                    return Json(new { type = true, data = objSkills });

                }

                Html = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">Failed Transaction." +
                  "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>" +
                "</ div>";


                return Json(new { type = false, data = Html });

            }
            catch (Exception e)
            {
                Html = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">" + (e.Message) +
                  "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>" +
                "</ div>";

                return Json(new { type = false, data = Html });
            }
        }

        [SkillsController.Authorize]
        [HttpPost]
        public JsonResult SkillsStatus(long SkillId)
        {
            try
            {
                int result = 0;

                long res = _Skills.UpdateSkillsStatus(SkillId);

                // The record is read again after the status change, so the message reports the
                // status it now holds.
                Skills objSkills = _Skills.GetSkillsListById(SkillId, ref result);

                if (res == 1)
                {
                    var updatedMessage = objSkills.IsActive ? "Enable Status Successfully" : "Disable Status Successfully";

                    return Json(new { type = true, messageType = "success", message = updatedMessage });
                }
                return Json(new { type = false, messageType = "error", message = "Failed updating status" });

            }
            catch (Exception e)
            {

                return Json(new { type = false, messageType = "error", message = e.Message });

            }

        }

        [SkillsController.Authorize]
        [HttpPost]
        public ActionResult DeleteSkills(long SkillId)
        {
            try
            {

                long Result = _Skills.DeleteSkills(SkillId);

                if (Result == 1)
                {

                    return Json(new { type = true, messageType = "success", message = "Record Deleted successfully" });
                }

                return Json(new { type = false, messageType = "error", message = "Failed Deleting the Record" });

            }
            catch
            {
                // The exception text is not passed on here; the client only sees a generic failure
                // message.
                return Json(new { type = false, messageType = "error", message = "Failed transaction." });

            }
        }

        [SkillsController.Authorize]
        [HttpPost]

        public ActionResult UpdateOrderNo(long SkillId, int OrderNo)
        {
            string Html = "";
            try
            {

                // Only a result of 1 counts as success. Either way the client gets a ready-made
                // alert under data, and type tells it which kind.
                long Result = _Skills.UpdateSkillsDisplayOrder(SkillId, OrderNo);

                if (Result == 1)
                {
                    Html = "<div class=\"alert alert-success alert-dismissible fade show\" role=\"alert\">Updated OrderNo Successfully." +
                               "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>" +
                             "</ div>";

                    return Json(new { type = true, data = Html });

                }

                Html = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">Failed to OrderNo Record." +
                   "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>" +
                 "</ div>";


                return Json(new { type = false, data = Html });

            }
            catch (Exception e)
            {
                Html = "<div class=\"alert alert-danger alert-dismissible fade show\" role=\"alert\">" + (e.Message) +
                  "<button type=\"button\" class=\"btn-close\" data-bs-dismiss=\"alert\" aria-label=\"Close\"></button>" +
                "</ div>";

                return Json(new { type = false, data = Html });
            }
        }
        #endregion
        #endregion
    }
}
