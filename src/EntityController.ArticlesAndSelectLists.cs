/*
 * Display actions for single media articles and for pick lists of entities. The article actions
 * load one entity, decide through toDelete whether the viewer may edit it, and resolve the
 * author's name. The three pick-list actions resolve a source parent from FromParentID and list
 * that parent's children of FromType. They show FK rows by their target's name through GetOrgName
 * and differ only in the view each renders.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public ViewResult ArticleVideo(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            // Single throws if id does not exist. A missing author only gives a blank name,
            // because getEntity returns a placeholder.
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;                     
            ViewBag.Page = Page;
            // The Write flag reuses the delete permission check.
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }

        public ViewResult ArticleFile(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            // Same steps as ArticleVideo. Only the rendered view differs, since View(entity) picks
            // the view by action name.
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }

        public ViewResult SelectList(int FromParentID, string FromType, int ParentID, string Type)
        {
            List<Entity> Result;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            // FromParentID doubles as a mode code. When it equals one of the
            // InputConfigFromPIDType values, it is replaced by the parent itself, the grandparent,
            // or the nearest Class, Grade or Section ancestor. Any other value passes through as a
            // literal parent ID.
            switch(FromParentID)
            {
                case (int)InputConfigFromPIDType.FromParentID:
                    FromParentID = ParentID;
                    break;
                case (int)InputConfigFromPIDType.FromGrandpaID:
                    FromParentID = getEntity(ParentID).ParentID;
                    break;
                case (int)InputConfigFromPIDType.FromClassID:
                    // GetParentTypeID yields 0 when no ancestor has that type, and the query then
                    // lists children of parent 0.
                    FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                    break;
                case (int)InputConfigFromPIDType.FromGradeID:
                    FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                    break;
                case (int)InputConfigFromPIDType.FromSectionID:
                    FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                    break;
            }
            // Names are rewritten on the loaded objects only for display; nothing in this action
            // saves them.
            Result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
            foreach (Entity entity in Result)
                if (entity.Description == "FK")
                    entity.Name = GetOrgName(entity.Name);
            return View(Result);
        }

        public ViewResult SelectListLeaf(int FromParentID, string FromType, int ParentID, string Type)
        {
            {
                List<Entity> Result;
                ViewBag.ParentID = ParentID;
                ViewBag.Type = Type;
                // Same resolution and listing as SelectList; the result goes to the SelectListLeaf
                // view.
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        FromParentID = getEntity(ParentID).ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromClassID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                        break;
                    case (int)InputConfigFromPIDType.FromGradeID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                        break;
                    case (int)InputConfigFromPIDType.FromSectionID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                        break;
                }
                Result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
                foreach (Entity entity in Result)
                    if (entity.Description == "FK")
                        entity.Name = GetOrgName(entity.Name);
                return View(Result);
            }
        }

        public ViewResult SelectList3Leaf(int FromParentID, string FromType, int ParentID, string Type)
        {
            {
                List<Entity> Result;
                ViewBag.ParentID = ParentID;
                ViewBag.Type = Type;
                // Same logic again, rendered with the SelectList3Leaf view.
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        FromParentID = getEntity(ParentID).ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromClassID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                        break;
                    case (int)InputConfigFromPIDType.FromGradeID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                        break;
                    case (int)InputConfigFromPIDType.FromSectionID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                        break;
                }
                Result = db.Entities.Where(s => s.ParentID == FromParentID).Where(s => s.Type == FromType).ToList();
                foreach (Entity entity in Result)
                    if (entity.Description == "FK")
                        entity.Name = GetOrgName(entity.Name);
                return View(Result);
            }
        }
    }
}
