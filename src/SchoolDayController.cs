/*
 * Serves the list, detail, create, edit and delete pages for school days through one database
 * context owned by the controller instance. GET actions read entities and hand them to views. POST
 * actions validate the bound model, write through the same context, and redirect to Index on
 * success. On failure they redisplay the form with the week drop-down rebuilt.
 */
namespace PridaVik.Controllers
{
    using PridaVik.Models;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Web.Mvc;

    public class SchoolDayController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        public ViewResult Index()
        {
            // Loads each day's SchoolWeek in the same query, so the list view can show it without
            // extra round trips.
            var schooldays = db.SchoolDays.Include("SchoolWeek");
            return View(schooldays.ToList());
        }

        public ViewResult Details(int id)
        {
            // Single throws if no row, or more than one row, has this ID, so a bad ID ends in an
            // exception rather than a null model.
            SchoolDay schoolday = db.SchoolDays.Single(s => s.ID == id);
            return View(schoolday);
        }

        public ActionResult Create()
        {
            ViewBag.SchoolWeekID = new SelectList(db.SchoolWeeks, "ID", "Name");
            return View();
        }

        [HttpPost]
        public ActionResult Create(SchoolDay schoolday)
        {
            if (ModelState.IsValid)
            {
                db.SchoolDays.AddObject(schoolday);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // ViewBag does not survive the post, so the drop-down must be rebuilt here; passing
            // SchoolWeekID keeps the user's choice selected.
            ViewBag.SchoolWeekID = new SelectList(db.SchoolWeeks, "ID", "Name", schoolday.SchoolWeekID);
            return View(schoolday);
        }
        
        public ActionResult Edit(int id)
        {
            SchoolDay schoolday = db.SchoolDays.Single(s => s.ID == id);
            ViewBag.SchoolWeekID = new SelectList(db.SchoolWeeks, "ID", "Name", schoolday.SchoolWeekID);
            return View(schoolday);
        }

        [HttpPost]
        public ActionResult Edit(SchoolDay schoolday)
        {
            if (ModelState.IsValid)
            {
                db.SchoolDays.Attach(schoolday);
                // Marking the detached entity Modified makes SaveChanges write every property from
                // the posted values, not only the changed ones.
                db.ObjectStateManager.ChangeObjectState(schoolday, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            ViewBag.SchoolWeekID = new SelectList(db.SchoolWeeks, "ID", "Name", schoolday.SchoolWeekID);
            return View(schoolday);
        }

        public ActionResult Delete(int id)
        {
            SchoolDay schoolday = db.SchoolDays.Single(s => s.ID == id);
            return View(schoolday);
        }

        /// <summary>
        /// ActionName lets this POST answer the Delete URL even though its C# name must differ from
        /// the GET method with the same int parameter.
        /// </summary>
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            SchoolDay schoolday = db.SchoolDays.Single(s => s.ID == id);
            db.SchoolDays.DeleteObject(schoolday);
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
