/*
 * Plain data classes for the database tables. Entity is the general tree node: ParentID links it
 * to its parent, Type names its kind, and Description "FK" marks a record whose Name holds another
 * record's numeric ID. EntityDic describes each type: the input Action it uses, where its choices
 * come from (FromID, FromType), how many a parent may hold (HowMany), and whether it is a leaf.
 * The remaining classes pair a foreign-key ID with a navigation property to the referenced record.
 */
using System;

namespace PridaVik.Models
{
    public partial class Entity
    {
        public int ID { get; set; }
        public int ParentID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Description { get; set; }
        public string Memo { get; set; }
        /// <summary>
        /// Joined to another Entity's ID; deleting a Teacher, Student or Worker starts from the
        /// record it names.
        /// </summary>
        public int edID { get; set; }
        public int AuthorID { get; set; }
        /// <summary>
        /// Nullable; uploads and leaf children are stamped with the current time.
        /// </summary>
        public DateTime? DateTime { get; set; }
    }

    public partial class EntityDic
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public int ParentID { get; set; }
        public string Description { get; set; }
        public string Action { get; set; }
        /// <summary>
        /// A value of 1 allows a single record of this type per parent, so an upload replaces the
        /// existing ones.
        /// </summary>
        public int? HowMany { get; set; }
        /// <summary>
        /// The search pages read it as a mode code from InputConfigFromPIDType, but the edit page
        /// reads it as a parent ID.
        /// </summary>
        public int? FromID { get; set; }
        public string FromType { get; set; }
        /// <summary>
        /// Leaf marks fields that are saved as child records of the uploaded record.
        /// </summary>
        public string TreePlace { get; set; }
        public string DefaultVal { get; set; }
        public string R { get; set; }
        public string W { get; set; }
        public int SN { get; set; }
    }

    public partial class Users
    {
        public Guid UserId { get; set; }
        public string UserName { get; set; }
    }

    public partial class Memberships
    {
        public Guid UserId { get; set; }
        public string Email { get; set; }
    }

    public partial class ScheduleData
    {
        public int ID { get; set; }
        public int TeacherID { get; set; }
        public int CourseID { get; set; }
        public int ClassID { get; set; }
        public int Day { get; set; }
        public int Hour { get; set; }
    }

    public partial class SubSchool
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public partial class Section
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int SubSchoolID { get; set; }
        public SubSchool SubSchool { get; set; }
    }

    public partial class SchoolYear
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public partial class SchoolSemester
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int SchoolYearID { get; set; }
        public SchoolYear SchoolYear { get; set; }
    }

    public partial class SchoolWeek
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int SchoolSemesterID { get; set; }
        public SchoolSemester SchoolSemester { get; set; }
    }

    public partial class SchoolDay
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int SchoolWeekID { get; set; }
        public SchoolWeek SchoolWeek { get; set; }
    }

    public partial class TimeGradeYearPlan
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public partial class TimeSemesterPlan
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int TimeGradeYearPlanID { get; set; }
        public TimeGradeYearPlan TimeGradeYearPlan { get; set; }
    }

    public partial class TimeWeekPlan
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public int TimeSemesterPlanID { get; set; }
        public TimeSemesterPlan TimeSemesterPlan { get; set; }
    }

    public partial class Course
    {
        public int ID { get; set; }
        public string Name { get; set; }
    }

    public partial class WeekSkema
    {
        public int ID { get; set; }
    }

    public partial class WeekCoursePlan
    {
        public int ID { get; set; }
        public int CourseID { get; set; }
        public int WeekSkemaID { get; set; }
        public Course Course { get; set; }
        public WeekSkema WeekSkema { get; set; }
    }

    public partial class TimeWeekHourPlan
    {
        public int ID { get; set; }
        public int WeekCoursePlanID { get; set; }
        public int TimeWeekPlanID { get; set; }
        public WeekCoursePlan WeekCoursePlan { get; set; }
        public TimeWeekPlan TimeWeekPlan { get; set; }
    }
}
