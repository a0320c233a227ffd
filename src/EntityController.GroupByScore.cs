/*
 * Ranks the children of one parent entity by the average of the numeric score entities two levels
 * below each child. Each row's per-item averages are rendered as HTML table cells. The request
 * filters become two SQL fragments, whereStr (SelectID) and itemStr (SelectItemID), which are
 * spliced into the queries so the figures share one filter; whereStr is left out of the per-item
 * and whole-set queries. The ranking, per-item rows, column headers, max/average/min lines, a
 * label for the selection, a record count and a delete flag all go into ViewBag for the view. Data
 * access relies on db and helpers such as getEntity, GetPath and toDelete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;
using PridaVik.Models;

namespace PridaVik.Controllers
{   
    public partial class EntityController : Controller
    {
        /// <summary>
        /// Page is only echoed to ViewBag; the queries below are not paged, and pageCount is fixed
        /// at 0.
        /// </summary>
        public ViewResult GroupByScore(int ParentID, string Type, int Page, int[] SelectID, int[] SelectItemID)
        {
            // Later steps cast Session["UserType"] to string and call Contains on it, so after
            // this point the session must hold a UserType as well as a UserID.
            if (Session["UserID"] == null)
                InitSession();
            string UserID = Convert.ToString(Session["UserID"]);

            EntityDic dic;
            dic = getEntityDic(Type);
            string[] dicStr;
            dicStr = dic.FromType.Split('.');
            string whereStr = "";
            // SelectID {5,9} becomes "5,9", keeping only children a whose Name equals the Name of
            // some entity under parent 5 or 9. An empty, non-null array reaches SelectID[0] and
            // throws IndexOutOfRangeException.
            if (SelectID != null)
            {
                string tempStr;
                tempStr = Convert.ToString(SelectID[0]);
                for (int i = 1; i < SelectID.Count(); i++)
                    tempStr = tempStr + "," + SelectID[i];
                whereStr = " and Exists (select d.* from Entities as d where d.ParentID in (" + tempStr + ") and a.Name=d.Name) ";
            }
            string itemStr = "";
            // Item IDs are quoted because c.type holds text: {3,7} becomes "'3','7'", matching
            // score entities whose Type is the item ID as a string.
            if (SelectItemID != null)
            {
                string tempStr;
                tempStr = "'" + Convert.ToString(SelectItemID[0])+"'";
                for (int i = 1; i < SelectItemID.Count(); i++)
                    tempStr = tempStr + ",'" + SelectItemID[i]+"'";
                itemStr = " and c.type in (" + tempStr + ") ";
            }
             ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            // The label is fixed and does not depend on Type.
            ViewBag.TypeName = "评教排名";

            ViewBag.pageCount = 0;
            ViewBag.Page = Page;

            
            string SQLStr;
            // Joins a (children of ParentID) to b (a's children) to c (b's children), averages
            // c.Name as float, and skips RateText and non-numeric names. A child whose scores are
            // 4 and 5 ranks with 4.5, highest first.
            SQLStr="   SELECT        g.ID AS ID, g.Name as Name, g.Expr1 as Expr1 "+
                   "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 "+
                   " FROM           Entities AS a INNER JOIN "+
                   "                    Entities AS b ON a.ID = b.ParentID INNER JOIN "+
                   "                   Entities AS c ON b.ID = c.ParentID "+
                   " WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1 "+itemStr+
                    whereStr +
                   "  GROUP BY a.ID,a.Name) AS g "+
                   "  ORDER BY g.Expr1 desc";
            // SQLStr is reused for every later query, so the ranking text is kept here for the
            // record count at the end.
            string RankSQLStr = SQLStr;
            
            List<DynamicData> Datalist;
            Datalist = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
            ViewBag.Datalist = Datalist;
             
            List<Entity> AvgDatalist = new List<Entity>();

            // For each ranked child, scores are averaged per c.Type over its raters. c.Type is
            // cast to int and joined to Entities to get the item name, and rows are ordered by
            // item ID so the cells follow the same order as the headers in ItemNameList.
            foreach (DynamicData d in Datalist)
            {
                SQLStr = "select e.name as Name,g.Expr1 as Expr1 "+
                    " from (select c.type, Avg(Cast(c.name as float)) as Expr1 from Entities a, Entities c where a.ParentID="+d.ID+" and a.id=c.parentid and c.Type<>'RateText' and ISNUMERIC(c.name)=1 "+itemStr +
                    " group by c.Type) as g,Entities as e where cast(g.Type as int)=e.id order by e.id";

                List<DynamicData> md;
                md = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
                Entity m;
                // A child whose per-item query returns no rows gets no line in AvgDatalist, though
                // it stays in Datalist.
                if (md.Count() > 0)
                {
                    string temp = "";
                    double rateSum = 0;
                    // Starts at 1, so the loop ends at item count + 1. The line after the loop subtracts it back,
                    // so 3 items give 4 and then ItemCount 3. ItemCount is overwritten for each
                    // entity, so the last entity's count is the one the view sees.
                    int itemCount = 1;
                    foreach (DynamicData data in md)
                    {
                        // "{0:n}" uses the current culture's number format, so 4.5 shows as 4.50
                        // where that culture uses two decimals.
                        temp = temp + "<td width=50>" + String.Format("{0:n}", data.Expr1) + "</td>";
                        rateSum = rateSum + Convert.ToDouble(data.Expr1);
                        itemCount = itemCount + 1;
                    }
                    ViewBag.ItemCount = itemCount-1;
                    // The first cell is the child's overall average, followed by one cell per
                    // item. Name requires d.Name to be numeric text, because Convert.ToInt32
                    // throws FormatException otherwise.
                    m = new Entity { ID = d.ID, Name = GetPath(Convert.ToInt32(d.Name),2), Memo = "<td width=50> " + String.Format("{0:n}", d.Expr1) + "</td>" + temp };
                    // The name is masked as *** unless the user type contains SchoolAdmin or
                    // TeachingAffairAdmin, the user is that child (UserID equals d.Name), or one
                    // of the two FunctionController checks passes. A null UserType throws here.
                    if (!((string)Session["UserType"]).Contains("SchoolAdmin") & !((string)Session["UserType"]).Contains("TeachingAffairAdmin"))
                        if (UserID != d.Name)
                            if (!new FunctionController().isTeacherofGroupManager(UserID, d.Name))
                                if (!new FunctionController().isTeacherofGradeManager(UserID, d.Name))
                                    m.Name = "***";
                    AvgDatalist.Add(m);
                }
            }

            // Pools scores per item across every TheRater entity under every child of ParentID,
            // rather than averaging the children's averages. The result is the summary row with ID
            // 0 and a blank first cell.
            SQLStr = "select e.name as Name,g.Expr1 as Expr1 " +
                    " from (select c.type, Avg(Cast(c.name as float)) as Expr1 from Entities a, Entities c,Entities d where a.parentid=d.id and d.ParentID=" + ParentID + " and a.type='TheRater' and a.id=c.parentid and c.Type<>'RateText' and ISNUMERIC(c.name)=1 "+itemStr +
                    " group by c.Type) as g,Entities as e where cast(g.Type as int)=e.id order by e.id";

            List<DynamicData> sd;
            sd = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
            if (sd.Count() > 0)
            {
                string temp = "";
                double rateSum = 0;
                int itemCount = 1;
                foreach (DynamicData data in sd)
                {
                    temp = temp + "<td width=50>" + String.Format("{0:n}", data.Expr1) + "</td>";
                    rateSum = rateSum + Convert.ToDouble(data.Expr1);
                    itemCount = itemCount + 1;
                }
                AvgDatalist.Add(new Entity { ID = 0, Name = "单项总平均分" , Memo = "<td width=50> </td>" + temp});
            }
                    
            ViewBag.AvgDatalist = AvgDatalist;
            
            
            //用于统计各项满分、最高分及平均分
            
            //得到列头
            var ItemNames = db.Entities.Join(db.Entities, a => a.edID, b => b.ID, (a, b) => new { a, b }).Where(ab => ab.a.ParentID == ParentID && ab.a.Type == "TheTeacherRateItem").OrderBy(ab => ab.b.ID).Select(ab => ab.b);
            // Only the selected items give a column header.
            if (itemStr != "")
            {
                // With an item selection, only the chosen items give headers; EF turns
                // SelectItemID.Contains into an IN list.
                ItemNames = db.Entities.Join(db.Entities, a => a.edID, b => b.ID, (a, b) => new { a, b }).Where(ab => ab.a.ParentID == ParentID && ab.a.Type == "TheTeacherRateItem" && SelectItemID.Contains(ab.b.ID)).OrderBy(ab => ab.b.ID).Select(ab => ab.b);
            }

            // For a ClassWeekRating parent, the rate items sit under its own parent (pofp), so the
            // headers are read from there instead.
            if (getEntity(ParentID).Type == "ClassWeekRating")
            {
                int pofp;
                pofp = getEntity(ParentID).ParentID;
                ItemNames = db.Entities.Join(db.Entities, a => a.edID, b => b.ID, (a, b) => new { a, b }).Where(ab => ab.a.ParentID == pofp && ab.a.Type == "TheTeacherRateItem").OrderBy(ab => ab.b.ID).Select(ab => ab.b);
                if (itemStr != "")
                {
                    ItemNames = db.Entities.Join(db.Entities, a => a.edID, b => b.ID, (a, b) => new { a, b }).Where(ab => ab.a.ParentID == pofp && ab.a.Type == "TheTeacherRateItem" && SelectItemID.Contains(ab.b.ID)).OrderBy(ab => ab.b.ID).Select(ab => ab.b);
                }
            }

            // Headers follow b.ID order, matching the item-ID order of the per-item cells above.
            List<string> ItemNameList = new List<string>();
            foreach (Entity e in ItemNames)
                ItemNameList.Add(e.Name);
            ViewBag.ItemNameList = ItemNameList;

            List<Entity> MMDatalist = new List<Entity>();
            //显示最高平均分等
            if (whereStr != "")
            {
                // The group figures (max, average, min of the per-child averages under whereStr)
                // are built only when SelectID was given. An aggregate without an outer GROUP BY
                // returns one row even over no input, and isnull turns its NULL into 0, so First()
                // always has a value.
                SQLStr = "SELECT        isnull(Max(g.Expr1),0) as Expr1 " +
                       "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                       " FROM           Entities AS a INNER JOIN " +
                       "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                       "                   Entities AS c ON b.ID = c.ParentID " +
                       " WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                               whereStr +
                       "  GROUP BY a.ID,a.Name) AS g ";
                List<DynamicData> MaxData;
                MaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
                MMDatalist.Add(new Entity { ID = 0, Name = "最高平均分 " + String.Format("{0:n}", MaxData.First().Expr1) });

                SQLStr = "SELECT        isnull(avg(g.Expr1),0) as Expr1 " +
                        "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                        " FROM           Entities AS a INNER JOIN " +
                        "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                        "                   Entities AS c ON b.ID = c.ParentID " +
                        " WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                                whereStr +
                        "  GROUP BY a.ID,a.Name) AS g ";
                MaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
                MMDatalist.Add(new Entity { ID = 0, Name = "本组平均分 " + String.Format("{0:n}", MaxData.First().Expr1) });

                SQLStr = "SELECT        isnull(Min(g.Expr1),0) as Expr1 " +
                        "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                        " FROM           Entities AS a INNER JOIN " +
                        "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                        "                   Entities AS c ON b.ID = c.ParentID " +
                        " WHERE        a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                                whereStr +
                        "  GROUP BY a.ID,a.Name) AS g ";

                MaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
                MMDatalist.Add(new Entity { ID = 0, Name = "最低平均分 " + String.Format("{0:n}", MaxData.First().Expr1) });
            }
            
            // The same three figures without whereStr give the whole-set lines, built whether or
            // not a selection exists. The average is of child averages: children at 4.0 and 5.0
            // give 4.5 however many scores each holds.
            SQLStr = "SELECT        isnull(Max(g.Expr1),0) as Expr1 " +
                    "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                    " FROM           Entities AS a INNER JOIN " +
                    "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                    "                   Entities AS c ON b.ID = c.ParentID " +
                    " WHERE a.ParentID = "+ParentID+" and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                    "  GROUP BY a.ID,a.Name) AS g " ;
            List<DynamicData> QMMaxData;
            QMMaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
            MMDatalist.Add(new Entity { ID = 0, Name = "全校最高平均分 " + String.Format("{0:n}", QMMaxData.First().Expr1) });

            SQLStr = "SELECT        isnull(avg(g.Expr1),0) as Expr1 " +
                   "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                   " FROM           Entities AS a INNER JOIN " +
                   "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                   "                   Entities AS c ON b.ID = c.ParentID " +
                   " WHERE  a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                   "  GROUP BY a.ID,a.Name) AS g ";

            QMMaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
            MMDatalist.Add(new Entity { ID = 0, Name = "全校平均分 " + String.Format("{0:n}", QMMaxData.First().Expr1) });
            
            SQLStr = "SELECT        isnull(Min(g.Expr1),0) as Expr1 " +
                    "    FROM            (SELECT    a.ID,    a.Name, AVG(CAST(c.Name AS float)) AS Expr1 " +
                    " FROM           Entities AS a INNER JOIN " +
                    "                    Entities AS b ON a.ID = b.ParentID INNER JOIN " +
                    "                   Entities AS c ON b.ID = c.ParentID " +
                    " WHERE  a.ParentID = " + ParentID + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1" +itemStr +
                    "  GROUP BY a.ID,a.Name) AS g ";
            QMMaxData = db.ExecuteStoreQuery<DynamicData>(SQLStr).ToList();
            MMDatalist.Add(new Entity { ID = 0, Name = "全校最低平均分 " + String.Format("{0:n}", QMMaxData.First().Expr1) });

            ViewBag.MMDatalist = MMDatalist;
            //各统计完毕

            if (SelectID == null)
                ViewBag.SelectedObj = "全校";
            else
            {
                // ViewBag.SelectedObj starts null, and += on a dynamic null concatenates to the
                // first name. Entities whose Description is "FK" are named by GetOrgName with no
                // separator added; others use Name plus a space.
                foreach (int i in SelectID)
                {
                    string tempStr;
                    if (getEntity(i).Description == "FK")
                        tempStr = GetOrgName(Convert.ToString(i));
                    else
                        tempStr = getEntity(i).Name + " ";
                    ViewBag.SelectedObj += tempStr;
                }
            }

            int recordCount = 0;

            // The ranking query runs again, and its row count equals the number of ranked
            // children.
            recordCount = db.ExecuteStoreQuery<object>(RankSQLStr).Count();

            ViewBag.RecordCount = recordCount;


            // The delete flag comes from toDelete on the first entity of this Type under ParentID,
            // or false when none exists.
            if (db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).Count() > 0)
            {
                ViewBag.Delete = toDelete(db.Entities.Where(s => s.ParentID == ParentID && s.Type == Type).First());
            }
            else
                ViewBag.Delete = false;
            // Returns the view matching the action name, which reads everything from ViewBag.
            return View();
        }
    }
}
