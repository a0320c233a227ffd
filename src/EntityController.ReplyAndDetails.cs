/*
 * Reply listing and posting, and the detail page of one entity. ListReply shows the ten newest
 * Reply rows under toID. AddReply stores a posted reply stamped with the session user and time,
 * then returns to the list that holds the replied item. Details adds permission, author and
 * dictionary text and resolves reference names.
 */
using System;
using System.Collections.Generic;
using System.Linq; 
using System.Web;
using System.Web.Mvc; 
using PridaVik.Models;
using Microsoft.CSharp.RuntimeBinder;

namespace PridaVik.Controllers
{   
    public partial class EntityController : Controller
    {
        [AllowAnonymous] 
        public ViewResult ListReply(int ParentID, string Type, int Page, int toID)
        {
            if (Session["UserID"] == null) InitSession();
            var dbentity = from s in db.Entities                      
                           where s.ParentID == toID && s.Type=="Reply"
                           orderby s.ID descending
                           select s;
            List<Entity> replies = dbentity.Take(10).ToList();
            ViewBag.Type = Type;
            ViewBag.ParentID = ParentID;
            ViewBag.Page = Page;
            ViewBag.replytoID = toID;
            // Any logged-in user may write replies; a session UserID of 0 can only read.
            if ((int)Session["UserID"] > 0)
                ViewBag.Write = true;
            else ViewBag.Write = false;
            return View(replies);
        }


        /// <summary>
        /// ValidateInput(false) lets the posted fields carry HTML markup without request validation
        /// rejecting them.
        /// </summary>
        [HttpPost, ValidateInput(false)]
        public ActionResult AddReply(Entity entity,int Page)
        {
            if (Session["UserID"] == null)
                InitSession();
            
            entity.AuthorID = (int)Session["UserID"];
 
            entity.DateTime = System.DateTime.Now;
           
            // Trimming keeps null values null.
            entity.Name = entity.Name == null ? entity.Name : entity.Name.Trim();
            entity.Memo = entity.Memo == null ? entity.Memo : entity.Memo.Trim();
             
           
            db.Entities.AddObject(entity);          
            db.SaveChanges();

            // Redirects to the grandparent list of the reply's target, filtered by the target's
            // Type, which is the list where the replied item appears.
            Entity pentity = db.Entities.Where(s => s.ID == entity.ParentID).First();
            return RedirectToAction("Index", new { id = pentity.ParentID, Type = pentity.Type, Page = Page});  
        }

        //
        // GET: /Entity/Details/5

        public ViewResult Details(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            Entity entity = db.Entities.Single(e => e.ID == id);
            ViewBag.Write = toDelete(entity);
            ViewBag.Author = getEntity(entity.AuthorID).Name;
            ViewBag.Page = Page;
            EntityDic entityDic = db.EntityDics.Where(s => s.Type == entity.Type).First();
            ViewBag.Description = entityDic.Description == null ? "" : entityDic.Description;
            // VALRETRA rows keep an ID in Name. For SelectLayer types it is shown as a three-level
            // path via GetPath; for other types as the referenced name via GetOrgName.
            if (entity.Description == "VALRETRA")
            {
                if (entityDic.Action == "SelectLayer")
                {
                    int layer=Convert.ToInt32(entity.Name);
                    entity.Name = GetPath(layer,3);
                }
                else entity.Name = GetOrgName(entity.Name);
            }
            return View(entity);
        }
    }
}
