/*
 * Prepares the search pages for entity lists and turns a posted search form into a SQL query
 * string. GroupByScoreArea and MailAndSMS read the dictionary entry for the requested type. When
 * that entry is a selection field, they fill a drop-down from the entities it takes its choices
 * from, and GroupByScoreArea also lists the rating items under the parent. The search form posts
 * to SearchLeafDB, which writes one SELECT per filled field and joins them with INTERSECT. It
 * stores the text in Session under "Qs" and redirects to Index at page 1, and every posted value
 * passes through EscapeSql before it goes into a quoted literal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Data.SqlClient;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        //通用查询界面
        public ActionResult GroupByScoreArea(int ParentID, string Type)
        {
            //构造查询条件
            List<EntityDic> EntityDicList = new List<EntityDic>();
            // The single dictionary entry for Type is both the form's field list (ContentList) and
            // the source of the drop-down settings below.
            EntityDic _EntityDic = getEntityDic(Type);
            EntityDicList.Add(_EntityDic);
            // Only selection fields need a list of choices; for other actions ViewData gets no
            // list.
            if (_EntityDic.Action == "SelectList" || _EntityDic.Action == "SelectLayer")
            {
                // FromID holds a mode code that is matched against InputConfigFromPIDType, and the
                // switch replaces it with the real parent ID under which the choices live. If no
                // case matches, the stored FromID is used as the parent ID as it is. FromID.Value
                // throws when FromID is null.
                int FromParentID = _EntityDic.FromID.Value;
                switch (FromParentID)
                {
                    case (int)InputConfigFromPIDType.FromParentID:
                        FromParentID = ParentID;
                        break;
                    case (int)InputConfigFromPIDType.FromGrandpaID:
                        // The grandparent is the parent of the record named by ParentID.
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
                // The choices are the entities of FromType directly under the resolved parent.
                List<Entity> itemList = (from s in db.Entities
                                   where s.ParentID == FromParentID && s.Type == _EntityDic.FromType
                                   select s).ToList<Entity>();
                // Rows marked FK keep another record's ID in Name. For Name "42", the row's ID
                // becomes 42 and its Name becomes whatever GetOrgName returns for "42".
                // Convert.ToInt32 throws on a non-numeric Name. The loop stops at the first non-FK
                // row, so only a leading run of FK rows is rewritten.
                foreach (var p in itemList)
                {
                    if (p.Description == "FK")
                    {
                        p.ID = Convert.ToInt32(p.Name);
                        p.Name = GetOrgName(p.Name);
                    }
                    else break;
                }
                // The list is keyed by the field's Type so the view can find the list for that
                // field.
                ViewData[_EntityDic.Type] = new SelectList(itemList, "ID", "Name");
            }

            // Each TheTeacherRateItem under the parent points through edID to the entity that
            // holds the item's name. Those targets, ordered by ID, fill the "itemList" drop-down.
            var items2 = from a in db.Entities
                        join b in db.Entities on a.edID equals b.ID
                        where a.ParentID == ParentID && a.Type == "TheTeacherRateItem"
                        orderby b.ID
                        select b;
            // This uses the same FK rewrite and the same early stop as the choice list above.
            foreach (var p in items2)
            {
                if (p.Description == "FK")
                {
                    p.ID = Convert.ToInt32(p.Name);
                    p.Name = GetOrgName(p.Name);
                }
                else break;
            }
            ViewData["itemList"] = new SelectList(items2, "ID", "Name");
            ViewBag.DataItemName = "评价指标";
            ViewBag.ContentList = EntityDicList;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            return View();
        }

        /// <summary>
        /// Builds the same type field and choice list as GroupByScoreArea, without the rating
        /// items.
        /// </summary>
        public ActionResult MailAndSMS(int ParentID, string Type)
        {
            //构造查询条件
            List<EntityDic> EntityDicList = new List<EntityDic>();
            EntityDic _EntityDic = getEntityDic(Type);
            EntityDicList.Add(_EntityDic);
            if (_EntityDic.Action == "SelectList" || _EntityDic.Action == "SelectLayer")
            {
                // FromID is resolved here exactly as in GroupByScoreArea.
                int FromParentID = _EntityDic.FromID.Value;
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
                }
                List<Entity> itemList = (from s in db.Entities
                                   where s.ParentID == FromParentID && s.Type == _EntityDic.FromType
                                   select s).ToList<Entity>();
                foreach (var p in itemList)
                {
                    if (p.Description == "FK")
                    {
                        p.ID = Convert.ToInt32(p.Name);
                        p.Name = GetOrgName(p.Name);
                    }
                    else break;
                }
                ViewData[_EntityDic.Type] = new SelectList(itemList, "ID", "Name");
            }            
            ViewBag.ContentList = EntityDicList;
            ViewBag.ParentID = ParentID;
            ViewBag.Type = Type;
            return View();
        }

        //核心核心函数！ 构造检索式
        [HttpPost]
        public ActionResult SearchLeafDB(int ParentID, string Type)
        {
            // SearchString stays null until a clause is written, so if every field is skipped,
            // Session["Qs"] is set to null.
            String SearchString = null;
            // Fields are read in posted order. The loop index i is appended to every table alias
            // (a3, b3), which keeps each clause's aliases distinct.
            for (int i = 0; i < this.Request.Form.Count; i++)
            {
                // Routing fields and blank or "0" values add no condition.
                if (this.Request.Form.GetKey(i) == "ParentID" || this.Request.Form.GetKey(i) == "Type" ||
                    this.Request.Form.GetKey(i) == "Description" || this.Request.Form.Get(i) == "" ||
                    this.Request.Form.Get(i) == "0")
                    continue;
                // The field named after the listed type filters those records by their own Name.
                // Any other field filters them by a child record of the field's type.
                if (this.Request.Form.GetKey(i) == Type) //父子层级不同时 父表要加条件
                {
                    // Under a Section or School record the search covers all records of the type;
                    // elsewhere it is limited to the parent's direct children. getEntity is called
                    // again for each field.
                    if (getEntity(ParentID).Type == "Section" || getEntity(ParentID).Type == "School")
                        SearchString += "select a" + i + ".* from Entities a" + i + " where a" + i + ".Type='" + EscapeSql(this.Request.Form.GetKey(i)) + "'";
                    else
                        SearchString += "select a" + i + ".* from Entities a" + i + " where a" + i + ".ParentID=" + ParentID + " and a" + i + ".Type='" + EscapeSql(this.Request.Form.GetKey(i)) + "'";
                    //若子检索条件只有一个
                    if (this.Request.Form.Get(i).Split(',').Count() == 1)
                        SearchString += " and a" + i + ".Name like '%" + EscapeSql(this.Request.Form.Get(i)) + "%' ";
                    else //若子检索有多个
                    {
                        // Comma-separated values become OR-ed substring matches. For example,
                        // "Li,Wang" at i=2 gives and ( a2.Name like '%Li%' or  a2.Name like
                        // '%Wang%').
                        String nameLike = "";
                        for (int k = 0; k < this.Request.Form.Get(i).Split(',').Count(); k++)
                        {
                            if (k > 0)
                                nameLike += " or ";
                            nameLike += " a" + i + ".Name like '%" + EscapeSql(this.Request.Form.Get(i).Split(',')[k]) + "%'";
                        }
                        SearchString += " and (" + nameLike + ") ";
                    }
                }
                else
                {
                    // Clauses after the first are joined by INTERSECT, so a record must meet every
                    // condition.
                    if (SearchString != null)//有子检索条件才加连接关键词
                        SearchString += "INTERSECT ";
                    // The self-join pairs each candidate record a with a child b whose Type is the
                    // field name.
                    if (getEntity(ParentID).Type == "Section" || getEntity(ParentID).Type == "School")
                        SearchString += "select a" + i + ".* from Entities a" + i + ", Entities b" + i + " where a" + i + ".ID = b" + i + ".ParentID and b" + i + ".Type='" + EscapeSql(this.Request.Form.GetKey(i)) + "'";
                    else
                        SearchString += "select a" + i + ".* from Entities a" + i + ", Entities b" + i + " where a" + i + ".ID = b" + i + ".ParentID and a" + i + ".ParentID=" + ParentID + " and b" + i + ".Type='" + EscapeSql(this.Request.Form.GetKey(i)) + "'";
                    //若子检索条件只有一个
                    if (this.Request.Form.Get(i).Split(',').Count() == 1)
                        SearchString += " and b" + i + ".Name like '" + EscapeSql(this.Request.Form.Get(i)) + "%' ";
                    else //若子检索有多个
                    {
                        // A single value is a prefix match on the child's Name; several
                        // comma-separated values must each equal a child Name exactly. For
                        // example, with ParentID 7, Student="Li" at i=2 and Class="1,2" at i=3,
                        // the query is select a2.* from Entities a2 where a2.ParentID=7 and
                        // a2.Type='Student' and a2.Name like '%Li%' INTERSECT select a3.* ... and
                        // b3.Type='Class' and ( b3.Name= '1' or  b3.Name= '2').
                        String nameEquals = "";
                        for (int k = 0; k < this.Request.Form.Get(i).Split(',').Count(); k++)
                        {
                            if (k > 0)
                                nameEquals += " or ";
                            nameEquals += " b" + i + ".Name= '" + EscapeSql(this.Request.Form.Get(i).Split(',')[k]) + "'";
                        }
                        SearchString += " and (" + nameEquals + ")";
                    }
                }
            }
            // The query text is passed on through Session, because the redirect itself carries
            // only id, Type and page 1.
            Session["Qs"] = SearchString;
            return RedirectToAction("Index", new { id = ParentID, Type = Type, page = 1 });
        }

        //检索式中的字符串值需转义单引号
        private static string EscapeSql(string value)
        {
            // Null passes through unchanged, and string concatenation then adds nothing.
            if (value == null)
                return null;
            // Each single quote is doubled so the value stays inside its quoted SQL literal; for
            // example, it's becomes it''s.
            return value.Replace("'", "''");
        }

        public ActionResult SearchLessonRate(int id, string Type)
        {
            // An empty UserID means the session is set up again through InitSession before the
            // view is built.
            if (Session["UserID"] == null) //session超时
                InitSession();
            ViewBag.ParentID = id;
            ViewBag.Type = Type;
            return View();
        }
    }


}
