/*
 * Lets a signed-in user browse the optional courses under a parent entity, list the courses they
 * joined, and leave one. Courses and enrolments share the Entities table and are told apart by
 * Type. An enrolment is a CourseStudent row whose ParentID is the course and whose Name holds the
 * session UserID.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{    
    [Authorize]
    public class SelectCourseController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        // 会话为空时由 EntityController 初始化
        private bool SessionReady()
        {
            if (Session["UserID"] != null) return true;
            EntityController ctrl = new EntityController();
            ctrl.ControllerContext = ControllerContext;
            return ctrl.InitSession();
        }

        public ActionResult Index(int id)
        {
            if (!SessionReady())
                return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });
            ViewBag.ID = id;
            return View(db.Entities.Where(a => a.ParentID == id && a.Type == "OptionalCourse").OrderBy(a => a.ID).ToList());
        }

        public ActionResult ListMyCourse()
        {
            if (!SessionReady())
                return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });
            var user = System.Convert.ToString(Session["UserID"]);
            // Self-join from each of this user's CourseStudent rows to its parent, keeping only
            // parents of type OptionalCourse.
            var courses = from c in db.Entities
                          join d in db.Entities on c.ParentID equals d.ID
                          where c.Type == "CourseStudent" && c.Name == user && d.Type == "OptionalCourse"
                          orderby d.ID
                          select d;
            return View(courses.ToList());
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteCourse(int CourseID)
        {
            if (!SessionReady())
                return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });
            var user = System.Convert.ToString(Session["UserID"]);

            // First throws when the user has no enrolment in this course. If several match, only
            // the first one is deleted.
            var entity = db.Entities.Where(a => a.ParentID == CourseID && a.Type == "CourseStudent" && a.Name == user).First();

            db.Entities.DeleteObject(entity);

            db.SaveChanges();

            return RedirectToAction("ListMyCourse");
        }
    }
}
