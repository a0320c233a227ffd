/*
 * Handles the write side of the entity tree: uploading a file with a new record, editing,
 * deleting, and rebuilding the type dictionary from a tab-separated upload. UploadFile stores the
 * file in a dated folder under Files and saves the record with the current user as author. It then
 * saves the form's leaf fields as child records, and an upload of type SysUpdate is read back and
 * passed to SysUpdate. Edit and Delete load the stored record and act only when toDelete allows
 * it, and the POST actions redirect to the list of the record's parent. Several actions clear the
 * Session when a record that session values depend on changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        //  系统的升级功能
        public String SysUpdate(String UpdateStr)
        {
            // Only a SchoolAdmin session may rebuild the dictionary; any other user gets the
            // message text back.
            if ((string)Session["UserType"] != "SchoolAdmin") return "你没有此操作权限！";
            char[] separator_rows = { '\r' };
            string[] strArray_rows;              //UpdateStr拆分成的行集
            string[] strArray_cols;              //UpdateStr每一行之中的元素集

            // Rows are split on carriage return, and the leftover line feeds are removed from each
            // row below.
            strArray_rows = UpdateStr.Trim().Split(separator_rows);

            //检查文件的格式
            int k = 0;
            String m_Info = "";
            char[] sep_cols = { '\t' };
            // The first pass only validates: every row must have exactly 14 tab-separated columns,
            // and nothing is written if any row fails.
            foreach (String row in strArray_rows)
            {
                strArray_rows[k] = strArray_rows[k].Replace("\n", "");
                strArray_rows[k] = strArray_rows[k].Trim();
                strArray_cols = strArray_rows[k].Split(sep_cols);
                if (strArray_cols.Count() != 14) m_Info = m_Info + strArray_rows[k] + " 不符合格式！\r";
                k++;
            }
            if (m_Info != "")//不符合格式， 显示不符合格式的行
            {
                // The list of bad rows is cut to its first 200 characters.
                return m_Info.Length <= 200 ? m_Info : m_Info.Substring(0, 200);
            }

            //格式无误，下面开始升级数据库
            //删除所有数据，与下面的填写在同一事务中，出错时全部撤销
            db.Connection.Open();
            // The delete and all inserts share this transaction, and Commit is reached only if
            // every row converts and saves.
            System.Data.Common.DbTransaction tran = db.Connection.BeginTransaction();
            db.ExecuteStoreCommand("delete from EntityDics");

            //填写系统字典库
            k = 0;
            m_Info = "";
            foreach (String row in strArray_rows)
            {
                strArray_rows[k] = strArray_rows[k].Replace("\n", "");
                strArray_rows[k] = strArray_rows[k].Trim();
                strArray_cols = strArray_rows[k].Split(sep_cols);

                // Columns map in order to the 14 dictionary fields. The literal text NULL becomes
                // 0 for HowMany and FromID and null for the string columns. ID, ParentID and SN
                // must be numeric, or Convert.ToInt32 throws.
                EntityDic entityDic = new EntityDic
                {
                    ID = Convert.ToInt32(strArray_cols[0]),
                    Name = strArray_cols[1],
                    Type = strArray_cols[2],
                    ParentID = Convert.ToInt32(strArray_cols[3]),
                    Description = strArray_cols[4],
                    Action = strArray_cols[5],
                    HowMany = strArray_cols[6] == "NULL" ? 0 : Convert.ToInt32(strArray_cols[6]),
                    FromID = strArray_cols[7] == "NULL" ? 0 : Convert.ToInt32(strArray_cols[7]),
                    FromType = strArray_cols[8] == "NULL" ? null : strArray_cols[8],
                    TreePlace = strArray_cols[9],
                    DefaultVal = strArray_cols[10] == "NULL" ? null : strArray_cols[10],
                    R = strArray_cols[11] == "NULL" ? null : strArray_cols[11],
                    W = strArray_cols[12] == "NULL" ? null : strArray_cols[12],
                    SN = Convert.ToInt32(strArray_cols[13])
                };

                //填写系统字典表
                db.EntityDics.AddObject(entityDic);
                // Each row is saved on its own, so the highest ID right after the save is the ID
                // the store gave that row. The ID from the file is then the key for the old-to-new
                // map kept in ViewData.
                db.SaveChanges();
                //获得刚刚插入的记录的系统分配的ID
                int NewID = db.EntityDics.OrderByDescending(a => a.ID).First().ID;

                //保存oldID -> newID 对应的缓冲区
                this.ViewData[strArray_cols[0]] = NewID;

                k++;
            }

            //修改父ID
            //取得刚刚修改的数据集合
            List<EntityDic> rs = db.EntityDics.ToList();
            // The second pass remaps parents. A row whose file ParentID was 5 gets the new ID
            // stored for old ID 5, for example 123. A parent ID absent from the file finds no
            // ViewData entry; Convert.ToInt32 of null gives 0, which makes that row top-level.
            foreach (EntityDic r in rs)
            {
                //修改parentID, 只修改不顶层的记录
                //因为顶层的parentID本来就等于0
                if (r.ParentID > 0) r.ParentID = Convert.ToInt32(this.ViewData[Convert.ToString(r.ParentID)]);
                db.EntityDics.Attach(r);
            }

            // One save writes all remapped ParentIDs before the transaction commits.
            db.SaveChanges();
            tran.Commit();

            return "升级完成！";
        }
        // 上传文件
        [HttpPost, ValidateInput(false)]
        public ActionResult UploadFile(HttpPostedFileBase upfile, PridaVik.Models.Entity entity, int Page)
        {
            // An empty UserID is rebuilt through InitSession, because AuthorID is read from it
            // below.
            if (Session["UserID"] == null) InitSession();

            // The size limit in bytes depends on the Description category: Image 1 MiB, Audio 100
            // MiB, File 200 MiB, Video 500 MiB, and any other 1 MiB.
            int MaxSize = 1048576;   //1M
            if (entity.Description == "Image") MaxSize = 1024 * 1024;
            if (entity.Description == "Audio") MaxSize = 1024 * 1024 * 100;
            if (entity.Description == "Video") MaxSize = 1024 * 1024 * 500;
            if (entity.Description == "File") MaxSize = 1024 * 1024 * 200;

            //下面继续上传图片
            string Srv_FilePath = "";
            string Srv_FileName = "";

            if (upfile != null)
            {
                // A zero-length file also fails this test and takes the oversize branch.
                if (upfile.ContentLength > 0 && upfile.ContentLength <= MaxSize)
                {
                    //存储目录必须位于 Files 目录之内
                    string Files_Root = Path.GetFullPath(Server.MapPath("~/Files/"));
                    // The root gets a trailing separator so that a sibling folder whose name
                    // merely starts with Files cannot pass the prefix test.
                    if (!Files_Root.EndsWith(Path.DirectorySeparatorChar.ToString())) Files_Root += Path.DirectorySeparatorChar;
                    // Description becomes a folder name, so the full target path
                    // Files/Description/yyyyMMdd is resolved and must stay under the root. A
                    // Description whose .. segments climb out of the root is refused.
                    string Srv_FileDir = Path.GetFullPath(Server.MapPath("~/Files/" + entity.Description + "/" + DateTime.Now.ToString("yyyyMMdd") + "/"));
                    if (!Srv_FileDir.StartsWith(Files_Root, StringComparison.OrdinalIgnoreCase))
                        return RedirectToAction("ErrPage", new { Msg = "文件路径无效！" });

                    //服务器会执行的文件类型不存储
                    if (new[] { ".aspx", ".ascx", ".ashx", ".asmx", ".asax", ".axd", ".cshtml", ".vbhtml", ".svc", ".asp", ".config" }.Contains(Path.GetExtension(upfile.FileName.TrimEnd('.', ' ')).ToLower()))
                        return RedirectToAction("ErrPage", new { Msg = "不能上传此类型的文件！" });

                    //如果该类别有数量限制
                    //删除新增父记录下(有父记录)的已有数据，以及物理数据
                    if (getEntityDic(entity.Type).HowMany == 1)
                    {
                        // With HowMany 1, a parent holds at most one record of this type, so every
                        // existing record of the same type under the same parent is passed to
                        // DeleteTree before the new one is added.
                        var iDs = db.Entities.Where(a => a.ParentID == entity.ParentID && a.Type == entity.Type).Select(a => new { a.ID }).ToList();
                        foreach (var ID in iDs)
                            DeleteTree(ID.ID);
                    }

                    //取得上传文件的文件名分配和文件路径
                    Srv_FileName = DateTime.Now.ToString("HHmmss") + "_" + Guid.NewGuid().ToString("N");
                    // The stored name is the time, a GUID without hyphens and the original name,
                    // for example 143005_<32 hex digits>_a.png, so uploads with the same name do
                    // not collide. Path.GetFileName drops any folder part the client sent.
                    Srv_FilePath = Path.Combine(Server.MapPath("~/Files/" + entity.Description + "/" + DateTime.Now.ToString("yyyyMMdd") + "/"), Srv_FileName + "_" + Path.GetFileName(upfile.FileName));

                    //没有指定的目录就创建一个
                    if (!Directory.Exists(Server.MapPath("~/Files/" + entity.Description + "/" + DateTime.Now.ToString("yyyyMMdd"))))
                    {
                        Directory.CreateDirectory(Server.MapPath("~/Files/" + entity.Description + "/" + DateTime.Now.ToString("yyyyMMdd") + "/"));
                    }

                    //存储文件
                    upfile.SaveAs(Srv_FilePath);

                    //更新记录的文件名
                    entity.Name = DateTime.Now.ToString("yyyyMMdd") + "/" + Srv_FileName + "_" + Path.GetFileName(upfile.FileName);
                }
                else          //文件超过大小 返回到ErrorPage
                {
                    // Reply uploads go back to the list that holds the replied-to record, the same
                    // target as after a successful reply.
                    if (entity.Type == "Reply")
                    {
                        Entity entityParent = db.Entities.Where(a => a.ID == entity.ParentID).First();
                        //要考虑下载后再上传回复
                        return RedirectToAction("Index", new { id = entityParent.ParentID, Type = entityParent.Type, Page = Page });
                    }
                    // Other types return to the first page of their list with a size message.
                    return RedirectToAction("Index", new { id = entity.ParentID, Type = entity.Type, Page = 1, Msg = "文件超过大小" });
                }
            }
            //有无文件都存入记录
            entity.AuthorID = (int)Session["UserID"];
            // The record is saved with or without a file; when a file was stored, its relative
            // path is already in Name.
            entity.DateTime = DateTime.Now;
            entity.Name = entity.Name == null ? entity.Name : entity.Name.Trim();
            entity.Memo = entity.Memo == null ? entity.Memo : entity.Memo.Trim();

            // 一切去除干净了再存入数据库
            db.Entities.AddObject(entity);
            // SaveChanges fills entity.ID, which the leaf child records below use as their
            // ParentID.
            db.SaveChanges();
            //表单中填写的子项存为新记录的子记录：选取的如 AddSelect 所存，输入的存为名称
            var leaves = from a in db.EntityDics
                         join b in db.EntityDics on a.ID equals b.ParentID
                         where a.Type == entity.Type && b.TreePlace == "Leaf" && b.SN < 100
                         select b;
            // Leaf fields are the dictionary children of the record's type that have TreePlace
            // Leaf and SN below 100. Each non-empty form value under that field's Type becomes a
            // child record. Select and SelectLayer fields go through AddSelect; other fields
            // become a child Entity whose Name is the trimmed text and which carries the parent's
            // author and time.
            foreach (var leaf in leaves.ToList())
            {
                string val = Request.Form[leaf.Type];
                if (String.IsNullOrEmpty(val)) continue;
                if (leaf.Action == "Select" || leaf.Action == "SelectLayer") AddSelect(entity.ID, leaf.Type, new[] { val });
                else
                {
                    db.Entities.AddObject(new Entity { ParentID = entity.ID, Type = leaf.Type, Name = val.Trim(), AuthorID = entity.AuthorID, DateTime = entity.DateTime });
                    db.SaveChanges();
                }
            }
            //如果修改全局设置，会话变量将重新被赋值
            if ("MainPicture.SchoolLogo.PortalBackground".Contains(entity.Type)) Session.Clear();



            if (entity.Type == "Reply")             //对该上传文件的回复
            {
                Entity entityParent = db.Entities.Where(a => a.ID == entity.ParentID).First();
                //要考虑下载后再上传回复
                return RedirectToAction("Index", new { id = entityParent.ParentID, Type = entityParent.Type, Page = Page });
            }
            // Only a SysUpdate record with a stored file triggers the dictionary rebuild. Its text
            // is read from disk, and SysUpdate's result message is shown on the list page.
            if (entity.Type == "SysUpdate" && Srv_FilePath != "")         //系统的升级功能
            {
                StreamReader sr = new StreamReader(Srv_FilePath);
                String UpdateStr = sr.ReadToEnd();
                sr.Close();
                return RedirectToAction("Index", new { id = entity.ParentID, Type = entity.Type, Page = 1, Msg = SysUpdate(UpdateStr) });
            }
            
            //返回到刷新页面
            if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("All")) return RedirectToAction("Index", new { id = entity.ParentID, Type = "All", Page = 1 });
            return RedirectToAction("Index", new { id = entity.ParentID, Type = entity.Type, Page = 1 });
        }

        /// <summary>
        /// Loads the record for the edit form; Single throws unless exactly one record has the ID.
        /// </summary>
        public ActionResult Edit(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();

            Entity entity = db.Entities.Single(e => e.ID == id);

            if (entity.Description == "FK")                         //外键, 要填记录成员ID
            {
                // FK records store a chosen record's ID in Name. The choices are the FromType
                // entities directly under FromID, which is read here as a parent ID, and the
                // current Name is the preselected value.
                var entityDic = db.EntityDics.Single(e => e.Type == entity.Type);
                var choices = db.Entities.Where(s => s.ParentID == entityDic.FromID).Where(s => s.Type == entityDic.FromType).ToList();
                foreach (var s in choices)
                    if (s.Description == "FK") s.Name = GetOrgName(s.Name);
                ViewBag.Name = new SelectList(choices, "ID", "Name", entity.Name);
            }

            ViewBag.ID = id;
            ViewBag.Page = Page;
            // Permission is checked after the view data is built, and a refused user is sent to
            // ErrPage.
            if (!toDelete(entity)) return RedirectToAction("ErrPage", new { Msg = "你没有此操作权限！" });
            return View(entity);
        }
        [HttpPost, ValidateInput(false)]
        public ActionResult Edit(Entity entity, int Page)
        {
            if (Session["UserID"] == null) InitSession();

            if (ModelState.IsValid)
            {
                //权限按库中的记录判断，与修改页相同
                Entity stored = db.Entities.Single(e => e.ID == entity.ID);
                // Rights are taken from the stored record, so the posted fields cannot change the
                // outcome of toDelete.
                if (!toDelete(stored)) return RedirectToAction("ErrPage", new { Msg = "你没有此操作权限！" });
                // The stored copy is detached so that the posted object with the same key can be
                // attached, because the context tracks one object per key.
                db.Detach(stored);
                entity.Name = entity.Name == null ? entity.Name : entity.Name.Trim();
                entity.Memo = entity.Memo == null ? entity.Memo : entity.Memo.Trim();

                db.Entities.Attach(entity);
                // Marking the whole entity Modified writes every property from the posted form,
                // not only the changed ones.
                db.ObjectStateManager.ChangeObjectState(entity, EntityState.Modified);
                db.SaveChanges();

                //如果修改全局设置，会话变量将需要重新赋值
                if (entity.Type == "User") Session.Clear();

                // Records with a Memo return to their parent's list, while records without one
                // open their own All view.
                if (entity.Memo != null)
                {
                    if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("All")) return RedirectToAction("Index", new { id = entity.ParentID, Type = "All", Page = Page });
                    return RedirectToAction("Index", new { id = entity.ParentID, Type = entity.Type, Page = Page });
                }
                else
                    return RedirectToAction("Index", new { id = entity.ID, Type = "All", Page = Page });
            }

            // An invalid model state shows the form again with the posted values.
            return View(entity);
        }

        public ActionResult Delete(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();

            Entity entity = db.Entities.Single(e => e.ID == id);

            ViewBag.ID = id;
            ViewBag.Page = Page;
            // The confirmation page is shown only when toDelete allows the deletion.
            if (toDelete(entity)) return View(entity);
            return RedirectToAction("ErrPage", new { Msg = "你没有此操作权限！" });
        }

        // 错误登录的链接
        public ActionResult ErrPage(String Msg)
        {
            ViewBag.Msg = Msg;
            ViewBag.ID = 1;
            ViewBag.ReturnURL = "#";
            return View();
        }

        // POST: /Entity/Delete/5

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id, int Page)
        {
            if (Session["UserID"] == null) InitSession();

            Entity entity = db.Entities.Single(e => e.ID == id);

            if (toDelete(entity))
            {
                // Teacher, Student and Worker records are deleted starting from the record their
                // edID points to, not from their own ID.
                if (entity.Type == "Teacher" || entity.Type == "Student" || entity.Type == "Worker")
                    DeleteTree(entity.edID);
                else DeleteTree(id);
            }
            else return RedirectToAction("ErrPage", new { Msg = "你没有此操作权限！" });
            // This saves DeleteTree's changes. The Session test below is a substring match on one
            // string, so any Type found inside it, such as SchoolName, clears the Session. The
            // entity is still in memory, so its ParentID still drives the redirect.
            db.SaveChanges();

            //如果修改全局设置，会话变量将需要重新赋值
            if ("MainPicture.SchoolLogo.PortalBackground.SchoolName".Contains(entity.Type)) Session.Clear();

            if (Request.UrlReferrer != null && Request.UrlReferrer.ToString().Contains("All")) return RedirectToAction("Index", new { id = entity.ParentID, Type = "All", Page = 1 });
            return RedirectToAction("Index", new { id = entity.ParentID, Type = entity.Type, Page = 1 });
        }
    }
}
