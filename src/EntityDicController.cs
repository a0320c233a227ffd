/*
 * Maintains a tree of EntityDic records, where each record points to its parent through ParentID
 * and siblings are ordered by SN. Index is the main page for one node: it builds a breadcrumb
 * trail with the recursive GetPath and lists the node's children as a menu. The Index, Edit and
 * Delete POST actions change that tree and then redirect back to an Index page. All actions share
 * one data context per controller instance, which Dispose releases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{    
    [Authorize]
    public class EntityDicController : Controller
    {
        private EduDBContainer db = new EduDBContainer();


        #region 系统管理：元数据管理
        public ActionResult IndexStart()
        {
            // Picks the lowest ID as the starting node. First throws if the table is empty.
            int id = db.EntityDics.OrderBy(_ => _.ID).First().ID;
            return RedirectToAction("Index", new vm<int>(id));
        }

        public ViewResult List(int ParentID)
        {
            var entitydics = db.EntityDics.Where(s => s.ParentID == ParentID).OrderBy(s=>s.SN);
            return View(entitydics.ToList());
        }

        public ViewResult Details(int id)
        {
            // Single throws unless exactly one row has this ID, so an unknown id ends in an
            // exception rather than a not-found page.
            EntityDic entitydic = db.EntityDics.Single(e => e.ID == id);
            ViewBag.id = id;
            return View(entitydic);
        }

        /// <summary>
        /// Builds the breadcrumb by recursing through ParentID until an id of zero or less, so the
        /// root comes out first. For example, node 7 under 3 under 0 yields the 3 item followed by
        /// the 7 item.
        /// </summary>
        public string GetPath(int id)
        {
            string result = "";
            if (id > 0)
            {
                EntityDic item = db.EntityDics.Single(e => e.ID == id);
                result = GetPath(item.ParentID)
                    + "<li><a href='/EntityDic/Index/" + item.ID + "'  data-icon='arrow-r'>" + HttpUtility.HtmlEncode(item.Name) + "</a></li>";
            }
            return result;
        }
        public ActionResult Index(int id)
        {
            // The null check runs before the string comparison below, so a missing session value
            // and a wrong user type both go to the logon page.
            if (Session["UserType"] == null)
            {
                return RedirectToAction("LogOn", "Account");
            }
            if ((string)Session["UserType"] != "SchoolAdmin")
            {
                return RedirectToAction("LogOn", "Account");
            }
            ViewBag.ParentID = id;
            ViewBag.GetPath = GetPath(id);
            var entityDic = db.EntityDics.Single(e => e.ID == id);   
            // This query is deferred and only runs when the view enumerates it, while db is still
            // open.
            ViewBag.menuList = db.EntityDics
                .Where(a => a.ParentID == id)
                .OrderBy(a => a.SN)
                .ThenBy(a => a.ID);
            ViewBag.ID = id;
            ViewBag.TypeName = "元数据定义";
            return View();
        }

        [HttpPost]
        public ActionResult Index(EntityDic entityDic)
        {
            if ((string)Session["UserType"] != "SchoolAdmin") return RedirectToAction("LogOn", "Account");
            if (ModelState.IsValid)
            {
                // The posted record is inserted as a child, and afterwards the browser returns to
                // its parent's Index so the new entry appears in the menu.
                db.EntityDics.AddObject(entityDic);
                db.SaveChanges();
                return RedirectToAction("Index", new vm<int>(entityDic.ParentID));
            }
            else
            {
                return View(entityDic);
            }
        }

        public ActionResult Edit(int id)
        {
            EntityDic entityDic = db.EntityDics.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.TypeName = "元数据定义";
            return View(entityDic);
        }

        [HttpPost]
        public ActionResult Edit(EntityDic entityDic)
        {
            if ((string)Session["UserType"] != "SchoolAdmin") return RedirectToAction("LogOn", "Account");
            if (ModelState.IsValid)
            {
                // Attaching the record and marking it Modified writes every property without
                // loading the stored row first.
                db.EntityDics.Attach(entityDic);
                db.ObjectStateManager.ChangeObjectState(entityDic, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index", new vm<int>(entityDic.ID));
            }
            else
            {
                return View(entityDic);
            }
        }

        public ActionResult Delete(int id)
        {
            EntityDic entityDic = db.EntityDics.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.TypeName = "元数据定义";
            return View(entityDic);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            if ((string)Session["UserType"] != "SchoolAdmin") return RedirectToAction("LogOn", "Account");
            EntityDic entityDic = db.EntityDics.Single(e => e.ID == id);
            db.EntityDics.DeleteObject(entityDic);
            db.SaveChanges();
            // ParentID is read from the in-memory object after the delete, so the redirect still
            // targets the parent page.
            return RedirectToAction("Index", new vm<int>(entityDic.ParentID));
        }
        #endregion
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
