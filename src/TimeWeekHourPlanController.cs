/*
 * Provides create, read, update and delete pages for TimeWeekHourPlan records, each of which
 * refers to a WeekCoursePlan and a TimeWeekPlan through foreign keys. Each request gets a fresh
 * controller and context. GET actions load records and render a view, and POST actions validate,
 * save and redirect to Index. The Create and Edit views need two dropdowns, one for each parent,
 * in ViewBag. Every path that renders those forms fills both lists, and when validation fails it
 * preselects the IDs that were posted.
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
    public class TimeWeekHourPlanController : Controller
    {
        /// <summary>
        /// One context per controller instance holds every entity this request touches, and is
        /// disposed in Dispose.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        //
        // GET: /TimeWeekHourPlan/

        public ViewResult Index()
        {
            // Both parent navigation properties are eagerly loaded, so the list view can show
            // WeekCoursePlan and TimeWeekPlan data without extra queries per row.
            var timeweekhourplans = db.TimeWeekHourPlans.Include("WeekCoursePlan").Include("TimeWeekPlan");
            return View(timeweekhourplans.ToList());
        }

        //
        // GET: /TimeWeekHourPlan/Details/5

        public ViewResult Details(int id)
        {
            // Single throws when no row, or more than one row, matches, so a missing id ends the
            // request with an exception.
            TimeWeekHourPlan timeweekhourplan = db.TimeWeekHourPlans.Single(t => t.ID == id);
            return View(timeweekhourplan);
        }

        //
        // GET: /TimeWeekHourPlan/Create

        public ActionResult Create()
        {
            // "ID" is used as both value and text, so this dropdown shows raw WeekCoursePlan ID
            // numbers rather than a name.
            ViewBag.WeekCoursePlanID = new SelectList(db.WeekCoursePlans, "ID", "ID");
            // The dropdown posts the TimeWeekPlan ID, shows its Name, and binds to TimeWeekPlanID.
            ViewBag.TimeWeekPlanID = new SelectList(db.TimeWeekPlans, "ID", "Name");
            return View();
        } 

        //
        // POST: /TimeWeekHourPlan/Create

        [HttpPost]
        public ActionResult Create(TimeWeekHourPlan timeweekhourplan)
        {
            if (ModelState.IsValid)
            {
                db.TimeWeekHourPlans.AddObject(timeweekhourplan);
                db.SaveChanges();
                return RedirectToAction("Index");
            }

            // Both lists must be rebuilt before the form is shown again, because ViewBag is empty
            // on the POST request, and the fourth arguments keep the user's choices selected.
            ViewBag.WeekCoursePlanID = new SelectList(db.WeekCoursePlans, "ID", "ID", timeweekhourplan.WeekCoursePlanID);
            ViewBag.TimeWeekPlanID = new SelectList(db.TimeWeekPlans, "ID", "Name", timeweekhourplan.TimeWeekPlanID);
            return View(timeweekhourplan);
        }

        //
        // GET: /TimeWeekHourPlan/Edit/5

        public ActionResult Edit(int id)
        {
            TimeWeekHourPlan timeweekhourplan = db.TimeWeekHourPlans.Single(t => t.ID == id);
            ViewBag.WeekCoursePlanID = new SelectList(db.WeekCoursePlans, "ID", "ID", timeweekhourplan.WeekCoursePlanID);
            ViewBag.TimeWeekPlanID = new SelectList(db.TimeWeekPlans, "ID", "Name", timeweekhourplan.TimeWeekPlanID);
            return View(timeweekhourplan);
        }

        //
        // POST: /TimeWeekHourPlan/Edit/5

        [HttpPost]
        public ActionResult Edit(TimeWeekHourPlan timeweekhourplan)
        {
            if (ModelState.IsValid)
            {
                db.TimeWeekHourPlans.Attach(timeweekhourplan);
                // Marking the attached object as Modified makes SaveChanges write all its columns,
                // including both foreign keys, keyed by the posted ID.
                db.ObjectStateManager.ChangeObjectState(timeweekhourplan, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.WeekCoursePlanID = new SelectList(db.WeekCoursePlans, "ID", "ID", timeweekhourplan.WeekCoursePlanID);
            ViewBag.TimeWeekPlanID = new SelectList(db.TimeWeekPlans, "ID", "Name", timeweekhourplan.TimeWeekPlanID);
            return View(timeweekhourplan);
        }

        //
        // GET: /TimeWeekHourPlan/Delete/5

        public ActionResult Delete(int id)
        {
            TimeWeekHourPlan timeweekhourplan = db.TimeWeekHourPlans.Single(t => t.ID == id);
            return View(timeweekhourplan);
        }

        //
        // POST: /TimeWeekHourPlan/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // The entity must be loaded into the context before DeleteObject can remove it, and
            // Single throws if the id does not exist.
            TimeWeekHourPlan timeweekhourplan = db.TimeWeekHourPlans.Single(t => t.ID == id);
            db.TimeWeekHourPlans.DeleteObject(timeweekhourplan);
            db.SaveChanges();
            return RedirectToAction("Index");
        }

        protected override void Dispose(bool disposing)
        {
            // The context is disposed together with the controller, so the database connection
            // does not outlive the request.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
