/*
 * Builds a ranking page of average numeric ratings per class for the entities under ParentID. One
 * query averages each rated entity's scores within each class, sorted by class and then by
 * average, highest first. The loop ranks each row within its class and decides from the session
 * user's role whether to show names or a mask. It then runs a per-row query that averages each
 * rating type separately and appends those averages as HTML cells to ViewData under a
 * class.teacher key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;


namespace PridaVik.Controllers
{ 
    public partial class EntityController : Controller
    {
        public ViewResult RateGroupByClassAndTeacher(Int32 ParentID, String Type)
        {
            // The Session values cast and compared below come from this session, so InitSession
            // runs when no UserID is set.
            if (Session["UserID"] == null) InitSession();
            
           EntityDic dic=this.getEntityDic(Type);
            

           ViewBag.ParentID = ParentID;
           ViewBag.Type = Type;
           ViewBag.pageCount = 0;

           // Rated entities are children of ParentID, raters are their children and rates are the
           // raters' children. Each rater is matched by name to a Student whose parent is the
           // class. Only numeric rates that are not of type RateText are averaged.
           string sql = "SELECT g.classid as ID1, g.ID AS ID2, g.Name as Name2, CAST(g.Expr1 AS varchar) as Name3 FROM            (SELECT  class.id as classid,rated.ID,rated.Name,  AVG(CAST(rate.Name AS float)) AS Expr1  FROM           Entities AS rated INNER JOIN                    Entities AS rater ON rated.ID = rater.ParentID INNER JOIN                   Entities AS rate ON rater.ID = rate.ParentID inner join       Entities as student on rater.name=student.name inner join      Entities as class on student.ParentID=class.ID   WHERE        rated.ParentID = " + ParentID + " and rate.Type<>'RateText' and ISNUMERIC(rate.name)=1 and student.Type='Student'   GROUP BY class.id, rated.ID,rated.Name) AS g LEFT OUTER JOIN  Entities AS n ON CAST(g.Name AS int) = n.ID order by g.classid,g.Expr1 desc";

           List<Tree3> list = db.ExecuteStoreQuery<Tree3>(sql).ToList();

           // The rank resets to 0 whenever the class changes. The outer query sorts by class and
           // then by average, highest first, so rank is the teacher's place within that class.
           int rank = 0,lastClassID=0;
           foreach (Tree3 t in list)
           {
               // Example: rows with class IDs 5, 5, 7 get ranks 1, 2, 1.
               if (lastClassID != t.ID1) rank = 0;
               rank++;
               lastClassID = t.ID1;
               t.Name1 = "";
                   // Admin types, the teacher themselves, and that teacher's group or grade
                   // managers see the real path; everyone else sees a masked name.
                   if (((string)Session["UserType"]).Contains("SchoolAdmin") || ((string)Session["UserType"]).Contains("TeachingAffairAdmin") || Convert.ToString(Session["UserID"]) == t.Name2 || new FunctionController().isTeacherofGroupManager(Convert.ToString(Session["UserID"]), t.Name2) || new FunctionController().isTeacherofGradeManager(Convert.ToString(Session["UserID"]), t.Name2))
                   {
                       t.Name1 = GetPath(Convert.ToInt32(t.ID1), 2);
                       
                       // Only the viewer's own row carries its rank, for example "(2)".
                       if (Convert.ToString(Session["UserID"]) == t.Name2) 
                           t.Name2 = "(" + rank + ")" + GetPath(Convert.ToInt32(t.Name2), 2);
                       else 
                           t.Name2 = GetPath(Convert.ToInt32(t.Name2), 2);
                   }
                   else
                       t.Name2 = "***" ;

                   // The "n" format adds group separators and two decimals, so 4.5 becomes "4.50".
                   t.Name3 = String.Format("{0:n}", Convert.ToDouble(t.Name3));

                   // This has the same shape as the first query, narrowed to this row's class and
                   // teacher and also grouped by rate Type, so it returns one average per rating
                   // item.
                   sql = "SELECT g.classid as ID1, g.ID AS ID2, n.Name as Name2,CAST(g.Type AS int) as ID3, CAST(g.Expr1 AS varchar) as Name3 FROM            (SELECT  class.id as classid,a.ID,a.Name, c.Type,  AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID inner join       Entities as student on b.name=student.name inner join      Entities as class on student.ParentID=class.ID   WHERE        a.ParentID = " + ParentID + " and class.id = " + t.ID1 + " and a.id = " + t.ID2 + " and c.Type<>'RateText' and ISNUMERIC(c.name)=1 and student.Type='Student'   GROUP BY class.id, a.ID,a.Name,c.Type) AS g LEFT OUTER JOIN  Entities AS n ON CAST(g.Name AS int) = n.ID";
                   List<Tree3> list2 = db.ExecuteStoreQuery<Tree3>(sql).ToList();
                   int itemIndex=0;
                   ViewBag.header = "<td></td><td>教师</td><td>平均分</td>";
                   foreach (Tree3 t2 in list2)
                   {
                       // The key is the class ID, a dot and the teacher ID. Each rating item
                       // appends one average cell to that row's entry.
                       ViewData[Convert.ToString(t.ID1) + "." + Convert.ToString(t.ID2)] = ViewData[Convert.ToString(t.ID1) + "." + Convert.ToString(t.ID2)]+ "<td>" + String.Format("{0:n}", Convert.ToDouble(t2.Name3)) + "</td>";
                        itemIndex++;
                       ViewBag.header += "<td>单项" + itemIndex + "</td>";
                   }
                
           }

           // Masked rows keep Name1 as an empty string, so this ordering puts them ahead of the
           // rows with paths.
           ViewBag.Tree = list.OrderBy(a => a.Name1);
            return View();
        }

    }
}
