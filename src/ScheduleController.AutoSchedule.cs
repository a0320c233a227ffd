/*
 * Fills in the weekly timetable of one schedule project. The courses of the current section and
 * semester are found by walking the Entities tree, and each course's missing weekly hours are
 * handed to the placing helpers. The availability checks test a day and hour range against the
 * lessons already in ScheduleDatas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using PridaVik.Models;

namespace PridaVik.Controllers
{
    public partial class ScheduleController : Controller
    {
        // 自动排课：本学部本学期每门课程的周课时（“81”连堂优先，再排“80”单节），只补尚未排入的课时
        public void AutoScheduleProcess(int id)
        {
            SetID(id);
            // SetID runs first because this query reads SemesterID and SectionID. The path runs
            // from the course to its parent term named SemesterID, then to the term's class, then
            // to the class's grade, whose parent must be SectionID. The query is deferred and runs
            // again at each ToList.
            var courses = from course in db.Entities
                          join term in db.Entities on course.ParentID equals term.ID
                          join klass in db.Entities on term.ParentID equals klass.ID
                          join grade in db.Entities on klass.ParentID equals grade.ID
                          where course.Type == "Course" && term.Type == "StudySemester" && term.Name == SemesterID
                              && grade.ParentID == SectionID
                          orderby course.ID
                          select course.ID;
            foreach (string HourType in new string[] { "81", "80" })
            {
                foreach (int CourseID in courses.ToList())
                {
                    int planned = db.Entities.Where(a => a.ParentID == CourseID && a.Type == "WeekClassHour" && a.Name == HourType).Count();
                    // The loop starts from the hours already placed, so only the gap is tried.
                    // With planned 3 and placed 1 there are at most 2 attempts, and the first
                    // failure ends this course for this hour type.
                    for (int n = GetHourCount(CourseID, HourType, id); n < planned; n++)
                    {
                        bool placed = HourType == "81" ? GetAPlaceForD(id, CourseID, "") : GetAPlaceForS(id, CourseID, "");
                        if (!placed) break;
                    }
                }
            }
        }

        // 班级在 day 日 hour 起连续 count 节内本方案没有课
        public bool ClassAvailable(int CourseID, int day, int hour, int count, int ScheduleProjectID)
        {
            SetClassID(CourseID);
            int klass = ClassID;
            // The hour range is half-open: hour 3 with count 2 tests hours 3 and 4.
            return db.ScheduleDatas.Where(a => a.TeacherID == ScheduleProjectID && a.ClassID == klass && a.Day == day
                && a.Hour >= hour && a.Hour < hour + count).Count() == 0;
        }

        // 课程的任课教师在 day 日 hour 起连续 count 节内本方案没有其他课
        public bool TeacherAvailable(int CourseID, int day, int hour, int count, int ScheduleProjectID)
        {
            List<string> teachers = db.Entities.Where(a => a.ParentID == CourseID && a.Type == "CourseTeacher").Select(a => a.Name).ToList();
            // A course with no teacher never clashes.
            if (teachers.Count == 0) return true;
            var busy = from s in db.ScheduleDatas
                       join t in db.Entities on s.CourseID equals t.ParentID
                       where s.TeacherID == ScheduleProjectID && s.Day == day && s.Hour >= hour && s.Hour < hour + count
                           && t.Type == "CourseTeacher" && teachers.Contains(t.Name)
                       select s;
            return busy.Count() == 0;
        }
    }
}
