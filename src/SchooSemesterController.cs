/*
 * Lists, shows, creates, edits and deletes school semester records through one Entity Framework
 * context per controller instance. GET actions load rows and put a school-year drop-down in
 * ViewBag. POST actions validate, write through the context and call SaveChanges, then redirect to
 * Index. If validation fails, they show the form again with the drop-down rebuilt.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
namespace PridaVik.Controllers
{
    public class SchooSemesterController : Controller
    {
        /// <summary>
        /// Every action reads and writes through this one context, and Dispose closes it when MVC
        /// releases the controller.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();
        //
        // GET: /SchoolSemester/
        public ViewResult Index()
        {
            // Include eager-loads each semester's SchoolYear in the same query, so the view can
            // show the year without extra lookups.
            var schoolsemesters = db.SchoolSemesters.Include("SchoolYear");
            return View(schoolsemesters.ToList());
        }

        //
        // GET: /SchoolSemester/Details/5
        public ViewResult Details(int id)
        {
            // Single throws when no row, or more than one row, has this ID, so an unknown ID ends
            // in an error rather than an empty page.
            SchoolSemester schoolsemester = db.SchoolSemesters.Single(s => s.ID == id);
            return View(schoolsemester);
        }

        //
        // GET: /SchoolSemester/Create
        public ActionResult Create()
        {
            ViewBag.SchoolYearID = new SelectList(db.SchoolYears, "ID", "Name");
            return View();
        }

        //
        // POST: /SchoolSemester/Create
        [HttpPost]
        public ActionResult Create(SchoolSemester schoolsemester)
        {
            if (ModelState.IsValid)
            {
                db.SchoolSemesters.AddObject(schoolsemester);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // ViewBag does not survive the post, so the list is rebuilt with the posted
            // SchoolYearID selected before the invalid form is shown again.
            ViewBag.SchoolYearID = new SelectList(db.SchoolYears, "ID", "Name", schoolsemester.SchoolYearID);
            return View(schoolsemester);
        }
        
        //
        // GET: /SchoolSemester/Edit/5
        public ActionResult Edit(int id)
        {
            SchoolSemester schoolsemester = db.SchoolSemesters.Single(s => s.ID == id);
            ViewBag.SchoolYearID = new SelectList(db.SchoolYears, "ID", "Name", schoolsemester.SchoolYearID);
            return View(schoolsemester);
        }

        //
        // POST: /SchoolSemester/Edit/5
        [HttpPost]
        public ActionResult Edit(SchoolSemester schoolsemester)
        {
            if (ModelState.IsValid)
            {
                db.SchoolSemesters.Attach(schoolsemester);
                // Attach alone registers the posted object as unchanged. Marking it Modified makes
                // SaveChanges update every column from the form values.
                db.ObjectStateManager.ChangeObjectState(schoolsemester, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.SchoolYearID = new SelectList(db.SchoolYears, "ID", "Name", schoolsemester.SchoolYearID);
            return View(schoolsemester);
        }

        //
        // GET: /SchoolSemester/Delete/5
        public ActionResult Delete(int id)
        {
            SchoolSemester schoolsemester = db.SchoolSemesters.Single(s => s.ID == id);
            return View(schoolsemester);
        }

        //
        // POST: /SchoolSemester/Delete/5
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            SchoolSemester schoolsemester = db.SchoolSemesters.Single(s => s.ID == id);
            db.SchoolSemesters.DeleteObject(schoolsemester);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
