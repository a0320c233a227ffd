/*
 * Builds a paged list of child entities ranked by the average numeric value of their
 * grandchildren, for display in a view. The SQL comes from a one-shot session value or, failing
 * that, a built-in aggregate query. Results are cut into pages of twenty, and counts and
 * navigation bounds go into ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using PridaVik.Models;
using Website;
using Ionic.Zip;
using Microsoft.Win32;
using System.Management;
using MvcPaging;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.Entity.Core.Objects;
using System.Web.UI.WebControls.WebParts;
using System.Net.Mail;
using System.Security.Cryptography;
using Npgsql;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Data;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public ViewResult ListTeacherAndRate(int ParentID, string Type, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            string ss = null;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.pageCount = 0;
            ViewBag.Page = Page;
            // A query left in session is used once and then cleared, so later requests fall back
            // to the default query.
            ss = (string)Session["Qs"];
            Session["Qs"] = null;
            // The default query averages grandchild Names cast to float for each child of
            // ParentID. It uses each child's Name as an ID to look up a display name, and sorts by
            // highest average first.
            if (ss == null)
                ss = "SELECT        g.ID AS ID, n.Name as Name, cast(g.Expr1 as float) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM            Entities AS a INNER JOIN                           Entities AS b ON a.ID = b.ParentID INNER JOIN                          Entities AS c ON b.ID = c.ParentID  WHERE        (a.ParentID = " + ParentID + ")  GROUP BY a.ID,a.Name) AS g LEFT OUTER JOIN  Entities AS n ON CAST(g.Name AS int) = n.ID ORDER BY g.Expr1 desc";
            // Page is 1-based, so page 3 skips 40 rows and takes 20.
            List<DynamicData> Datalist = db.ExecuteStoreQuery<DynamicData>(ss).Skip((Page - 1) * 20).Take(20).ToList();
            ViewBag.Datalist = Datalist;
            int RecordCount = 0;
            // ParentID 1 counts every entity of the given Type, whatever its parent.
            if (ParentID == 1)
                RecordCount = db.Entities.Where(s => s.Type == Type).Count();
            else
            {
                if (ss != null)
                    RecordCount = db.ExecuteStoreQuery<object>(ss).Count();
                else
                    RecordCount = db.Entities.Where(s => s.ParentID == ParentID).Where(s => s.Type == Type).Count();
            }
            ViewBag.RecordCount = RecordCount;
            ViewBag.AllCount = db.Entities.Where(s => s.ParentID == ParentID).Where(s => s.Type == Type).Count();
            // This is ceiling division: 41 records give 2 + 1 = 3 pages.
            ViewBag.pageCount = RecordCount / 20 + ((RecordCount % 20 > 0) ? 1 : 0);
            if (db.Entities.Where(s => s.ParentID == ParentID).Where(s => s.Type == Type).Count() > 0)
                ViewBag.Delete = toDelete(db.Entities.Where(s => s.ParentID == ParentID).Where(s => s.Type == Type).First());
            else
                ViewBag.Delete = false;
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                ViewBag.pPage = Page > 1 ? Page - 1 : 0;
                ViewBag.nPage = ViewBag.pageCount > Page ? Page + 1 : 0;
                // Page links span up to two pages on either side, clamped to 1 and pageCount.
                // pPage and nPage are 0 when there is no previous or next page.
                ViewBag.pageMin = Page - 2 > 0 ? Page - 2 : 1;
                ViewBag.PageMax = (Page + 2 > ViewBag.pageCount) ? ViewBag.pageCount : Page + 2;
            }
            return View();
        }
    }
}
