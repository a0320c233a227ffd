/*
 * Serves list, detail, create, edit and delete pages for WeekCoursePlan records, each linking a
 * Course to a WeekSkema. All actions share one EduDBContainer context that the controller owns and
 * disposes along with itself. GET forms fill two dropdowns from the Courses and WeekSkemas tables.
 * POST actions either save and redirect to Index, or, on invalid input, refill both dropdowns with
 * the submitted keys selected and show the form again.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public class WeekCoursePlanController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        //
        // GET: /WeekCoursePlan/

        public ViewResult Index()
        {
            // Both related entities are loaded in the same query, so the list can show course and
            // schedule data for every row without further queries.
            var weekcourseplans = db.WeekCoursePlans.Include("Course").Include("WeekSkema");
            return View(weekcourseplans.ToList());
        }

        //
        // GET: /WeekCoursePlan/Details/5

        public ViewResult Details(int id)
        {
            // Single throws when the ID matches no row, as well as when it matches several.
            WeekCoursePlan weekcourseplan = db.WeekCoursePlans.Single(w => w.ID == id);
            return View(weekcourseplan);
        }

        //
        // GET: /WeekCoursePlan/Create

        public ActionResult Create()
        {
            ViewBag.CourseID = new SelectList(db.Courses, "ID", "Name");
            // For WeekSkema the ID serves as both the submitted value and the shown text, so users
            // pick a schedule by its number.
            ViewBag.WeekSkemaID = new SelectList(db.WeekSkemas, "ID", "ID");
            return View();
        } 

        //
        // POST: /WeekCoursePlan/Create

        [HttpPost]
        public ActionResult Create(WeekCoursePlan weekcourseplan)
        {
            if (ModelState.IsValid)
            {
                db.WeekCoursePlans.AddObject(weekcourseplan);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // ViewBag is empty on a new request, so both lists are rebuilt here, and passing the
            // posted IDs keeps the user's selections in place.
            ViewBag.CourseID = new SelectList(db.Courses, "ID", "Name", weekcourseplan.CourseID);
            ViewBag.WeekSkemaID = new SelectList(db.WeekSkemas, "ID", "ID", weekcourseplan.WeekSkemaID);
            return View(weekcourseplan);
        }
        
        //
        // GET: /WeekCoursePlan/Edit/5
 
        public ActionResult Edit(int id)
        {
            WeekCoursePlan weekcourseplan = db.WeekCoursePlans.Single(w => w.ID == id);
            // The entry's current foreign keys preselect its course and schedule in the form.
            ViewBag.CourseID = new SelectList(db.Courses, "ID", "Name", weekcourseplan.CourseID);
            ViewBag.WeekSkemaID = new SelectList(db.WeekSkemas, "ID", "ID", weekcourseplan.WeekSkemaID);
            return View(weekcourseplan);
        }

        //
        // POST: /WeekCoursePlan/Edit/5

        [HttpPost]
        public ActionResult Edit(WeekCoursePlan weekcourseplan)
        {
            if (ModelState.IsValid)
            {
                // Attaching and then marking Modified makes SaveChanges update every column of the
                // row with this ID from the posted values, without reading the row first.
                db.WeekCoursePlans.Attach(weekcourseplan);
                db.ObjectStateManager.ChangeObjectState(weekcourseplan, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.CourseID = new SelectList(db.Courses, "ID", "Name", weekcourseplan.CourseID);
            ViewBag.WeekSkemaID = new SelectList(db.WeekSkemas, "ID", "ID", weekcourseplan.WeekSkemaID);
            return View(weekcourseplan);
        }

        //
        // GET: /WeekCoursePlan/Delete/5
 
        public ActionResult Delete(int id)
        {
            WeekCoursePlan weekcourseplan = db.WeekCoursePlans.Single(w => w.ID == id);
            return View(weekcourseplan);
        }

        //
        // POST: /WeekCoursePlan/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // The entry is reloaded by ID so DeleteObject receives a tracked entity, and Single
            // throws if the row is already gone.
            WeekCoursePlan weekcourseplan = db.WeekCoursePlans.Single(w => w.ID == id);
            db.WeekCoursePlans.DeleteObject(weekcourseplan);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the context releases its resources when MVC disposes the controller at the
            // end of the request.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
