/*
 * Serves list, detail, create, edit and delete pages for TimeWeekPlan records, each linked to one
 * TimeSemesterPlan. Every action reads and writes through a single EduDBContainer context that is
 * created with the controller and released in Dispose. GET actions load an entity or build the
 * semester dropdown. POST actions either save and redirect to Index, or, when input is invalid,
 * rebuild the dropdown and show the submitted model again.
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
    public class TimeWeekPlanController : Controller
    {
        /// <summary>
        /// There is one context per controller instance, so entities loaded during a request stay
        /// tracked by it until Dispose runs.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        //
        // GET: /TimeWeekPlan/

        public ViewResult Index()
        {
            // Include loads each plan's TimeSemesterPlan in the same query, so the view can show
            // it without a separate query per row.
            var timeweekplans = db.TimeWeekPlans.Include("TimeSemesterPlan");
            return View(timeweekplans.ToList());
        }

        //
        // GET: /TimeWeekPlan/Details/5

        public ViewResult Details(int id)
        {
            // Single throws when no plan has this ID, so an unknown ID gives an error instead of
            // an empty page.
            TimeWeekPlan timeweekplan = db.TimeWeekPlans.Single(t => t.ID == id);
            return View(timeweekplan);
        }

        //
        // GET: /TimeWeekPlan/Create

        public ActionResult Create()
        {
            // Semester plans are offered by Name and submitted by ID, which the view binds to
            // TimeSemesterPlanID.
            ViewBag.TimeSemesterPlanID = new SelectList(db.TimeSemesterPlans, "ID", "Name");
            return View();
        } 

        //
        // POST: /TimeWeekPlan/Create

        [HttpPost]
        public ActionResult Create(TimeWeekPlan timeweekplan)
        {
            if (ModelState.IsValid)
            {
                db.TimeWeekPlans.AddObject(timeweekplan);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // ViewBag does not survive the post, so the list is rebuilt here, and passing the
            // submitted TimeSemesterPlanID keeps the user's choice selected.
            ViewBag.TimeSemesterPlanID = new SelectList(db.TimeSemesterPlans, "ID", "Name", timeweekplan.TimeSemesterPlanID);
            return View(timeweekplan);
        }
        
        //
        // GET: /TimeWeekPlan/Edit/5
 
        public ActionResult Edit(int id)
        {
            TimeWeekPlan timeweekplan = db.TimeWeekPlans.Single(t => t.ID == id);
            ViewBag.TimeSemesterPlanID = new SelectList(db.TimeSemesterPlans, "ID", "Name", timeweekplan.TimeSemesterPlanID);
            return View(timeweekplan);
        }

        //
        // POST: /TimeWeekPlan/Edit/5

        [HttpPost]
        public ActionResult Edit(TimeWeekPlan timeweekplan)
        {
            if (ModelState.IsValid)
            {
                // The posted object is not tracked by the context, so it is attached and marked
                // Modified, and SaveChanges then writes all its columns to the row with its ID.
                db.TimeWeekPlans.Attach(timeweekplan);
                db.ObjectStateManager.ChangeObjectState(timeweekplan, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.TimeSemesterPlanID = new SelectList(db.TimeSemesterPlans, "ID", "Name", timeweekplan.TimeSemesterPlanID);
            return View(timeweekplan);
        }

        //
        // GET: /TimeWeekPlan/Delete/5
 
        public ActionResult Delete(int id)
        {
            TimeWeekPlan timeweekplan = db.TimeWeekPlans.Single(t => t.ID == id);
            return View(timeweekplan);
        }

        //
        // POST: /TimeWeekPlan/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // ActionName lets this POST answer the same Delete URL as the GET, which takes the
            // same int parameter and therefore needs a different C# name. The entity is loaded
            // first because DeleteObject works on a tracked object.
            TimeWeekPlan timeweekplan = db.TimeWeekPlans.Single(t => t.ID == id);
            db.TimeWeekPlans.DeleteObject(timeweekplan);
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
