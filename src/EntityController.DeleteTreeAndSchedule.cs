/*
 * Recursive deletion of an entity with everything that hangs off it, plus small actions for the
 * view version, scoring and scheduling pages. DeleteTree removes children first, then FK rows that
 * name the entity, then any stored media file and linked membership account, and finally the row
 * itself, saving after each row. The db context created here is shared by every part of this
 * controller and disposed with it.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using PridaVik.Models;
using System.IO;
using System.Net.Mail;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        /// <summary>
        /// One context per controller instance; all queries and SaveChanges calls made during the
        /// request go through it.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        public bool DeleteTree(int id)
        {
            // Children go first, so no row is removed while others still point at it by ParentID.
            if (db.Entities.Where(s => s.ParentID == id).Count() > 0)
            {
                foreach (var item in db.Entities.Where(s => s.ParentID == id).ToList())
                {
                    DeleteTree(item.ID);
                }
            }

            // FK links store the target ID as text in Name, so they are found by comparing with
            // the ID's string form; for example entity 42 is named by rows whose Name is "42".
            string sid = Convert.ToString(id);
            if (db.Entities.Where(s => s.Name == sid).Where(s => s.Description == "FK").Count() > 0)
            {
                foreach (var item in db.Entities.Where(s => s.Name == sid).Where(s => s.Description == "FK").ToList())
                {
                    DeleteTree(item.ID);
                }
            }

            Entity entity = db.Entities.Single(e => e.ID == id);

            if (entity.Description == "Image" || entity.Description == "Audio" || entity.Description == "Video")
            {
                string delURL = Server.MapPath("~/Files/" + entity.Description + "/") + entity.Name;
                // Any error while deleting the file is ignored, so the database row is still
                // removed.
                try { System.IO.File.Delete(delURL); }
                catch (Exception e) { }
            }
            if (entity.Type == "ParentAccount" || entity.Type == "CreateAccount")
            {
                // For account nodes, the parent entity's ID as text is the membership Email key.
                // The Membership and User rows are deleted and saved together with the entity.
                string userID = Convert.ToString(entity.ParentID);
                if (db.Memberships.Where(s => s.Email == userID).Count() > 0)
                {
                    Memberships ms = db.Memberships.Where(s => s.Email == userID).First();
                    Users user = db.Users.Where(s => s.UserId == ms.UserId).First();
                    db.Memberships.DeleteObject(ms);
                    db.Users.DeleteObject(user);
                }
            }

            db.Entities.DeleteObject(entity);
            db.SaveChanges();
            // Returns true whenever the call completes; failures surface as exceptions, for
            // example from Single when id is absent.
            return true;
        }

        public ActionResult ChangeVersion(int id)
        {
            // A missing Version counts as PC, so the first toggle switches to MB.
            if (Session["Version"] == null || (string)Session["Version"] == "PC")
                Session["Version"] = "MB";
            else
                Session["Version"] = "PC";
            return RedirectToAction("Index", new { ID = id, Page = 1 });
        }

        public ActionResult AddScore(int ParentID, string Type)
        {
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.ID = ParentID;

            return View();
        }

        public ActionResult InitiateSchedule(int id)
        {
            ViewBag.ID = id;

            return View();
        }

        public ActionResult InitiateScheduleDB(int id)
        {
            // Removes every ScheduleData row of this teacher and saves once at the end.
            var rs = from s in db.ScheduleDatas
                     where s.TeacherID == id
                     select s;
            foreach (ScheduleData item in rs)
            {
                db.ScheduleDatas.DeleteObject(item);
            }
            db.SaveChanges();
            return RedirectToAction("Index", new { ID = id, TeacherOrStudent = "All", Page = 1 });
        }

        public ActionResult AutoScheduleProcess(int id)
        {
            ViewBag.ID = id;

            return View();
        }


        public ActionResult AutoScheduleProcessSys(int id)
        {
            // Runs the schedule computation synchronously on a new ScheduleController before
            // redirecting to its results.
            new ScheduleController().AutoScheduleProcess(id);
            return RedirectToAction("Index", "Schedule", new { ScheduleProjectID = id });
        }

        public ActionResult SelectCourse(int id, String Type)
        {
            return RedirectToAction("Index", "SelectCourse", new { ID = id });
        }

        public ActionResult SelectCourseTeacher(int id, String Type)
        {
            return RedirectToAction("Index", "SelectCourseTeacher", new { ID = id });
        }

        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
