/*
 * Serves one page of ten entities of the given type, under the given parent or under any parent
 * when ParentID is 1, and puts paging values in ViewBag for the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        [AllowAnonymous]
        public ViewResult ListDetail(int ParentID, string Type, int Page)
        {
            List<PridaVik.Models.Entity> List;
            int TotalEntity;
            if (Session["UserID"] == null)
                InitSession();
            ViewBag.Type = Type;
            ViewBag.ParentID = ParentID;

            // Page is one-based, so page 3 skips 20 rows and takes 10; sorting by ID fixes the
            // order before skipping.
            List = db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).OrderBy(s => s.ID).Skip((Page - 1) * 10).Take(10).ToList();
            if (ParentID == 1) List = db.Entities.Where(s => s.Type == Type).OrderBy(s => s.ID).Skip((Page - 1) * 10).Take(10).ToList();
            TotalEntity = 0;
            // Count.
            TotalEntity = db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).Count();
            if (ParentID == 1)
                TotalEntity = db.Entities.Where(s => s.Type == Type).Count();

            // Rounds up, so 25 entities give 2 + 1 = 3 pages.
            ViewBag.pageCount = TotalEntity / 10 + (TotalEntity % 10 > 0 ? 1 : 0);
            // With a single page, no paging values are set.
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                // Zero means there is no previous or next page.
                ViewBag.pPage = Page > 1 ? Page - 1 : 0;
                ViewBag.nPage = ViewBag.pageCount > Page ? Page + 1 : 0;
                // Shows up to two pages either side, kept within 1 and pageCount, so page 3 of 4
                // shows pages 1 to 4.
                ViewBag.pageMin = Page - 2 > 0 ? Page - 2 : 1;
                ViewBag.PageMax = Page + 2 <= ViewBag.pageCount ? Page + 2 : ViewBag.pageCount;
            }
            return View(List);
        }
    }
}
