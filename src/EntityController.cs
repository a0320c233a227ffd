/*
 * Builds and reads a tree of Entity rows linked by ParentID, through the Entity Framework object
 * set on db. GetOrgName turns an entity ID into a display name, following rows whose Description
 * is "FK" because those hold another entity's ID in Name. BatchAddCourse shows the batch form, and
 * BatchAddCourseDB handles its post. For every selected class and subject, BatchAddCourseDB makes
 * sure a StudySemester row exists under the class, adds a Course under it, then adds a Credit row
 * and WeekClassHour rows under the course. It saves in stages because each later row needs the
 * generated ID of an earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.ComponentModel;
using System.Data;
using System.Data.Entity.Core.Objects;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public string GetOrgName(string id)
        {
            Entity entityBase;
            int nameID;
            // An empty id returns an empty string; a non-numeric id makes Convert.ToInt32 throw a
            // FormatException.
            if (id == "") return "";
            nameID = Convert.ToInt32(id);
            // The existence check and the fetch are two separate queries; Single throws if more
            // than one row has this ID.
            if (db.Entities.Where(a => a.ID == nameID).Count() > 0)
            {
                entityBase = db.Entities.Single(e => e.ID == nameID);
                // An "FK" row keeps another entity's ID in Name, so the recursion follows that
                // chain until it reaches a row that is not "FK".
                if (entityBase.Description == "FK") return GetOrgName(entityBase.Name); else return entityBase.Name;
            }
            else return "已删除";
        }

        /// <summary>
        /// ParentID and Type go into ViewBag so the form can send them back to BatchAddCourseDB.
        /// </summary>
        public ViewResult BatchAddCourse(int ParentID, string Type, int Page)
        {
           ViewBag.ParentID = ParentID;
           ViewBag.Type = Type;
           return View();
        }
        
        public ActionResult BatchAddCourseDB(int ParentID, string Type, int[] Class, string[] Subject, int Credit, int sHour, int dHour)
        {
            // Every new row below casts Session["UserID"] to int, so the session is set up first
            // when that value is missing.
            if (Session["UserID"] == null) InitSession();
            List<Entity> eList;
            int courseID;
            Entity eSemester = null;

            // The parent entity's Name names the semester and is also parsed into edID, so it must
            // be numeric.
            string eSemesterName = getEntity(ParentID).Name;

            for (int c = 0; c < Class.Length; c++)
            {
                int classID = Class[c];

                for (int s = 0; s < Subject.Length; s++)
                {
                    string subject = Subject[s];
                    
                    // The lookup runs inside the subject loop, so a semester created for the first
                    // subject is found and reused for the rest.
                    eList =
                        (from a in db.Entities
                        where (a.ParentID == classID) && (a.Name == eSemesterName) && (a.Type == "StudySemester")
                        select a)
                        .ToList();
                    
                    if (eList.Count == 0)
                    {
                        Entity eClassTerm = new Entity
                        {

                            ParentID = classID,
                            Name = eSemesterName,
                            Type = "StudySemester",
                            Description = "FK",
                            edID = Convert.ToInt32(eSemesterName),
                            AuthorID = (int)Session["UserID"],
                            DateTime = DateTime.Now,
                        };

                        db.Entities.AddObject(eClassTerm);
                        // Saved at once so the query below can find the new row and read its
                        // generated ID.
                        db.SaveChanges();
                    }

                    eSemester =
                        (from a in db.Entities
                         where (a.ParentID == classID) && (a.Name == eSemesterName) && (a.Type == "StudySemester")
                         select a)
                        .First();

                    Entity eCourse = new Entity
                    {

                        ParentID = eSemester.ID,
                        Name = subject,
                        Type = "Course",
                        Description = "FK",
                        edID = Convert.ToInt32(subject),
                        AuthorID = (int)Session["UserID"],
                        DateTime = DateTime.Now,
                    };

                    db.Entities.AddObject(eCourse);
                    // Saved before the credit and hour rows because they need this course's
                    // database ID.
                    db.SaveChanges();

                    // Ordering by ID descending picks the course just added, even when this
                    // subject already exists under the same semester.
                    courseID =
                    (from a in db.Entities
                     where (a.ParentID == eSemester.ID) && (a.Type == "Course") && (a.Name == subject)
                     orderby a.ID descending
                     select a)
                     .First()
                     .ID;

                    Entity eCredit = new Entity
                    {

                        ParentID = courseID,
                        Name = Convert.ToString(Credit),
                        Type = "Credit",
                        AuthorID = (int)Session["UserID"],
                        DateTime = DateTime.Now,
                    };

                    db.Entities.AddObject(eCredit);

                    // For example, sHour = 3 and dHour = 2 add three rows named "80" and two named
                    // "81"; a zero or negative count adds none.
                    for (int h = 0; h < sHour; h++)
                    {
                        Entity eCWH = new Entity
                        {

                            ParentID = courseID,
                            Name = "80",
                            Type = "WeekClassHour",
                            Description = "FK",
                            edID = 80,
                            AuthorID = (int)Session["UserID"],
                            DateTime = DateTime.Now,
                        };

                        db.Entities.AddObject(eCWH);
                    }

                    for (int h = 0; h < dHour; h++)
                    {
                        Entity eCWH = new Entity
                        {

                            ParentID = courseID,
                            Name = "81",
                            Type = "WeekClassHour",
                            Description = "FK",
                            edID = 81,
                            AuthorID = (int)Session["UserID"],
                            DateTime = DateTime.Now,
                        };

                        db.Entities.AddObject(eCWH);
                    }
                    // One save commits the credit and hour rows together; the semester and course
                    // were already committed, so a failure here leaves a course without them.
                    db.SaveChanges();
                }
            }

            return RedirectToAction("Index", new { id = ParentID, Type = Type, Page = 1, Msg = "批量添加课程成功！" });
        }
    }
}
