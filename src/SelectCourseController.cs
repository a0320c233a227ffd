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

        public ActionResult DeleteCourse(int CourseID)
        {
            if (Session["UserID"] == null)
            {
                EntityController ctrl = new EntityController();
                if (!ctrl.InitSession())
                    return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });
            }
            var user = System.Convert.ToString(Session["UserID"]);

            var entity = db.Entities.Where(a => a.ParentID == CourseID && a.Type == "CourseStudent" && a.Name == user).First();

            db.Entities.DeleteObject(entity);

            db.SaveChanges();

            return RedirectToAction("ListMyCourse");
        }
    }
}
