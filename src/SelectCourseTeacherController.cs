/*
 * Shows the teacher course-selection page for one entity after making sure the session holds a
 * UserID. The entity's Name is read as a semester ID and passed to the view.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    [Authorize]
    public class SelectCourseTeacherController : Controller
    {
        private EduDBContainer db = new EduDBContainer();
        //
        // GET: /SelectCourseTeacher/
        public ActionResult Index(int id)
        {
            if (Session["UserID"] == null)
            {
                EntityController ctrl = new EntityController();
                ctrl.ControllerContext = ControllerContext;
                if (!ctrl.InitSession())
                    return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });
            }

            // First throws if no entity has this ID, and Convert.ToInt32 throws if Name is not
            // numeric.
            int semesterID=System.Convert.ToInt32(db.Entities.Where(a => a.ID == id).First().Name);
            ViewBag.SemesterID = semesterID;
            return View();
        }
    }

}
