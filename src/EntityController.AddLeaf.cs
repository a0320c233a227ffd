/*
 * Builds the form for adding a leaf entity under a parent. It loads the dictionary entry for the
 * requested type, then each child entry placed as "Leaf" with SN below 100. For every entry whose
 * Action is "Select", it fills a SelectList in ViewData keyed by that entry's Type, drawing
 * choices from a parent chosen relative to ParentID. Types using layered selection are redirected
 * to a separate picker before any of this runs.
 */
#pragma warning disable 1591

namespace PridaVik.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;
    using System.Web.Mvc;
    using PridaVik.Models;
    using PridaVik.Helpers;
    
    public partial class EntityController : Controller
    {
        #region Leaf
        public ActionResult AddLeaf(int ParentID, string Type)
        {
            // The query is deferred and only runs when enumerated in the loop below. Ordering by
            // SN and then ID keeps the field order stable when SN values tie.
            var info = from a in db.EntityDics
                       join b in db.EntityDics on a.ID equals b.ParentID
                       where a.Type == Type && b.TreePlace == "Leaf" && b.SN < 100
                       orderby b.SN, b.ID
                       select new { b.Type, b.Name, b.Description, b.Action, b.HowMany, b.FromID, b.FromType, b.TreePlace, b.DefaultVal, b.R };

            List<EntityDic> dic = new List<EntityDic>();

            // The redirect passes the type's own FromID and FromType so the picker can list
            // choices for the same parent.
            var mydic = getEntityDic(Type);
            // 分层选择的类型由分层选择页选取
            if (mydic.Action == "SelectLayer") return RedirectToAction("GroupBySelectListLayer", new { FromParentID = mydic.FromID, FromType = mydic.FromType, ParentID = ParentID, Type = mydic.Type });

            dic.Add(mydic);

            if (mydic.Action == "Select" || mydic.Action == "SelectLayer")
            {
                // FromID is either a literal parent ID or a negative code naming an ancestor of
                // ParentID. Any value no case matches stays as the literal parent ID.
                int FromParentID = (int)mydic.FromID;
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        FromParentID = getEntity(ParentID).ParentID;
                        break;
                    case -3:
                        // Climbs three levels: the parent of ParentID's parent.
                        FromParentID = getEntity(getEntity(ParentID).ParentID).ParentID;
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
                List<Entity> choices = db.Entities.Where(s => s.ParentID == FromParentID && s.Type == mydic.FromType).ToList();
                // Only the leading run of "FK" entries gets renamed, because the loop stops at the
                // first entry with another Description. For FK, FK, X, FK, only the first two are
                // renamed.
                foreach (Entity s in choices) { if (s.Description == "FK") s.Name = GetOrgName(s.Name); else break; }
                // The SelectList uses ID as the value and Name as the text. The view finds it
                // under the entry's Type.
                ViewData[mydic.Type] = new SelectList(choices, "ID", "Name");
            }

            foreach (var item in info)
            {
                // All selected fields are copied except R.
                dic.Add(new EntityDic
                {
                    Type = item.Type,
                    Name = item.Name,
                    Description = item.Description,
                    Action = item.Action,
                    HowMany = item.HowMany,
                    FromID = item.FromID,
                    FromType = item.FromType,
                    TreePlace = item.TreePlace,
                    DefaultVal = item.DefaultVal
                });

                if (item.Action == "Select" || item.Action == "SelectLayer")
                {
                    int FromParentID = (int)item.FromID;
                    switch (FromParentID)
                    {
                        // In this switch, -3 resolves to the parent of ParentID, one level higher
                        // than ParentID itself. In the switch above, -3 climbs three levels
                        // instead.
                        case -2:
                            FromParentID = ParentID;
                            break;
                        case -3:
                            FromParentID = getEntity(ParentID).ParentID;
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
                    var choices = db.Entities.Where(s => s.ParentID == FromParentID && s.Type == item.FromType).ToList();
                    // For this one type pair, the list is queried again and narrowed to names
                    // containing either of the two given substrings.
                    if (Type == "ClassStudentCheck" && item.Type == "ClassStudentCheckType")
                    {
                        choices = db.Entities.Where(a => a.ParentID == FromParentID && a.Type == item.FromType && (a.Name.Contains("病假") || a.Name.Contains("事假"))).ToList();
                    }
                    foreach (Entity s in choices) { if (s.Description == "FK") s.Name = GetOrgName(s.Name); else break; }
                    ViewData[item.Type] = new SelectList(choices, "ID", "Name");
                }
            }
            // ContentList holds the requested type's own entry first, followed by the leaf entries
            // in SN order.
            ViewBag.ContentList = dic;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = mydic.Type;
            return View();
        }
        #endregion
    }
}
