/*
 * Serves one page of ten entities of a given type under a parent, ordered by ID, and fills ViewBag
 * with the page count and, when there is more than one page, the values the view uses to navigate.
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
        public ViewResult ListArticle(int ParentID, string Type,int Page)
        {
            if (Session["UserID"] == null) InitSession();
            ViewBag.Type = Type;
            ViewBag.ParentID = ParentID;
            int count = (from s in db.Entities where s.ParentID == ParentID && s.Type == Type select s).Count();
            List<Entity> Entities = (from s in db.Entities
                                     where (s.ParentID == ParentID || ParentID == 1) && s.Type == Type
                                     orderby s.ID
                                     select s).Skip((Page - 1) * 10).Take(10).ToList();
            // ParentID 1 matches every parent in the list query, so the count is redone over the
            // whole type to agree with it.
            if (ParentID == 1)
            {

                count = (from s in db.Entities where s.Type == Type select s).Count();
            }
            // Rounds up: 23 entities give 2 + 1 = 3 pages.
            ViewBag.pageCount = count/10 + (count % 10 > 0 ? 1 : 0);
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                // Zero marks a missing previous or next page.
                ViewBag.pPage = Page > 1 ? Page - 1 : 0;
                ViewBag.nPage = ViewBag.pageCount > Page ? Page +1 : 0;
                // Window of up to two pages on each side, clamped to the range; Page 1 of 3 gives
                // 1 to 3.
                ViewBag.pageMin = Page - 2 > 0 ? Page - 2 : 1;
                ViewBag.PageMax = (Page + 2) > ViewBag.pageCount ? ViewBag.pageCount : Page + 2;
            }

            return View(Entities);
        }
    }
}
