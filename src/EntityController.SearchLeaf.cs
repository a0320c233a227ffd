/*
 * Builds the search form for entities of one type under a parent. The type's own dictionary entry
 * comes first, followed by its child dictionary entries that count as leaves. Each entry whose
 * Action is a select gets a SelectList in ViewData, stored under its Type key. The options are the
 * entity records found below a parent ID, which is resolved from that entry's FromID. The entry
 * list, ParentID and Type are then passed to the view through ViewBag.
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
        #region //查询对象
        public ActionResult SearchLeaf(int ParentID,string Type)
        {
            // Self-join on EntityDics that pairs rows a of the requested Type with their child
            // rows b that are leaves or have ShowLeaf in Description, sorted by SN then ID. The
            // query is deferred and only runs at the foreach below.
            var q = from a in db.EntityDics join b in db.EntityDics
                    on a.ID equals b.ParentID
                    where
                   a.Type == Type &&
                   (b.Description.Contains("ShowLeaf") || b.TreePlace == "Leaf")
                    orderby b.SN,b.ID
                    select new
                    {
                        Type = b.Type,
                        Name = b.Name,
                        Description = b.Description,
                        Action = b.Action,
                        HowMany = b.HowMany,
                        FromID = b.FromID,
                        FromType = b.FromType,
                        TreePlace = b.TreePlace,
                        DefaultVal = b.DefaultVal,
                        R = b.R
                    };
            List<EntityDic> condarr = new List<EntityDic>();
            
            // The type's own entry leads the list, with a suffix appended to its Name so it labels
            // the name field.
            var ed = getEntityDic(Type);
            ed.Name += "名称";
            condarr.Add(ed);
            if (ed.Action == "Select" || ed.Action == "SelectLayer")
            {
                // FromID.Value throws if FromID is null, so select entries need FromID set. A
                // FromID matching none of the cases is used as the parent ID itself.
                var FromParentID = ed.FromID.Value;
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        FromParentID = getEntity(ParentID).ParentID ;
                        break;
                    case (int)InputConfigFromPIDType.FromClassID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                        break;
                    case (int)InputConfigFromPIDType.FromGradeID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                        break;
                    case (int)InputConfigFromPIDType.FromSectionID:
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                        break;
                }
                var tmp = (from s in db.Entities
                     where s.ParentID==FromParentID && s.Type== ed.FromType
                     select s).ToList() ;
                // For SelectLayer, FromType is a dot-separated path walked one level per segment.
                // For example, "Grade.Class" first fetches Grade records under FromParentID, then
                // Class records under those Grades, and tmp ends up holding the last level.
                if (ed.Action == "SelectLayer")   //分层类型：逐层取下一层的记录
                {
                    var parentIDs = new List<int> { FromParentID };
                    foreach (string layer in ed.FromType.Split('.'))
                    {
                        tmp = db.Entities.Where(s => parentIDs.Contains(s.ParentID) && s.Type == layer).ToList();
                        parentIDs = tmp.Select(s => s.ID).ToList();
                    }
                }
                // An FK row keeps an org ID in Name: that ID becomes the option value and
                // GetOrgName supplies the label. Convert.ToInt32 throws on a non-numeric Name.
                // Only the leading run of FK rows is rewritten, since the loop stops at the first
                // row of another kind.
                foreach (var item in tmp)
                {
                    if (item.Description == "FK")
                    {
                        item.ID = Convert.ToInt32(item.Name);
                        item.Name =GetOrgName(item.Name);
                    }
                    else
                    {
                        break;
                    }
                }
                ViewData[ed.Type] = new SelectList(tmp, "ID", "Name");
            }
            // Each child entry is copied into a new EntityDic; R from the projection is not
            // carried over.
            foreach (var item in q)
            {
                condarr.Add(new EntityDic { Type = item.Type, Name = item.Name, Description = item.Description, Action = item.Action, HowMany = item.HowMany, FromID = item.FromID, FromType = item.FromType, TreePlace = item.TreePlace, DefaultVal = item.DefaultVal});
                if (item.Action == "Select" || item.Action == "SelectLayer")
                {
                    // Resolved like the parent entry above, with -2 taking ParentID directly.
                    // There is no layered walk here, so FromType is matched as a single type even
                    // for SelectLayer.
                    var FromParentID = item.FromID.Value;
                    switch (FromParentID)
                    {
                        case -2:
                            FromParentID = ParentID;
                            break;
                        case (int)InputConfigFromPIDType.FromClassID:
                            FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                            break;
                        case (int)InputConfigFromPIDType.FromGradeID:
                            FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                            break;
                        case (int)InputConfigFromPIDType.FromSectionID:
                            FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                            break;
                    }
                    var tmp = (from s in db.Entities
                               where s.ParentID == FromParentID && s.Type == item.FromType
                               select s).ToList();
                    foreach(var it in tmp )
                    {
                        if(it.Description == "FK")
                        {
                            it.ID =Convert.ToInt32(it.Name);
                            it.Name = GetOrgName(it.Name);
                        }
                        else
                        {
                            break;
                        }
                    }
                    ViewData[item.Type] = new SelectList(tmp, "ID", "Name");
                }
            }
            // The view receives the entries in order: the type's own entry first, then its
            // children in SN, ID order.
            ViewBag.ContentList = condarr;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            return View();
        }
        #endregion
    }
}
