/*
 * Builds the read-only pages for a user profile and for text, image and audio records, all open to
 * anonymous requests. Every action first makes sure the session holds a UserID. The detail actions
 * then put the author's name and the toDelete result (Write) into ViewBag, and UserInfo works out
 * the picture and whether to offer adding a friend.
 */
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        [AllowAnonymous]
        public ViewResult UserInfo(int id)
        {
            if (Session["UserID"] == null) InitSession();
            //adding needed informations to page
            var ChildCount = db.Entities.Where(e => e.ParentID == id).Count(e => e.Type == "MainPicture");
            if (ChildCount > 0)
                ViewBag.Pic = db.Entities.Where(e => e.ParentID == id).First(e => e.Type == "MainPicture").Name;
            else
                ViewBag.Pic = "User3.png";
            ViewBag.Author = getEntity(id).Name;
            ViewBag.ID = id;
            ViewBag.AddFriend = false;
            //checking if its not my page
            int my = (int)Session["UserID"];
            // Friend records store the friend's ID as Name text, so the comparison needs the
            // string form.
            string sID = System.Convert.ToString(id); //not int for comparison with DB names

            ViewBag.ParentID = my;

            // AddFriend is true only when the page belongs to someone else and the current user
            // has no Friend child naming that user.
            if (id != my)
            {
                //checking with user i look at have friends
                if ((db.Entities.Where(s => s.ParentID == my)
                    .Where(e => e.Type == "Friend")
                    .Where(e => e.Name == sID)
                    .Count() == 0))
                    ViewBag.AddFriend = true;
            }
            return View();
        }

        [AllowAnonymous]
        public ViewResult DetailsTextArea(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            var entityitem = db.Entities.Single(e => e.ID == id);
            // Write tells the view whether the current user may edit or delete, by the same
            // toDelete rule that Edit and Delete use.
            ViewBag.Write = toDelete(entityitem);
            // The author's display name is the Name of the record whose ID is AuthorID.
            ViewBag.Author = getEntity(entityitem.AuthorID).Name;
            ViewBag.Page = Page;

            
            return View(entityitem);
        }
        [AllowAnonymous]
        public ViewResult DetailsImage(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            var entityitem = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entityitem);
            ViewBag.Author = getEntity(entityitem.AuthorID).Name;
            return View(entityitem);

        }
        [AllowAnonymous]
        public ViewResult DetailsAudio(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            var entityitem = db.Entities.Single(e => e.ID == id);
            ViewBag.id = id;
            ViewBag.Page = Page;
            ViewBag.Write = toDelete(entityitem);
            ViewBag.Author = getEntity(entityitem.AuthorID).Name;
            return View(entityitem);
            
        }  
}
}
