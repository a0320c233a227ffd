/*
 * Prepares the dropdown data for a view that groups an entity's rating items. It looks up the
 * dictionary entry for the requested type. For SelectList or SelectLayer entries, it also lists
 * candidate entities under a parent ID resolved from the entry's FromID. It then lists the
 * entities linked by TheTeacherRateItem rows under ParentID, or under the grandparent when the
 * parent is a ClassWeekRating. Both lists go to the view through ViewData, and the labels and IDs
 * go through ViewBag.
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
        public ActionResult GroupByArea(int ParentID, string Type)
        {
            var list = new List<EntityDic>();
            //指定的类型
            var entityDic = getEntityDic(Type);
            // The view gets a one-element list holding only the requested type's dictionary entry.
            list.Add(entityDic);

            // Only selection-style inputs need a source list; other actions skip straight to the
            // rating items.
            if (entityDic.Action == "SelectList" || entityDic.Action == "SelectLayer")
            {
                var FromParentID = entityDic.FromID.Value;
                // FromID either names one of these resolution modes or is used directly as the
                // parent ID when it matches no case.
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        FromParentID = getEntity(ParentID).ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromClassID://寻找班级 料理特殊情况
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Class");
                        break;
                    case (int)InputConfigFromPIDType.FromGradeID://得到年级
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Grade");
                        break;
                    case (int)InputConfigFromPIDType.FromSectionID://得到部门
                        FromParentID = GetParentTypeID(getEntity(ParentID), "Section");
                        break;
                }

                var itemList = (from a in db.Entities
                                where (a.ParentID == FromParentID && a.Type == entityDic.FromType)
                                select a).ToList();
                foreach (var item in itemList)
                {
                    // FK rows store a numeric ID in Name; Convert.ToInt32 throws if it is not
                    // numeric. Conversion stops at the first non-FK row, so only a leading run of
                    // FK rows is rewritten.
                    if (item.Description == "FK")
                    {
                        item.ID = Convert.ToInt32(item.Name);
                        item.Name = GetOrgName(item.Name);

                    }
                    else
                        break;
                }
                // The ViewData key is the entry's Type, so the view finds the list under that
                // name.
                ViewData[entityDic.Type] = new SelectList(itemList, "ID", "Name");
            }

            // Each TheTeacherRateItem row points through edID to the entity that is listed,
            // ordered by that entity's ID.
            IQueryable<Entity> items = from a in db.Entities
                                       join b in db.Entities on a.edID equals b.ID
                                       where (a.ParentID == ParentID & a.Type == "TheTeacherRateItem")
                                       orderby b.ID
                                       select b;

            // A ClassWeekRating parent takes its rating items from its own parent instead.
            if (getEntity(ParentID).Type == "ClassWeekRating")
            {
                var pofp = getEntity(ParentID).ParentID;
                items = from a in db.Entities
                        join b in db.Entities on a.edID equals b.ID
                        where (a.ParentID == pofp & a.Type == "TheTeacherRateItem")
                        orderby b.ID
                        select b;
            }
            // This uses the same leading-FK rewrite as above, applied to the rating items.
            foreach (var item in items)
            {
                if (item.Description == "FK")
                {
                    item.ID = Convert.ToInt32(item.Name);
                    item.Name = GetOrgName(item.Name);

                }
                else
                    break;
            }
            //所有指标
            ViewData["itemList"] = new SelectList(items, "ID", "Name");
            ViewBag.DataItemName = "评价指标";
            ViewBag.ContentList = list;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            return View();
        }
    }
}
