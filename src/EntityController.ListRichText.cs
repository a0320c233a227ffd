/*
 * Builds one page of up to ten entities, highest ID first, for a rich-text list view, and counts
 * all matching rows to fill pager values in ViewBag. The filter depends on ParentID and Type, and
 * the checks run in order, so a later matching case replaces the earlier list and count. Each
 * count uses the same filter as its list, so the page numbers match the rows shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Transactions;
using PridaVik.Models;
using System.Data;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        //
        // GET: /Entity/

        [AllowAnonymous]
        public ViewResult ListRichText(int ParentID, String Type,int Page)
        {
            List<Entity> Entities;
            int counter;
            // The int cast below expects Session["UserID"] to hold a value after this call.
            if (Session["UserID"] == null)
                InitSession();

            #region / Header for pager /
            ViewBag.Type = Type;
            ViewBag.ParentID = ParentID;

            int sid = (int)Session["UserID"];
            //If the Type are Directory or File, query only with Parent Key
            Entities = db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).OrderByDescending(s => s.ID).Skip((Page -1)*10).Take(10).ToList();

            //If the Type are Root Domain, query only with ParentID
            if (ParentID == 1)
            {
                // ParentID 1 drops the parent filter and lists every entity of the given type.
                Entities = db.Entities.Where(s => s.Type == Type).OrderByDescending(s => s.ID).Skip((Page - 1) * 10).Take(10).ToList();
            }

            //If the type is LeaveMeMsg (Leave Message, filter the result with receiver ID)
            if (Type == "LeaveMeMsg")
            {
                // LeaveMeMsg keeps the parent filter but also requires the current user to be the
                // author or the ParentID to equal the user ID.
                Entities = db.Entities.Where(a => a.ParentID == ParentID && a.Type == Type && (a.AuthorID == sid || a.ParentID == sid)).OrderByDescending(a => a.ID).Skip((Page - 1) * 10).Take(10).ToList();
            }

            //If the type is MySentMsg (My Sent Message MySentMsg, filter the result with receiver ID)
            if (Type == "MySentMsg")
            {
                // MySentMsg ignores ParentID and lists LeaveMeMsg entities written by the current
                // user.
                Entities = db.Entities.Where(a => a.Type == "LeaveMeMsg" && a.AuthorID == sid).OrderByDescending(a=>a.ID).Skip((Page-1)*10).Take(10).ToList();
            }

            counter = 0;

            //If the Type are Directory or File, query only with Parent Key
            counter = db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).Count();

            //If the Type are Root Domain, query only with ParentID
            if (ParentID == 1)
            {
                counter = db.Entities.Where(s => s.Type == Type).Count();
            }


            //If the type is LeaveMeMsg (Leave Message, filter the result with receiver ID)
            if (Type == "LeaveMeMsg")
            {
                counter = db.Entities.Where(a => a.ParentID == ParentID && a.Type == Type && (a.AuthorID == sid || a.ParentID == sid)).OrderByDescending(a => a.ID).Count();
            }


            //If the type is MySentMsg (My Sent Message MySentMsg, filter the result with receiver ID)
            if (Type == "MySentMsg")
            {
                counter = db.Entities.Where(a => a.Type == "LeaveMeMsg" && a.AuthorID == sid).OrderByDescending(a => a.ID).Count();
            }

            // Rounds up, e.g. 23 rows give 2 + 1 = 3 pages and 20 rows give 2.
            ViewBag.pageCount = counter / 10 + (counter%10 > 0 ? 1 : 0);
            // Pager values are set only when there is more than one page.
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                // A value of 0 means there is no previous or next page.
                ViewBag.pPage = Page > 1 ? Page - 1 : 0;
                ViewBag.nPage = (ViewBag.pageCount > Page) ? Page + 1 : 0;
                // The window spans up to two pages on each side, clipped to 1 and pageCount, e.g.
                // page 2 of 3 gives 1 to 3.
                ViewBag.pageMin = Page - 2 > 0 ? Page - 2 : 1;
                ViewBag.PageMax = (((Page + 2) <= ViewBag.pageCount) ? Page + 2 : ViewBag.pageCount);
            }
            #endregion
            return View(Entities);
        }

    }
}
