/*
 * Handles sign-in, sign-out, registration and password changes through ASP.NET Membership and
 * Forms Authentication, and ties each membership account to a row in the Entities table of
 * EduDBContainer. Register creates that row and writes its numeric ID into the membership Email
 * field; LogOn reads the ID back to find the user's entity and type. For SchoolAdmin and
 * TeachingAffairAdmin types, LogOn also runs a remote license check before redirecting. Both
 * successful paths end at the Entity controller's Index action.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    /// <summary>
    /// Every action needs an authenticated user unless it is marked AllowAnonymous, so Index,
    /// LogOff, QuickRegister and both ChangePassword actions are reachable only after sign-in.
    /// </summary>
    [Authorize]
    public class AccountController : Controller
    {
        //
        // GET: /Account/

        public ActionResult Index()
        {
            return View();
        }

        //
        // GET: /Account/LogOn

        [AllowAnonymous]
        public ActionResult LogOn()
        {
            return View();
        }

        //
        // POST: /Account/LogOn

        [AllowAnonymous]
        [HttpPost]
        public ActionResult LogOn(LogOnModel model, string returnUrl)
        {
            // Any session data left over from a previous user is cleared before the credentials
            // are checked.
            Session.Clear();
            // Every name except "schooladmin" gets "1234" appended, so "alice" is validated,
            // stored in the cookie and looked up as "alice1234".
            if (model.UserName != "schooladmin")
                model.UserName = model.UserName + "1234";
            if (ModelState.IsValid)
            {
                if (Membership.ValidateUser(model.UserName, model.Password))
                {
                    // The auth cookie is issued before the entity and license checks, so a
                    // redirect to an error page below still leaves the user signed in.
                    FormsAuthentication.SetAuthCookie(model.UserName, model.RememberMe);
                    MembershipUser mu = Membership.GetUser(model.UserName, true);
                    using (EduDBContainer db = new EduDBContainer())
                    {
                        // Register stores the entity ID as a decimal string in the membership
                        // Email field (for example "42"), and this parses it back; a non-numeric
                        // value makes Convert.ToInt32 throw.
                        int userID = Convert.ToInt32(mu.Email);
                        int myentitycount = db.Entities.Where(s => s.ID == userID).Count();
                        // First throws if no entity has this ID; the count on the line above is
                        // not used in any decision.
                        Entity e = db.Entities.Where(s => s.ID == userID).First();
                        // The entity's Type must have a matching EntityDics row, otherwise the
                        // user is sent to the error page instead of being routed on.
                        EntityDic d = db.EntityDics.Where(s => s.Type == e.Type).FirstOrDefault();
                        if (d == null)
                        {
                            return RedirectToAction("ErrPage", "Entity", new { Msg = "未找到相应的用户或者该用户已经被注销！" });
                        }

                        // Stays empty for non-admin types, which skip the license check and never
                        // read this string.
                        string productReturnString = "";

                        if (e.Type == "SchoolAdmin" || e.Type == "TeachingAffairAdmin")
                        { //check product 
                            //判断第一次用户登录时间
                            if (db.Entities.Where(a => a.ParentID == 1 && a.Type == "UseStartDate").Select(a => a.ID).Count() == 0)
                            {
                                Entity et = new Entity()
                                {
                                    Name = DateTime.Now.ToString(),
                                    ParentID = 1,
                                    Type = "UseStartDate"
                                };
                                et.DateTime = DateTime.Now;
                                db.Entities.AddObject(et);
                                db.SaveChanges();
                            }

                            // The value from GetUseStartDate is sent as the ComputerSN query
                            // parameter both for the license check and for the registration
                            // redirect below.
                            FunctionController controller = new FunctionController();
                            string productReg = "http://www.solterio.com/Home/CheckLicense?ComputerSN=" +
                                controller.GetUseStartDate() + "&Product=xuexiaojiaowuwang";
                            // Any download failure, such as no outbound network access, ends the
                            // sign-in on an error page that asks for external access.
                            try
                            {
                                productReturnString = new System.Net.WebClient().DownloadString(productReg);
                            }
                            catch (Exception)
                            {
                                db.Dispose();
                                return RedirectToAction("ErrPage", "Entity", new { Msg = "系统无法访问彩蝶服务器，请确认您的服务器能访问外网，或请访问 www.solterio.com 和技术支持联系！" });
                            }

                            // Only the first character of the reply decides the outcome: "0"
                            // redirects to the external registration page, "-" shows the
                            // expired-license error, and any other character except "9" shows the
                            // connection error.
                            if (productReturnString.Substring(0, 1) == "0")
                            {
                                return Redirect("http://www.solterio.com/Home/ProductRegJiaowuwang?ComputerSN=" +
                                controller.GetUseStartDate() + "&Product=xuexiaojiaowuwang");
                            }


                            if (productReturnString.Substring(0, 1) == "-")
                            {
                                return RedirectToAction("ErrPage", "Entity", new { Msg = "系统授权期已过期暂停使用，请访问 www.solterio.com 和技术支持联系！" });
                            }

                            if (productReturnString.Substring(0, 1) != "9")
                            {
                                return RedirectToAction("ErrPage", "Entity", new { Msg = "系统无法访问彩蝶服务器，请确认您的服务器能访问外网，或请访问 www.solterio.com 和技术支持联系！" });
                            }
                        }

                        db.Dispose();

                        // A returnUrl is followed only when it is local; an absolute URL to
                        // another host falls through to the Entity index instead.
                        if (Url.IsLocalUrl(returnUrl))
                        {
                            return Redirect(returnUrl);
                        }

                        if (e.Type == "SchoolAdmin" || e.Type == "TeachingAffairAdmin")
                        {
                            // The message shows the license reply from index 5 onward; for
                            // example, a 15-character reply gives its last 10 characters.
                            return RedirectToAction("Index", "Entity", 
                                new { id = 8, Type = "All", Page = 1, 
                                    Msg = "本系统已获取授权使用期： " + productReturnString.Substring(5,productReturnString.Length-5)});
                        }
                        else
                        {
                            return RedirectToAction("Index", "Entity", 
                               new { id = 8, Type = "All", Page = 1 }); 
                        }
                    }
                }
                else
                {
                    ModelState.AddModelError("", "用户名或者密码错误");
                }
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        //
        // GET: /Account/LogOff

        public ActionResult LogOff()
        {
            // The auth cookie is removed and the session is cleared, so no state from this user
            // carries over to the next sign-in.
            FormsAuthentication.SignOut();
            Session.Clear();
            return RedirectToAction("Index", "Home");
        }

        //
        // GET: /Account/Register

        [AllowAnonymous]
        public ActionResult Register()
        {
            return View();
        }

        //
        // POST: /Account/Register

        [AllowAnonymous]
        [HttpPost]
        public ActionResult Register(RegisterModel model)
        {
            if (ModelState.IsValid)
            {
                // Attempt to register the user
                MembershipCreateStatus createStatus;
                // The account is created approved, with an empty email and no password question or
                // answer; the Email field is filled in later with the entity ID.
                Membership.CreateUser(model.UserName, model.Password, "", null, null, true, null, out createStatus);

                if (createStatus == MembershipCreateStatus.Success)
                {
                    // The new User entity is saved first under the username, so its
                    // database-generated ID exists before it is renamed below.
                    Entity newEntity = new Entity() //往操作系统内添加新用户
                    {
                        Name = model.UserName,
                        ParentID = 1,
                        Type = "User"
                    };

                    EduDBContainer db = new EduDBContainer();

                    newEntity.DateTime = DateTime.Now;
                    db.Entities.AddObject(newEntity);
                    db.SaveChanges();

                    // The saved row is found again by username, parent 1 and type User to get its
                    // generated ID; if several rows match, First takes whichever comes first.
                    Entity e = db.Entities.Where(s => s.Name == model.UserName &&
                                s.ParentID == 1).Where(s => s.Type == "User").First();
                    // After the lookup, the entity's Name switches from the username to the email,
                    // and its AuthorID is set to its own ID.
                    e.Name = model.Email;

                    //上述代码操作是为了添加站点绑定用户

                    e.AuthorID = e.ID; //所属，暂时设置和userid相同

                    // Marking the whole object Modified makes SaveChanges write all of its
                    // properties, not just the changed ones.
                    db.Entities.Attach(e);
                    db.ObjectStateManager.ChangeObjectState(e, System.Data.Entity.EntityState.Modified);
                    db.SaveChanges();

                    //操作系统内添加新用户代码结束

                    //这是操作min系统中同名用户代码
                    var user = db.Users.Where(a => a.UserName == model.UserName).Select(a => new { UserId = a.UserId }).First();

                    //操作min系统中同名用户代码结束

                    Memberships m = db.Memberships.Where(s => s.UserId == user.UserId).First();
                    // This is the link that LogOn depends on: the membership Email holds the
                    // entity ID as text, which LogOn converts back with Convert.ToInt32.
                    m.Email = Convert.ToString(e.ID); //email未添加下载授权

                    db.Memberships.Attach(m);
                    db.ObjectStateManager.ChangeObjectState(m, System.Data.Entity.EntityState.Modified);
                    db.SaveChanges();

                    //操作业务系统
                    Entity en = new Entity() //往业务系统内添加新用户的关联Account，并赋予所属关系（由登录用户P所创建，即P标记为修改人）
                    {
                        Name = model.Email,
                        ParentID = e.ID,
                        Type = "Account"
                    };

                    en.DateTime = DateTime.Now;
                    db.Entities.AddObject(en);
                    db.SaveChanges();

                    //操作业务系统结束

                    db.Dispose();

                    // The cookie is not persistent, so the sign-in lasts only for the browser
                    // session.
                    FormsAuthentication.SetAuthCookie(model.UserName, false /* createPersistentCookie */);
                    // Session.Timeout is in minutes, so 3600 keeps an idle session alive for 60
                    // hours.
                    Session.Timeout = 3600;
                    Session.Clear(); //为确保跨用户登录正常登录、跳转

                    // New users go straight to their own entity's index page, unlike LogOn, which
                    // always uses id 8.
                    return RedirectToAction("Index", "Entity",
                        new { id = e.ID, Type = "All", Page = 1 });
                }
                else
                {
                    ModelState.AddModelError("", ErrorCodeToString(createStatus));
                }
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        /// <summary>
        /// Returns the plain string "Success" or "Failed" instead of a view, and creates only the
        /// membership account, with the email passed directly, and no Entity rows.
        /// </summary>
        public string QuickRegister(RegisterModel model)
        {
            if (ModelState.IsValid)
            {
                MembershipCreateStatus createStatus;
                Membership.CreateUser(model.UserName, model.Password, model.Email , null, null, true, null, out createStatus);
                if (createStatus == MembershipCreateStatus.Success)
                {
                    return "Success";
                }
                else
                {
                    // The error is added to ModelState, but the caller receives only "Failed",
                    // never the message text.
                    ModelState.AddModelError("", ErrorCodeToString(createStatus));
                    return "Failed";
                }
            }
            else
                return "Failed";
        }

        //
        // GET: /Account/ChangePassword

        public ActionResult ChangePassword()
        {
            return View();
        }

        //
        // POST: /Account/ChangePassword

        [HttpPost]
        public ActionResult ChangePassword(ChangePasswordModel model)
        {
            if (ModelState.IsValid)
            {

                // ChangePassword will throw an exception rather
                // than return false in certain failure scenarios.
                bool changePasswordSucceeded;
                try
                {
                    // Passing true for userIsOnline also updates the user's last-activity time
                    // during the lookup.
                    MembershipUser currentUser = Membership.GetUser(User.Identity.Name, true /* userIsOnline */);
                    changePasswordSucceeded = currentUser.ChangePassword(model.OldPassword, model.NewPassword);
                }
                catch (Exception)
                {
                    // Any exception, including one from a missing current user or a password rule
                    // violation, is treated as a failed change and the same error message is
                    // shown.
                    changePasswordSucceeded = false;
                }

                if (changePasswordSucceeded)
                {
                    return RedirectToAction("ChangePasswordSuccess");
                }
                else
                {
                    ModelState.AddModelError("", "旧密码或新密码输入不正确");
                }
            }

            // If we got this far, something failed, redisplay form
            return View(model);
        }

        //
        // GET: /Account/ChangePasswordSuccess

        public ActionResult ChangePasswordSuccess()
        {
            return View();
        }
        #region Status Codes
        /// <summary>
        /// Maps a membership creation status to the message shown in the form; some statuses have
        /// localized text, others keep English text.
        /// </summary>
        private static string ErrorCodeToString(MembershipCreateStatus createStatus)
        {
            // See http://go.microsoft.com/fwlink/?LinkID=177550 for
            // a full list of status codes.
            switch (createStatus)
            {
                case MembershipCreateStatus.DuplicateUserName:
                    return "用户名已经存在，请更换";

                case MembershipCreateStatus.DuplicateEmail:
                    return "电子邮件地址已经存在，请更换";

                case MembershipCreateStatus.InvalidPassword:
                    return "密码不正确，请重新输入";

                case MembershipCreateStatus.InvalidEmail:
                    return "电子邮件地址不正确，请检查";

                case MembershipCreateStatus.InvalidAnswer:
                    return "The password retrieval answer provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.InvalidQuestion:
                    return "The password retrieval question provided is invalid. Please check the value and try again.";

                case MembershipCreateStatus.InvalidUserName:
                    return "用户名不正确";

                case MembershipCreateStatus.ProviderError:
                    return "The authentication provider returned an error. Please verify your entry and try again. If the problem persists, please contact your system administrator.";

                case MembershipCreateStatus.UserRejected:
                    return "The user creation request has been canceled. Please verify your entry and try again. If the problem persists, please contact your system administrator.";

                // Any status not listed above, including Success, gets the generic failure
                // message.
                default:
                    return "操作失败，请重试或联系系统管理员";
            }
        }
        #endregion
    }
}
