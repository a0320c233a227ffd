/*
 * Controller actions that link existing entities under a parent, delete selected entities, and
 * build readable ancestor paths. AddSelect turns each selected ID into an FK row under the parent,
 * following one level of FK indirection and replacing children of single-valued types.
 * DeleteSelect checks toDelete for each item and removes whole subtrees through DeleteTree.
 * GetPath and GetNavPath climb ParentID links recursively, naming FK rows through GetOrgName, to
 * produce a dash-joined text path or a list of navigation links.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using PridaVik.Models;
using System.Data.Common;
using System.Timers;
using System.Data.Entity.SqlServer;
using System.Security.Cryptography;


namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        // 在库中添加富文本
        public ViewResult AddRichText(int ParentID, string Type, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.Page = Page;
            // The entity is not saved here; it only pre-fills ParentID and Type for the form.
            Entity entity = new Entity() { ParentID = ParentID, Type = Type };
            return View(entity);
        }

        // 在库中添加
        public ActionResult AddSelect(int ParentID, string Type, string[] SelectID)
        {
            int retParentID;
            string retType;

            if (Session["UserID"] == null) InitSession();

            retParentID = ParentID;
            retType = Type;
            if (SelectID == null) return RedirectToAction("Index", new { id = retParentID, Type = retType, Page = 1 });
            foreach (string sID in SelectID)
            {
                if (sID == "") continue;
                string id = sID;

                // For LessonRateStudent each value packs parent, type and ID separated by dots.
                // For example "57.Item.88" gives ParentID 57, Type "Item" and id "88". The
                // overwritten ParentID and Type carry over to later iterations and to the checks
                // after the loop.
                if (retType == "LessonRateStudent")
                {
                    string[] fid = sID.Split('.');
                    ParentID = Convert.ToInt32(fid[0]);
                    Type = fid[1];
                    id = fid[2];
                }

                Entity entity = new Entity();
                entity.ParentID = ParentID;
                entity.Type = Type;
                entity.Name = id;
                entity.edID = Convert.ToInt32(id);
                entity.DateTime = DateTime.Now;
                entity.AuthorID = (int)Session["UserID"];

                // Single throws if the selected ID does not exist. When the selected row is itself
                // an FK link and the type is not WeekHour, the new row takes that link's target as
                // its Name and edID, so it references the target rather than the link.
                Entity name = db.Entities.Single(s => s.ID == entity.edID);
                if (name.Description == "FK" && entity.Type != "WeekHour" )
                {
                    entity.Name = name.Name;
                    entity.edID = Convert.ToInt32(entity.Name);
                }
                entity.Description = "FK";

                // A link is added only when no row with the same parent, type and name exists. The
                // listed types are exempt and may repeat.
                if (db.Entities.Where(s => s.ParentID == ParentID && s.Type == entity.Type && s.Name == entity.Name).Count() == 0 || 
                    entity.Type.Contains( "RatingAddItem" ) || 
                    entity.Type.Contains( "RatingMinusItem" ) || 
                    entity.Type == "FullScoreSubjectWeight" || 
                    entity.Type == "BehaviorSubjectPerformanceWeight" ||
                    entity.Type == "ClassHonor" || 
                    entity.Type == "OralScoreWeight" || 
                    entity.Type == "QuestionnaireSettings" || 
                    entity.Type == "Score" ||
                    entity.Type == "InitIdentifier" || 
                    entity.Type == "GTStudent" ||
                    entity.Type == "Exam" ||
                    entity.Type == "ScoreMultiply" ||
                    entity.Type == "ScoreMultiplyOtherClass" ||
                    entity.Type == "ClassHonorEvaluation" ||
                    entity.Type == "ClassHonorLevelConfig"
                    )
                {

                    // HowMany 1 marks a single-valued type. All existing children of that type
                    // under the parent are deleted with their subtrees first, so the new row
                    // replaces them.
                    if (getEntityDic(entity.Type).HowMany == 1)
                    {
                        var DeleteList = db.Entities.Where(a => a.ParentID == entity.ParentID && a.Type == entity.Type).Select(a => new{ID = a.ID}).ToList();
                        foreach (var e in DeleteList) DeleteTree(e.ID);
                    }

                    db.Entities.AddObject(entity);
                    db.SaveChanges();

                    // The dotted list matches whole type names only, because "." + Type + "." must
                    // appear as one unit, for example ".Teacher.". For these types, when the
                    // parent is not a Course, the selected row id is then removed with DeleteTree,
                    // which also removes FK rows whose Name is that ID.
                    if (@".Student.Teacher.EnrolledStudent.Member.Worker.RejectJoin.".IndexOf("." + Type + ".") >= 0 && getEntity(ParentID).Type != "Course")
                    {
                        DeleteTree(Convert.ToInt32( id));
                        db.SaveChanges();
                    }
                }
            }

            if (Type == "Personalization")
            {
                // Session.Clear drops every session value, so the next request reaches InitSession
                // again through the null UserID checks.
                Session.Clear();
            }

            if (retType == "LessonRateStudent") return RedirectToAction("Index", new { id = retParentID, Type = "LessonRateStudentView", Page = 1 });
            if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("All")) return RedirectToAction("Index", new { id = retParentID, Type = "All", Page = 1 });
            return RedirectToAction("Index", new { id = retParentID, Type = retType, Page = 1 });

        }

        // 在库中删除
        public ActionResult DeleteSelect(int ParentID, string Type, int[] SelectID, int Page)
        {
            if (Session["UserID"] == null) InitSession();

            if (SelectID != null)
            {
                foreach (int sID in SelectID)
                {
                    Entity e = db.Entities.Single(s => s.ID == sID);
                    // Permission is checked per item. The first refused item stops the loop with
                    // an error page, but items already deleted stay deleted, because each deletion
                    // is saved at once.
                    if (toDelete(e))
                    {
                        // For person link types the referenced person row (edID) is deleted rather
                        // than the link itself. DeleteTree then also removes every FK link naming
                        // that person.
                        if (e.Type == "Teacher" || e.Type == "Student" || e.Type == "Worker")
                            DeleteTree(e.edID);
                        else
                            DeleteTree(sID);

                        db.SaveChanges();
                    }
                    else
                    {
                        return RedirectToAction("ErrPage", new { Msg = "你没有删除其中某项的权限！" });
                    }
                }
            }

            if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("All")) return RedirectToAction("Index", new { id = ParentID, Type = "All", Page = Page });
            return RedirectToAction("Index", new { id = ParentID, Type = Type, Page = Page });
        }
        /// <summary>
        /// 层级索引
        /// </summary>
        /// <param name="id"></param>
        /// <param name="layerCount">1则只显示1层，2则显示2级</param>
        /// <returns></returns>
        public string GetPath(int id, int layerCount)
        {
            string path = "";
            string Name = "";
            if (getEntity(id).Type == "User")
            {
                var users = db.Entities.Where(a => (a.Type == "Teacher" || a.Type == "Student") && a.edID == id);
                // A User ID is mapped to the first Teacher or Student link whose edID is that
                // user. If there is none it becomes 0, which yields an empty path.
                id = users.Count() > 0 ? users.First().ID : 0;
            }
            // IDs of 8 and below end the climb and add nothing, as does a spent layerCount. With
            // layerCount 2 on C under B under A the result is "B  -  C". The separator is added
            // only when the ancestor part is non-empty.
            if (id > 8 && layerCount > 0)
            {
                layerCount--;
                if (db.Entities.Where(a => a.ID == id).Count() > 0)
                {
                    Entity e = db.Entities.Single(a => a.ID == id);
                    Name = e.Name;
                    if (e.Description == "FK")
                        Name = GetOrgName(e.Name);
                    path = GetPath(e.ParentID, layerCount)
                        + (GetPath(e.ParentID, layerCount) == "" ? "" : "  -  ")
                        + Name;
                }
                else
                {
                    return "已删除";
                }
            }
            return path;
        }

        /// <summary>
        /// 导航路径：从 id 向上 depth 层的链接，根（1）以下为止
        /// </summary>
        public string GetNavPath(int id, int depth, string Type)
        {
            // The recursion builds from the top ancestor down, so links appear root-first. With
            // depth 2 on C under B, B's item comes before C's.
            if (id <= 1 || depth <= 0) return "";
            Entity e = getEntity(id);
            string Name = e.Description == "FK" ? GetOrgName(e.Name) : e.Name;
            return GetNavPath(e.ParentID, depth - 1, getEntity(e.ParentID).Type)
                + "<li><a href='/Entity/Index/" + id + "?Type=All&Page=1'>" + Name + "</a></li>";
        }
    }
}
