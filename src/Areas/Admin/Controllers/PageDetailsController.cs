/*
 * Shows one page record in the admin area. Index loads the record by id through the BLL layer,
 * which queries SQLite, and puts it in ViewBag for the view, adding an alert message to ViewBag
 * when no row matched.
 */
using System.Web.Mvc;

namespace LanleRia.Areas.Admin.Controllers
{
    public class PageDetailsController : Controller
    {
        /// <summary>
        /// One data-access object per controller instance; it keeps no state, and each query opens
        /// its own connection.
        /// </summary>
        BLL.PageDetails _PageDetails = new BLL.PageDetails();

        // GET: /Admin/PageDetails/Index/46 - the landing page that sign-in sends a role to
        public ActionResult Index(long id = 0)
        {
            // GetPageDetailsById sets result to 1 when a row matched and to 0 otherwise; on a miss
            // it returns an empty PageDetails rather than null, so the view always gets an object.
            // An id of 0, as when the URL has none, finds nothing unless a row has PageId 0.
            int result = 0;
            ViewBag.objPageDetails = _PageDetails.GetPageDetailsById(id, ref result);
            if (result != 1)
            {
                // The message is raw HTML markup for the view to output.
                ViewBag.Message = "<div class=\"alert alert-danger alert-dismissable\">Page not found.</div>";
            }
            return View();
        }
    }
}
