/*
 * Builds the view data for a page that lists, class by class, the students of a grade who are
 * enrolled in fewer optional courses under the given entity than a minimum. It finds the grade
 * through the given entity's parent and reads an optional "MinimumCourse" setting. It then queries
 * class and student pairs, resolves names marked "FK", and puts the rows and display settings into
 * ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Data.Entity.Core.Objects;


namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
      
        #region Area
        public ViewResult AreaStudentProject(int ParentID,string Type)
        {
            #region define
            ViewBag.ParentID = ParentID;
            List<Tree2> Tree = new List<Tree2>();
            int gradeid;
            int minimumC;
            #endregion

            // First throws if no entity has this ID. The parent of the given entity is taken as
            // the grade whose classes are listed.
            gradeid = db.Entities.First(a => a.ID == ParentID).ParentID;

            #region 要執行課程時的最少課程數
            minimumC = 20;
            if (db.Entities.Where(a => a.ParentID == ParentID && a.Type == "MinimumCourse").Count() > 0)
            {
                // The override's number is stored in Name, and Convert.ToInt32 throws if it is not
                // numeric. Without the override, the limit stays at 20.
                minimumC = Convert.ToInt32(db.Entities.Where(a => a.ParentID == ParentID && a.Type == "MinimumCourse").First().Name);
            }
            #endregion

            #region 班級課程
            // A student is kept when fewer than minimumC CourseStudent rows share its edID. Only
            // rows under OptionalCourse children of ParentID count. With minimumC 20, a student
            // with 19 such rows is listed and one with 20 is not.
            var classStudents = from a in db.Entities
                         join b in db.Entities on a.ID equals b.ParentID
                         where a.Type == "Class" && b.Type == "Student"
                         && a.ParentID == gradeid
                         && (from c in db.Entities
                             join d in db.Entities on c.ParentID equals d.ID
                             where c.Type == "CourseStudent" && d.Type == "OptionalCourse"
                             && d.ParentID == ParentID
                             select c).Count(s => s.edID == b.edID) < minimumC
                         orderby a.Name, b.ID
                         select new
                         {
                             ID1 = a.ID,
                             Name1 = a.Name,
                             Description1=a.Description,
                             ID2 =b.edID,
                             Name2=b.Name,
                             Description2=b.Description
                         };

            foreach (var item in classStudents)
            {
                Tree2 tree = new Tree2();
                tree.ID1 = item.ID1;
                // A Description of "FK" means Name is a key that GetOrgName turns into a display
                // name. Other names are shown as stored.
                if (item.Description1 == "FK")
                    tree.Name1 = GetOrgName(item.Name1);
                else tree.Name1 = item.Name1;
                // ID2 holds the student's edID, the key used in the enrollment count, not the
                // student row's ID.
                tree.ID2 = item.ID2;
                if (item.Description2 == "FK") 
                    tree.Name2 = GetOrgName(item.Name2);
                 else tree.Name2 = item.Name2; 
                Tree.Add(tree);
            }
            ViewBag.Tree = Tree;
            #endregion

            #region 一個節點有幾個單位(上限2個)
            ViewBag.TypeCount = 2;
            #endregion

            #region 一個單位有幾筆資料
            // The settings entry is chosen by the Type argument.
            ViewBag.HowMany = getEntityDic(Type).HowMany;
            #endregion
            return View();
        }
        #endregion
    }
}
