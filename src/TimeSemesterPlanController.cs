/*
 * Provides create, read, update and delete pages for TimeSemesterPlan records stored through an
 * EduDBContainer context. Each request builds a new controller with its own context, and the
 * context is disposed when the controller is. GET actions load records and render a view. POST
 * actions check ModelState, save with SaveChanges and redirect to Index. When validation fails,
 * the same form is shown again, and the TimeGradeYearPlan dropdown is rebuilt first because
 * ViewBag does not survive between requests.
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
    public class TimeSemesterPlanController : Controller
    {
        /// <summary>
        /// One context per controller instance holds every entity this request loads or changes,
        /// and is disposed in Dispose.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        //
        // GET: /TimeSemesterPlan/

        public ViewResult Index()
        {
            // Include eagerly loads the TimeGradeYearPlan navigation property, so the list view
            // can read it without a separate query per row.
            var timesemesterplans = db.TimeSemesterPlans.Include("TimeGradeYearPlan");
            return View(timesemesterplans.ToList());
        }

        //
        // GET: /TimeSemesterPlan/Details/5

        public ViewResult Details(int id)
        {
            // Single throws if no row, or more than one row, has this ID, so an unknown id makes
            // the request fail.
            TimeSemesterPlan timesemesterplan = db.TimeSemesterPlans.Single(t => t.ID == id);
            return View(timesemesterplan);
        }

        //
        // GET: /TimeSemesterPlan/Create

        public ActionResult Create()
        {
            // The dropdown posts the ID and shows the Name of each TimeGradeYearPlan, and it binds
            // to the TimeGradeYearPlanID property.
            ViewBag.TimeGradeYearPlanID = new SelectList(db.TimeGradeYearPlans, "ID", "Name");
            return View();
        } 

        //
        // POST: /TimeSemesterPlan/Create

        [HttpPost]
        public ActionResult Create(TimeSemesterPlan timesemesterplan)
        {
            if (ModelState.IsValid)
            {
                db.TimeSemesterPlans.AddObject(timesemesterplan);
                db.SaveChanges();
                // Redirecting after a successful save means a browser refresh does not post the
                // form again.
                return RedirectToAction("Index");
            }

            // The fourth argument preselects the parent the user had already chosen.
            ViewBag.TimeGradeYearPlanID = new SelectList(db.TimeGradeYearPlans, "ID", "Name", timesemesterplan.TimeGradeYearPlanID);
            return View(timesemesterplan);
        }

        //
        // GET: /TimeSemesterPlan/Edit/5

        public ActionResult Edit(int id)
        {
            TimeSemesterPlan timesemesterplan = db.TimeSemesterPlans.Single(t => t.ID == id);
            ViewBag.TimeGradeYearPlanID = new SelectList(db.TimeGradeYearPlans, "ID", "Name", timesemesterplan.TimeGradeYearPlanID);
            return View(timesemesterplan);
        }

        //
        // POST: /TimeSemesterPlan/Edit/5

        [HttpPost]
        public ActionResult Edit(TimeSemesterPlan timesemesterplan)
        {
            if (ModelState.IsValid)
            {
                db.TimeSemesterPlans.Attach(timesemesterplan);
                // Setting the state to Modified makes SaveChanges update every mapped column, so
                // the posted object must carry its ID and all field values.
                db.ObjectStateManager.ChangeObjectState(timesemesterplan, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.TimeGradeYearPlanID = new SelectList(db.TimeGradeYearPlans, "ID", "Name", timesemesterplan.TimeGradeYearPlanID);
            return View(timesemesterplan);
        }

        //
        // GET: /TimeSemesterPlan/Delete/5

        public ActionResult Delete(int id)
        {
            TimeSemesterPlan timesemesterplan = db.TimeSemesterPlans.Single(t => t.ID == id);
            return View(timesemesterplan);
        }

        //
        // POST: /TimeSemesterPlan/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            TimeSemesterPlan timesemesterplan = db.TimeSemesterPlans.Single(t => t.ID == id);
            db.TimeSemesterPlans.DeleteObject(timesemesterplan);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed before base disposal, so no entity loaded here can lazily
            // load data after this point.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
