/*
 * Runs a weekly timetable editor for one schedule project. Its actions save cells posted from a
 * grid, report placed against planned hours, show class and course grids, and place single or
 * double periods automatically. Each timetable entry is a ScheduleData row keyed by day, hour,
 * course and class, and it stores the project ID in its TeacherID column, so every query filters
 * on that column. Days run 1–7, and hours run 1–5 for the morning and 11–15 for the afternoon.
 * CellAvailable turns a day and hour into a framework cell name that must exist under the project.
 * SetClassID fills the shared ClassID and GradeID fields, so it has to run before any code that
 * copies ClassID into a row or view.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using PridaVik.Models;
using System.Collections.Generic;
using System.Web.UI.HtmlControls;
using System.Web.UI;



namespace PridaVik.Controllers 
{
    [Authorize]
    public partial class ScheduleController : Controller
    { 
        private EduDBContainer db = new EduDBContainer();   
        private EntityController EC=new EntityController();
        string SemesterID="";
        int SectionID = 0;
        /// <summary>
        /// Set only by SetClassID and read by later calls on the same controller instance; it keeps
        /// whatever the last SetClassID call left, starting at 0.
        /// </summary>
        int ClassID = 0;
        int GradeID = 0;


        /// <summary>
        /// A session without UserID is sent to LogOn with the referring page as returnUrl;
        /// otherwise the view receives only the project ID.
        /// </summary>
        public ActionResult Index(int ScheduleProjectID)
        {
            if (Session["UserID"] == null) return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });

            ViewBag.ScheduleProjectID =  ScheduleProjectID;

            return View();
        }
        /// <summary>
        /// Uses the same session check as Index; ParentID reaches the view under the name
        /// ScheduleProjectID.
        /// </summary>
        public ActionResult IndexBigTable(int ParentID,string Type,int Page)
        {
            if (Session["UserID"] == null) return RedirectToAction("LogOn", "Account", new { returnUrl = Request.ServerVariables["Http_Referer"] });

            ViewBag.ScheduleProjectID = ParentID;
            return View();
        }


        /// <summary>
        /// Has no session check of its own, unlike Index; only the class-level [Authorize] applies.
        /// </summary>
        public System.Web.Mvc.ViewResult ViewSchedule(int ScheduleProjectID)
        {
            ViewBag.ScheduleProjectID = ScheduleProjectID;
            return View();
        }

        /// <summary>
        /// Reads the name of the project's CourseScheduleSemester child into SemesterID and the
        /// project's own ParentID into SectionID.
        /// </summary>
        public void SetID(int ScheduleProjectID)
        {
            SemesterID = EC.getChildEntity(ScheduleProjectID, "CourseScheduleSemester").Name;
            SectionID = EC.getEntity(ScheduleProjectID).ParentID;      

        }
        /// <summary>
        /// Walks up the ParentID chain: the course's grandparent becomes ClassID and that entity's
        /// parent becomes GradeID. For example, a course whose parent has ParentID 40 gives ClassID
        /// 40, and entity 40's ParentID becomes GradeID.
        /// </summary>
        public void SetClassID(int CourseID)
        {

            ClassID = EC.getEntity(EC.getEntity(CourseID).ParentID).ParentID;
            GradeID = EC.getEntity(ClassID).ParentID;


        }


          /// <summary>
          /// Each posted field other than the three parameters is a grid cell keyed "day.hour", and
          /// its value is a course ID or is empty. An empty value clears that cell for the scope
          /// named by ScheduleType and theID. A course value is added only when no row already has
          /// the same day, hour, course and project; before the insert, the cell is cleared for the
          /// class or for theID's courses, so the cell ends up holding the new entry.
          /// </summary>
          public ActionResult SaveCourseHour(string ScheduleType,string theID,int ScheduleProjectID)
        {
            int FirstCourseID = 0;
            for (int i = 0; i < Request.Form.Count; i++)
            {
                // These three keys carry the action's parameters rather than cells, so they are
                // passed over.
                if ((Request.Form.GetKey(i) == "ScheduleType") ||( Request.Form.GetKey(i) == "theID")||( Request.Form.GetKey(i) == "ScheduleProjectID"))
                                    {
                }
                else
                {
                    string S1 = Request.Form.GetKey(i);
                    int Day = 0;
                    int Hour = 0;
                    int Course = 0;
                    // A key such as "3.12" gives Day 3 and Hour 12; a key without a dot, or with
                    // non-numeric parts, throws here and stops the remaining cells.
                    Day = Convert.ToInt32(S1.Split('.')[0]);
                    Hour =Convert.ToInt32( S1.Split('.')[1]);



                    // An empty value means the cell was cleared in the grid, so whatever the
                    // chosen scope holds at this day and hour is deleted.
                    if (Request.Form.Get(i) == "")
                    {
                        string sql="";
                        switch (ScheduleType)
                        {
                            case "ClassSchedule":
                                // theID goes through ToIdList, so only the integers parsed from it
                                // reach the SQL text.
                                sql = "delete from scheduleDatas where day=" + Day + " and hour=" + Hour + " and classid=" + ToIdList(theID);
                                break;
                            case "TeacherSchedule":
                                sql = "delete from scheduleDatas where day=" + Day + " and hour=" + Hour + " and CourseID in (" + ToIdList(theID) + ")";
                                break;
                            case "CourseSchedule":
                                sql = "delete from scheduleDatas where day=" + Day + " and hour=" + Hour + " and CourseID=" + ToIdList(theID);
                                break;
                        }
                    // The project filter is added to every branch, and the project ID is bound as
                    // parameter {0} rather than joined into the text.
                    db.ExecuteStoreCommand(sql + " and teacherid={0}", ScheduleProjectID);
                    continue;
                    }

                        // Convert.ToInt32 throws on a non-numeric value, which ends the loop for
                        // all later cells.
                        Course = Convert.ToInt32(Request.Form.Get(i));
                      
                        // Filtering on TeacherID limits the duplicate check to this project, so
                        // the same course placed in another project does not count.
                        var placed = from a in db.ScheduleDatas
                                   where a.Day == Day && a.Hour == Hour && a.CourseID == Course && a.TeacherID == ScheduleProjectID
                                   select a;
                        // Skipping cells that already hold this course keeps a resubmitted grid
                        // from adding duplicate rows.
                        if (placed.Count() == 0)
                        {

                            FirstCourseID = Course;
                            // Must run before both the delete and the new row, because both read
                            // ClassID from it.
                            SetClassID(Course);
                            string sql="";
                            // In a class grid the whole class's cell is cleared; in the other
                            // grids only the courses listed in theID are cleared, so other courses
                            // at the same time stay.
                            if (ScheduleType == "ClassSchedule")
                            {
                                sql = "delete from scheduleDatas where day=" + Day + " and hour=" + Hour + " and ClassID=" + ClassID;
                            }
                            else
                            {
                                sql = "delete from scheduleDatas where day=" + Day + " and hour=" + Hour + " and CourseID in (" + ToIdList(theID) + ")";
                            }
                            db.ExecuteStoreCommand(sql + " and teacherid={0}", ScheduleProjectID);
                            ScheduleData psd = new ScheduleData();
                            psd.TeacherID = ScheduleProjectID;
                            psd.CourseID = Course;
                            psd.Day = Day;
                            psd.Hour = Hour;
                            psd.ClassID = ClassID;
                            db.ScheduleDatas.AddObject(psd);
                            // Saving inside the loop commits each cell on its own, so rows written
                            // for earlier cells remain if a later key throws.
                            db.SaveChanges();
                      }
                }
              
            }

            // When the Referer header is absent the lookup returns null, and ?? falls back to this
            // project's Index.
            return Redirect(Request.ServerVariables["Http_Referer"] ?? Url.Action("Index", new { ScheduleProjectID = ScheduleProjectID }));

        }
          /// <summary>
          /// Builds HTML status lines that compare placed hours with planned hours: a total line
          /// first, then one entry per course and hour-name group. The colour is green when the two
          /// are equal, black when fewer are placed and red when more are placed. The project's
          /// semester name is bound as {0}, but only the class-scope queries use it, to pick the
          /// class child with that name.
          /// </summary>
          public List<string> ScheduleCheck(string ScheduleType, string theID, int ScheduleProjectID)
          {
              List<string> list = new List<string>();
              string SemesterName = "";
              var semesters = from a in db.Entities
                        where a.ParentID == ScheduleProjectID && a.Type == "CourseScheduleSemester"
                        select a;
              // Only the first semester child is used when there are several.
              if(semesters.Count()>0)
              {
                  SemesterName = semesters.First().Name;
              }
              string sql = "";
              switch (ScheduleType)
              {

                  case "ClassSchedule":
                      // The alias Int1 names the count so that ExecuteStoreQuery can bind it to
                      // DynamicInt's Int1 property.
                      sql = "select count(*) as Int1 from scheduleDatas where teacherid=" + ScheduleProjectID + " and classid=" + ToIdList(theID);
                      break;
                  case "TeacherSchedule":
                      sql = "select count(*) as Int1 from scheduleDatas where teacherid=" + ScheduleProjectID + " and CourseID in (" + ToIdList(theID) + ")";
                      break;
                  case "CourseSchedule":
                      sql = "select count(*) as Int1 from scheduleDatas where teacherid=" + ScheduleProjectID + " and CourseID=" + ToIdList(theID);
                      break;
              }

              List<DynamicInt> placedCounts = db.ExecuteStoreQuery<DynamicInt>(sql).ToList();
              // An aggregate without GROUP BY always returns one row, so First() finds it.
              int scheduleCount = placedCounts.First().Int1;
        
              switch (ScheduleType)
              {

                  case "ClassSchedule":
                      // Planned hours are the WeekClassHour entries under the chosen courses,
                      // weighted so that a name of '80' counts 1 and any other name counts 2. For
                      // example, two '80' entries and one other entry sum to 1+1+2=4. In class
                      // scope the join goes class, then its child named after the semester (a),
                      // then courses (b), then hour entries (c).
                      sql = "select sum(case c.name when '80' then 1 else 2 end) as Int1 from entities as a,entities as b,entities as c where a.parentid=" + ToIdList(theID) + " and a.Name={0} and a.id=b.parentid and b.id=c.parentid and c.type='WeekClassHour' ";
                      break;
                  case "TeacherSchedule":
                      sql = "select sum(case name when '80' then 1 else 2 end) as Int1 from entities where parentid in (" + ToIdList(theID) + ") and type='WeekClassHour'";
                      break;
                  case "CourseSchedule":
                      sql = "select sum(case name when '80' then 1 else 2 end) as Int1 from entities where parentid=" + ToIdList(theID) + " and type='WeekClassHour'";
                      break;
              }
              List<DynamicInt> plannedCounts = db.ExecuteStoreQuery<DynamicInt>(sql, SemesterName ?? "").ToList();
              string totalColor = "green";
              // For example, 5 placed against 6 planned is black, 6 of 6 is green and 7 of 6 is
              // red.
              if (scheduleCount < plannedCounts.First().Int1) totalColor = "black";
              else if (scheduleCount > plannedCounts.First().Int1) totalColor = "red";
              list.Add("<font color=" + totalColor + "><b>总课时：" + scheduleCount + "/" + plannedCounts.First().Int1 + "</b></font>");

              switch (ScheduleType)
              {

                  case "ClassSchedule":
                      // Groups entries by course (id) and by hour name, so each row is one course
                      // and one name with its number of planned entries. Ordering by course keeps
                      // a course's rows next to each other for the heading logic below.
                      sql = "select c.parentid as id,c.name,count(*) as Int1 from entities as a,entities as b,entities as c where a.parentid=" + ToIdList(theID) + " and a.Name={0} and a.id=b.parentid and b.id=c.parentid and c.type='WeekClassHour' group by c.parentid,c.name order by c.parentid ";
                      break;
                  case "TeacherSchedule":
                      sql = "select parentid as id,name,count(*) as Int1 from entities where parentid in (" + ToIdList(theID) + ") and type='WeekClassHour' group by parentid,name order by parentid";
                      break;
                  case "CourseSchedule":
                      sql = "select parentid as id,name,count(*) as Int1 from entities where parentid=" + ToIdList(theID) + " and type='WeekClassHour' group by parentid,name order by parentid";
                      break;
              }
              List<DynamicInt> plannedPerCourse = db.ExecuteStoreQuery<DynamicInt>(sql, SemesterName ?? "").ToList();
              string lastOrgName="";
              // lastOrgName starts a new heading only when the org name changes; branch counts
              // those headings.
              int branch = 1;

              foreach (DynamicInt a  in plannedPerCourse)
              {
                  string OrgName ="";
                  // In teacher scope the heading is prefixed with the name of the course's
                  // grandparent, which tells apart listed courses that have the same org name.
                  if (ScheduleType != "TeacherSchedule") OrgName=EC.GetOrgName(Convert.ToString(a.ID));
                     
                  else OrgName=EC.getEntity(EC.getEntity(EC.getEntity(a.ID).ParentID).ParentID).Name+EC.GetOrgName(Convert.ToString(a.ID));

                  // The placed count for this course and hour name comes from GetHourCount, which
                  // splits the course's placed rows into single and double periods.
                  int hourCount = GetHourCount(a.ID, a.Name, ScheduleProjectID);
                  string color = "green";
                  if (hourCount < a.Int1) color = "black";
                  else if (hourCount > a.Int1) color = "red";
                  string prefix = "";
                  if (lastOrgName == OrgName)
                  {
                      // A row with the same org name as the previous row is appended without a
                      // bold heading, so it continues that course's line.
                      list.Add("<font color=" + color + ">" + EC.GetOrgName(a.Name) + " " + hourCount + "/" + a.Int1 + "</font>&nbsp");
                  }
                  else
                  {
                      // branch cycles through 1, 2, 1, 2 across new headings, so the first heading
                      // and every second heading after it get a leading space.
                      if (branch == 3) branch = 1;
                      if (branch == 1) prefix = " ";
                      branch++;
                  
                      list.Add(prefix+"<font color=" + color + "><b>>" + OrgName + "： </b>" + EC.GetOrgName(a.Name) + " " + hourCount + "/" + a.Int1 + "</font>&nbsp");
                  }
                  lastOrgName = OrgName;
              }

              return list;
           
          }

        /// <summary>
        /// Reads the course's rows for the project in day, then hour, order and pairs two
        /// consecutive hours on the same day into a double. With HourType "80" it returns the count
        /// of singles; otherwise it returns the count of doubles. Example: day 1 hours 1, 2, 3 and
        /// day 2 hour 4 give a single at hour 1, which hour 2 turns into a double, then a single at
        /// hour 3 and a single at hour 4, for 2 singles and 1 double. Hours 5 and 11 are never
        /// paired, because 11 is not 5+1.
        /// </summary>
        public int GetHourCount(int CourseID,string HourType,int ScheduleProjectID)
        {
            List<ScheduleData> list = (from a in db.ScheduleDatas
                                       where a.CourseID == CourseID & a.TeacherID == ScheduleProjectID
                                       orderby a.Day, a.Hour
                                       select a).ToList();
            int singleCount = 0;
            int doubleCount = 0;
            int SameDay = 0;
            int lastHour = 0;

            foreach (ScheduleData a in list)
            {
                if ((SameDay == a.Day) && (lastHour == a.Hour - 1))
                {
                    singleCount--;
                    doubleCount++;
                    SameDay = a.Day;
                    // Resetting lastHour to 0 keeps a third consecutive hour from joining the pair
                    // already counted; that hour starts a new single instead.
                    lastHour = 0;
                }
                else
                {
                    singleCount++;
                    SameDay = a.Day;
                    lastHour = a.Hour;
                }


            }
            if (HourType == "80") return singleCount;
            return doubleCount;
        }
         /// <summary>
         /// Shows the grid of the class that owns CourseID. Every row of that class in the project
         /// is stored in ViewData under "day.hour" with the course's org name, and then the open
         /// framework cells are flagged.
         /// </summary>
         public ViewResult ViewClassSchedule(int CourseID, int ScheduleProjectID)
         {
             SetClassID(CourseID);

             var classHours = from sd in db.ScheduleDatas
                       where sd.ClassID== ClassID
                       &&sd.TeacherID==ScheduleProjectID
                       select sd;
             List<ScheduleData> item = classHours.ToList();
             foreach (ScheduleData one in item)
             {

                 // Two courses at the same day and hour share one key, so the one read last
                 // replaces the other.
                 ViewData[one.Day + "." + one.Hour] = EC.GetOrgName(Convert.ToString(one.CourseID));
             }

             ViewBag.theID = ClassID;
             ViewBag.Class=EC.GetPath(ClassID,2);

             // Checks days 1–7 in both halves, which is up to 70 CellAvailable queries. Each open
             // cell is flagged under the key "(20+day).hour", which cannot clash with course keys
             // because their day is at most 7. The largest day and hours found set the size of the
             // grid. Example: day 2 hour 12 being open sets ViewData["22.12"] to 1 and raises
             // maxHourPM to at least 12.
             int maxDay = 0, maxHourAM = 0, maxHourPM = 0;
             for (int i = 1; i <= 7; i++)
             {
                 for (int j = 1; j <= 5; j++)
                 {
                     if (CellAvailable(ScheduleProjectID, i, j))
                     {
                         if (i > maxDay) maxDay = i;
                         if (j > maxHourAM) maxHourAM = j;
                         ViewData[(20 + i) + "." + j] = 1;
                     }

                 }
                 for (int j = 11; j <= 15; j++)
                 {
                     if (CellAvailable(ScheduleProjectID, i, j))
                     {
                         if (i > maxDay) maxDay = i;
                         if (j > maxHourPM) maxHourPM = j;
                         ViewData[(20 + i) + "." + j] = 1;
                     }

                 }
             }
             ViewBag.maxDay = maxDay;
             ViewBag.maxHourAM = maxHourAM;
             ViewBag.maxHourPM = maxHourPM;

             return View();
         }
         /// <summary>
         /// Chooses the class row with the highest TeacherID, which is the project ID, and
         /// redirects to that project's class grid through one of its courses. With no rows it
         /// redirects with 0 for both IDs.
         /// </summary>
         public ActionResult ViewClassScheduleByClassID(int ClassID)

         {
             var classHours = from a in db.ScheduleDatas
                        where a.ClassID == ClassID
                        select a;
             if (classHours.Count() > 0)
             {
                 var latestFirst = from a in db.ScheduleDatas
                             where a.ClassID == ClassID
                             orderby a.TeacherID descending
                             select a;
                 return RedirectToAction("ViewClassSchedule", new { CourseID = latestFirst.First().CourseID, ScheduleProjectID = latestFirst.First().TeacherID });
             }
             else
                 return RedirectToAction("ViewClassSchedule", new { CourseID = 0, ScheduleProjectID = 0 });
         }


        /// <summary>
        /// Builds the same grid as ViewClassSchedule but with only this course's rows. It does not
        /// call SetClassID, so ClassID is left unchanged; the class for the heading is found two
        /// ParentID steps up, as in SetClassID.
        /// </summary>
        public ViewResult ViewCourseSchedule(int CourseID, int ScheduleProjectID)
        {

            var courseHours = from a in db.ScheduleDatas
                         where a.CourseID == CourseID&a.TeacherID==ScheduleProjectID
                         select a;
            List<ScheduleData> item = courseHours.ToList();
            foreach (ScheduleData one in item)
            {

                ViewData[one.Day + "." + one.Hour] = EC.GetOrgName(Convert.ToString(one.CourseID));
            }

            ViewBag.theID = CourseID;
            int klass = EC.getEntity(EC.getEntity(CourseID).ParentID).ParentID;
            ViewBag.Course = EC.GetPath(klass,2) + " " + EC.GetOrgName(Convert.ToString(CourseID));
            int maxDay = 0, maxHourAM = 0, maxHourPM = 0;
            for (int i = 1; i <= 7; i++)
            {
                for (int j = 1; j <= 5; j++)
                {
                    if (CellAvailable(ScheduleProjectID, i, j))
                    {
                        if (i > maxDay) maxDay = i;
                        if (j > maxHourAM) maxHourAM = j;
                        ViewData[(20 + i) + "." + j] = 1;
                    }

                }
                for (int j = 11; j <= 15; j++)
                {
                    if (CellAvailable(ScheduleProjectID, i, j))
                    {
                        if (i > maxDay) maxDay = i;
                        if (j > maxHourPM) maxHourPM = j;
                        ViewData[(20 + i) + "." + j] = 1;
                    }

                }
            }
            ViewBag.maxDay = maxDay;
            ViewBag.maxHourAM = maxHourAM;
            ViewBag.maxHourPM = maxHourPM;

            return View();
        }




        /// <summary>
        /// Places one single period for the course in the first cell that passes every check. It
        /// goes through days 1–7, and within each day through hours 1–5 and then 11–15, and saves
        /// the row at once. It returns false when no cell passes. Unless SectionType is "3", a day
        /// that already holds this course is skipped whole. With "3", the search leaves a half-day
        /// as soon as the course is already present in that half.
        /// </summary>
        public bool GetAPlaceForS(int ScheduleProjectID ,int CourseID, string SectionType)
        {
            for (int i = 1; i <= 7; i++)
            {
                if ((SectionType != "3") && (NoCourseInDay(ScheduleProjectID,CourseID, i) == false)) continue;
                for (int j = 1; j <= 5; j++)
                {
                    if ((SectionType == "3") && (NoCourseInHalfDay(ScheduleProjectID,CourseID, i, j) == false)) break;
                    // A cell must exist in the project framework and must not be blocked for the
                    // course's subject; ClassAvailable and TeacherAvailable are then asked with a
                    // length of 1, and && stops at the first check that fails.
                    if ((CellAvailable(ScheduleProjectID,i, j)) && (CourseCellAvailable(CourseID, i, j,ScheduleProjectID)) && (ClassAvailable(CourseID, i, j, 1,ScheduleProjectID)) && (TeacherAvailable(CourseID, i, j, 1,ScheduleProjectID)) )
                    {

                        // Supplies the ClassID that is copied into the new row.
                        SetClassID(CourseID);
                        ScheduleData psd = new ScheduleData();
                        psd.TeacherID = ScheduleProjectID;
                        psd.CourseID = CourseID;
                        psd.Day = i;
                        psd.Hour = j;
                        psd.ClassID = ClassID;
                        db.ScheduleDatas.AddObject(psd);
                        db.SaveChanges();
                        return true;

                    }

                }
                for (int j = 11; j <= 15; j++)
                {
                    if ((SectionType == "3") && (NoCourseInHalfDay(ScheduleProjectID, CourseID, i, j) == false)) break; 
                    if ((CellAvailable(ScheduleProjectID, i, j)) && (CourseCellAvailable(CourseID, i, j,ScheduleProjectID)) && (ClassAvailable(CourseID, i, j, 1,ScheduleProjectID)) && (TeacherAvailable(CourseID, i, j, 1,ScheduleProjectID)))
                    {

                        SetClassID(CourseID);
                        ScheduleData psd = new ScheduleData();
                        psd.TeacherID = ScheduleProjectID;
                        psd.CourseID = CourseID;
                        psd.Day = i;
                        psd.Hour = j;
                        psd.ClassID = ClassID;
                        db.ScheduleDatas.AddObject(psd);
                        db.SaveChanges();
                        return true;

                    }

                }
            }
            return false;
        }
        /// <summary>
        /// Places a double period as two rows, at hours j and j+1. Every morning pair on every day
        /// is tried before any afternoon pair, which differs from GetAPlaceForS's day-by-day order.
        /// Both cells must be in the framework and free for the subject, and ClassAvailable and
        /// TeacherAvailable get the first hour with a length of 2. One SaveChanges writes both rows
        /// together.
        /// </summary>
        public bool GetAPlaceForD(int ScheduleProjectID,int CourseID,string SectionType)
        {
            for (int i = 1; i <= 7; i++)
            {
                if ((SectionType != "3") && (NoCourseInDay(ScheduleProjectID, CourseID, i) == false)) continue;
                // j stops at 4 so that j+1 stays within 1–5; a pair never spans hours 5 and 11.
                for (int j = 1; j <= 4; j++)
                {
                    if ((SectionType == "3") && (NoCourseInHalfDay(ScheduleProjectID, CourseID, i, j) == false)) break;
                    if ((CellAvailable(ScheduleProjectID,i, j)) && (CellAvailable(ScheduleProjectID,i, j + 1)))
                    {
                        if ((CourseCellAvailable(CourseID, i, j,ScheduleProjectID)) && (CourseCellAvailable(CourseID, i, j + 1,ScheduleProjectID)) && (ClassAvailable(CourseID, i, j, 2,ScheduleProjectID)) && (TeacherAvailable(CourseID, i, j, 2,ScheduleProjectID)))
                        {
                            SetClassID(CourseID);
                            ScheduleData psd = new ScheduleData();
                            psd.TeacherID = ScheduleProjectID;
                            psd.CourseID = CourseID;
                            psd.Day = i;
                            psd.Hour = j;
                            psd.ClassID = ClassID;
                            db.ScheduleDatas.AddObject(psd);
                            psd = new ScheduleData();
                            psd.TeacherID = ScheduleProjectID;
                            psd.CourseID = CourseID;
                            psd.Day = i;
                            psd.Hour = j+1;
                            psd.ClassID = ClassID;
                            db.ScheduleDatas.AddObject(psd);
                           
                            db.SaveChanges();
                          

                            return true;

                        }
                    }
                }
            }
            for (int i = 1; i <= 7; i++)
            {
                if ((SectionType != "3") && (NoCourseInDay(ScheduleProjectID, CourseID, i) == false)) continue;
                // j stops at 14 so that the second hour is at most 15.
                for (int j = 11; j <= 14; j++)
                {
                    if ((SectionType == "3") && (NoCourseInHalfDay(ScheduleProjectID, CourseID, i, j) == false)) break;
                  
                    if ((CellAvailable(ScheduleProjectID, i, j)) && (CellAvailable(ScheduleProjectID, i, j + 1)))
                    {
                        if ((CourseCellAvailable(CourseID, i, j,ScheduleProjectID)) && (CourseCellAvailable(CourseID, i, j + 1,ScheduleProjectID)) && (ClassAvailable(CourseID, i, j, 2,ScheduleProjectID)) && (TeacherAvailable(CourseID, i, j, 2,ScheduleProjectID)))
                        {
                            SetClassID(CourseID);
                            ScheduleData psd = new ScheduleData();
                            psd.TeacherID = ScheduleProjectID;
                            psd.CourseID = CourseID;
                            psd.Day = i;
                            psd.Hour = j;
                            psd.ClassID = ClassID;
                            db.ScheduleDatas.AddObject(psd);
                            psd = new ScheduleData();
                            psd.TeacherID = ScheduleProjectID;
                            psd.CourseID = CourseID;
                            psd.Day = i;
                            psd.Hour = j + 1;
                            psd.ClassID = ClassID;
                            db.ScheduleDatas.AddObject(psd);

                          
                            db.SaveChanges();
                          

                            return true;

                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Turns day i and hour j into a cell name: a per-day base plus j for hours 1–5, or the
        /// base plus j−5 for hours 11–15, so one day's ten cells are consecutive numbers. Example:
        /// day 1 hour 3 gives 7255, and day 1 hour 11 gives 7258. Any other day or hour leaves 0.
        /// The cell is open when the project has a ProjectScheduleFramework child with that name.
        /// </summary>
        public bool CellAvailable(int ScheduleProjectID,int i, int j)
        {
            int sCellID = 0;
            switch (i)
            {

                case 1:
                    if ((j >= 1) && (j <= 5)) sCellID = 7252 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7252 + j - 5;
                    break;
                case 2:
                    if ((j >= 1) && (j <= 5)) sCellID = 7279 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7279 + j - 5;
                    break;
                case 3:
                    if ((j >= 1) && (j <= 5)) sCellID = 7320 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7320 + j - 5;
                    break;
                case 4:
                    if ((j >= 1) && (j <= 5)) sCellID = 7330 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7330 + j - 5;
                    break;
                case 5:
                    if ((j >= 1) && (j <= 5)) sCellID = 7340 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7340 + j - 5;
                    break;
                case 6:
                    if ((j >= 1) && (j <= 5)) sCellID = 7358 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7358 + j - 5;
                    break;
                case 7:
                    if ((j >= 1) && (j <= 5)) sCellID = 7368 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7368 + j - 5;
                    break;

            }
            string id = Convert.ToString(sCellID);


            var entities = from o in db.Entities
                           where o.ParentID == ScheduleProjectID
                           && o.Type=="ProjectScheduleFramework"
                           && o.Name == id
                           select o;
            if (entities.Count() > 0)
                return true;
            return false;

        }
        /// <summary>
        /// Uses the same day-and-hour-to-name mapping as CellAvailable, so the two switches must
        /// stay identical. The cell is blocked when the project has a SubjectNotAvailable child
        /// named like the course and that child has a SubjectNotAvailableHour or SubjectDevHour
        /// child carrying the cell name.
        /// </summary>
        public bool CourseCellAvailable(int CourseID, int i, int j,int ScheduleProjectID)
        {
            int sCellID = 0;
            switch (i)
            {

                case 1:
                    if ((j >= 1) && (j <= 5)) sCellID = 7252 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7252 + j - 5;
                    break;
                case 2:
                    if ((j >= 1) && (j <= 5)) sCellID = 7279 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7279 + j - 5;
                    break;
                case 3:
                    if ((j >= 1) && (j <= 5)) sCellID = 7320 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7320 + j - 5;
                    break;
                case 4:
                    if ((j >= 1) && (j <= 5)) sCellID = 7330 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7330 + j - 5;
                    break;
                case 5:
                    if ((j >= 1) && (j <= 5)) sCellID = 7340 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7340 + j - 5;
                    break;
                case 6:
                    if ((j >= 1) && (j <= 5)) sCellID = 7358 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7358 + j - 5;
                    break;
                case 7:
                    if ((j >= 1) && (j <= 5)) sCellID = 7368 + j;
                    if ((j >= 11) && (j <= 15)) sCellID = 7368 + j - 5;
                    break;

            }
            string id = Convert.ToString(sCellID);
            // The course entity's own Name serves as the subject key; First() throws when no
            // entity has this CourseID.
            string subjectName = (from c in this.db.Entities
                                  where c.ID == CourseID
                                  select c).First<Entity>().Name;
           
       
                    var entities = from a in db.Entities
                                   join b in db.Entities on a.ID equals b.ParentID
                                   where a.ParentID == ScheduleProjectID && a.Type == "SubjectNotAvailable" &&  a.Name == subjectName
                                   && (b.Type == "SubjectNotAvailableHour" || b.Type == "SubjectDevHour")
                                   && b.Name ==  id
                                   select a;
             
             if (entities.Count() == 0)
                    return true;
            
            return false;

        }
        /// <summary>
        /// Returns true when the project has no row for this course on day i; the placers use it to
        /// spread a course over different days.
        /// </summary>
        public bool NoCourseInDay(int ScheduleProjectID,int CourseID,int i)
        {

            int placedCount = (from aa in db.ScheduleDatas
                                 where aa.Day == i && aa.CourseID == CourseID && aa.TeacherID == ScheduleProjectID
                                 select aa).Count();
            if (placedCount == 0)
                return true;

            return false;



        }
        /// <summary>
        /// Treats hours below 10 as the morning and hours above 10 as the afternoon, and returns
        /// true when the course has no row in the half that j falls in; a j of exactly 10 fits
        /// neither half and returns false.
        /// </summary>
        public bool NoCourseInHalfDay(int ScheduleProjectID,int CourseID, int i, int j)
        {

            if (j < 10)
            {
                int placedCount = (from aa in db.ScheduleDatas
                                     where aa.Day == i && aa.Hour<10 && aa.CourseID == CourseID && aa.TeacherID == ScheduleProjectID
                                     select aa).Count();
                if (placedCount == 0)
                    return true;
            }
            if (j > 10)
            {
                int placedCount = (from aa in db.ScheduleDatas
                                     where aa.Day == i && aa.Hour>10 && aa.CourseID == CourseID && aa.TeacherID == ScheduleProjectID
                                     select aa).Count();
                if (placedCount == 0)
                    return true;
            }
            return false;



        }
           

        public ViewResult Details(int id)
        {
            // Single throws unless exactly one entity has this id.
            Entity entity = db.Entities.Single(e => e.ID == id);
            return View(entity);
        }

        public ActionResult Create()
        {
            return View();
        } 

        [HttpPost]
        public ActionResult Create(Entity entity)
        {
            if (ModelState.IsValid)
            {
                db.Entities.AddObject(entity);
                db.SaveChanges();  
                // The new entity's ParentID is passed to Index as ScheduleProjectID.
                return RedirectToAction("Index", new { ScheduleProjectID = entity.ParentID });  
            }
            return View(entity);
        }
     
        public ActionResult Edit(int id)
        {
            Entity entity = db.Entities.Single(e => e.ID == id);
            return View(entity);
        }

        [HttpPost]
        public ActionResult Edit(Entity entity)
        {
            if (ModelState.IsValid)
            {
                db.Entities.Attach(entity);
                // Marking the attached entity Modified makes SaveChanges update all of its
                // properties from the posted values, without first loading the stored row.
                db.ObjectStateManager.ChangeObjectState(entity, EntityState.Modified);
                db.SaveChanges();
                return RedirectToAction("Index", new { ScheduleProjectID = entity.ParentID });
            }
            return View(entity);
        }
 
        public ActionResult Delete(int id)
        {
            Entity entity = db.Entities.Single(e => e.ID == id);
            return View(entity);
        }

        [HttpPost, ActionName("Delete")]
        public ActionResult DeleteConfirmed(int id)
        {
            Entity entity = db.Entities.Single(e => e.ID == id);
            db.Entities.DeleteObject(entity);
            db.SaveChanges();
            // After DeleteObject the entity object still holds its property values in memory, so
            // its ParentID still gives the redirect target.
            return RedirectToAction("Index", new { ScheduleProjectID = entity.ParentID });
        }

        public ActionResult MsgPage(string Msg)
        {
            ViewBag.Msg = Msg;
            return View();
        }
        protected override void Dispose(bool disposing)
        {
            db.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Keeps only the comma-separated parts that parse as integers, writes them back with
        /// int.ToString and joins them with commas; null gives an empty string. Example: " 12, x,7"
        /// becomes "12,7".
        /// </summary>
        private static string ToIdList(string ids)
        {
            if (ids == null) return "";
            List<string> list = new List<string>();
            foreach (string s in ids.Split(','))
            {
                int v;
                if (int.TryParse(s.Trim(), out v)) list.Add(v.ToString());
            }
            return string.Join(",", list);
        }
    }
}
