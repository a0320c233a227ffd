/*
 * Records one user's rating of one rated person as a small tree of Entity rows. First the rating
 * node for the rated person is found or created under ParentID[0]. Then a rater node keyed by the
 * session user is added under it. Then one child per rating item is added under the rater node.
 * Index 0 of the parallel arrays describes the rated node, index 1 the rater node, and indexes
 * from 2 up the rating items, whose Type values also name the posted form fields.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Data.SqlClient;
namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        // 评分组件添加
        [HttpPost]
        public ActionResult AddRateDB(int[] ParentID, String[] Type, String[] Name, String[] Description)
        {
            // InitSession runs only when no UserID is in session, because later lines unbox
            // Session["UserID"] as an int. The deadline check applies only when ParentID[0] has an
            // EndDateforTeacherRate child, since getChildEntity otherwise returns a placeholder
            // with a blank Name. Appending 23:59:59 keeps the whole deadline day open.
            if (Session["UserID"] == null)
                InitSession();
            //判断是否已经过截止日期
            if (getChildEntity(ParentID[0], "EndDateforTeacherRate").Name != "")
                if (Convert.ToDateTime(getChildEntity(ParentID[0], "EndDateforTeacherRate").Name + " 23:59:59")<DateTime.Now)
            return RedirectToAction("ErrPage", new { Msg = "已经超出了截止日期，不能提交评分" });
            //判断是否有内容未填写
            foreach (string value in Name)
            {
                // An empty Name anywhere rejects the whole submission before anything is written.
                if (value == "")
                    return RedirectToAction("ErrPage", new { Msg = "没有填写完整！" });
            }

            //判断是否勾选完整
            int j;
            // Items start at index 2. Each Type[j] must appear as a key in the posted form, so an
            // unanswered choice group stops the request. Type and Description must be at least as
            // long as ParentID, or indexing throws.
            for (j = 2; j < ParentID.Count(); j++)
            {
                if (Request.Form[Type[j]] == null)
                return RedirectToAction("ErrPage", new { Msg = "请完整选择/填写每个评分项！" });
            }

            //在被评人下面添加一个组件，为本次评分准备捆绑点
           
            Entity entityP = new Entity();
            entityP.ParentID = ParentID[0];
            entityP.Type = Type[0];
            entityP.Name = Name[0];
            // Name[0] must be an integer string; otherwise Convert.ToInt32 throws FormatException
            // before anything is saved.
            entityP.edID = Convert.ToInt32(entityP.Name);
            entityP.Description = "FK";
            entityP.DateTime = DateTime.Now;
            entityP.AuthorID = (int)Session["UserID"];     
            
            //如果这个被评人下没有组件 则添加组件 之后将这个组件的ID赋值为ParentID
            int pid=0;//pid为真正的父组件ID
            //判断数据库里是否已经存在对这个被评人的评分组件
            if (db.Entities.Where(s => s.ParentID == entityP.ParentID).Where(s => s.Type == entityP.Type).Where(s => s.Name == entityP.Name).Count() == 0)
            {
                // After saving, the row is read back as the newest match by the same author,
                // ordered by descending ID, to learn the generated ID that becomes the rater
                // node's parent.
                db.Entities.AddObject(entityP);
                db.SaveChanges();
                Entity entityP1 = db.Entities.Where(s=>s.ParentID == entityP.ParentID).Where(s => s.Type == entityP.Type).Where(s=>s.Name == entityP.Name).Where(s => s.AuthorID == entityP.AuthorID).OrderByDescending(s=>s.ID).First();
                pid = entityP1.ID;
            }
                        
            else
            {
                //获取评分组件的ID，准备添加下方的子组件
                pid = db.Entities.Where(s => s.ParentID == entityP.ParentID).Where(s => s.Type == entityP.Type).Where(s => s.Name == entityP.Name).First().ID;
            }

            // The rater node's Name and edID both carry the session user's ID. The duplicate check
            // below matches on that Name, so each rater can rate a given rated node only once.
            Entity entityR = new Entity();
            entityR.ParentID = pid;
            entityR.Type = Type[1];
            entityR.Name = Convert.ToString(Session["UserID"]);
            entityR.edID = Convert.ToInt32(entityR.Name);
            entityR.Description = "FK";
            entityR.DateTime = DateTime.Now;
            entityR.AuthorID = (int)Session["UserID"];

            //判断数据库里是否已经存在自己给同一个人的评分
            if (db.Entities.Where(s => s.ParentID == entityR.ParentID).Where(s => s.Type == entityR.Type).Where(s => s.Name == entityR.Name).Count() > 0)
                return RedirectToAction("ErrPage", new { Msg = "您已经为该被评人提交过评价了" });
            else
            {


                //向评分组件添加评分人
                db.Entities.AddObject(entityR);
                db.SaveChanges();

                //获取当前添加的记录的ID作为父ID
                Entity entityR1 = db.Entities.Where(s => s.ParentID == entityR.ParentID).Where(s => s.Type == entityR.Type).Where(s => s.Name == entityR.Name).Where(s => s.AuthorID == entityR.AuthorID).OrderByDescending(s => s.ID).First();
                pid = entityR1.ID;

                //向评分人下添加分项分数组件
                for (j = 2; j < ParentID.Count(); j++)
                    if (Description[j] != "TextArea")
                    {
                        // Choice items keep the posted value in Name and are marked Score. edID is
                        // Type[j] parsed as an integer, so item Type values must be numeric.
                        Entity entityR2 = new Entity();
                        entityR2.ParentID = pid;
                        entityR2.Type = Type[j];
                        entityR2.Name = Request.Form[Type[j]];
                        entityR2.Description = "Score";
                        entityR2.edID = Convert.ToInt32(Type[j]);
                        entityR2.DateTime = DateTime.Now;
                        entityR2.AuthorID = (int)Session["UserID"];
                        db.Entities.AddObject(entityR2);
                        db.SaveChanges();
                    }
                    else
                    {
                        // TextArea items keep the free text in Memo instead of Name.
                        Entity entityR3 = new Entity();
                        entityR3.ParentID = pid;
                        entityR3.Type = Type[j];
                        entityR3.Memo = Request.Form[Type[j]];
                        entityR3.Description = "TextArea";
                        entityR3.edID = Convert.ToInt32(Type[j]);
                        entityR3.DateTime = DateTime.Now;
                        entityR3.AuthorID = (int)Session["UserID"];
                        db.Entities.AddObject(entityR3);
                        db.SaveChanges();
                    }
                // Each item is saved on its own, so a failure part way through leaves the rating
                // node, the rater node and the earlier items stored.
                return RedirectToAction("Index", new {id=ParentID[0],Type=Type[0],Page=1 });
            }
        }
    }
}
