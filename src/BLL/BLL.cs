/*
 * Gives each data-access class a business-layer name; these classes add nothing, so every call
 * runs the inherited DAL method against the database unchanged.
 */
namespace LanleRia.BLL
{
    public class Users : DAL.Users { }

    public class Roles : DAL.Roles { }

    public class MailTemplates : DAL.MailTemplates { }

    public class Enquiries : DAL.Enquiries { }

    public class Skills : DAL.Skills { }

    public class Carriers : DAL.Carriers { }

    public class CarrierRegistrations : DAL.CarrierRegistrations { }

    public class AppInfo : DAL.AppInfo { }

    public class PageDetails : DAL.PageDetails { }
}
