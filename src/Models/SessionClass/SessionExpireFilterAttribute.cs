using System.Web.Mvc;

namespace LanleRia.Models.SessionClass
{
    /// <summary>A signed-in request whose session is gone goes to Account/LogOn with str=session.</summary>
    public class SessionExpireFilterAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (filterContext.HttpContext.Session["userid"] == null)
            {
                var urlHelper = new UrlHelper(filterContext.RequestContext);
                filterContext.Result = new RedirectResult(urlHelper.Action("LogOn", "Account", new { area = "Admin", str = "session" }));
                return;
            }
            base.OnActionExecuting(filterContext);
        }
    }
}
