/*
 * Returns one ten-item page of MicroBlog entities, newest first, and fills ViewBag with paging
 * values for the view; ParentID and Type are only passed through.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Management;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        //
        // GET: /Entity/BlogList/

        public ViewResult BlogList(int ParentID, string Type, int Page)
        {
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.pageCount = 0;
            int count = db.Entities.Where(a => a.Type == "MicroBlog").Count();
            // Ceiling division: 23 entries give 2 + 1 = 3 pages.
            ViewBag.pageCount = count / 10 + (count % 10 > 0 ? 1 : 0);
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                // 0 means there is no previous page; nPage likewise uses 0 when there is no next
                // page.
                ViewBag.pPage = Page > 1 ? Page - 1 : 0;
                ViewBag.nPage = (Page < ViewBag.pageCount) ? Page + 1 : 0;
                // Window spans up to two pages each side, clamped to 1..pageCount; Page 3 of 4
                // gives 1..4.
                ViewBag.pageMin = (Page - 2) > 0 ? Page - 2 : 1;
                ViewBag.PageMax = Page + 2 < ViewBag.pageCount ? Page + 2 : ViewBag.pageCount;
            }
            // Page 1 skips 0 rows, Page 2 skips 10.
            List<Entity> m = db.Entities.Where(a => a.Type=="MicroBlog").OrderByDescending(a => a.DateTime).Skip((Page-1)*10).Take(10).ToList();
            return View(m);
        }
    }

}
