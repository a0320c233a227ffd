/*
 * Exercises batch course creation, the minimum-course student lists, a student picking and
 * dropping an optional course, automatic timetabling and the timetable views and editors of the
 * running site. Most tests build their own data: Ins writes entity rows straight into the database
 * (a tree linked by parentid, with edid pointing at a referenced entity), and Place writes
 * placements into scheduledatas. The tests then drive the pages through Site and read the results
 * back with SQL. A World is one fresh project with its own semester, two classes and the framework
 * cells it may use. Course hangs a course, its teacher and its weekly-hour entries under a class,
 * and Cells reads a course's placements as sorted day.hour text. In scheduledatas the teacherid
 * column carries the project id, which is how Place, Cells and the assertions scope placements to
 * one project.
 */
using System.Net;

namespace PridaVik.Tests;

/// <summary>Course selection and timetable (seed: db/seed-schedule.sql; each test builds its own project, classes and courses).</summary>
public class ScheduleTests
{
    /// <summary>
    /// Logs on and opens the section page before returning, the step the admin tests here take
    /// before the pages under test.
    /// </summary>
    static async Task<Site> As(string user)
    {
        var site = await Site.LogOn(user, "pass123");
        await site.Follow(await site.Get("/Entity/Index/8?Type=All&Page=1"));
        return site;
    }

    /// <summary>
    /// Inserts one entity and returns its new id via RETURNING. With edid 0 the description becomes
    /// NULL through nullif, and edid is stored as 0. Otherwise the description is 'FK', e.g. Ins(c,
    /// "CourseTeacher", "101", 101). Every row gets author 103 and the current time. The method is
    /// internal so other test classes can use it.
    /// </summary>
    internal static int Ins(int parent, string type, string name, int edid = 0) => Convert.ToInt32(Site.Scalar(
        "insert into entities (parentid,name,type,description,edid,authorid,datetime) values (@p0,@p1,@p2,nullif(@p3,''),@p4,103,now()) returning id",
        parent, name, type, edid == 0 ? "" : "FK", edid));

    /// <summary>
    /// P is the project id, Sem the semester id, and C1 and C2 the two classes.
    /// </summary>
    record World(int P, int Sem, int C1, int C2);

    // A project of Section 8 with its own semester, grade, two classes and the given framework cells (7253 = Monday 1st hour).
    static World NewWorld(params int[] cells)
    {
        // A new semester and grade on every call, so two worlds never share classes or semester
        // rows.
        int sem = Ins(8, "Semester", "测试学期"), grade = Ins(8, "Grade", "测试年级");
        int p = Ins(8, "ScheduleProject", "测试排课");
        Ins(p, "CourseScheduleSemester", sem.ToString(), sem);
        // Each framework cell is stored with the cell number as both its name and its edid.
        foreach (int c in cells) Ins(p, "ProjectScheduleFramework", c.ToString(), c);
        return new World(p, sem, Ins(grade, "Class", "测试1班"), Ins(grade, "Class", "测试2班"));
    }

    static int Course(World w, int klass, int subject, int teacher, params string[] hours)
    {
        // The course sits under a StudySemester row of the class that is named and linked to the
        // world's semester. The course itself is named and linked by subject id.
        int c = Ins(Ins(klass, "StudySemester", w.Sem.ToString(), w.Sem), "Course", subject.ToString(), subject);
        Ins(c, "CourseTeacher", teacher.ToString(), teacher);
        // One WeekClassHour per entry. The tests below treat "80" as a single hour and "81" as a
        // double: GetHourCount counts lone cells under 80 and adjacent pairs under 81.
        foreach (string h in hours) Ins(c, "WeekClassHour", h, int.Parse(h));
        return c;
    }

    /// <summary>
    /// Writes a placement directly, bypassing the scheduler; the project goes into teacherid.
    /// </summary>
    static void Place(int project, int course, int klass, int day, int hour) => Site.Scalar(
        "insert into scheduledatas (teacherid,courseid,classid,day,hour) values (@p0,@p1,@p2,@p3,@p4)", project, course, klass, day, hour);

    /// <summary>
    /// string_agg over no rows gives NULL, so coalesce turns "nothing placed" into "". Rows are
    /// ordered by day then hour, e.g. "1.1,1.2,2.1".
    /// </summary>
    static string Cells(int project, int course) => Site.Scalar(
        "select coalesce(string_agg(day||'.'||hour, ',' order by day, hour), '') from scheduledatas where teacherid=@p0 and courseid=@p1", project, course) as string;

