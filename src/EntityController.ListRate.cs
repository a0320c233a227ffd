/*
 * Builds one page of rating entities under a parent for the list view, and annotates each entity
 * with its answers. The entities come from a query string left in session or from a ParentID/Type
 * filter, 200 per page. Users who are not admins or group/grade managers see only the "TheRater"
 * children linked to them. Each entity's Memo collects its numeric answers with their mean and its
 * text answers. A per-type average row is then appended, and counts and page-button values go into
 * ViewBag.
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

        public ViewResult ListRate(int ParentID, string Type, int Page)
        {
            if (Session["UserID"] == null) InitSession();
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            ViewBag.pageCount = 0;
            ViewBag.Page = Page;
            ViewBag.TeacherName=GetOrgName( Convert.ToString(ParentID));
            List<Entity> entities = db.Entities.Where(s => s.ID == 0).ToList();
            List<string> comments = new List<string>();
            string Qstr = (string)Session["Qs"];
           
            // The stored query is used for this request only; clearing it makes later requests
            // fall back to the ParentID/Type filter. Paging skips (Page-1)*200 rows, so Page 3
            // returns rows 401 to 600.
            Session["Qs"] = null;

            if (Qstr != null)
                entities = db.ExecuteStoreQuery<Entity>(Qstr).Skip((Page - 1) * 200).Take(200).ToList();
            else
                entities = db.Entities.Where(s => s.ParentID == (ParentID) && s.Type == Type).OrderBy(s => s.ID).Skip((Page - 1) * 200).Take(200).ToList();
            // For restricted users the paged list is replaced, unpaged, by the rater children of
            // ParentID whose own Name or parent Name equals the user ID.
            if (((string)Session["UserType"] != "SchoolAdmin")
                && ((string)Session["UserType"] != "TeachingAffairAdmin")
                && !new FunctionController().isTeacherofGroupManager(Convert.ToString(Session["UserID"]), getEntity(ParentID).Name)
                 && !new FunctionController().isTeacherofGradeManager(Convert.ToString(Session["UserID"]), getEntity(ParentID).Name)
                )
            {
                string TeacherOrStudent = Convert.ToString(Session["UserID"]);//關連是老師還是學生
                entities = db.Entities.Join(db.Entities,
                   a => a.ID, b => b.ParentID, (a, b) => new { a = a, b = b }).Where(pair => ((pair.a.ID == ParentID) && (pair.b.Type == "TheRater")) && ((pair.a.Name == TeacherOrStudent) || (pair.b.Name == TeacherOrStudent))).Select(pair => pair.b).ToList();
                //是老師且是關連的建出評語表
            }
            // First throws if no EntityDic row exists for Type. The row's Action and TreePlace
            // drive the display below.
            EntityDic typeEntityDic = db.EntityDics.Where(s => s.Type == Type).First();
            //取出此物件(e.g Rate)的編輯行為
            foreach (Entity item in entities)
            {//塞值
                // For FK rows, Name holds a referenced ID. edID keeps it as a number before Name
                // is replaced by a path (SelectLayer) or by an org name, and that org name is
                // shown only when the ID matches the current user.
                if (item.Description == "FK")
                {
                    item.edID = Convert.ToInt32(item.Name);
                    if (typeEntityDic.Action == "SelectLayer")
                    {
                        int id = Convert.ToInt32(item.Name);
                        item.Name = GetPath(id, 3);
                    }
                    else
                        item.Name = ((int)Session["UserID"] == Convert.ToInt32(item.Name)) ? GetOrgName(item.Name) : "***";
                }
                var q1 = (from a in db.Entities
                         join b in db.Entities on a.edID equals b.ID
                         where (a.ParentID == item.ID
                         && a.Description != "TextArea")
                         orderby a.ID
                         select new { Name = a.Name, TypeName = b.Name }).ToList();
                // Only integer-parseable answers are summed, but the sum is divided by all
                // non-text answers. For example, "4", "5" and "N/A" give 9/3 = 3.00.
                if (q1.Count() > 0)
                {
                    float sum = 0;
                    foreach (var v in q1)
                    {//把評語表的答案貼到記顆裡(平時評量的項目)
                        int b = 0;
                        item.Memo += "  [ " + v.Name + " ]";
                        if (int.TryParse(v.Name, out b)) sum += Convert.ToInt32(v.Name);
                    }
                    item.Memo += ("\r [ 平均分：" + string.Format("{0:n}", (sum / q1.Count())) + " ]");
                    
                }
                var q2 = (from a in db.Entities
                         join b in db.Entities on a.edID equals b.ID
                         where (a.ParentID == item.ID
                            && a.Description == "TextArea")
                         orderby a.ID
                         select new { Memo = a.Memo, TypeName = b.Name }).ToList();

                string que = "";
                int j = 1;
                foreach (var v in q2)
                {//把整個評語整併起來
                    item.Memo += ("\r" + v.TypeName + "：" + v.Memo);
                    // Only text answers of five or more characters enter the comment. j counts
                    // every text answer, so skipped ones leave gaps in the numbering. One comment
                    // is added per entity, keeping ListComment aligned with entities by index.
                    if (v.Memo != null && v.Memo.Length >=5) que += "（问题" + j + "）：" + v.Memo;
                    j++;
                }
                comments.Add(que);
            }
            ViewBag.ListComment = comments;
            //將所有值、備註丟到View去List 
            string s1 = "select e.name as Name,g.Expr1 as Expr1  from (select b.type, Avg(Cast(b.name as float)) as Expr1 from Entities a, Entities b where a.ParentID=" + ParentID + " and a.id=b.parentid and b.Type<>'RateText' and ISNUMERIC(b.name)=1 group by b.Type) as g,Entities as e where cast(g.Type as int)=e.id ";
            // Averages the numeric grandchild values of ParentID per Type, skipping RateText. Each
            // Type is cast to an entity ID so that entity's name labels the average.
            var dd = db.ExecuteStoreQuery<DynamicData>(s1).ToList();
            if (dd.Count() > 0)
            {
                string ss = "";
                double sum = 0;
                foreach (var d in dd)
                {
                    ss += d.Name + "：" + string.Format("{0:n}", d.Expr1) + "\r";
                    sum += Convert.ToDouble(d.Expr1);
                }
                ss += " [ 总平均分：" + string.Format("{0:n}", (sum / dd.Count())) + " ]";
                // This summary row is added after ListComment was filled, so it has no matching
                // comment. Its overall average is the mean of the per-type averages: 80 and 90
                // give 85.
                entities.Add(new Entity { Name = "平均分", Memo = ss });
            }
            ViewBag.TreePlace = typeEntityDic.TreePlace;//看顯示樹狀結構或是下拉式選單

            int recordCount = 0;
            // ParentID 1 counts every entity of this Type regardless of parent.
            if (ParentID == 1)
                recordCount = db.Entities.Where(s => s.Type == Type).Count();
            else
            {
                if (Qstr != null) recordCount = db.ExecuteStoreQuery<Entity>(Qstr).Count();
                else
                    recordCount = db.Entities.Where(s => s.ParentID == (ParentID) && s.Type == Type).Count();
            }
            ViewBag.RecordCount = recordCount;
            ViewBag.AllCount = db.Entities.Where(s => s.ParentID == (ParentID) && s.Type == Type).Count();
            // Ceiling division: 401 records give 3 pages.
            ViewBag.pageCount = recordCount / 200 + ((recordCount % 200 > 0) ? 1 : 0);
            if (entities.Count() > 1) ViewBag.Delete = toDelete(entities.First());
            else ViewBag.Delete = false;
            //頁碼按鈕
            if (ViewBag.pageCount > 1)
            {
                ViewBag.page = Page;
                ViewBag.pPage = (Page > 1) ? Page - 1 : 0;
                // A value of 0 marks that no previous or next page exists.
                ViewBag.nPage = (Page >= ViewBag.pageCount) ? 0 : Page + 1;
                // The buttons cover up to five pages around Page. Page 1 of 10 shows pages 1 to 3.
                ViewBag.pageMin = (Page - 2 > 0) ? Page - 2 : 1;
                ViewBag.PageMax = (Page + 2 > ViewBag.pageCount) ? ViewBag.pageCount : (Page + 2);
            }
            return View(entities);
        }
    }
}
