/*
 * Manages sections that belong to a sub-school, using one Entity Framework context per controller
 * instance. List shows one sub-school's sections, highest ID first, and passes that sub-school's
 * ID to the view. Create, edit and delete follow the validate, save and redirect pattern. Each of
 * them redirects to List for the section's SubSchoolID, so the user lands back on the parent's
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public class SectionController : Controller
    {
        private EduDBContainer db = new EduDBContainer();

        //
        // GET: /Section/
        public ViewResult List(int id)
        {
            // The query is only composed here. The filter and sort on the return line are added
            // before ToList runs it, with SubSchool loaded for each row.
            var sections = db.Sections.Include("SubSchool");
            // The parent ID is passed separately because an empty list carries no SubSchoolID.
            ViewBag.ParentID = id;
            return View(sections.Where(s => s.SubSchoolID == id).OrderByDescending(s => s.ID).ToList());
        }

        //
        // GET: /Section/Details/5

        public ViewResult Details(int id)
        {
            Section section = db.Sections.Single(s => s.ID == id);
            return View(section);
        }

        //
        // GET: /Section/Create
        public ActionResult Create()
        {
            ViewBag.SubSchoolID = new SelectList(db.SubSchools, "ID", "Name");
            return View();
        } 

        //
        // POST: /Section/Create
        [HttpPost]
        public ActionResult Create(Section section)
        {
            if (ModelState.IsValid)
            {
                db.Sections.AddObject(section);
                db.SaveChanges();
                // Redirects to List with the saved section's SubSchoolID, returning the user to
                // that sub-school's sections.
                return RedirectToAction("List", new vm<int>(section.SubSchoolID));  
            }

            ViewBag.SubSchoolID = new SelectList(db.SubSchools, "ID", "Name", section.SubSchoolID);
            return View(section);
        }
        
        //
        // GET: /Section/Edit/5
        public ActionResult Edit(int id)
        {
            Section section = db.Sections.Single(s => s.ID == id);
            ViewBag.SubSchoolID = new SelectList(db.SubSchools, "ID", "Name", section.SubSchoolID);
            return View(section);
        }

        //
        // POST: /Section/Edit/5
        [HttpPost]
        public ActionResult Edit(Section section)
        {
            if (ModelState.IsValid)
            {
                db.Sections.Attach(section);
                // Without the Modified state, the attached object would count as unchanged and
                // SaveChanges would write nothing.
                db.ObjectStateManager.ChangeObjectState(section, System.Data.Entity.EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("List", new vm<int>(section.SubSchoolID));
            }
            ViewBag.SubSchoolID = new SelectList(db.SubSchools, "ID", "Name", section.SubSchoolID);
            return View(section);
        }

        //
        // GET: /Section/Delete/5
        public ActionResult Delete(int id)
        {
            Section section = db.Sections.Single(s => s.ID == id);
            return View(section);
        }

        //
        // POST: /Section/Delete/5
        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {            
            Section section = db.Sections.Single(s => s.ID == id);
            db.Sections.DeleteObject(section);
            db.SaveChanges();
            // SubSchoolID is still readable from the in-memory object after its row is deleted, so
            // the redirect targets the former parent.
            return RedirectToAction("List", new vm<int>(section.SubSchoolID));
        }

        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
