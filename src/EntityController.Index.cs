/*
 * Builds the listing page for one entity: it loads the entity, works out which child types the
 * current user may read and write, and passes menus, content types, navigation and paging data to
 * the view through ViewBag. Child types come from a self-join of EntityDics, where a child row's
 * ParentID points to the dictionary row of the parent type, ordered by SN and then ID. The session
 * carries the user ID, a cached platform menu and the display version between requests. The
 * helpers toRead, toWrite, getEntityDic, GetOrgName and GetNavPath are members of the same partial
 * controller.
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
        public ActionResult Index(int id, string Type, int Page, string Msg,string BriefPage)
        {
            if (Session["UserID"] == null) InitSession();
            // An anonymous session (UserID 0) may only open entities whose ID is below 8; anything
            // higher sends it to the logon page.
            if ((int)Session["UserID"] == 0 & id >= 8) return Redirect("/Account/LogOn");
            db.CommandTimeout = 180;

            // Single throws if no entity has this ID.
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.ParentType = entity.Type;

            // The platform menu is built at most once per session and is skipped on brief-page
            // requests, so later permission changes don't show until the session entry is cleared.
            if (BriefPage == null & Session["platfromMenuList"] == null)
            {
                List<EntityDic> platformMenu = new List<EntityDic>();
                List<EntityDic> sectionDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == "Section" & h.b.SN < 500).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();
                if (entity.Type == "Section" & Session["SysID"] == "2") sectionDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & (h.b.SN < 10 || (h.b.SN >= 30 & h.b.SN <= 35))).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();
                if (entity.Type == "Section" & Session["SysID"] == "3") sectionDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & (h.b.SN < 10 || (h.b.SN >= 40 & h.b.SN <= 59))).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();
                // Read rights for the platform menu are always checked against entity 8, not the
                // requested entity.
                foreach (EntityDic c in sectionDics) if (toRead(8, c.Type, c.R)) platformMenu.Add(c);
                Session["platfromMenuList"] = platformMenu;
            }

            ViewBag.BriefPage = BriefPage;

            List<EntityDic> menuList = new List<EntityDic>();
            List<EntityDic> ContentList = new List<EntityDic>();

            if (id > 1)
            {
                ViewBag.ParentsParent = db.Entities.Where(a => a.ID == id).First().ParentID;
                ViewBag.ParentAction = this.getEntityDic(entity.Type).Action;
            }

            List<EntityDic> childDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & h.b.SN < 500).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();

            // A Section entity only lists child types with SN 0 or 1 in its menu.
            if (entity.Type == "Section") childDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & h.b.SN <= 1).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();

            string Name = entity.Name;
            // When Description is "FK", Name holds a key that GetOrgName resolves to a display
            // name.
            if (entity.Description == "FK") { Name = GetOrgName(entity.Name); }

            // The first menu entry is the "All" item, labelled with the entity's own name.
            menuList.Add(new EntityDic() { Type = "All", Name = Name + "：", Description = entity.Description });
            foreach (EntityDic c in childDics) if (toRead(id, c.Type, c.R)) menuList.Add(c);

            ViewBag.menuList = menuList;
            if (Type == null) Type = "All";
            ViewBag.Write = false;
            if (Type != "All")
            {
                childDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => (h.a.Type == entity.Type & h.b.Type == Type) & h.b.SN < 500).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();
                // First throws if Type is not a child type of this entity's type, so an unknown
                // Type in the query string fails the request.
                EntityDic typeDic = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & h.b.Type == Type).Select(h => h.b).First();
                ViewBag.Write = toWrite(entity, typeDic);
            }
            else
            {
                // The "All" view shows types with SN 0 or 1 plus those flagged ShowInAll or
                // ShowLeaf in Description.
                childDics = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(h => h.a.Type == entity.Type & h.b.SN < 500 & (h.b.SN <= 1 || h.b.Description.Contains("ShowInAll") || h.b.Description.Contains("ShowLeaf"))).OrderBy(h => h.b.SN).ThenBy(h => h.b.ID).Select(h => h.b).ToList();
            }

            foreach (EntityDic c in childDics)
            {
                if(entity.Type == "Section" & Type == "All" & Session["SysID"] == "1" & c.SN > 1) continue;
                if(entity.Type == "Section" & Type == "All" & Session["SysID"] == "2" & (c.SN < 30 || c.SN > 39)) continue;
                if(entity.Type == "Section" & Type == "All" & Session["SysID"] == "3" & (c.SN < 40 || c.SN > 49)) continue;
                // Each readable type is copied into a new EntityDic with W set to "true" or
                // "false" from toWrite, so the rows returned by the query keep their own W.
                if (toRead(id, c.Type, c.R)) ContentList.Add(new EntityDic() { Type = c.Type, Name = c.Name, Description = c.Description, Action = c.Action, HowMany = c.HowMany, FromID = c.FromID, FromType = c.FromType, TreePlace = c.TreePlace, DefaultVal = c.DefaultVal, W = toWrite(entity, c) ? "true" : "false" });
            }

            ViewBag.ContentList = ContentList;
            ViewBag.ParentID = id;
            ViewBag.TreePlace = getEntityDic(entity.Type).TreePlace;
            ViewBag.ID = id;
            ViewBag.Type = Type;
            if (Type != "All") 
                ViewBag.TypeName = getEntityDic(Type).Name;
            else
                ViewBag.TypeName = this.getEntityDic(ViewBag.ParentType).Name;
            
            ViewBag.Page = Page;

            if (entity.Type == "CourseInvolvedArea" || entity.Type == "InvolvedArea")
            {
                var i = (int)Session["UserID"];
                var user = db.Entities.Single(e => e.ID == i);
                // Create is set only when the entity's Name equals the user's ParentID as text,
                // for example Name "12" and ParentID 12.
                if (entity.Name == Convert.ToString(user.ParentID))
                    ViewBag.Create = true;
            }

            if (Session["Version"] == null) Session["Version"] = "PC";
            // The PC version passes 4 to GetNavPath and other versions pass 3.
            if ((string)Session["Version"] == "PC")
                ViewBag.GetNavPath = GetNavPath(id, 4, entity.Type);
            else
                ViewBag.GetNavPath = GetNavPath(id, 3, entity.Type);
            if (Msg != null) ViewBag.Msg = Msg;
            return View();
        }
    }
}
