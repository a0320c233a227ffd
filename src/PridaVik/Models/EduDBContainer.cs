/*
 * Gives the application its Entity Framework ObjectContext for the school database, with one
 * ObjectSet property for each entity set of the model's container. Each property builds its set on
 * first read with CreateObjectSet and keeps it in a private field. Every later read on the same
 * context therefore returns that one set, and all queries and changes through it share the
 * context's state manager. Several entity types can be reached under two names, a plural one and a
 * singular one, and each name is bound to its own entity-set name.
 */
using System.Data.Entity.Core.Objects;

namespace PridaVik.Models
{
    /// <summary>The school database: every ObjectSet the controllers use, over the model embedded as EduDB.csdl/ssdl/msl.</summary>
    public partial class EduDBContainer : ObjectContext
    {
        /// <summary>
        /// The first argument makes EF look up the connection string named EduDBContainer in the
        /// application configuration. The second sets the default container name, and the bare set
        /// names passed to CreateObjectSet below are resolved in that container.
        /// </summary>
        public EduDBContainer() : base("name=EduDBContainer", "EduDBContainer")
        {
        }

        /// <summary>
        /// The ?? runs CreateObjectSet only while the field is null, and the assignment inside it
        /// yields the new set. So the first read creates and stores the set, and later reads return
        /// the stored one; every property below repeats this pattern. AutoSchedule walks Entities
        /// as a tree by ParentID, Type and Name.
        /// </summary>
        public ObjectSet<Entity> Entities { get { return _Entities ?? (_Entities = CreateObjectSet<Entity>("Entities")); } }
        private ObjectSet<Entity> _Entities;
        public ObjectSet<EntityDic> EntityDics { get { return _EntityDics ?? (_EntityDics = CreateObjectSet<EntityDic>("EntityDics")); } }
        private ObjectSet<EntityDic> _EntityDics;
        public ObjectSet<Users> Users { get { return _Users ?? (_Users = CreateObjectSet<Users>("Users")); } }
        private ObjectSet<Users> _Users;
        public ObjectSet<Memberships> Memberships { get { return _Memberships ?? (_Memberships = CreateObjectSet<Memberships>("Memberships")); } }
        private ObjectSet<Memberships> _Memberships;
        /// <summary>
        /// AutoSchedule's ClassAvailable and TeacherAvailable read placed lessons from this set,
        /// filtered by day and by a range of hours.
        /// </summary>
        public ObjectSet<ScheduleData> ScheduleDatas { get { return _ScheduleDatas ?? (_ScheduleDatas = CreateObjectSet<ScheduleData>("ScheduleDatas")); } }
        private ObjectSet<ScheduleData> _ScheduleDatas;
        public ObjectSet<SubSchool> SubSchools { get { return _SubSchools ?? (_SubSchools = CreateObjectSet<SubSchool>("SubSchools")); } }
        private ObjectSet<SubSchool> _SubSchools;
        public ObjectSet<Section> Sections { get { return _Sections ?? (_Sections = CreateObjectSet<Section>("Sections")); } }
        private ObjectSet<Section> _Sections;
        /// <summary>
        /// SubSchool has the same CLR type as SubSchools but names the entity set SubSchool, so it
        /// is a separate set and not an alias of it. CreateObjectSet fails on first read if the
        /// container has no set of that name. The singular properties for SchoolYear,
        /// SchoolSemester, SchoolWeek, TimeGradeYearPlan, TimeSemesterPlan, Course, WeekSkema,
        /// WeekCoursePlan and TimeWeekPlan follow the same rule.
        /// </summary>
        public ObjectSet<SubSchool> SubSchool { get { return _SubSchool ?? (_SubSchool = CreateObjectSet<SubSchool>("SubSchool")); } }
        private ObjectSet<SubSchool> _SubSchool;
        public ObjectSet<SchoolYear> SchoolYears { get { return _SchoolYears ?? (_SchoolYears = CreateObjectSet<SchoolYear>("SchoolYears")); } }
        private ObjectSet<SchoolYear> _SchoolYears;
        public ObjectSet<SchoolSemester> SchoolSemesters { get { return _SchoolSemesters ?? (_SchoolSemesters = CreateObjectSet<SchoolSemester>("SchoolSemesters")); } }
        private ObjectSet<SchoolSemester> _SchoolSemesters;
        public ObjectSet<SchoolYear> SchoolYear { get { return _SchoolYear ?? (_SchoolYear = CreateObjectSet<SchoolYear>("SchoolYear")); } }
        private ObjectSet<SchoolYear> _SchoolYear;
        public ObjectSet<SchoolWeek> SchoolWeeks { get { return _SchoolWeeks ?? (_SchoolWeeks = CreateObjectSet<SchoolWeek>("SchoolWeeks")); } }
        private ObjectSet<SchoolWeek> _SchoolWeeks;
        public ObjectSet<SchoolSemester> SchoolSemester { get { return _SchoolSemester ?? (_SchoolSemester = CreateObjectSet<SchoolSemester>("SchoolSemester")); } }
        private ObjectSet<SchoolSemester> _SchoolSemester;
        public ObjectSet<SchoolDay> SchoolDays { get { return _SchoolDays ?? (_SchoolDays = CreateObjectSet<SchoolDay>("SchoolDays")); } }
        private ObjectSet<SchoolDay> _SchoolDays;
        public ObjectSet<SchoolWeek> SchoolWeek { get { return _SchoolWeek ?? (_SchoolWeek = CreateObjectSet<SchoolWeek>("SchoolWeek")); } }
        private ObjectSet<SchoolWeek> _SchoolWeek;
        public ObjectSet<TimeGradeYearPlan> TimeGradeYearPlans { get { return _TimeGradeYearPlans ?? (_TimeGradeYearPlans = CreateObjectSet<TimeGradeYearPlan>("TimeGradeYearPlans")); } }
        private ObjectSet<TimeGradeYearPlan> _TimeGradeYearPlans;
        public ObjectSet<TimeSemesterPlan> TimeSemesterPlans { get { return _TimeSemesterPlans ?? (_TimeSemesterPlans = CreateObjectSet<TimeSemesterPlan>("TimeSemesterPlans")); } }
        private ObjectSet<TimeSemesterPlan> _TimeSemesterPlans;
        public ObjectSet<TimeGradeYearPlan> TimeGradeYearPlan { get { return _TimeGradeYearPlan ?? (_TimeGradeYearPlan = CreateObjectSet<TimeGradeYearPlan>("TimeGradeYearPlan")); } }
        private ObjectSet<TimeGradeYearPlan> _TimeGradeYearPlan;
        public ObjectSet<TimeWeekPlan> TimeWeekPlans { get { return _TimeWeekPlans ?? (_TimeWeekPlans = CreateObjectSet<TimeWeekPlan>("TimeWeekPlans")); } }
        private ObjectSet<TimeWeekPlan> _TimeWeekPlans;
        public ObjectSet<TimeSemesterPlan> TimeSemesterPlan { get { return _TimeSemesterPlan ?? (_TimeSemesterPlan = CreateObjectSet<TimeSemesterPlan>("TimeSemesterPlan")); } }
        private ObjectSet<TimeSemesterPlan> _TimeSemesterPlan;
        public ObjectSet<Course> Courses { get { return _Courses ?? (_Courses = CreateObjectSet<Course>("Courses")); } }
        private ObjectSet<Course> _Courses;
        public ObjectSet<WeekSkema> WeekSkemas { get { return _WeekSkemas ?? (_WeekSkemas = CreateObjectSet<WeekSkema>("WeekSkemas")); } }
        private ObjectSet<WeekSkema> _WeekSkemas;
        public ObjectSet<WeekCoursePlan> WeekCoursePlans { get { return _WeekCoursePlans ?? (_WeekCoursePlans = CreateObjectSet<WeekCoursePlan>("WeekCoursePlans")); } }
        private ObjectSet<WeekCoursePlan> _WeekCoursePlans;
        public ObjectSet<Course> Course { get { return _Course ?? (_Course = CreateObjectSet<Course>("Course")); } }
        private ObjectSet<Course> _Course;
        public ObjectSet<WeekSkema> WeekSkema { get { return _WeekSkema ?? (_WeekSkema = CreateObjectSet<WeekSkema>("WeekSkema")); } }
        private ObjectSet<WeekSkema> _WeekSkema;
        public ObjectSet<TimeWeekHourPlan> TimeWeekHourPlans { get { return _TimeWeekHourPlans ?? (_TimeWeekHourPlans = CreateObjectSet<TimeWeekHourPlan>("TimeWeekHourPlans")); } }
        private ObjectSet<TimeWeekHourPlan> _TimeWeekHourPlans;
        public ObjectSet<WeekCoursePlan> WeekCoursePlan { get { return _WeekCoursePlan ?? (_WeekCoursePlan = CreateObjectSet<WeekCoursePlan>("WeekCoursePlan")); } }
        private ObjectSet<WeekCoursePlan> _WeekCoursePlan;
        public ObjectSet<TimeWeekPlan> TimeWeekPlan { get { return _TimeWeekPlan ?? (_TimeWeekPlan = CreateObjectSet<TimeWeekPlan>("TimeWeekPlan")); } }
        private ObjectSet<TimeWeekPlan> _TimeWeekPlan;
    }
}
