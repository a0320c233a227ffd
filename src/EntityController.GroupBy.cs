/*
 * Builds a teaching-evaluation ranking page for the entity ParentID. It averages numeric rating
 * values stored three levels below each ranked entity and orders the entities by that average. It
 * then adds per-item averages, summary statistics and header names to ViewBag. Entities are linked
 * through ParentID: ranked entity a, its child b, and b's children c, whose Name holds the score
 * and whose Type holds the rating-item ID. SelectID narrows the group by name and SelectItemID
 * narrows the rating items. Non-admin users only see rows they own or manage.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.Mvc;
using System.Web.Security;
using System.Web.Caching;
using System.Collections.Generic;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        /// <summary>
        /// Returns the default view; every result is handed over through ViewBag.
        /// </summary>
        public ViewResult GroupBy(int ParentID, string Type, int Page, int[] SelectID, int[] SelectItemID)
        {
            // UserID is read from session below, so the session must be initialised first.
            if (Session["UserID"] == null)
                InitSession();
            string UserId = Convert.ToString(Session["UserID"]);


            EntityDic dic=getEntityDic(Type);
            string[] types=dic.FromType.Split('.');
            string d = "";
            string idList="";
            // Builds the group filter d. It keeps a ranked entity only if some entity under one of
            // the selected parents has the same Name. For example, SelectID {5,9} gives idList
            // "5,9".
            if (SelectID != null)
            {
                idList = Convert.ToString(SelectID[0]);
                for (int i = 1; i < SelectID.Count(); i++)
                    idList += "," + SelectID[i];
                // The condition refers to alias a, so d can only be appended to queries that alias
                // the ranked entities as a.
                d = " and Exists (select d.* from Entities as d where d.ParentID in (" + idList + ") and a.Name=d.Name) ";
            }

            // Item IDs are quoted because c.type is compared as text; {3,7} gives "'3','7'". This
            // reuses idList, which is safe because d has already been built from its earlier
            // value.
            string itemStr = "";
            if (SelectItemID != null)
            {
                idList = "'" + Convert.ToString(SelectItemID[0]) + "'";
                for (int i = 1; i < SelectItemID.Count(); i++)
                {
                    idList += ",'" + SelectItemID[i] + "'";
                }
                itemStr = " and c.type in (" + idList + ") ";
            }

            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.TypeName = "评教排名";
            ViewBag.pageCount = 0;
            ViewBag.Page = Page;

            // Ranking query: one row per child a of ParentID, averaging c.Name over all
            // grandchildren-of-children whose Name is numeric and whose Type is not RateText,
            // highest average first.
            string st = "SELECT        g.ID AS ID, g.Name as Name, g.Expr1 as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1 " + itemStr + d + "  GROUP BY a.ID,a.Name) AS g  ORDER BY g.Expr1 desc";
            var data = db.ExecuteStoreQuery<DynamicData>(st).ToList();
            ViewBag.Datalist = data;

            List<Entity> AvgDatalist = new List<Entity>();
            int MyRank = 0;
            bool bSplitGDataList = false;
            // MyRank is incremented before the visibility check, so hidden rows still consume a
            // rank.
            foreach (DynamicData entity in data)
            {
                MyRank++;

                // Admins see every row. Anyone else sees a row only if its Name equals their user
                // ID or they manage that teacher's group or grade. Once any row is hidden,
                // bSplitGDataList stays true for the rest of the loop.
                if (!((string)Session["UserType"]).Contains("SchoolAdmin") & !((string)Session["UserType"]).Contains("TeachingAffairAdmin"))
                    if (UserId != entity.Name)
                        if (!new FunctionController().isTeacherofGroupManager(UserId, entity.Name))
                            if (!new FunctionController().isTeacherofGradeManager(UserId, entity.Name))
                            {
                                bSplitGDataList = true;
                                continue;
                            }
                // Per-item averages for this row, grouped by c.Type. The type is cast to int and
                // joined to the item entity, then ordered by item ID so the columns line up with
                // ItemNameList.
                string st1 = "select e.name as Name,g.Expr1 as Expr1  from (select c.type, Avg(Cast(c.name as float)) as Expr1 from Entities a, Entities c where a.ParentID=" + entity.ID + " and a.id=c.parentid and c.Type<>'RateText' and ISNUMERIC(c.name)=1 " + itemStr + " group by c.Type) as g,Entities as e where cast(g.Type as int)=e.id order by e.id";
                var data1 = db.ExecuteStoreQuery<DynamicData>(st1).ToList();
                if (data1.Count() > 0)
                {
                    string strx = "";
                    double fAvg = 0;
                    int i = 1;
                    // i starts at 1, so after the loop i - 1 equals the number of item columns.
                    // Three items leave i at 4 and ItemCount at 3.
                    foreach (DynamicData entity1 in data1)
                    {
                        strx += "<td width=50>" + string.Format("{0:n}", entity1.Expr1) + "</td>";
                        fAvg += Convert.ToDouble(entity1.Expr1);
                        i++;
                    }

                    ViewBag.ItemCount = i - 1;
                    // Name is resolved with GetPath, so entity.Name must parse as an integer. Memo
                    // holds the overall average cell followed by one cell per item.
                    Entity e = new Entity() { ID = entity.ID, Name = GetPath(Convert.ToInt32(entity.Name), 2), Memo = "<td width=50> " + string.Format("{0:n}", entity.Expr1) + "</td>" + strx};
                    // When earlier rows were hidden, the true rank is shown in the name. If ranks
                    // 1 and 2 were hidden, the first visible row is labelled with 3.
                    if (bSplitGDataList)
                        e.Name = "排名（" + MyRank + "）" + e.Name;

                    AvgDatalist.Add(e);
                }
            }
            // Per-item averages over every TheRater entity two levels under ParentID, giving the
            // bottom totals row with the same item ordering.
            string st2 = "select e.name as Name,g.Expr1 as Expr1  from (select c.type, Avg(Cast(c.name as float)) as Expr1 from Entities a, Entities c,Entities d where a.parentid=d.id and d.ParentID=" + ParentID + " and a.type='TheRater' and a.id=c.parentid and c.Type<>'RateText' and ISNUMERIC(c.name)=1 " + itemStr + " group by c.Type) as g,Entities as e where cast(g.Type as int)=e.id order by e.id";
            var data2 = db.ExecuteStoreQuery<DynamicData>(st2).ToList();
            if (data2.Count() > 0)
            {
                string strx = "";
                double fAvg = 0;
                int i = 1;
                foreach (DynamicData entity2 in data2)
                {
                    strx += "<td width=50>" + string.Format("{0:n}", entity2.Expr1) + "</td>";
                    fAvg += Convert.ToDouble(entity2.Expr1);
                    i++;
                }

                // The blank first cell keeps the totals row aligned under the overall-average
                // column.
                AvgDatalist.Add(new Entity() { ID = 0, Name = "单项总平均分", Memo = "<td width=50> </td>" + strx });
            }
            ViewBag.AvgDatalist = AvgDatalist;


            // Header names come from TheTeacherRateItem links under ParentID, following edID to
            // the item entity and optionally restricted to the selected items.
            var rateItems = from a in db.Entities join b in db.Entities on a.edID equals b.ID where a.ParentID==ParentID & a.Type == "TheTeacherRateItem" select b;
            if (itemStr != "")
                rateItems = from a in db.Entities join b in db.Entities on a.edID equals b.ID where a.ParentID==ParentID & a.Type == "TheTeacherRateItem" & SelectItemID.Contains(b.ID) select b;
            var orderedItems = from a in rateItems orderby a.ID select a;

            // For a ClassWeekRating, the rating items are defined on its parent entity, so the
            // header is taken from there instead.
            if (getEntity(ParentID).Type=="ClassWeekRating")
            {
                int pofp=getEntity(ParentID).ParentID;
                var parentRateItems=from a in db.Entities join b in db.Entities on a.edID equals b.ID where a.ParentID==pofp & a.Type=="TheTeacherRateItem" select b;
                if (itemStr != "")
                    parentRateItems = from a in db.Entities join b in db.Entities on a.edID equals b.ID where a.ParentID == pofp & a.Type == "TheTeacherRateItem" & SelectItemID.Contains(b.ID) select b;
                orderedItems = from a in parentRateItems orderby a.ID select a;
            }
            List<string> list1 = new List<string>();
            foreach (Entity entity in orderedItems)
                list1.Add(entity.Name);
            ViewBag.ItemNameList = list1;


            // Group statistics are produced only when a group filter exists. They apply max, avg
            // and min to the same per-entity averages used for ranking.
            List<Entity> MMDatalist = new List<Entity>();
            string sql = "";
            if (d != "")
            {
                // An aggregate without GROUP BY always returns one row, and isnull turns an empty
                // set into 0, so First() has a row to read.
                sql = "SELECT        isnull(Max(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + d + "  GROUP BY a.ID,a.Name) AS g ";
                data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
                MMDatalist.Add(new Entity() { ID = 0, Name = "最高平均分 " + string.Format("{0:n}", data.First().Expr1) });

                sql = "SELECT        isnull(avg(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + d + "  GROUP BY a.ID,a.Name) AS g ";
                data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
                MMDatalist.Add(new Entity() { ID = 0, Name = "本组平均分 " + string.Format("{0:n}", data.First().Expr1) });

                sql = "SELECT        isnull(Min(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + d + "  GROUP BY a.ID,a.Name) AS g ";
                data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
                MMDatalist.Add(new Entity() { ID = 0, Name = "最低平均分 " + string.Format("{0:n}", data.First().Expr1) });
            }

            // The same three statistics are computed again without d, covering every entity under
            // ParentID.
            sql = "SELECT        isnull(Max(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + "  GROUP BY a.ID,a.Name) AS g ";
            data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
            MMDatalist.Add(new Entity() { ID = 0, Name = "全校最高平均分 " + string.Format("{0:n}", data.First().Expr1) });

            sql = "SELECT        isnull(avg(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE  a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + "  GROUP BY a.ID,a.Name) AS g ";
            data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
            MMDatalist.Add(new Entity() { ID = 0, Name = "全校平均分 " + string.Format("{0:n}", data.First().Expr1) });

            sql = "SELECT        isnull(Min(g.Expr1),0) as Expr1 FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID  WHERE  a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" + itemStr + "  GROUP BY a.ID,a.Name) AS g ";
            data = db.ExecuteStoreQuery<DynamicData>(sql).ToList();
            MMDatalist.Add(new Entity() { ID = 0, Name = "全校最低平均分 " + string.Format("{0:n}", data.First().Expr1) });
            ViewBag.MMDatalist = MMDatalist;

            // Labels the selection scope. Entities described as FK are named through GetOrgName.
            // Only the plain-name branch appends a space, because + binds tighter than the
            // conditional operator.
            if (SelectID == null)
                ViewBag.SelectedObj = "全校";
            else
                foreach (int x in SelectID)
                {
                    ViewBag.SelectedObj += getEntity(x).Description == "FK" ? GetOrgName(Convert.ToString(x)) : getEntity(x).Name + " ";
                }
            int ItemCount = 0;
            // Re-running the ranking query makes RecordCount include rows hidden from this user.
            ItemCount = db.ExecuteStoreQuery<object>(st).ToList().Count();
            ViewBag.RecordCount = ItemCount;
            // The delete flag is decided from the first entity of this Type under ParentID, and is
            // false when there is none.
            if (db.Entities.Where(s => s.ParentID==ParentID).Where(s => s.Type==Type).Count() > 0)
                ViewBag.Delete = toDelete(db.Entities.Where(s => s.ParentID==ParentID).Where(s => s.Type==Type).First());
            else
                ViewBag.Delete = false;
            return View();
        }
    }
}
