/*
 * Builds a recent-activity feed of text and media posts for one author, or for all authors when id
 * is 1. Each row pairs a posted child with its parent and names both through GetOrgName and the
 * EntityDics display names. The row becomes an unsaved Entity whose Name says who added something
 * where and whose Description names the item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {

        public ViewResult DidList(int id, string Type)
        {
            List<Models.Entity> list = new List<Models.Entity>();
            var lst = from b in db.Entities
                      join c in db.Entities on b.ID equals c.ParentID
                      where c.AuthorID == id & (c.Description == "TextArea" || c.Description == "Image" || c.Description == "Audio" || c.Description == "Video")
                      orderby c.DateTime descending
                      select new { bID = b.ID, bName = b.Name, bType = b.Type, bDescription = b.Description, cID = c.ID, cName = c.Name, cType = c.Type, cDescription = c.Description, cAuthorID = c.AuthorID, cDateTime = c.DateTime };
            // The query stays deferred after Take(10), so it never runs when the administrator
            // branch replaces it.
            lst = lst.Take(10);
            // 如果是管理员，查看全部
            if (id == 1)
            {
                // The administrator feed covers authors above ID 1, newest by ID rather than by
                // DateTime.
                lst = from b in db.Entities
                          join c in db.Entities on b.ID equals c.ParentID
                          where c.AuthorID > 1 & (c.Description == "TextArea" || c.Description == "Image" || c.Description == "Audio" || c.Description == "Video")
                          orderby c.ID descending
                          select new { bID = b.ID, bName = b.Name, bType = b.Type, bDescription = b.Description, cID = c.ID, cName = c.Name, cType = c.Type, cDescription = c.Description, cAuthorID = c.AuthorID, cDateTime = c.DateTime };
                lst = lst.Take(10);
            }
            foreach (var item in lst)
            {
                string bName = item.bName;
                if (item.bDescription == "FK")
                    bName = GetOrgName(item.bName);

                string cName = item.cName;
                if (item.cDescription == "FK")
                    cName = GetOrgName(item.cName);
                string authorName = getEntity(item.cAuthorID).Name;

                // First throws when a type has no EntityDics entry, so every listed type must
                // exist in the dictionary.
                EntityDic bDic = db.EntityDics.Where(e => e.Type == item.bType).First();
                bName = "（" + bDic.Name + "） " + bName;

                EntityDic cDic = db.EntityDics.Where(e => e.Type == item.cType).First();
                cName = cDic.Name + "： " + cName;

                // ID carries the parent's ID, not the posted item's.
                list.Add(new Models.Entity
                {
                    ID = item.bID,
                    Name = authorName + " 在 " + bName + " 添加 ",
                    Description = cName,
                    Type = item.cType,
                    DateTime = item.cDateTime
                });
            }
            return View(list);
        }

    }
}
