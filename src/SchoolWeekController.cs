/*
 * Handles the list, detail, create, edit and delete pages for school weeks, with each week tied to
 * a semester chosen from a drop-down. Every action works through the single context field and
 * issues its queries and saves through it. The controller's Dispose disposes that context.
 * Successful posts redirect to Index, while invalid posts return the same view with the bound
 * model and a fresh semester list.
 */
namespace PridaVik.Controllers
{
    using PridaVik.Models;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Web.Mvc;

    public class SchoolWeekController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        public ViewResult Index()
        {
            // Eager-loads SchoolSemester so the list view can display each week's semester without
            // a query per row.
            var schoolweeks = db.SchoolWeeks.Include("SchoolSemester");
            return View(schoolweeks.ToList());
        }

        public ViewResult Details(int id)
        {
            SchoolWeek schoolweek = db.SchoolWeeks.Single(s => s.ID == id);
            return View(schoolweek);
        }

        public ActionResult Create()
        {
            // The view reads this list under the key SchoolSemesterID, using each semester's ID as
            // the value and its Name as the visible text.
            ViewBag.SchoolSemesterID = new SelectList(db.SchoolSemesters, "ID", "Name");
            return View();
        }

        [HttpPost]
        public ActionResult Create(SchoolWeek schoolweek)
        {
            if (ModelState.IsValid)
            {
                db.SchoolWeeks.AddObject(schoolweek);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            ViewBag.SchoolSemesterID = new SelectList(db.SchoolSemesters, "ID", "Name", schoolweek.SchoolSemesterID);
            return View(schoolweek);
        }
        
        public ActionResult Edit(int id)
        {
            SchoolWeek schoolweek = db.SchoolWeeks.Single(s => s.ID == id);
            // The fourth argument preselects the week's current semester in the edit form.
            ViewBag.SchoolSemesterID = new SelectList(db.SchoolSemesters, "ID", "Name", schoolweek.SchoolSemesterID);
            return View(schoolweek);
        }

        [HttpPost]
        public ActionResult Edit(SchoolWeek schoolweek)
        {
            if (ModelState.IsValid)
            {
                db.SchoolWeeks.Attach(schoolweek);
                // Attach alone would leave the entity Unchanged and SaveChanges would write
                // nothing; the state change turns it into a full update.
                db.ObjectStateManager.ChangeObjectState(schoolweek, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.SchoolSemesterID = new SelectList(db.SchoolSemesters, "ID", "Name", schoolweek.SchoolSemesterID);
            return View(schoolweek);
        }

        public ActionResult Delete(int id)
        {
            SchoolWeek schoolweek = db.SchoolWeeks.Single(s => s.ID == id);
            return View(schoolweek);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // The entity is looked up again by ID because DeleteObject needs a tracked instance;
            // an unknown ID makes Single throw before anything is deleted.
            SchoolWeek schoolweek = db.SchoolWeeks.Single(s => s.ID == id);
            db.SchoolWeeks.DeleteObject(schoolweek);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // Releases the context created with this controller, since each request gets its own
            // controller instance.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
