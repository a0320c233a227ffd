/*
 * Drives the metadata administration pages and the scaffolded create, list, details, edit and
 * delete pages over HTTP, checking both pages and database rows. Crud takes one row through the
 * whole cycle on an anonymous Site, fed by Named or by explicit field lists that point at seeded
 * rows from 4000. The EntityDic tests log on as the school admin and add their own rows under row
 * 1 through OwnParent and Dic. They delete those rows again at the end. Non-admin reading and
 * posting must both end at the log-on page.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace PridaVik.Tests;

/// <summary>Metadata administration (EntityDic) and the scaffolded CRUD pages; rows of db/seed-admin.sql (ids 4000..).</summary>
public class AdminTests
{
    /// <summary>
    /// Eight hex digits of a new GUID give each run's row names a unique part.
    /// </summary>
    static string U() => Guid.NewGuid().ToString("N")[..8];

    static async Task<Site> Admin()
    {
        // Opens section 8 once before returning; the non-admin test shows that this same visit
        // does not open EntityDic pages for a teacher.
        var site = await Site.LogOn("schooladmin", "admin123");
        await site.Get("/Entity/Index/8?Type=All&Page=1");
        return site;
    }

    /// <summary>Create (pick list holds the seeded row), list, details, edit, delete one row; `col` finds the new row and holds the edited value.</summary>
    static async Task Crud(string ctl, string table, string listUrl, string col, (string, string)[] create, (string, string)[] edit)
    {
        var site = new Site();
        var form = await site.Get($"/{ctl}/Create");
        Assert.Equal(HttpStatusCode.OK, form.Status);
        // With more than one field the form has a pick list, which must offer the seeded row 4000.
        if (create.Length > 1) Assert.Contains("<option value=\"4000\">", form.Body);
        // The highest id before the post bounds the search for the new row; coalesce makes it 0
        // when the table is empty.
        long before = Convert.ToInt64(Site.Scalar($"select coalesce(max(id), 0) from {table}"));
        var r = await site.Post($"/{ctl}/Create", create);
        Assert.Equal(listUrl, r.Location);
        // col must be a table column and, compared lower-cased, the name of a form field: for col
        // name the field Name supplies the value, such as t1a2b3c4d.
        var value = create.First(f => f.Item1.ToLower() == col).Item2;
        // Casting the column to text lets one comparison serve text and number columns, e.g.
        // weekskemaid against the posted string 4001.
        int id = Convert.ToInt32(Site.Scalar($"select max(id) from {table} where id > @p0 and {col}::text = @p1", before, value));
        Assert.Contains($"/{ctl}/Edit/{id}\"", (await site.Get(listUrl)).Body);
        Assert.Contains($"<td>{value}</td>", (await site.Get($"/{ctl}/Details/{id}")).Body);
        var page = await site.Get($"/{ctl}/Edit/{id}");
        Assert.Contains($"value=\"{id}\"", page.Body);
        if (create.Length > 1) Assert.Contains("selected=\"selected\" value=\"4000\"", page.Body);
        // The edit post must carry the row id, so ID is put in front of the edited fields.
        r = await site.Post($"/{ctl}/Edit/{id}", edit.Prepend(("ID", id.ToString())).ToArray());
        Assert.Equal(listUrl, r.Location);
        var edited = edit.First(f => f.Item1.ToLower() == col).Item2;
        // For WeekCoursePlan, weekskemaid moves from 4001 to 4000, so this query must return the
        // text 4000.
        Assert.Equal(edited, Site.Scalar($"select {col}::text from {table} where id = @p0", id));
        Assert.Contains("确定要删除", (await site.Get($"/{ctl}/Delete/{id}")).Body);
        r = await site.Post($"/{ctl}/Delete/{id}");
        Assert.Equal(listUrl, r.Location);
        Assert.Equal(0L, Site.Scalar($"select count(*) from {table} where id = @p0", id));
    }

    static Task Named(string ctl, string table, string listUrl, string fk = null)
    {
        string n = "t" + U();
        (string, string)[] c = fk == null ? [("Name", n)] : [("Name", n), (fk, "4000")];
        (string, string)[] e = fk == null ? [("Name", n + "x")] : [("Name", n + "x"), (fk, "4000")];
        // Matching is on name and the edit only appends x; the foreign key stays 4000 in both
        // forms so Crud's pick-list and selected checks hold.
        return Crud(ctl, table, listUrl, "name", c, e);
    }

    [Fact]
    public Task Section_CrudReturnsToListOfItsSubSchool() => Named("Section", "sections", "/Section/List/4000", "SubSchoolID");

    [Fact]
    public Task SchoolYear_Crud() => Named("SchoolYear", "schoolyears", "/SchoolYear");

    [Fact]
    public Task SchooSemester_Crud() => Named("SchooSemester", "schoolsemesters", "/SchooSemester", "SchoolYearID");

    [Fact]
    public Task SchoolWeek_Crud() => Named("SchoolWeek", "schoolweeks", "/SchoolWeek", "SchoolSemesterID");

    [Fact]
    public Task SchoolDay_Crud() => Named("SchoolDay", "schooldays", "/SchoolDay", "SchoolWeekID");

    [Fact]
    public Task TimeSemesterPlan_Crud() => Named("TimeSemesterPlan", "timesemesterplans", "/TimeSemesterPlan", "TimeGradeYearPlanID");

    [Fact]
    public Task TimeWeekPlan_Crud() => Named("TimeWeekPlan", "timeweekplans", "/TimeWeekPlan", "TimeSemesterPlanID");

    /// <summary>
    /// This row has no name, so the matched column is the foreign key weekskemaid, moved from 4001
    /// to 4000.
    /// </summary>
    [Fact]
    public Task WeekCoursePlan_Crud() => Crud("WeekCoursePlan", "weekcourseplans", "/WeekCoursePlan", "weekskemaid",
        [("CourseID", "4000"), ("WeekSkemaID", "4001")], [("CourseID", "4000"), ("WeekSkemaID", "4000")]);

    /// <summary>
    /// Here weekcourseplanid is the matched column, moved from 4000 to 4001.
    /// </summary>
    [Fact]
    public Task TimeWeekHourPlan_Crud() => Crud("TimeWeekHourPlan", "timeweekhourplans", "/TimeWeekHourPlan", "weekcourseplanid",
        [("WeekCoursePlanID", "4000"), ("TimeWeekPlanID", "4000")], [("WeekCoursePlanID", "4001"), ("TimeWeekPlanID", "4000")]);

    [Fact]
    public async Task Section_List_ShowsSeededSectionWithSubSchool()
    {
        var page = await new Site().Get("/Section/List/4000");
        // The seeded section's name cell must be directly followed by its sub-school's name cell.
        Assert.Contains("<td>高中部</td><td>本部</td>", page.Body);
    }

    [Fact]
    public async Task Function_Index_LinksAdminPages()
    {
        var page = await new Site().Get("/Function/Index");
        Assert.Equal(HttpStatusCode.OK, page.Status);
        Assert.Contains("/EntityDic/IndexStart", page.Body);
    }

    /// <summary>
    /// Builds the full add/edit form: Type is AdminT plus the name, write access SchoolAdmin, a
    /// leaf place in the tree, optional fields empty; an empty sn makes the add fail, as tested
    /// below.
    /// </summary>
    static (string, string)[] Dic(string parent, string name, string sn) =>
        [("ParentID", parent), ("Name", name), ("Type", "AdminT" + name), ("Description", ""), ("Action", "ListDetail"), ("HowMany", ""),
         ("FromID", ""), ("FromType", ""), ("TreePlace", "Leaf"), ("DefaultVal", ""), ("R", ""), ("W", "SchoolAdmin"), ("SN", sn)];

    /// <summary>A row of the test's own under 访客 (row 1), added through the form there.</summary>
    static async Task<string> OwnParent(Site site, string name)
    {
        // The row goes under row 1 with sn 99, and its id is read back as the newest row of that
        // name there.
        await site.Post("/EntityDic/Index", Dic("1", name, "99"));
        return Site.Scalar("select max(id) from entitydics where name = @p0 and parentid = 1", name).ToString();
    }

    [Fact]
    public async Task EntityDic_AddListEditDeleteUnderTree()
    {
        var site = await Admin();
        var start = await site.Get("/EntityDic/IndexStart");
        Assert.Equal("/EntityDic/Index/1", start.Location);
        Assert.Contains("访客", (await site.Follow(start)).Body);

        // The parent's name holds angle brackets to show the encoding: Raw returns them as
        // &lt;初一&gt; while Get's body holds the brackets themselves.
        string pname = "p" + U() + "<初一>", parent = await OwnParent(site, pname);
        string name = "d" + U();
        var r = await site.Post("/EntityDic/Index", Dic(parent, name, "5"));
        // Adding returns to the parent's tree page; editing returns to the row's own page, and
        // deleting to the parent's again.
        Assert.Equal($"/EntityDic/Index/{parent}", r.Location);
        int id = Convert.ToInt32(Site.Scalar("select max(id) from entitydics where name = @p0 and parentid = @p1", name, int.Parse(parent)));
        var tree = (await site.Get(r.Location)).Body;
        Assert.Contains($"<a href='/EntityDic/Index/{parent}'  data-icon='arrow-r'>{pname}</a>", tree);
        Assert.Contains($"data-icon='arrow-r'>{pname.Replace("<初一>", "&lt;初一&gt;")}</a>", await site.Raw(r.Location));
        Assert.Contains($"<td>{id}</td><td>{name}</td><td>AdminT{name}</td>", tree);
        Assert.Contains(name, (await site.Get($"/EntityDic/List?ParentID={parent}")).Body);
        Assert.Contains($"<td>AdminT{name}</td>", (await site.Get($"/EntityDic/Details/{id}")).Body);

        Assert.Contains($"value=\"{name}\"", (await site.Get($"/EntityDic/Edit/{id}")).Body);
        r = await site.Post($"/EntityDic/Edit/{id}", Dic(parent, name + "x", "6").Prepend(("ID", id.ToString())).ToArray());
        Assert.Equal($"/EntityDic/Index/{id}", r.Location);
        Assert.Equal(6, Site.Scalar("select sn from entitydics where id = @p0 and name = @p1", id, name + "x"));

        Assert.Contains("确定要删除", (await site.Get($"/EntityDic/Delete/{id}")).Body);
        r = await site.Post($"/EntityDic/Delete/{id}");
        Assert.Equal($"/EntityDic/Index/{parent}", r.Location);
        Assert.Equal(0L, Site.Scalar("select count(*) from entitydics where id = @p0", id));
        // Removes the test's own parent row so rows do not pile up under row 1.
        await site.Post($"/EntityDic/Delete/{parent}");
    }

    [Fact]
    public async Task EntityDic_EveryRowIsReachedByLinksFromIndexStart()
    {
        var site = await Admin();
        var seen = new HashSet<string>();
        // Walks the links breadth-first from where IndexStart redirects; pages holds every URL
        // ever queued, so none is fetched twice.
        var todo = new Queue<string>([(await site.Get("/EntityDic/IndexStart")).Location]);
        var pages = new HashSet<string>(todo);
        // An Index/{id} link counts its id as reached, while a List?ParentID link is followed but
        // adds no id.
        while (todo.Count > 0)
            foreach (Match m in Regex.Matches((await site.Get(todo.Dequeue())).Body, "href=[\"'](/EntityDic/(?:Index/(\\d+)|List\\?ParentID=\\d+))[\"']"))
            {
                if (m.Groups[2].Success) seen.Add(m.Groups[2].Value);
                if (pages.Add(m.Groups[1].Value)) todo.Enqueue(m.Groups[1].Value);
            }
        var all = ((string)Site.Scalar("select string_agg(id::text, ',') from entitydics")).Split(',');
        // Every id in the table must have appeared in some Index link reached from the start.
        Assert.Empty(all.Except(seen));
    }

    [Fact]
    public async Task EntityDic_AddWithoutSequenceNumber_StoresNothing()
    {
        var site = await Admin();
        string name = "d" + U();
        var r = await site.Post("/EntityDic/Index", Dic("1", name, ""));
        // A missing sequence number re-renders the form with 200 instead of redirecting to the
        // tree.
        Assert.Equal(HttpStatusCode.OK, r.Status);
        Assert.Equal(0L, Site.Scalar("select count(*) from entitydics where name = @p0", name));
    }

    [Fact]
    public async Task EntityDic_Index_SendsNonAdminToLogOn()
    {
        var teacher = await Site.LogOn("teacher1", "pass123");
        Assert.StartsWith("/Account/LogOn", (await teacher.Get("/EntityDic/Index/1")).Location);
        await teacher.Get("/Entity/Index/8?Type=All&Page=1");
        // Unlike in Admin(), visiting section 8 first does not let the teacher in.
        Assert.StartsWith("/Account/LogOn", (await teacher.Get("/EntityDic/Index/1")).Location);
        Assert.StartsWith("/Account/LogOn", (await new Site().Get("/EntityDic/Index/1")).Location);
        // nor may a non-admin add, change or delete a row by posting
        var admin = await Admin();
        string name = "n" + U(), id = await OwnParent(admin, name);
        // The teacher's add, edit and delete posts must all end at the log-on page; the checks
        // below confirm the row keeps its name and sn 99 and gained no child.
        Assert.StartsWith("/Account/LogOn", (await teacher.Post("/EntityDic/Index", Dic(id, "c" + name, "1"))).Location);
        Assert.StartsWith("/Account/LogOn", (await teacher.Post($"/EntityDic/Edit/{id}", Dic("1", name + "x", "6").Prepend(("ID", id)).ToArray())).Location);
        Assert.StartsWith("/Account/LogOn", (await teacher.Post($"/EntityDic/Delete/{id}")).Location);
        Assert.Equal(1L, Site.Scalar("select count(*) from entitydics where id = @p0 and name = @p1 and sn = 99", int.Parse(id), name));
        Assert.Equal(0L, Site.Scalar("select count(*) from entitydics where name = @p0", "c" + name));
        await admin.Post($"/EntityDic/Delete/{id}");
    }
}