    static async Task Auto(Site site, int project)
    {
        // The auto scheduler runs on a GET and must redirect to the project's schedule page.
        var r = await site.Get("/Entity/AutoScheduleProcessSys/" + project);
        Assert.Contains("/Schedule?ScheduleProjectID=" + project, r.Location);
    }

    // SaveCourseHour returns to the Referer, which Site cannot send.
    static async Task<HttpResponseMessage> PostWithReferer(string user, string url, string referer, params (string, string)[] form)
    {
        // Uses its own client with a cookie container and no automatic redirects, so the logon
        // cookie is kept and the Location of the save can be checked.
        var http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false }) { BaseAddress = new Uri(Site.Root) };
        // The logon response isn't checked; only the cookie it leaves behind matters.
        await http.PostAsync("/Account/LogOn", new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = user, ["Password"] = "pass123", ["RememberMe"] = "false" }));
        var req = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))) };
        // The Referer must be absolute, so it is built from Site.Root.
        req.Headers.Referrer = new Uri(Site.Root + referer);
        return await http.SendAsync(req);
    }

    [Fact]
    public async Task BatchAddCourseGivesEachClassTheCoursesWithCreditAndWeeklyHours()
    {
        var site = await As("affair1");
        int sem = Ins(8, "Semester", "测试学期"), grade = Ins(8, "Grade", "测试年级");
        int c1 = Ins(grade, "Class", "批量1班"), c2 = Ins(grade, "Class", "批量2班");
        // A GradeSemester row linked to the new semester is the context the batch page and its
        // post work under.
        int ctx = Ins(grade, "GradeSemester", sem.ToString(), sem);
        var form = await site.Get($"/Entity/BatchAddCourse?ParentID={ctx}&Type=BatchAddCourse&Page=1");
        Assert.Contains($"name=\"Class\" value=\"{c2}\"", form.Body);
        // Two classes times two subjects. Credit 3, sHour 2 and dHour 1 become a credit entry plus
        // two single-hour and one double-hour entries per course.
        var r = await site.Post("/Entity/BatchAddCourseDB", ("ParentID", ctx.ToString()), ("Type", "BatchAddCourse"), ("Class", c1.ToString()), ("Class", c2.ToString()),
            ("Subject", "3020"), ("Subject", "3021"), ("Credit", "3"), ("sHour", "2"), ("dHour", "1"));
        Assert.Contains($"/Entity/Index/{ctx}?Type=BatchAddCourse", r.Location);
        // Success redirects back to the batch page with a message in the query.
        Assert.Contains("Msg=", r.Location);
        foreach (int c in new[] { c1, c2 })
        {
            string courses = "from entities c join entities t on c.parentid = t.id where t.parentid = @p0 and t.type = 'StudySemester' and t.name = @p1 and c.type = 'Course'";
            // Each class gets both courses, under a StudySemester row named after the semester id.
            Assert.Equal(2L, Site.Scalar("select count(*) " + courses, c, sem.ToString()));
            // Children of the class's first course, sorted as text: the credit "3", two "80"
            // entries for sHour 2 and one "81" for dHour 1.
            Assert.Equal("3,80,80,81", Site.Scalar("select string_agg(w.name, ',' order by w.name) from entities w where w.parentid in (select min(c.id) " + courses + ")", c, sem.ToString()));
        }
    }

    [Fact]
    public async Task ListClassStudentNoOptCourseShowsTheSelectedClassesStudentsBelowTheMinimum()
    {
        // Against the seeded context 3100, the list holds one named student and leaves out
        // another.
        var page = await (await As("affair1")).Get("/Entity/ListClassStudentNoOptCourse?ParentID=3100&Type=NoOptCourseStudent");
        Assert.Contains("高一(2)班", page.Body);
        Assert.Contains("钱同学", page.Body);
        Assert.DoesNotContain("赵同学", page.Body);
    }

    [Fact]
    public async Task AreaStudentProjectShowsTheGradesStudentsBelowTheMinimum()
    {
        var page = await (await As("affair1")).Get("/Entity/AreaStudentProject?ParentID=3100&Type=AreaStudentProject");
        Assert.Contains("孙同学", page.Body);
        Assert.DoesNotContain("赵同学", page.Body);
    }

    [Fact]
    public async Task MinimumCourseCountsOnlyThisSemestersOptionalCourses()
    {
        var site = await As("affair1");
        // A fresh GradeSemester context in seeded grade 110 whose selected class is 3030.
        int ctx = Ins(110, "GradeSemester", "3010", 3010);
        Ins(ctx, "SelectCourseClass", "3030", 3030);
        string list = $"/Entity/ListClassStudentNoOptCourse?ParentID={ctx}&Type=NoOptCourseStudent", area = $"/Entity/AreaStudentProject?ParentID={ctx}&Type=AreaStudentProject";
        // no MinimumCourse: everyone of the selected classes, though 钱同学 picked a course of another semester record
        var all = Site.Text((await site.Get(list)).Body);
        Assert.Contains("钱同学", all);
        Assert.Contains("孙同学", all);
        Assert.DoesNotContain("赵同学", all);
        // Student 3002 is given an optional course of this context, and a minimum of one course is
        // set. The student who now meets the minimum leaves the class list, while the one with no
        // course stays.
        int opt = Ins(ctx, "OptionalCourse", "3024", 3024);
        Ins(opt, "CourseStudent", "3002", 3002);
        Ins(ctx, "MinimumCourse", "1");
        var after = Site.Text((await site.Get(list)).Body);
        Assert.DoesNotContain("钱同学", after);
        Assert.Contains("孙同学", after);
        // The grade-wide list reaches beyond the selected class, so it shows the student the class
        // list left out.
        var grade = Site.Text((await site.Get(area)).Body);
        Assert.DoesNotContain("钱同学", grade);
        Assert.Contains("赵同学", grade);
    }

    [Fact]
    public async Task ListOneClassStudentNoStudyProjectLeavesOutProjectMembers()
    {
        // Lists seeded class 111 without the students who already belong to a study project.
        var page = await (await As("affair1")).Get("/Entity/ListOneClassStudentNoStudyProject?ParentID=111&Type=NoStudyProjectStudent");
        Assert.Contains("李同学", page.Body);
        Assert.DoesNotContain("赵同学", page.Body);
    }

    [Fact]
    public async Task StudentPicksAnOptionalCourseAndDropsIt()
    {
        // A fresh context with one optional course for the student to pick.
        int ctx = Ins(110, "GradeSemester", "3010", 3010), opt = Ins(ctx, "OptionalCourse", "3025", 3025);
        // straight after LogOn (as its returnUrl does) the session is filled by the page itself
        var site = await Site.LogOn("student1", "pass123");
        Assert.Contains("机器人", (await site.Get($"/SelectCourse/Index/{ctx}")).Body);
        // The SelectCourse entry redirects to the selection page of the same context.
        var r = await site.Get($"/Entity/SelectCourse/{ctx}?Type=SelectCourse");
        Assert.Contains($"/SelectCourse/Index/{ctx}", r.Location);
        // The pick is posted twice, but only one CourseStudent row results; it stores 102 as both
        // name and edid.
        r = await site.Post("/Entity/AddSelect", ("ParentID", opt.ToString()), ("Type", "CourseStudent"), ("SelectID", "102"));
        await site.Post("/Entity/AddSelect", ("ParentID", opt.ToString()), ("Type", "CourseStudent"), ("SelectID", "102"));
        Assert.Contains($"/Entity/Index/{opt}", r.Location);
        Assert.Equal(1L, Site.Scalar("select count(*) from entities where parentid=@p0 and type='CourseStudent' and name='102' and edid=102", opt));
        var mine = await site.Get("/SelectCourse/ListMyCourse");
        // The student's own course list offers the course back through a CourseID field.
        Assert.Contains($"name=\"CourseID\" value=\"{opt}\"", mine.Body);
        // a link, from this site or another, drops nothing: only the page's own form does
        Assert.Equal(HttpStatusCode.NotFound, (await site.Get($"/SelectCourse/DeleteCourse?CourseID={opt}")).Status);
        Assert.Equal(1L, Site.Scalar("select count(*) from entities where parentid=@p0 and type='CourseStudent'", opt));
        // The drop needs the anti-forgery token from the list page's own form, so it is scraped
        // from that page.
        var token = System.Text.RegularExpressions.Regex.Match(mine.Body, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        r = await site.Post("/SelectCourse/DeleteCourse", ("__RequestVerificationToken", token), ("CourseID", opt.ToString()));
        Assert.Contains("/SelectCourse/ListMyCourse", r.Location);
        Assert.Equal(0L, Site.Scalar("select count(*) from entities where parentid=@p0 and type='CourseStudent'", opt));
        // Once dropped, the course no longer appears on the followed list page.
        Assert.DoesNotContain($"CourseID={opt}", (await site.Follow(r)).Body);
    }

    [Fact]
    public async Task SelectCourseTeacherListsTheSemestersCoursesWithTheirTeachers()
    {
        var site = await As("affair1");
        // The entry redirects to the course-teacher page. That page lists class, subject and
        // teacher per course, and marks optional courses in the subject.
        var r = await site.Get("/Entity/SelectCourseTeacher/3100?Type=SelectCourseTeacher");
        Assert.Contains("/SelectCourseTeacher/Index/3100", r.Location);
        var text = Site.Text((await site.Follow(r)).Body);
        Assert.Contains("高一(2)班 英语 张老师", text);
        Assert.Contains("机器人（选修） 陈老师", text);
    }

    [Fact]
    public async Task InitiateScheduleClearsOnlyThatProject()
    {
        var site = await As("affair1");
        // Two worlds with the same framework each get one placement, so clearing one project can
        // be told apart from clearing everything.
        var a = NewWorld(7253);
        var b = NewWorld(7253);
        Place(a.P, 1, a.C1, 1, 1);
        Place(b.P, 1, b.C1, 1, 1);
        // The confirmation page posts to the DB action of the same project.
        Assert.Contains($"/Entity/InitiateScheduleDB/{a.P}", (await site.Get($"/Entity/InitiateSchedule/{a.P}")).Body);
        var r = await site.Post($"/Entity/InitiateScheduleDB/{a.P}");
        Assert.Contains($"/Entity/Index/{a.P}", r.Location);
        Assert.Equal(0L, Site.Scalar("select count(*) from scheduledatas where teacherid=@p0", a.P));
        Assert.Equal(1L, Site.Scalar("select count(*) from scheduledatas where teacherid=@p0", b.P));
    }

    [Fact]
    public async Task AutoScheduleProcessPlacesEveryWeeklyHourOnceAndShowsTheProject()
    {
        var site = await As("affair1");
        // Six framework cells. Course a has two single hours and a double, four cells in all;
        // course b has one single hour in the other class.
        var w = NewWorld(7253, 7254, 7255, 7280, 7281, 7321);
        int a = Course(w, w.C1, 3020, 101, "80", "80", "81"), b = Course(w, w.C2, 3021, 3004, "80");
        Assert.Contains($"/Entity/AutoScheduleProcessSys/{w.P}", (await site.Get($"/Entity/AutoScheduleProcess/{w.P}")).Body);
        // Running the scheduler twice must not place anything a second time: each course still
        // holds exactly its planned cells.
        await Auto(site, w.P);
        await Auto(site, w.P);
        Assert.Equal("1.1,1.2,2.1,3.1", Cells(w.P, a));
        Assert.Equal("1.1", Cells(w.P, b));
        var index = Site.Text((await site.Get("/Schedule?ScheduleProjectID=" + w.P)).Body);
        // The project page shows the class and subject with figures matching its two "80" entries
        // and one "81" entry.
        Assert.Contains("测试1班 语文 (2/1)", index);
    }

    [Fact]
    public async Task ADoubleHourTakesTwoAdjacentFreeCells()
    {
        var site = await As("affair1");
        var w = NewWorld(7253, 7254, 7255, 7257);
        // 1.1 is already taken in this class by course 1, so the double can only use the next two
        // adjacent free cells, 1.2 and 1.3.
        Place(w.P, 1, w.C1, 1, 1);
        int d = Course(w, w.C1, 3020, 101, "81");
        await Auto(site, w.P);
        Assert.Equal("1.2,1.3", Cells(w.P, d));
    }

    [Fact]
    public async Task ABusyClassOrTeacherIsNotGivenTheCell()
    {
        var site = await As("affair1");
        var w = NewWorld(7253, 7254);
        // x has no weekly hours. It only occupies 1.1 for class C1 and teacher 101 through the
        // placement below.
        int x = Course(w, w.C1, 3022, 101);
        Place(w.P, x, w.C1, 1, 1);
        // sameClass shares class C1 with x and sameTeacher shares teacher 101, so both must move
        // to 1.2; free shares neither and may take 1.1.
        int sameClass = Course(w, w.C1, 3021, 3004, "80"), sameTeacher = Course(w, w.C2, 3020, 101, "80"), free = Course(w, w.C2, 3023, 3004, "80");
        await Auto(site, w.P);
        Assert.Equal("1.2", Cells(w.P, sameClass));
        Assert.Equal("1.2", Cells(w.P, sameTeacher));
        Assert.Equal("1.1", Cells(w.P, free));
    }

    [Fact]
    public async Task UnavailableSubjectHoursAreSkipped()
    {
        var site = await As("affair1");
        var w = NewWorld(7253, 7254);
        // Subject 3021 is marked unavailable at cell 7253, so its course moves to 1.2. The other
        // subject, in another class, still gets 1.1.
        Ins(Ins(w.P, "SubjectNotAvailable", "3021", 3021), "SubjectNotAvailableHour", "7253", 7253);
        int math = Course(w, w.C1, 3021, 3004, "80"), chinese = Course(w, w.C2, 3020, 101, "80");
        await Auto(site, w.P);
        Assert.Equal("1.2", Cells(w.P, math));
        Assert.Equal("1.1", Cells(w.P, chinese));
    }

    [Fact]
    public async Task GetHourCountCountsAdjacentPairsAsDoublesWithinTheProject()
    {
        var site = await As("affair1");
        var w = NewWorld();
        int k = Course(w, w.C1, 3020, 101);
        // Eight cells. Adjacent pairs are 1.1–1.2 and 4.1–4.2, which makes two doubles. The lone
        // cells are 2.3, 3.1, 3.3 and 4.3, which makes four singles.
        foreach (var (d, h) in new[] { (1, 1), (1, 2), (2, 3), (3, 1), (3, 3), (4, 1), (4, 2), (4, 3) }) Place(w.P, k, w.C1, d, h);
        // The same course placed under another project id must not be counted.
        Place(w.P + 100000, k, w.C1, 5, 1);
        string url = $"/Schedule/GetHourCount?CourseID={k}&ScheduleProjectID={w.P}&HourType=";
        Assert.Equal("4", (await site.Get(url + "80")).Body.Trim());
        Assert.Equal("2", (await site.Get(url + "81")).Body.Trim());
    }

    [Fact]
    public async Task ScheduleCheckColoursTheHoursAgainstThePlan()
    {
        var site = await As("affair1");
        var w = NewWorld(7253);
        int k = Course(w, w.C1, 3020, 101, "80", "80");
        string url = $"/Schedule/ViewCourseSchedule?CourseID={k}&ScheduleProjectID={w.P}";
        // Black while fewer hours are placed than planned (0 of 2).
        Assert.Contains("<font color=black><b>总课时：0/2</b>", (await site.Get(url)).Body);
        Place(w.P, k, w.C1, 1, 1);
        Place(w.P, k, w.C1, 2, 1);
        var body = (await site.Get(url)).Body;
        // Green once placed equals planned; the per-subject line counts the single hours.
        Assert.Contains("<font color=green><b>总课时：2/2</b>", body);
        Assert.Contains("<font color=green><b>>语文： </b>单节 2/2</font>", body);
        Place(w.P, k, w.C1, 3, 1);
        // Red once there are more placements than planned (3 of 2).
        Assert.Contains("<font color=red><b>总课时：3/2</b>", (await site.Get(url)).Body);
    }

    [Fact]
    public async Task ClassScheduleShowsTheGridAndSaveCourseHourEditsIt()
    {
        var site = await As("affair1");
        var w = NewWorld(7253, 7254);
        int a = Course(w, w.C1, 3020, 101, "80"), b = Course(w, w.C1, 3021, 3004, "80");
        Place(w.P, a, w.C1, 1, 1);
        string url = $"/Schedule/ViewClassSchedule?CourseID={a}&ScheduleProjectID={w.P}";
        var body = (await site.Get(url)).Body;
        // The class page preselects the course given in the URL. Its total covers the whole class:
        // two planned hours, one placed.
        Assert.Contains($"<option value=\"{a}\" selected=\"selected\">语文</option>", body);
        Assert.Contains("<font color=black><b>总课时：1/2</b>", body);
        // Grid cells are posted as "day.hour" fields holding a course id or an empty value.
        // Clearing 1.1 removes course a, and 1.2 gives course b that cell. The response redirects
        // to the Referer.
        var r = await PostWithReferer("affair1", "/Schedule/SaveCourseHour", url, ("ScheduleType", "ClassSchedule"), ("theID", w.C1.ToString()),
            ("ScheduleProjectID", w.P.ToString()), ("1.1", ""), ("1.2", b.ToString()));
        Assert.EndsWith(url, r.Headers.Location.ToString());
        Assert.Equal("", Cells(w.P, a));
        Assert.Equal("1.2", Cells(w.P, b));
        // Viewing by class id redirects to a course of that class in this project.
        Assert.Contains($"CourseID={b}&ScheduleProjectID={w.P}", (await site.Get($"/Schedule/ViewClassScheduleByClassID?ClassID={w.C1}")).Location);
        var none = await site.Get("/Schedule/ViewClassScheduleByClassID?ClassID=" + w.C2);
        // A class with no courses redirects with zero ids, and the page it leads to still loads.
        Assert.Contains("CourseID=0&ScheduleProjectID=0", none.Location);
        Assert.Equal(HttpStatusCode.OK, (await site.Follow(none)).Status);
        // the same course at the same hour of another project neither blocks nor loses a placement
        int other = Ins(8, "ScheduleProject", "另一排课");
        Place(other, b, w.C1, 2, 1);
        await PostWithReferer("affair1", "/Schedule/SaveCourseHour", url, ("ScheduleType", "ClassSchedule"), ("theID", w.C1.ToString()),
            ("ScheduleProjectID", w.P.ToString()), ("2.1", b.ToString()));
        // Cells missing from this post keep their placements, so b keeps 1.2 and adds 2.1. The
        // other project's row at 2.1 is left as it was.
        Assert.Equal("1.2,2.1", Cells(w.P, b));
        Assert.Equal("2.1", Cells(other, b));
    }

    [Fact]
    public async Task TeacherSeesOwnScheduleAndTheBigTable()
    {
        // The data is built before logon, since this test needs no admin session.
        var w = NewWorld(7253, 7254);
        int a = Course(w, w.C1, 3020, 101, "80");
        Course(w, w.C2, 3021, 3004, "80");
        Place(w.P, a, w.C1, 1, 2);
        var site = await As("teacher1");
        var mine = (await site.Get($"/Schedule/ViewSchedule?ScheduleProjectID={w.P}")).Body;
        // The teacher's own view preselects course a and leaves out the course taught by 3004.
        Assert.Contains($"<option value=\"{a}\" selected=\"selected\">测试1班 语文</option>", mine);
        Assert.DoesNotContain("数学", mine);
        var big = Site.Text((await site.Get($"/Schedule/IndexBigTable?ParentID={w.P}&Type=IndexBigTable&Page=1")).Body);
        // The big table lists class rows under day/period headers for the two framework cells.
        Assert.Contains("班级 周一 上1 周一 上2 测试1班 语文 测试2班", big);
        // MsgPage shows the Msg query value under its heading.
        Assert.Contains("提示 你好", Site.Text((await site.Get("/Schedule/MsgPage?Msg=你好")).Body));
    }

    [Fact]
    public async Task ScheduleCreateEditDeleteReturnToTheProject()
    {
        var site = await As("affair1");
        // A world with no framework cells, so the lookup below can only find the row this test
        // creates.
        var w = NewWorld();
        string back = "/Schedule?ScheduleProjectID=" + w.P;
        Assert.Contains($"value=\"{w.P}\"", (await site.Get("/Schedule/Create?ParentID=" + w.P)).Body);
        // Creates a framework cell through the Schedule controller, with every entity field
        // posted. Success returns to the project page.
        var r = await site.Post("/Schedule/Create", ("ParentID", w.P.ToString()), ("Name", "7255"), ("Type", "ProjectScheduleFramework"), ("Description", "FK"),
            ("edID", "7255"), ("AuthorID", "103"), ("DateTime", "2026-01-02 10:00:00"));
        Assert.Contains(back, r.Location);
        int id = Convert.ToInt32(Site.Scalar("select id from entities where parentid=@p0 and type='ProjectScheduleFramework'", w.P));
        Assert.Contains("7255", (await site.Get("/Schedule/Details/" + id)).Body);
        // Changing the cell to 7256 must be stored in the name and return to the project page.
        r = await site.Post("/Schedule/Edit/" + id, ("ID", id.ToString()), ("ParentID", w.P.ToString()), ("Name", "7256"), ("Type", "ProjectScheduleFramework"),
            ("Description", "FK"), ("edID", "7256"), ("AuthorID", "103"), ("DateTime", "2026-01-02 10:00:00"));
        Assert.Contains(back, r.Location);
        Assert.Equal("7256", Site.Scalar("select name from entities where id=@p0", id));
        // The project page then shows the edited cell's label.
        Assert.Contains("周一上午第4节", (await site.Get(back)).Body);
        // Deleting returns to the project page and removes the row.
        r = await site.Post("/Schedule/Delete/" + id);
        Assert.Contains(back, r.Location);
        Assert.Equal(0L, Site.Scalar("select count(*) from entities where id=@p0", id));
    }
}
