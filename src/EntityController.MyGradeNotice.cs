/*
 * Renders the default view with ViewBag.ID set to the Section parent ID of the entity whose edID
 * equals id.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Data.Entity;
namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public ViewResult MyGradeNotice(int id, string Type, int Page)
        {
            // The count check keeps First from throwing when nothing matches, in which case ID is
            // zero.
            if (db.Entities.Where(a => a.edID == id).Count() > 0)
                ViewBag.ID = GetParentTypeID(db.Entities.Where(a => a.edID == id).First(), "Section");
            else
                ViewBag.ID = 0;
            return View();
        }

    }
}
