/*
 * Builds the session profile for the current request. It turns the membership record into a
 * numeric user ID (0 for visitors), loads that entity and its type name, and then writes session
 * keys for identity, role, user picture, school branding and page styling. The later lookups are
 * keyed on the resolved userID, so identity must be settled first. Each optional setting falls
 * back to a fixed default when no matching entity exists.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;

namespace PridaVik.Controllers
{
    public partial class EntityController : Controller
    {
        /// <summary>
        /// Returns true once every session key is written. Returning false from the catch leaves
        /// only SysID set for this session.
        /// </summary>
        [AllowAnonymous]
        public bool InitSession()
        {
            Session["SysID"] = "2";
            int userID = 0;//假设为访客
            if (Request.IsAuthenticated)
            {
                try
                {
                    // The membership Email field is read as the numeric entity ID. A missing user
                    // or a non-numeric value throws, and the catch turns that into a false result.
                    System.Web.Security.MembershipUser mu = System.Web.Security.Membership.GetUser(User.Identity.Name, true);
                    userID = Convert.ToInt32(mu.Email);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }

            // Single throws when no entity, or more than one, has this ID, so the visitor path
            // needs an entity with ID 0. First throws when the type has no dictionary row. Neither
            // exception is caught here.
            Entity entity = db.Entities.Single(s => s.ID == userID);
            EntityDic entityDic = db.EntityDics.Where(s => s.Type == entity.Type).First();
            Session["UserID"] = userID;
            Session["UserRealName"] = entity.Name;
            Session["UserType"] = entity.Type;
            Session["TypeName"] = entityDic.Name;

            #region 设置会话超时时间（分钟单位）
            // Timeout is counted in minutes, so 1200 keeps an idle session for 20 hours.
            Session.Timeout = 1200;
            #endregion

            if (Request.IsAuthenticated)
            {
                // Entity names are compared with the numeric ID as text. For example, user ID 42
                // is promoted only if a TeachingAffairAdmin entity is named "42".
                string userName = Convert.ToString(Session["UserID"]);
                //如果是教务处负责人用户名为“教务处”，则设置为常量“TeachingAffairAdmin”对应的系统教务处领导身份
                if (db.Entities.Where(a => a.Type == "TeachingAffairAdmin" && a.Name == userName).Count() > 0) Session["UserType"] = "TeachingAffairAdmin";
            }
            else
            {
                // Visitors get fixed identity values, which replace whatever the ID-0 entity
                // supplied above; userID stays 0 for the lookups below.
                Session["UserID"] = 0;
                Session["UserRealName"] = "访客";
                Session["UserType"] = "Visitor";
                Session["TypeName"] = "访客";
            }

            #region 设置用户图片
            // Child entities of the user hold per-user settings. The Name of the first MainPicture
            // child is used as the picture file.
            if (db.Entities.Where(s => s.ParentID == userID).Where(s => s.Type == "MainPicture").Count() > 0)
                Session["UserPic"] = db.Entities.Where(s => s.ParentID == userID).Where(s => s.Type == "MainPicture").First().Name;
            else
                Session["UserPic"] = "User3.png";
            #endregion

            #region 设置学校名称
            // Entities whose ParentID is 1 hold site-wide settings: school name, logo and
            // background. Each takes the first match or a default file.
            if (db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "SchoolName").Count() > 0)
                Session["SchoolName"] = db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "SchoolName").First().Name;
            else
            {
                //写死的代码            
                if (Session["SysID"] == "1") Session["SchoolName"] = "彩蝶智慧校园-网上教务管理系统";
                // SysID is set to "2" at the top of the method, so this branch supplies the
                // fallback title.
                if (Session["SysID"] == "2") Session["SchoolName"] = "彩蝶智慧校园-网上选课系统";
                if (Session["SysID"] == "3") Session["SchoolName"] = "彩蝶智慧校园-网上评教系统";
            }
            #endregion

            #region 设置学校logo
            if (db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "SchoolLogo").Count() > 0)
                Session["SchoolLogo"] = db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "SchoolLogo").First().Name;
            else
                Session["SchoolLogo"] = "logo.gif";
            #endregion

            #region 设置背景图
            if (db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "PortalBackground").Count() > 0)
                Session["PortalBackground"] = db.Entities.Where(s => s.ParentID == 1).Where(s => s.Type == "PortalBackground").First().Name;
            else
                Session["PortalBackground"] = "home_bg.jpg";
            #endregion

            #region 设置皮肤
            // The Name of the user's first Personalization child is a code. The switch maps that
            // code to four style letters for page, header, footer and divider.
            int CountPicture = db.Entities.Where(s => s.ParentID == userID).Where(s => s.Type == "Personalization").Count();
            if (CountPicture > 0)
            {
                Entity CurrentPer = db.Entities.Where(s => s.ParentID == userID).Where(s => s.Type == "Personalization").First();

                switch (CurrentPer.Name)
                {
                    // Code "155", any unlisted code and a missing record all give d, d, e, e. For
                    // example, "157" gives b, b, b, d, and "213" gives e, e, e, d.
                    case "155"://default
                        Session["PageStyle"] = "d";
                        Session["HeadStyle"] = "d";
                        Session["FootStyle"] = "e";
                        Session["DividerStyle"] = "e";
                        break;
                    case "156"://b
                        Session["PageStyle"] = "a";
                        Session["HeadStyle"] = "a";
                        Session["FootStyle"] = "a";
                        Session["DividerStyle"] = "a";
                        break;
                    case "157"://c
                        Session["PageStyle"] = "b";
                        Session["HeadStyle"] = "b";
                        Session["FootStyle"] = "b";
                        Session["DividerStyle"] = "d";
                        break;
                    case "158"://a
                        Session["PageStyle"] = "c";
                        Session["HeadStyle"] = "c";
                        Session["FootStyle"] = "b";
                        Session["DividerStyle"] = "b";
                        break;
                    case "213"://default
                        Session["PageStyle"] = "e";
                        Session["HeadStyle"] = "e";
                        Session["FootStyle"] = "e";
                        Session["DividerStyle"] = "d";
                        break;
                    default://default
                        Session["PageStyle"] = "d";
                        Session["HeadStyle"] = "d";
                        Session["FootStyle"] = "e";
                        Session["DividerStyle"] = "e";
                        break;
                }
            }
            else//default
            {
                Session["PageStyle"] = "d";
                Session["HeadStyle"] = "d";
                Session["FootStyle"] = "e";
                Session["DividerStyle"] = "e";
            }
            #endregion
            return true;
        }
    }
}
