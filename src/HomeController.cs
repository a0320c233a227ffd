/*
 * Serves the home page and a few mostly static pages, and fills the session with the current
 * user's identity, branding and page styles. Index calls InitSession when no user ID is in the
 * session. For the two administrator user types, Index then records a first-use date once and asks
 * a remote licence service whether use is allowed, redirecting on any reply that does not start
 * with "9". InitSession reads the Entities table by ParentID and Type pairs. Site-wide settings
 * sit under ParentID 1 and per-user settings sit under the user's ID.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using System.Data;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Net;

using PridaVik.Models;

namespace PridaVik.Controllers
{
    public class HomeController : Controller
    {
        /// <summary>
        /// One context per controller instance, used by both Index and InitSession.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        public ActionResult Index()
        {
            // InitSession sets UserID on every path except a failed membership lookup, so a failed
            // setup is retried on the next request.
            if (Session["UserID"] == null) InitSession();

            ViewBag.Msg = "";

            string ret = "";

            // Only these two user types go through the licence check; every other type gets the
            // view with an empty message.
            if ((string)Session["UserType"] == "SchoolAdmin" || (string)Session["UserType"] == "TeachingAffairAdmin")
            {

                // The first-use date is stored once, as a ParentID 1 entity of type UseStartDate;
                // later visits find it and leave it unchanged.
                if (db.Entities.Where(a => a.ParentID == 1 && a.Type == "UseStartDate").Select(a => a.ID).Count() == 0)
                {
                    Entity u = new Entity() { Name = System.DateTime.Now.ToString(), ParentID = 1, Type = "UseStartDate" };
                    u.DateTime = System.DateTime.Now;
                    db.Entities.AddObject(u);
                    db.SaveChanges();
                }

                FunctionController func = new FunctionController();

                // The value from GetUseStartDate is sent as the ComputerSN query parameter
                // together with a fixed product code.
                string Licenses = "http://www.eduvendor.example/Home/CheckLicense?ComputerSN=" + func.GetUseStartDate() + "&Product=xuexiaojiaowuwang";

                try
                {
                    // Any download failure, such as no outside network access, sends the user to
                    // the error page instead of the view.
                    ret = new WebClient().DownloadString(Licenses);
                }
                catch (Exception)
                {
                    return RedirectToAction("ErrPage", "Entity", new { Msg = "系统无法访问晨星服务器，请确认您的服务器能访问外网，或请访问 www.eduvendor.example 和技术支持联系！" });
                }
                // The first character of the reply picks the outcome: "0" goes to product
                // registration, "-" to the expired message, and anything other than "9" to the
                // unreachable-service message.
                if (ret.Substring(0, 1) == "0") return Redirect("http://www.eduvendor.example/Home/ProductRegJiaowuwang?ComputerSN=" + func.GetUseStartDate() + "&Product=xuexiaojiaowuwang");
                if (ret.Substring(0, 1) == "-") return RedirectToAction("ErrPage", "Entity", new { Msg = "系统授权期已过期暂停使用，请访问 www.eduvendor.example 和技术支持联系！" });
                if (ret.Substring(0, 1) != "9") return RedirectToAction("ErrPage", "Entity", new { Msg = "系统无法访问晨星服务器，请确认您的服务器能访问外网，或请访问 www.eduvendor.example 和技术支持联系！" });
                // Everything from index 5 onward is shown as the licensed period; for a
                // nine-character reply, that is its last four characters.
                ViewBag.Msg = "本系统已获取授权使用期： " + ret.Substring(5, ret.Length - 5);
            }

            return View();
        }
        /// <summary>
        /// Returns false only when the membership lookup throws; every other path fills the session
        /// and returns true.
        /// </summary>
        [AllowAnonymous]
        public bool InitSession()
        {
            // SysID is fixed here, and it selects which fallback school name is used below.
            Session["SysID"] = "2";

            int UserID = 0;
            if (Request.IsAuthenticated)
            {
                MembershipUser membershipUser;
                try
                {
                    membershipUser = Membership.GetUser(User.Identity.Name, true);
                }
                catch (Exception)
                {
                    return false;
                }

                // The membership user's Email field holds the numeric entity ID; a non-numeric
                // value makes Convert.ToInt32 throw.
                UserID = Convert.ToInt32(membershipUser.Email);

                // Single throws unless exactly one entity has this ID, and First throws if no
                // EntityDic has the entity's type.
                Entity entity = db.Entities.Single(s => s.ID == UserID);
                EntityDic dic = db.EntityDics.First(s => s.Type == entity.Type);

                Session["UserID"] = UserID;
                Session["UserRealName"] = entity.Name;
                Session["UserType"] = entity.Type;

                Session["TypeName"] = dic.Name;

                Session.Timeout = 1200; // 相当于 20 小时

                string us = Convert.ToString(Session["UserID"]);

                // If this user's ID appears as the Name of a TeachingAffairAdmin entity, the user
                // gets that type, which also makes Index run the licence check.
                if (db.Entities.Where(a => a.Type == "TeachingAffairAdmin" && a.Name == us).Count() > 0)
                    Session["UserType"] = "TeachingAffairAdmin";  // 教务管理员
            }
            else
            {
                // Visitors use UserID 0, so the per-user lookups below search under ParentID 0.
                Session["UserID"] = 0;
                Session["UserRealName"] = "访客";   // 用户真实姓名
                Session["UserType"] = "Visitor";   // 用户类别
                Session["TypeName"] = "访客";   // 用户类别
            }

            // The picture file name is the Name of the user's MainPicture entity; with none, a
            // built-in default is used.
            if (db.Entities.Where(s => s.ParentID == UserID && s.Type == "MainPicture").Count() > 0)
            {
                Session["UserPic"] = db.Entities.Where(s => s.ParentID == UserID && s.Type == "MainPicture").First().Name;
            }
            else
                Session["UserPic"] = "User3.png";    // 用户头像


            // Each site-wide setting is read from a ParentID 1 entity and falls back to a built-in
            // value when that entity is missing.
            if (db.Entities.Where(s => s.ParentID == 1 && s.Type == "SchoolName").Count() > 0)
            {
                Session["SchoolName"] = db.Entities.Where(s => s.ParentID == 1 && s.Type == "SchoolName").First().Name;
            }
            else
            {
                if (Session["SysID"] == "1") Session["SchoolName"] = "晨星智慧校园-网上教务管理系统";
                if (Session["SysID"] == "2") Session["SchoolName"] = "晨星智慧校园-网上选课系统";
                if (Session["SysID"] == "3") Session["SchoolName"] = "晨星智慧校园-网上评教系统";
            }

            if (db.Entities.Where(s => s.ParentID == 1 && s.Type == "SchoolLogo").Count() > 0)
            {
                Session["SchoolLogo"] = db.Entities.Where(s => s.ParentID == 1 && s.Type == "SchoolLogo").First().Name;
            }
            else
                Session["SchoolLogo"] = "logo.gif";

            if (db.Entities.Where(s => s.ParentID == 1 && s.Type == "PortalBackground").Count() > 0)
            {
                Session["PortalBackground"] = db.Entities.Where(s => s.ParentID == 1 && s.Type == "PortalBackground").First().Name;
            }
            else
                Session["PortalBackground"] = "home_bg.jpg";


            // The Name of the user's Personalization entity holds a theme code, and each known
            // code sets all four style keys.
            int my = db.Entities.Where(s => s.ParentID == UserID && s.Type == "Personalization").Count();
            if (my > 0)
            {
                Entity e = db.Entities.Where(s => s.ParentID == UserID && s.Type == "Personalization").First();
                // A code not listed here leaves the four style keys unset in this call.
                switch (e.Name)
                {
                    case "155": // 银灰
                        Session["PageStyle"] = "d";
                        Session["HeadStyle"] = "d";
                        Session["FootStyle"] = "e";
                        Session["DividerStyle"] = "e";
                        break;
                    case "156": // 锰蓝
                        Session["PageStyle"] = "a";
                        Session["HeadStyle"] = "a";
                        Session["FootStyle"] = "a";
                        Session["DividerStyle"] = "a";
                        break;
                    case "157": // 马蹄黄
                        Session["PageStyle"] = "b";
                        Session["HeadStyle"] = "b";
                        Session["FootStyle"] = "b";
                        Session["DividerStyle"] = "d";
                        break;
                    case "158": // 铁黑
                        Session["PageStyle"] = "c";
                        Session["HeadStyle"] = "c";
                        Session["FootStyle"] = "b";
                        Session["DividerStyle"] = "b";
                        break;
                    case "213": // 紫罗兰
                        Session["PageStyle"] = "e";
                        Session["HeadStyle"] = "e";
                        Session["FootStyle"] = "e";
                        Session["DividerStyle"] = "d";
                        break;
                }
            }
            else
            {
                // With no Personalization entity, the styles match the first theme case.
                Session["PageStyle"] = "d";
                Session["HeadStyle"] = "d";
                Session["FootStyle"] = "e";
                Session["DividerStyle"] = "e";
            }

            return true;
        }

        public ActionResult About()
        {
            ViewBag.Message = "关于";

            return View();
        }


        public ActionResult AlarmClock()
        {
            return View();
        }

        public ActionResult BrowserInfo()
        {
            return View();
        }

        public ActionResult ProductReg()
        {
            FunctionController func = new FunctionController();
            // The computer serial number is passed to the view for product registration.
            ViewBag.ComputerSN = func.GetComputerSN();
            return View();
        }

        public ActionResult Info()
        {
            return View();
        }
        public ActionResult Intro()
        {
            ViewBag.Message = "关于";

            return View();
        }

        public ActionResult Contact()
        {
            ViewBag.Message = "联系方式";

            return View();
        }

        public ActionResult Help()
        {
            // The redirect is written to the response, but the view result is still returned
            // afterwards.
            Response.Redirect("/Entity/Index/1?Type=Help&Page=1");

            return View();
        }

    }
}
