/*
 * An MVC controller offering helper checks and lookups: two role checks that match entity rows by
 * a shared ParentID, a stored start-date lookup, hardware identifiers read through WMI, and a
 * plain HTTP GET. The database work goes through one EduDBContainer context, which is disposed
 * with the controller. GetComputerSN builds its value from the board serial followed by the CPU
 * id.
 */
using PridaVik.Models;
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Management;
using System.Net;

namespace PridaVik.Controllers
{
    public class FunctionController : Controller
    {
        /// <summary>
        /// Created once per controller instance and released in Dispose, so queries must not run
        /// after disposal.
        /// </summary>
        private EduDBContainer db = new EduDBContainer();

        public ActionResult Index()
        {
            return View();
        }

        public Boolean isTeacherofGroupManager(string myID, string sID)
        {
            return isTeacherofManager("TeachingGroupManager", myID, sID);
        }

        public Boolean isTeacherofGradeManager(string myID, string sID)
        {
            return isTeacherofManager("GradeManager", myID, sID);
        }

        // 管理者（Name 为其用户ID）与教师（Name 为教师用户ID）同属一个上级时为真
        private Boolean isTeacherofManager(string ManagerType, string myID, string sID)
        {
            // For example, a manager row and a teacher row that both have ParentID 5 give a match,
            // while rows with different parents give none.
            var q = from a in db.Entities
                    join b in db.Entities on a.ParentID equals b.ParentID
                    where a.Type == ManagerType
                        && b.Type == "Teacher"
                        && a.Name == myID
                        && b.Name == sID
                    select a;

            // Several matching pairs still give just true; only an empty result gives false.
            if (q.Count() == 0) return false;
            return true;  
        }

        public string GetComputerSN()
        {
            // There is no separator between the two values, and a null CPU id is concatenated as
            // empty, leaving just the board serial.
            return GetBoardSN() + GetCPUSN();
        }

        public string GetUseStartDate()
        {
            // With no row of that type under parent 1 this returns "None"; otherwise it returns
            // the first match's Name.
            if (db.Entities.Where(a => a.ParentID == 1 && a.Type == "UseStartDate").Select(a => a.ID).Count() == 0)
                return "None";
            else
                return db.Entities.Where(a => a.ParentID == 1 && a.Type == "UseStartDate").First().Name;
        }

        public string GetBoardSN()
        {
            ManagementClass mc = new ManagementClass("WIN32_BaseBoard");
            ManagementObjectCollection moc1 = mc.GetInstances();
            string strBoardSN = "";
            // Only the first board instance is read; an empty collection leaves the empty string.
            foreach (ManagementObject mo in moc1)
            {
                strBoardSN = mo["SerialNumber"].ToString();
                break;
            }

            return strBoardSN;
        }

        public static string GetNetCardMacAddress()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc1 = mc.GetInstances();
            string str = "";
            foreach (ManagementObject mo in moc1)
            {
                // The loop never breaks, so the last IP-enabled adapter's MAC wins, and none gives
                // "".
                if ((bool)mo["IPEnabled"])
                    str = mo["MacAddress"].ToString();
            }

            return str;
        }
    
        public static string GetCPUSN()
        {
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection moc1 = mc.GetInstances();
            // Starts as null, not "", so no processor instance returns null.
            String strCpuSN = null;

            foreach (ManagementObject mo in moc1)
            {
                strCpuSN = mo.Properties["ProcessorId"].Value.ToString();
                break;
            }

            return strCpuSN;
        }

        [NonAction]
        public string getUrlReturn(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            string result = string.Empty;
            // Only a 200 response has its body read; any other returned status gives the empty
            // string.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream()))
                {
                    result = reader.ReadToEnd();
                }
            }
            response.Close();
            return result;
        }
        

        protected override void Dispose(bool disposing)
        {
            // The context is released before the base controller's own cleanup runs.
            db.Dispose();
            base.Dispose(disposing);
        }
    }
}
