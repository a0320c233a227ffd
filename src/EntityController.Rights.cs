/*
 * Permission rules and lookup helpers shared across the controller. Rights are decided from the
 * session's UserID and UserType and from the W field of the EntityDics entry that describes an
 * entity under its parent's type. They also use ancestor lookups through GetParentTypeID and role
 * rows such as TeachingAffairAdmin or CourseTeacher, whose Name holds a user ID. toDelete and
 * BatchDelete gate deletion, and toRead and toWrite gate reading and writing through hasRight. The
 * get helpers return placeholders instead of null for missing rows.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        public int GetParentTypeID(Entity e, string Type)
        {
            // Walks up ParentID links until an entity of the given type is found. For example, an
            // entity under Course 12 under Grade 5, asked for "Grade", returns 5. Reaching a
            // ParentID of 0 or less returns 0.
            if (e.Type == Type) return e.ID;
            else
            {
                if (e.ParentID > 0)
                {
                    e = this.getEntity(e.ParentID);
                    return GetParentTypeID(e, Type);
                }
                else { return 0; }
            }

        }


        [AllowAnonymous]
        public Boolean BatchDelete(Entity entity)
        {
            // Section entities can never be batch deleted, not even by SchoolAdmin, because this
            // check comes first.
            if (entity.Type == "Section") return false;
            if ((string)Session["UserType"] == "SchoolAdmin") return true;
            // 1、判断是否教学管理员，是则有权限
            string us = Convert.ToString(Session["UserID"]);
            int SectionID = this.GetParentTypeID(entity, "Section");
            // A TeachingAffairAdmin row under the nearest Section whose Name equals the user ID
            // grants the right.
            if (db.Entities.Where(a => (a.ParentID == SectionID && a.Type == "TeachingAffairAdmin" && a.Name == us)).Count() > 0) return true;
            // 2、判断对象的父对象是否有授权删除字段
            int UserID = (int)Session["UserID"];
            if (UserID == 0) return false;
            EntityDic dic;
            string u = null;
            if (entity.ParentID > 0)
            {

                string PType = this.getEntity(entity.ParentID).Type;
                // The dictionary entry used is the one whose parent entry has the parent entity's
                // type and whose own type matches, so one type can carry different rights under
                // different parents. First throws if no such pair exists.
                dic = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(a => a.a.Type == PType && a.b.Type == entity.Type).Select(a => a.b).First();
            }
            else
            { dic = this.getEntityDic(entity.Type); }
            if (dic.W == null) return false;
            u = dic.W;
            // Batch deletion also needs DelAll in W and write rights on the parent.
            if (u.Contains("DelAll"))
            {
                if (this.toWrite(this.getEntity(entity.ParentID), dic))
                    return true;
            }

            return false;
        }
        [AllowAnonymous]
        public Boolean toDelete(Entity entity)
        {
            Boolean ok = false;
            int UserID = (int)Session["UserID"];
            string us = Convert.ToString(Session["UserID"]);
            // Guests (UserID 0) and Section entities are refused outright.
            if (UserID == 0 || entity.Type == "Section") { ok = false; }
            else
            {
                string u = null;
                if (entity.ParentID > 0)
                {

                    string PType = this.getEntity(entity.ParentID).Type;
                    u = db.EntityDics.Join(db.EntityDics, a => a.ID, b => b.ParentID, (a, b) => new { a, b }).Where(a => a.a.Type == PType && a.b.Type == entity.Type).Select(a => a.b).First().W;
                }
                else
                { u = this.getEntityDic(entity.Type).W; }
                // A W of System refuses deletion before any role is considered.
                if (u == "System") { return ok; }
                // A TeachingAffairAdmin of the nearest Section may delete. Otherwise ok
                // accumulates from the following: W containing the user type as a substring (W
                // "Teacher,Student" accepts UserType "Teacher"); being the author, unless the type
                // is TheRated; or being SchoolAdmin.
                int SectionID = this.GetParentTypeID(entity, "Section");
                // 1、判断是否教学管理员
                if (db.Entities.Where(a => (a.ParentID == SectionID && a.Type == "TeachingAffairAdmin" && a.Name == us)).Count() > 0)
                {
                    ok = true;
                }
                else
                {
                    //3、判断用户是类型
                    if (u != null)
                        if ((string)Session["UserType"] != null)
                            if (u.IndexOf((string)Session["UserType"]) >= 0) ok = true;


                    //4、判断用户是否创建者
                    if ((int)Session["UserID"] == entity.AuthorID)
                        if (entity.Type != "TheRated")
                            ok = true;


                    //5、判断是否系统管理员


                    if ((string)Session["UserType"] == "SchoolAdmin") { ok = true; }
                    else
                    {

                        //6、判断用户是否W=“系统字符
                        if (u == "System") { ok = false; }
                        if (u != null)
                            // 7、判断用户是否是上级对象的教师，有删除下级部分权限(成绩、出勤等)
                            if (u.IndexOf("CourseTeacher") >= 0)
                            {
                                // Course rights come from the nearest Course ancestor, or else the
                                // nearest OptionalCourse ancestor, that has a CourseTeacher or
                                // OptionalCourseTeacher row naming this user.
                                int courseID = GetParentTypeID(entity, "Course");
                                if (courseID == 0) courseID = GetParentTypeID(entity, "OptionalCourse");
                                if (db.Entities.Where(a => (a.ParentID == courseID && (a.Type == "CourseTeacher" || a.Type == "OptionalCourseTeacher") && a.Name == us)).Count() > 0) ok = true;
                            }

                    }

                }
            }
            return ok;
        }
        // R 为空时人人可读；否则按 hasRight 判断
        public Boolean toRead(int id, string Type, string R)
        {
            if (R == null) return true;
            return hasRight(getEntity(id), R);
        }

        // 访客、W 为空或 W=“System”时不可写；否则按 hasRight 判断
        public Boolean toWrite(Entity entity, EntityDic dic)
        {
            if ((int)Session["UserID"] == 0 || dic.W == null || dic.W == "System") return false;
            return hasRight(entity, dic.W);
        }

        // 系统管理员、类型列表中的用户类型、对象本人或创建者、本学部教学管理员、上级课程的任课教师
        private Boolean hasRight(Entity entity, string list)
        {
            int UserID = (int)Session["UserID"];
            string us = Convert.ToString(UserID);
            if ((string)Session["UserType"] == "SchoolAdmin") return true;
            // This is a substring test, so any user type contained in the list text grants the
            // right.
            if (list.IndexOf((string)Session["UserType"]) >= 0) return true;
            // Logged-in users may act on their own entity or on entities they authored.
            if (UserID != 0 && (entity.ID == UserID || entity.AuthorID == UserID)) return true;
            int SectionID = GetParentTypeID(entity, "Section");
            if (db.Entities.Where(a => (a.ParentID == SectionID && a.Type == "TeachingAffairAdmin" && a.Name == us)).Count() > 0) return true;
            if (list.IndexOf("CourseTeacher") >= 0)
            {
                int courseID = GetParentTypeID(entity, "Course");
                if (courseID == 0) courseID = GetParentTypeID(entity, "OptionalCourse");
                if (db.Entities.Where(a => (a.ParentID == courseID && (a.Type == "CourseTeacher" || a.Type == "OptionalCourseTeacher") && a.Name == us)).Count() > 0) return true;
            }
            return false;
        }

        public Entity getEntity(int id)
        {
            // A missing ID gives a placeholder with ID 0 and ParentID 1 rather than null, so
            // callers can read its fields.
            if (db.Entities.Where(s => s.ID == id).Count() > 0)
                return db.Entities.Single(s => s.ID == id);
            else
                return new Entity { ID = 0, ParentID = 1, Type = "", Name = "" };
        }
        public Entity getChildEntity(int id, string Type)
        {
            // When several children share the type, no ordering fixes which one First returns.
            if (db.Entities.Where(s => s.ParentID == id).Where(s => s.Type == Type).Count() > 0)
                return db.Entities.Where(s => s.ParentID == id).Where(s => s.Type == Type).First();
            else
                return new Entity { ID = 0, ParentID = 1, Type = "", Name = "" };
        }
        public EntityDic getEntityDic(string Type)
        {
            // First throws InvalidOperationException when the type has no dictionary entry.
            return db.EntityDics.Where(s => s.Type == Type).First();
        }


    }
}
