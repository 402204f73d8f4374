/*
 * Names the User area and maps /User/{controller}/{action}/{id}; unlike Admin, it defaults the
 * controller to Home, so /User alone reaches Home's Index action.
 */
using System.Web.Mvc;

namespace LanleRia.Areas.User
{
    public class UserAreaRegistration : AreaRegistration
    {
        public override string AreaName
        {
            get { return "User"; }
        }

        public override void RegisterArea(AreaRegistrationContext context)
        {
            context.MapRoute("User_default", "User/{controller}/{action}/{id}", new { controller = "Home", action = "Index", id = UrlParameter.Optional });
        }
    }
}
