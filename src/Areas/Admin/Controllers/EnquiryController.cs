/*
 * Serves the admin pages for enquiries: a filtered, sorted and paged list, a single-record view,
 * JSON endpoints for delete and status changes, and an Excel export. Every action is guarded by
 * the nested AuthorizeAttribute, which reads the role from the forms-auth ticket in "UserCookie"
 * and lets only SuperAdmin through. The list, view, delete and status calls go through the BLL
 * Enquiries object, while the export reads a DataTable directly from the DAL Enquiries object.
 * Errors are caught and turned into TempData messages or JSON status objects instead of being
 * rethrown.
 */
using ClosedXML.Excel;
using LanleRia.BLL;
using LanleRia.DAL;
using LanleRia.Entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;

namespace LanleRia.Areas.Admin.Controllers
{
    public class EnquiryController : Controller
    {
        #region "Declarations"

        /// <summary>
        /// These service objects are created with each controller instance, and every action below
        /// calls into them.
        /// </summary>
        LanleRia.BLL.Enquiries _Enquiry = new LanleRia.BLL.Enquiries();
        LanleRia.DAL.Enquiries _DEnquiries = new LanleRia.DAL.Enquiries();
        private LanleRia.BLL.Users _users = new LanleRia.BLL.Users();
        #endregion
        #region "Autherize Attribute"

        /// <summary>
        /// Because this nested type is named AuthorizeAttribute, it hides
        /// System.Web.Mvc.AuthorizeAttribute inside this controller, so the [AuthorizeAttribute]
        /// tags below apply this filter.
        /// </summary>
        public class AuthorizeAttribute : ActionFilterAttribute
        {
            public override void OnActionExecuting(ActionExecutingContext filterContext)
            {
                string _sUserRole = null;
                var authCookie = filterContext.HttpContext.Request.Cookies["UserCookie"];
                if (authCookie != null)
                {
                    var authTicket = FormsAuthentication.Decrypt(authCookie.Value);
                    if (authTicket != null)
                    {
                        // The ticket's UserData holds a single role name, and the check below
                        // compares that name directly.
                        _sUserRole = authTicket.UserData;
                    }
                }

                // A missing cookie, a ticket that decrypts to null, or empty UserData all end here
                // and redirect to Account/LogOn in the Admin area.
                if (string.IsNullOrEmpty(_sUserRole))
                {
                    var url = new UrlHelper(filterContext.RequestContext);
                    var loginUrl = url.Action("LogOn", "Account", new { area = "Admin" });
                    filterContext.Result = new RedirectResult(loginUrl);
                }
                else
                {

                    // The trailing comma yields an empty entry that RemoveEmptyEntries drops, so
                    // only "SuperAdmin" is allowed. The comparison is ordinal and case-sensitive,
                    // so a role of "superadmin" is sent to Unauthorized.
                    var sRoles = "SuperAdmin,"; 
                    if (!sRoles.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Contains(_sUserRole, StringComparer.Ordinal))
                    {
                        var url = new UrlHelper(filterContext.RequestContext);
                        var unauthorizedUrl = url.Action("Unauthorized", "Account", new { area = "Admin" });
                        filterContext.Result = new RedirectResult(unauthorizedUrl);
                    }
                    else
                        base.OnActionExecuting(filterContext);

                }




            }
        }



        #endregion


        #region "Index"
        [AuthorizeAttribute]

        public ActionResult Index()
        {
            return View();
        }
        #endregion

        #region "EnquiriesList"

        /// <summary>
        /// The filter, sort and paging arguments drive the query. The Is* flags and Mid are only
        /// passed through to the view.
        /// </summary>
        [HttpGet]
        [AuthorizeAttribute]
        public ActionResult EnquiriesList(long EventId = 0, string FromDate = "", string ToDate = "",string search="", string SortColumn = "InsertedTime", string SortOrder = "DESC", int PageNo = 1, int PageItems = 25, bool IsEdit = false, bool IsView = false, bool IsDelete = false, bool IsExport = false, bool IsAdd = false, long Mid = 0)
        {
            int TotalCount = 0;

            // With the defaults this gives "InsertedTime DESC". An empty SortColumn gives "", and
            // SortOrder is then ignored.
            string sSortColumn = SortColumn != "" ? SortColumn + " " + SortOrder : "";
            List<LanleRia.Entities.Enquiries> objlstEnquiries = new List<LanleRia.Entities.Enquiries>();
            try
            {
                // The search text is trimmed and URL-decoded before filtering. TotalCount is
                // filled by ref with the total number of matches, which the view uses for paging.
                objlstEnquiries = _Enquiry.GetEnquiriesListByVariable(EventId, FromDate, ToDate, HttpUtility.UrlDecode(search.Trim()), sSortColumn, PageNo, PageItems, ref TotalCount);
            }
            catch (Exception ex)
            {
                // After a failure the view still renders, with an empty list and a total of 0.
                TempData["messageType"] = "error";
                TempData["message"] = "Failed Transaction";
            }

            ViewBag.total = TotalCount;
            ViewBag.items = PageItems;
            ViewBag.pageno = PageNo;
            ViewBag.sortcolumn = SortColumn;
            // Only the value for the view is lowercased. The sort string above keeps SortOrder as
            // it was passed.
            ViewBag.sortorder = SortOrder.ToLower();
            ViewBag.lstEnquiries = objlstEnquiries;
            ViewBag.EventId = EventId;
            ViewBag.IsEdit = IsEdit;
            ViewBag.IsView = IsView;
            ViewBag.IsDelete = IsDelete;
            ViewBag.IsExport = IsExport;
            ViewBag.IsAdd = IsAdd;
            ViewBag.Mid = Mid;

            return View();
        }
        #endregion


