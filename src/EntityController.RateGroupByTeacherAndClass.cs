/*
 * Builds a table of average numeric ratings for each rated entity under ParentID, split by the
 * class of the student whose name matches each rater's name. The outer query produces one row per
 * entity and class. Rows the session user may not see get an empty Name1. Visible rows get display
 * paths, a formatted average, and a second query whose per-item averages are appended as table
 * cells into ViewData. The header row is built in ViewBag.header and the rows are passed in
 * ViewBag.Tree.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PridaVik.Models;

#endregion

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public ViewResult RateGroupByTeacherAndClass(int ParentID, String Type)
        {
            // UserType is cast and read in the loop below, so the session must be filled first.
            if (Session["UserID"] == null)
                InitSession();
            EntityDic Dic = getEntityDic(Type);
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.pageCount = 0;
            String sql =
                "SELECT g.id as ID1, g.Name as Name1,  g.classid AS ID2,CAST(g.Expr1 AS varchar) as Name3 FROM            (SELECT  rated.ID,rated.Name,class.id as classid,  AVG(CAST(rate.Name AS float)) AS Expr1  FROM           Entities AS rated INNER JOIN                    Entities AS rater ON rated.ID = rater.ParentID INNER JOIN                   Entities AS rate ON rater.ID = rate.ParentID inner join       Entities as student on rater.name=student.name inner join      Entities as class on student.ParentID=class.ID   WHERE        rated.ParentID = " +
                ParentID +
                " and rate.Type<>'RateText' and ISNUMERIC(rate.name)=1 and student.Type='Student'   GROUP BY rated.ID,rated.Name,class.id ) AS g LEFT OUTER JOIN  Entities AS n ON CAST(g.Name AS int) = n.ID order by g.id,g.Expr1 desc";
            // Columns are mapped onto Tree3 properties by alias. Rows come ordered by entity ID,
            // then by highest average first.
            List<Tree3> list = db.ExecuteStoreQuery<Tree3>(sql).ToList();
            ViewBag.header = "";
            foreach (Tree3 t3 in list)
            {
                // Users whose type contains either admin role skip every check. Otherwise Name1,
                // the rated entity's Name, is compared to UserID, then the group and grade manager
                // checks are tried in turn.
                if (!((String) Session["UserType"]).Contains("SchoolAdmin") &
                    !((String) Session["UserType"]).Contains("TeachingAffairAdmin"))
                    if (Convert.ToString(Session["UserID"]) != t3.Name1)
                        if (!new FunctionController().isTeacherofGroupManager(Convert.ToString(Session["UserID"]), t3.Name1))
                            if (!new FunctionController().isTeacherofGradeManager(Convert.ToString(Session["UserID"]), t3.Name1))
                            {
                                // The row stays in the list with an empty Name1 and gets no
                                // per-item cells.
                                t3.Name1 = "";
                                continue;
                            }
                // This assumes Name1 holds a numeric ID, as the query's int cast also does.
                t3.Name1 = GetPath(Convert.ToInt32(t3.Name1), 2);
                t3.Name2 = GetPath(Convert.ToInt32(t3.ID2), 2);
                // The "n" format adds group separators and two decimals, so "4.5" becomes "4.50".
                t3.Name3 = String.Format("{0:n}", Convert.ToDouble(t3.Name3));

                // This query narrows to this row's entity and class, and also groups by rating
                // Type, which is cast to int.
                sql =
                    "SELECT  g.ID AS ID1, n.Name as Name1,g.classid as ID2,CAST(g.Type AS int) as ID3, CAST(g.Expr1 AS varchar) as Name3 FROM            (SELECT  a.ID,a.Name,class.id as classid, c.Type,  AVG(CAST(c.Name AS float)) AS Expr1  FROM           Entities AS a INNER JOIN                    Entities AS b ON a.ID = b.ParentID INNER JOIN                   Entities AS c ON b.ID = c.ParentID inner join       Entities as student on b.name=student.name inner join      Entities as class on student.ParentID=class.ID   WHERE        a.ParentID = " +
                    ParentID + " and class.id = " + t3.ID2 + " and a.id = " + t3.ID1 +
                    " and c.Type<>'RateText' and ISNUMERIC(c.name)=1 and student.Type='Student'   GROUP BY a.ID,a.Name,class.id, c.Type) AS g LEFT OUTER JOIN  Entities AS n ON CAST(g.Name AS int) = n.ID";
                List<Tree3> childlist = db.ExecuteStoreQuery<Tree3>(sql).ToList();
                int index = 0;
                // The header is reset for each visible row, so its item-cell count follows the
                // last such row.
                ViewBag.header = "<td></td><td>班级</td><td>平均分</td>";
                foreach (Tree3 t2 in childlist)
                {
                    // The ViewData key joins teacher ID and class ID with a dot, so teacher 12 in
                    // class 3 gives "12.3". Each rating item adds one cell to it.
                    ViewData[
                        Convert.ToString(t3.ID1) + "." + Convert.ToString(t3.ID2)
                        ] =
                        ViewData[Convert.ToString(t3.ID1) + "." + Convert.ToString(t3.ID2)] + "<td>" +
                        String.Format("{0:n}", Convert.ToDouble(t2.Name3)) + "</td>";
                    index++;
                    ViewBag.header += "<td>单项" + index + "</td>";
                }
            }
            ViewBag.Tree = list;
            return View();
        }
    }
}
