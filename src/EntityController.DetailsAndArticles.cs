/*
 * Five actions each load one Entity by id and render the view matching the action name. Before
 * loading, each prepares the session when it holds no UserID. The ViewBag then carries the
 * caller's Page, a Write value computed by toDelete from the entity, and the author's Name looked
 * up through getEntity with the entity's AuthorID. Only the two Details actions allow anonymous
 * callers.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Transactions;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;


namespace PridaVik.Controllers
{ 
    public partial class EntityController : Controller
    {

        [AllowAnonymous]
        public ViewResult DetailsVideo(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            // Single throws InvalidOperationException when no entity, or more than one, has this
            // id, so an unknown id fails the request instead of rendering an empty view.
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            // Page is not used here; it is only passed through to the view.
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }


        [AllowAnonymous]
        public ViewResult DetailsFile(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }

        /// <summary>
        /// Unlike its siblings, this action leaves ViewBag.id unset; the view still gets the id as
        /// the model's ID, which equals it by the Single filter.
        /// </summary>
        public ViewResult ArticleTextArea(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            ViewBag.Page = Page;
            return View(entity);
        }

        public ViewResult ArticleImage(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }

        public ViewResult ArticleAudio(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            return View(entity);
        }

       
    }
}
