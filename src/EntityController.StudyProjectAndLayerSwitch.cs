/*
 * Two MVC actions render views for a parent entity: one lists the users behind that parent's
 * students who are not members of any online study project, and the other hands a tree list to a
 * layer-switch view.
 */
namespace PridaVik.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    using System.Web.UI;
    using System.Linq.Expressions;
    using System.Web.UI.WebControls;
    using System.Data.Entity.Core.Objects;
    using PridaVik.Models;
    using System.Web.Mvc;
    using System.Reflection.Emit;

    public partial class EntityController : Controller
    {
        public ViewResult ListOneClassStudentNoStudyProject(int ParentID, string Type)
        {
            ViewBag.ParentID = ParentID;
            // Each Student child of the parent is joined to its User entity through edID. The
            // subquery drops a student when that same edID appears as a Member child of any
            // OnlineStudyProject.
            var one = from c in this.db.Entities
                      join a in this.db.Entities on c.edID equals a.ID
                      where (c.ParentID == ParentID) && (c.Type == "Student") && (a.Type == "User")
                          && (from d in this.db.Entities
                              join e in this.db.Entities on d.ID equals e.ParentID
                              where (d.Type == "OnlineStudyProject") && (e.Type == "Member") && (e.edID == c.edID)
                              select d).Count() == 0
                      orderby c.ID
                      select a;

            // The query is passed unexecuted, so it runs when the view enumerates it, with rows
            // ordered by the student entity's ID.
            return View(one);
        }

        public ViewResult ListLayerSwitch(int ParentID, List<PridaVik.Models.Tree3> ListTree3, int TypeCount)
        {
            ViewBag.ParentID = ParentID;
            // The view reads the tree list from ViewBag rather than as its model.
            ViewBag.Tree = ListTree3;
            ViewBag.TypeCount = 3;
            return View();
        }

    }
}