        #region "DeleteEnquiry"
        [AuthorizeAttribute]
        public JsonResult DeleteEnquiry(Int64 EnquiryId)
        {
            try
            {
                // Success is reported only when the BLL returns exactly 1. Any other value gets
                // the failure message.
                var id = _Enquiry.DeleteEnquiry(EnquiryId);
                if (id == 1)
                {
                    return Json(new { status = true, type = "success", message = "Record Deleted successfully" });
                }
                else
                {
                    return Json(new { status = false, type = "error", message = "Failed Deleting the Record" });
                }

            }
            catch (Exception ex)
            {
                return Json(new { status = false, type = "error", message = "Failed transaction." });
            }
        }
        #endregion

        #region "ViewEnquiry"
        [AuthorizeAttribute]
        public ActionResult ViewEnquiry(long EnquiryId, long mid = 0)
        {
            LanleRia.Entities.Enquiries objEnquiry = new LanleRia.Entities.Enquiries();
            int result = 0;

            try
            {
                // The result filled by ref is not read afterwards. A null record is handled just
                // below.
                objEnquiry = _Enquiry.GetEnquirysById(EnquiryId, ref result);
                if (objEnquiry == null)
                {
                    TempData["messageType"] = "error";
                    TempData["message"] = "Sorry, failed processing your request.";
                    // Redirects to the Index action and passes mid back as the route id.
                    return RedirectToAction("Index", "Enquiry", new { id = mid });
                }
            }
            catch (Exception ex)
            {
                TempData["messageType"] = "error";
                TempData["message"] = "Sorry, failed processing your request.";
                return RedirectToAction("Index", "Enquiry", new { id = mid });
            }

            // The view must read the record under the key "objEnquiriy", spelled as it is here.
            ViewBag.objEnquiriy = objEnquiry;
            ViewBag.mid = mid;

            return View();
        }

        #endregion

        #region "EnquiryStatus"
       
        [HttpPost]
        [AuthorizeAttribute]
        public JsonResult EnquiryStatus(Int64 EnquiryId)
        {
            try
            {
                var id = _Enquiry.UpdateEnquiriesStatus(EnquiryId);
                if (id == 1)
                {
                    return Json(new { status = true, type = "success", message = "Updated Status Successfully" });
                }
                else
                {
                    return Json(new { status = false, type = "error", message = "Failed updating status" });
                }

            }
            catch (Exception ex)
            {
                // This action returns the exception text to the client, whereas the other JSON
                // actions return a fixed message.
                return Json(new { status = false, type = "error", message = ex.Message });
            }
        }
        #endregion

        #region UpdateStatus

        [AuthorizeAttribute]
        [HttpPost]
        public JsonResult UpdateStatus(long EnquiryId,string Status)
        {
            try
            {
                var result = _Enquiry.UpdateStatus(EnquiryId, Status);
                // Only a return value of 1 counts as success. Zero and every other value fall
                // through to the warning response.
                if (result != 0 && result == 1)
                {
                    return Json(new { status = true, type = "success", message = "Updated Status  Successfully" });
                }
                else
                    return Json(new { status = false, type = "warning", message = "Failed deleting page" });

            }
            catch (Exception ex)
            {
                return Json(new { status = false, type = "error", message = "Failed transaction." });
            }
        }
        #endregion

        #region "Export Controller Child Records"

        [AuthorizeAttribute]
        
        public void EnquiriesExporttoExcel(long EventId = 0, string FromDate = "", string ToDate = "",string Search="", string SortColumn = "InsertedTime", string SortOrder = "DESC")
        {
            try
            {
                string sSortColumn = SortColumn != "" ? SortColumn + " " + SortOrder : "";

                DataTable ExportDataTable = _DEnquiries.ExportToEnquiries(EventId, FromDate, ToDate, Search, sSortColumn);

                using (XLWorkbook wb = new XLWorkbook())
                {
                    // Each DataTable column becomes a column on the single sheet
                    // "Enquiries-Export".
                    wb.Worksheets.Add(ExportDataTable, "Enquiries-Export");
                    Response.Clear();
                    Response.Buffer = true;
                    Response.Charset = "";
                    Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    // The file name carries the current UTC date in dd-MM-yyyy form after
                    // "Enquiries-Export-".
                    Response.AddHeader("content-disposition", "attachment;filename=Enquiries-Export-" + DateTime.UtcNow.ToString("dd-MM-yyyy") + ".xlsx");
                    // The workbook is saved into memory first and then copied to the response
                    // output in one write.
                    using (MemoryStream MyMemoryStream = new MemoryStream())
                    {
                        wb.SaveAs(MyMemoryStream);
                        MyMemoryStream.WriteTo(Response.OutputStream);
                        Response.Flush();
                        // Ends the response once the buffered file has been flushed, so nothing
                        // else is written after the workbook.
                        Response.End();
                    }
                }
            }
            catch (Exception ex)
            {
                // The action returns nothing, so this message only appears on a later request that
                // reads TempData.
                TempData["messageType"] = "error";
                TempData["message"] = "Failed transaction";
            }
        }

        #endregion
    }
}
