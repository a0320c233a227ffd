/*
 * Offers the list, detail, create, edit and delete pages for school years, which have no parent
 * record to pick. All reads and writes go through the context field, which is disposed with the
 * controller. Invalid posts return the bound model to the same view, and successful posts redirect
 * to Index.
 */
namespace PridaVik.Controllers
{
    using PridaVik.Models;
    using System.Data;
    using System.Data.Entity;
    using System.Linq;
    using System.Web.Mvc;

    public class SchoolYearController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        public ViewResult Index()
        {
            // ToList runs the query here, so the view receives loaded objects rather than a query
            // that depends on the context.
            return View(db.SchoolYears.ToList());
        }

        public ViewResult Details(int id)
        {
            SchoolYear schoolyear = db.SchoolYears.Single(s => s.ID == id);
            return View(schoolyear);
        }

        public ActionResult Create()
        {
            // No ViewBag list is prepared, because a year is created without choosing a related
            // record.
            return View();
        }

        [HttpPost]
        public ActionResult Create(SchoolYear schoolyear)
        {
            if (ModelState.IsValid)
            {
                db.SchoolYears.AddObject(schoolyear);
                db.SaveChanges();
                return RedirectToAction("Index");  
            }

            // Returning the bound model keeps the user's input and the validation messages in the
            // redisplayed form.
            return View(schoolyear);
        }
        
        public ActionResult Edit(int id)
        {
            SchoolYear schoolyear = db.SchoolYears.Single(s => s.ID == id);
            return View(schoolyear);
        }

        [HttpPost]
        public ActionResult Edit(SchoolYear schoolyear)
        {
            if (ModelState.IsValid)
            {
                db.SchoolYears.Attach(schoolyear);
                // Marks every property as changed, so all columns are overwritten from the form;
                // any field the form does not post is saved with its default value.
                db.ObjectStateManager.ChangeObjectState(schoolyear, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index");
            }
            return View(schoolyear);
        }

        public ActionResult Delete(int id)
        {
            SchoolYear schoolyear = db.SchoolYears.Single(s => s.ID == id);
            return View(schoolyear);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            // Deleting only happens on POST, after the GET Delete page has shown the record for
            // confirmation.
            SchoolYear schoolyear = db.SchoolYears.Single(s => s.ID == id);
            db.SchoolYears.DeleteObject(schoolyear);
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
