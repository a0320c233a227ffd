/*
 * Builds the data for a grouped select list of entities that are two or three layers deep. The
 * dotted FromType gives one entity type per layer, and FromParentID chooses which entity the top
 * layer hangs under. Each layer is loaded by querying children of the layer above, one query per
 * parent. The results go into flat ViewBag lists, and the view links children to parents through
 * ParentID.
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
        /// <summary>
        /// FromParentID is first read as an InputConfigFromPIDType code and then replaced by the
        /// resolved parent ID; ParentID, Type and ActionType are passed on to the view unchanged.
        /// </summary>
        public ViewResult GroupBySelectListLayer(int FromParentID, string FromType, int ParentID, string Type, string ActionType)
        {

            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.ActionType = ActionType;


            char[] delimiterChars = { '.' };
            // For example, "A.B.C" gives L0 "A", L1 "B", L2 "C" and three segments. A null
            // FromType throws here.
            string[] LayerType = FromType.Split(delimiterChars);
            string L0 = LayerType[0], L1 = LayerType.ElementAtOrDefault(1), L2 = LayerType.ElementAtOrDefault(2);   // LINQ to Entities cannot read array items

            List<Entity> eList1 = new List<Entity>();
            List<Entity> eList2 = new List<Entity>();
            List<Entity> eList3 = new List<Entity>();

            #region Case(Select FromParentID)
            // Each case except the first resolves the anchor from the entity ParentID through
            // getEntity; FromParentID keeps the result.
            switch (FromParentID)
            {
                case (int)InputConfigFromPIDType.FromParentID:
                    FromParentID = ParentID;
                    break;
                case (int)InputConfigFromPIDType.FromGrandpaID:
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
                // Any other value is kept and used directly as the parent ID of the top layer.
                default:
                    break;
            }
            #endregion
            #region case : LayerType 3
            // If FromType has one segment, or more than three, neither branch runs and no lists or
            // TypeCount are set.
            if (LayerType.Count() == 3)
            {
                var q_1 = (from s in db.Entities where (s.ParentID == FromParentID && s.Type == L0) select (s)).ToList<Entity>();
                foreach (var item in q_1)
                {
                    #region 机构本地化
                    // Entities whose Description is "FK" have their Name replaced, in memory, by
                    // GetOrgName's result before they are listed.
                    if (item.Description == "FK")
                    {
                        item.Name = GetOrgName(item.Name);
                    }
                    #endregion

                    eList1.Add(item);
                    // Runs one query per top-layer entity, so the number of queries grows with the
                    // size of each layer.
                    var q_2 = ((from s in db.Entities where (s.ParentID == item.ID && s.Type == L1) select (s)).ToList<Entity>());

                    foreach (var item2 in q_2)
                    {
                        if (item2.Description == "FK")
                        {
                            item2.Name = GetOrgName(item2.Name);
                        }
                        eList2.Add(item2);
                        var q_3 = (from s in db.Entities where (s.ParentID == item2.ID && s.Type == L2) select (s)).ToList<Entity>();
                        foreach (var item3 in q_3)
                        {
                            if (item3.Description == "FK")
                            {
                                item3.Name = GetOrgName(item3.Name);
                            }

                            // Every layer is a flat list in query order, with each parent's
                            // children appended after the children of earlier parents.
                            eList3.Add(item3);
                        }
                    }
                }

                ViewBag.eList1 = eList1;

                ViewBag.eList2 = eList2;

                ViewBag.eList3 = eList3;

                // TypeCount tells the view how many lists to read.
                ViewBag.TypeCount = 3;
            }
            #endregion
            #region case : LayerType 2
            if (LayerType.Count() == 2)
            {
                var q_1 = (from s in db.Entities where (s.ParentID == FromParentID && s.Type == L0) select (s)).ToList<Entity>();
                foreach (var item in q_1)
                {
                    #region 机构本地化
                    if (item.Description == "FK")
                    {
                        item.Name = GetOrgName(item.Name);
                    }
                    #endregion

                    eList1.Add(item);
                    // Loads the same data as the three-layer case's second level, written with
                    // lambda syntax.
                    var q_2 = db.Entities.Where(s => s.ParentID == item.ID && s.Type == L1).ToList<Entity>();

                    foreach (var item2 in q_2)
                    {
                        if (item2.Description == "FK")
                        {
                            item2.Name = GetOrgName(item2.Name);
                        }
                        eList2.Add(item2);
                    }
                }

                ViewBag.eList1 = eList1;

                ViewBag.eList2 = eList2;

                ViewBag.TypeCount = 2;
            }
            #endregion
            // Returns the default view for this action, which reads the ViewBag values set above.
            return View();
        }
    }
}
