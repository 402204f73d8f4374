/*
 * Reads the site's single AppInfo row and the page and menu data the front end loads at once.
 * FEFinalGetListInitialLoad fills its ref parameters through PageDetails lookups by name, one menu
 * query per group and the AppInfo read. Each of these runs through Db, which opens a separate
 * connection for every query, eleven in all. PageDetails also serves the admin controller's lookup
 * by id.
 */
using System.Collections.Generic;

namespace LanleRia.DAL
{
    public class AppInfo
    {
        public Entities.AppInfo GetAppInfoDetails(ref int result)
        {
            // LIMIT 1 keeps only the first row; result is 1 when the table has a row, otherwise 0
            // with an empty AppInfo.
            return Db.One<Entities.AppInfo>("SELECT * FROM AppInfo LIMIT 1", out result);
        }

        /// <summary>Everything the home page shows: its inner pages by name, the menus by group, and the app info.</summary>
        public void FEFinalGetListInitialLoad(ref Entities.PageDetails IntelligentWorldInnerPages, ref Entities.PageDetails RealWorldInnerPages,
            ref Entities.PageDetails RealApplicationsInnerPages, ref List<Entities.MenuItems> MenuItems, ref List<Entities.MenuItems> MenuItems2,
            ref List<Entities.MenuItems> MenuItems3, ref List<Entities.MenuItems> MenuItems4, ref List<Entities.MenuItems> FooterMenuItems,
            ref Entities.AppInfo objAppInfo, ref List<Entities.MenuItems> QuickLinkItems, ref Entities.PageDetails CustomPatnersInnerPages, ref int result)
        {
            // A missing page comes back as an empty object, not null, because GetPageDetailsByName
            // discards the found flag.
            var pages = new PageDetails();
            IntelligentWorldInnerPages = pages.GetPageDetailsByName("IntelligentWorld");
            RealWorldInnerPages = pages.GetPageDetailsByName("RealWorld");
            RealApplicationsInnerPages = pages.GetPageDetailsByName("RealApplications");
            CustomPatnersInnerPages = pages.GetPageDetailsByName("CustomPatners");
            MenuItems = GetMenuItems("Menu1");
            MenuItems2 = GetMenuItems("Menu2");
            MenuItems3 = GetMenuItems("Menu3");
            MenuItems4 = GetMenuItems("Menu4");
            FooterMenuItems = GetMenuItems("Footer");
            QuickLinkItems = GetMenuItems("QuickLinks");
            // Only this call sets result, so it reports on AppInfo alone and not on the pages or
            // menus.
            objAppInfo = GetAppInfoDetails(ref result);
        }

        List<Entities.MenuItems> GetMenuItems(string MenuGroup)
        {
            // Rows come in OrderNo order, with MenuItemId breaking ties; a group with no rows
            // gives an empty list.
            return Db.List<Entities.MenuItems>("SELECT * FROM MenuItems WHERE MenuGroup = @MenuGroup ORDER BY OrderNo, MenuItemId", new { MenuGroup });
        }
    }

    public class PageDetails
    {
        public Entities.PageDetails GetPageDetailsById(long PageId, ref int result)
        {
            return Db.One<Entities.PageDetails>("SELECT * FROM PageDetails WHERE PageId = @PageId", out result, new { PageId });
        }

        public Entities.PageDetails GetPageDetailsByName(string PageName)
        {
            int result;
            // Db.One requires the found flag, but it is discarded here.
            return Db.One<Entities.PageDetails>("SELECT * FROM PageDetails WHERE PageName = @PageName", out result, new { PageName });
        }
    }
}
