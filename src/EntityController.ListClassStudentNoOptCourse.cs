/*
 * Lists the students of the classes picked for course selection under one parent entity who are
 * linked to fewer optional courses of that parent than a minimum count. One query joins classes to
 * their students and counts each student's course links. Each row becomes a Tree2 pair of class
 * and student. The view receives the list and its settings through ViewBag.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{ 
    public partial class EntityController : Controller
    {
        public ViewResult ListClassStudentNoOptCourse(int ParentID, string Type)
        {
            #region base
            ViewBag.ParentID = ParentID;
            #endregion
            List<Tree2> tree2 = new List<Tree2>();
            // Classes are picked by the edID values of SelectCourseClass children, which are
            // compared with class IDs in the query below.
            int[] classID = db.Entities.Where(a => a.ParentID == ParentID && a.Type == "SelectCourseClass").Select(a => a.edID).ToArray();
            // Stays 999 when there is no MinimumCourse entity. Otherwise the first one's Name must
            // parse as an integer, or Convert.ToInt32 throws.
            int minimumC = 999;
            if (db.Entities.Where(a => a.ParentID == ParentID && a.Type == "MinimumCourse").Count() > 0)
                minimumC = Convert.ToInt32(db.Entities.Where(a => a.ParentID == ParentID && a.Type == "MinimumCourse").First().Name);
            // A student with edID 7 and two CourseStudent rows (edID 7) under this parent's
            // OptionalCourse entities is listed when the minimum is 3, but not when it is 2.
            var results =
                    from a in db.Entities
                    join b in db.Entities on a.ID equals b.ParentID
                    where a.Type == "Class" && b.Type == "Student" && classID.Contains(a.ID)
                        && (from c in db.Entities
                            join d in db.Entities on c.ParentID equals d.ID
                            where c.Type == "CourseStudent" && d.Type == "OptionalCourse" && d.ParentID == ParentID
                            select c).Count(s => s.edID == b.edID) < minimumC
                    orderby a.Name, b.ID
                    select new
                    {
                        ID1 = a.ID,
                        Name1 = a.Name,
                        Description1 = a.Description,
                        ID2 = b.edID,
                        Name2 = b.Name,
                        Description2 = b.Description
                    };
            foreach (var result in results)
            {
                Tree2 item = new Tree2();
                item.ID1 = result.ID1;
                // An "FK" description makes the stored Name go through GetOrgName instead of being
                // shown as is.
                if (result.Description1 == "FK")
                    item.Name1 = GetOrgName(result.Name1);
                else
                    item.Name1 = result.Name1;

                item.ID2 = result.ID2;
                if (result.Description2 == "FK")
                    item.Name2 = GetOrgName(result.Name2);
                else
                    item.Name2 = result.Name2;
                tree2.Add(item);
            }

            ViewBag.Tree = tree2;  

            #region 页面大小、页码与总页数
            ViewBag.TypeCount = 2;
            // HowMany comes from getEntityDic for the requested Type.
            ViewBag.HowMany = getEntityDic(Type).HowMany;
            #endregion

            return View();
        }
    }
}
