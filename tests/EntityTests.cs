/*
 * Drives the entity pages of the running site over HTTP as different seeded users, and checks both
 * the returned markup and the database rows behind it. Each test gets a session from On, which
 * logs on, sets a Referer through reflection on Site's private http field, and opens the landing
 * page before anything else. Writes go through UploadFile, AddReply, AddSelect, Edit or
 * DeleteSelect posts, and their effects are read back with Scalar queries through Id and Count.
 * Names built from Tag keep one run's rows apart from another's, and most tests that create rows
 * remove them by DeleteSelect at the end.
 */
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace PridaVik.Tests;

/// <summary>Entity engine through the running site; seed rows of db/seed-entity.sql (entities 1000.., entitydics 100..).</summary>
public class EntityTests
{
    /// <summary>
    /// The first eight hex digits of a fresh GUID, appended to names so that Id and Count match
    /// only rows made by this run.
    /// </summary>
    static string Tag() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>A logged-on session that has opened the landing page (which fills Session) and whose requests carry a Referer,
    /// as a browser's form posts do (UploadFile, Edit and Delete read it).</summary>
    static async Task<Site> On(string user)
    {
        // Only "schooladmin" logs on with "admin123"; every other user name gets "pass123". Ref is
        // applied before the landing page, so that first request already carries the Referer.
        var s = Ref(await Site.LogOn(user, user == "schooladmin" ? "admin123" : "pass123"));
        // Opening this page first is what fills Session; the later requests in each test rely on
        // that.
        await s.Get("/Entity/Index/8?Type=All&Page=1");
        return s;
    }

    /// <summary>
    /// Reads Site's private instance field "http" by reflection so that headers can be set on the
    /// client Site sends with. If that field is renamed or changes type, every test that goes
    /// through On or Ref breaks here.
    /// </summary>
    static HttpClient Http(Site s) => (HttpClient)typeof(Site).GetField("http", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(s);

    static Site Ref(Site s)
    {
        // A default header, so every later request from this client, form posts included, names
        // the Notice list of entity 8 as its Referer.
        Http(s).DefaultRequestHeaders.Referrer = new Uri(Site.Root + "/Entity/Index/8?Type=Notice&Page=1");
        return s;
    }

    /// <summary>
    /// max(id) picks the newest row when a type and name pair occurs more than once.
    /// </summary>
    static int Id(string type, string name) => Convert.ToInt32(Site.Scalar("select max(id) from entities where type = @p0 and name = @p1", type, name));
    static long Count(string where, params object[] args) => Convert.ToInt64(Site.Scalar("select count(*) from entities where " + where, args));
    /// <summary>
    /// Text passes the first response through Follow and then Site.Text. Html returns the first
    /// response's raw body, so Html suits markup checks and Text suits checks on what the page
    /// says.
    /// </summary>
    static async Task<string> Text(Site s, string url) => Site.Text((await s.Follow(await s.Get(url))).Body);
    static async Task<string> Html(Site s, string url) => (await s.Get(url)).Body;

    /// <summary>The hidden fields of a form page, as its post sends them.</summary>
    static List<(string, string)> Hidden(string form) =>
        Regex.Matches(form, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\"").Select(m => (m.Groups[1].Value, m.Groups[2].Value)).ToList();

    /// <summary>
    /// Posts the bare UploadFile form with no Memo and no file, then returns the newest id of that
    /// type and name. Any non-redirect answer fails before the lookup.
    /// </summary>
    static async Task<int> Add(Site s, int parent, string type, string name, string desc = "")
    {
        var r = await s.Post("/Entity/UploadFile", ("ParentID", parent + ""), ("Type", type), ("Name", name), ("Description", desc), ("Page", "1"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        return Id(type, name);
    }

    /// <summary>
    /// The page for 112 must show the navigation path down from 8 and the Msg value in bold.
    /// ChangeVersion must return to 112 with a path that starts at 110 rather than 8, plus a link
    /// back to the computer version.
    /// </summary>
    [Fact]
    public async Task IndexShowsNavPathMenusContentAndMsgAndChangeVersionShortensThePath()
    {
        var s = await On("teacher1");
        var p = await Html(s, "/Entity/Index/112?Type=All&Page=1&Msg=hello");
        Assert.Contains("<li><a href='/Entity/Index/8?Type=All&Page=1'>中学部</a></li>", p);
        Assert.Contains("<li><a href='/Entity/Index/112?Type=All&Page=1'>李同学</a></li>", p);
        Assert.Contains("<b>hello</b>", p);
        var home = await Html(s, "/Entity/Index/8?Type=All&Page=1");
        Assert.Contains("href=\"/Entity/Index/8?Type=Notice&Page=1\">通知公告</a>", home);
        Assert.Contains("期末考试安排", home);
        Assert.Contains("href=\"/Entity/Index/1010?Type=ActivityPlace&Page=1\">地点</a>", await Html(s, "/Entity/Index/1010?Type=All&Page=1"));
        var r = await s.Get("/Entity/ChangeVersion/112");
        // The redirect drops Type and keeps only Page=1.
        Assert.Equal("/Entity/Index/112?Page=1", r.Location);
        p = (await s.Follow(r)).Body;
        Assert.DoesNotContain("href='/Entity/Index/8?", p);
        Assert.Contains("href='/Entity/Index/110?", p);
        Assert.Contains("切换到电脑版", p);
    }

    /// <summary>
    /// A session that never logged on is sent to LogOn for entity 8. It still reads the Help list
    /// of entity 1, but without the add link that schooladmin sees, and a delete attempt is sent to
    /// ErrPage.
    /// </summary>
    [Fact]
    public async Task VisitorsReachOnlyIdsBelowEightAndMayNotWrite()
    {
        var v = new Site();
        Assert.Equal("/Account/LogOn", (await v.Get("/Entity/Index/8?Type=All&Page=1")).Location);
        var p = await v.Get("/Entity/Index/1?Type=Help&Page=1");
        Assert.Equal(HttpStatusCode.OK, p.Status);
        Assert.DoesNotContain("添加帮助", p.Body);
        Assert.Contains("添加帮助", await Html(await On("schooladmin"), "/Entity/Index/1?Type=Help&Page=1"));
        Assert.Contains("ErrPage", (await v.Get("/Entity/Delete/1000?Page=1")).Location);
        // pages opened first in a session start it themselves
        foreach (var url in new[] { "ListReply?ParentID=8&Type=Notice&Page=1&toID=1000", "UserInfo/101", "DetailsTextArea/1000?Page=1", "ArticleImage/1034?Page=1" })
            Assert.Equal(HttpStatusCode.OK, (await new Site().Get("/Entity/" + url)).Status);
    }

    /// <summary>
    /// Lists opened by student1 must show their seeded rows, including image sources that the site
    /// actually serves.
    /// </summary>
    [Fact]
    public async Task ListsShowTheirRecords()
    {
        var s = await On("student1");
        var user = await Text(s, "/Entity/Index/101?Type=All&Page=1");
        Assert.Contains("张老师", user);
        var page = await Html(s, "/Entity/Index/101?Type=All&Page=1");
        Assert.Contains("value=\"加为好友\"", page);
        Assert.Contains("src=\"/Files/Image/User3.png\"", page);
        Assert.Equal(HttpStatusCode.OK, (await s.Get("/Files/Image/User3.png")).Status);
        Assert.Contains("本部通知 寒假放假通知", user);
        var art = await Html(s, "/Entity/Index/101?Type=Article&Page=1");
        Assert.Contains("教学心得", art);
        Assert.Contains("href=\"/Entity/ArticleImage/1034?Page=1\">课堂照片</a>", art);
        Assert.Contains("课堂照片", await Text(s, "/Entity/ListArticle?ParentID=1&Type=Article&Page=1"));
        Assert.Contains("运动会", await Text(s, "/Entity/Index/8?Type=Activity&Page=1"));
        Assert.Contains("请按时交作业", await Text(s, "/Entity/Index/102?Type=LeaveMeMsg&Page=1"));
        // The same list, opened by affair1, must not show the message, so what LeaveMeMsg shows
        // depends on who is viewing it.
        Assert.DoesNotContain("请按时交作业", await Text(await On("affair1"), "/Entity/Index/102?Type=LeaveMeMsg&Page=1"));
    }

    /// <summary>
    /// student1 leaves a message on 101's page. teacher1 sees it there, the sender sees it under
    /// MySentMsg of 102, and affair1 does not see it at all. teacher1's reply then appears under
    /// the message with the replier's name.
    /// </summary>
    [Fact]
    public async Task MessagesAreLeftSeenByBothSidesAndRepliedTo()
    {
        var st = await On("student1");
        var t = await On("teacher1");
        var tag = Tag();
        Assert.Contains("name=\"Memo\"", await Html(st, "/Entity/AddRichText?ParentID=101&Type=LeaveMeMsg&Page=1"));
        // The response is not followed; only its Location is checked and reused as the list URL
        // below.
        var r = await st.Post("/Entity/UploadFile", ("ParentID", "101"), ("Type", "LeaveMeMsg"), ("Description", "TextArea"), ("Name", "msg" + tag), ("Memo", "hi"), ("Page", "1"));
        Assert.Equal("/Entity/Index/101?Type=LeaveMeMsg&Page=1", r.Location);
        int id = Id("LeaveMeMsg", "msg" + tag);
        Assert.Contains("msg" + tag, await Text(t, r.Location));
        Assert.Contains("msg" + tag, await Text(st, "/Entity/Index/102?Type=MySentMsg&Page=1"));
        Assert.DoesNotContain("msg" + tag, await Text(await On("affair1"), r.Location));
        // The reply's parent is the message id, but the redirect goes to the message's own list on
        // 101 rather than to the message.
        r = await t.Post("/Entity/AddReply", ("ParentID", id + ""), ("Type", "Reply"), ("Description", "TextArea"), ("Name", "re" + tag), ("Memo", "ok"), ("Page", "1"));
        Assert.Equal("/Entity/Index/101?Type=LeaveMeMsg&Page=1", r.Location);
        Assert.Contains("张老师 回复：re" + tag, await Text(st, r.Location));
    }

    /// <summary>
    /// Markup in a Notice memo must come back unescaped, survive a round trip through the Edit form
    /// unchanged, and be allowed in a reply's memo as well.
    /// </summary>
    [Fact]
    public async Task NoticeWithMarkupIsAddedEditedAndRepliedToAndShowsFormatted()
    {
        var a = await On("affair1");
        var n = "notice" + Tag();
        const string memo = "<p>周五<b>准时</b>到校</p>";
        var r = await a.Post("/Entity/UploadFile", ("ParentID", "8"), ("Type", "Notice"), ("Description", "TextArea"), ("Name", n), ("Memo", memo), ("Page", "1"));
        Assert.Equal("/Entity/Index/8?Type=Notice&Page=1", r.Location);
        // Raw's body must contain the markup verbatim, so the memo is rendered, not escaped.
        Assert.Contains(memo, await a.Raw(r.Location));
        int id = Id("Notice", n);
        var f = await Html(a, $"/Entity/Edit/{id}?Page=1");
        var fields = Hidden(f);
        fields.Add(("Name", n));
        // The Memo sent back is the textarea's inner text exactly as the form carries it. The next
        // assertion proves that saving it restores the original markup.
        fields.Add(("Memo", Regex.Match(f, "<textarea name=\"Memo\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value));
        Assert.Equal(r.Location, (await a.Post("/Entity/Edit", fields.ToArray())).Location);
        Assert.Equal(memo, (string)Site.Scalar("select memo from entities where id = @p0", id));
        r = await a.Post("/Entity/AddReply", ("ParentID", id + ""), ("Type", "Reply"), ("Description", "TextArea"), ("Name", "re" + n), ("Memo", "<b>收到</b>"), ("Page", "1"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        Assert.Equal(1, Count("parentid = @p0 and type = 'Reply' and memo = '<b>收到</b>'", id));
        // Removes the test notice; the response is not checked.
        await a.Post("/Entity/DeleteSelect", ("ParentID", "8"), ("Type", "Notice"), ("SelectID", id + ""), ("Page", "1"));
    }

    /// <summary>
    /// A freshly registered user may add MicroBlog rows only on their own page, sees them listed,
    /// and can add 101 as a friend just once, after which the add-friend button is gone.
    /// </summary>
    [Fact]
    public async Task OwnerWritesOnOwnPageDidListShowsItAndUserInfoAddsAFriendOnce()
    {
        var name = "e" + Tag();
        var u = new Site();
        await u.Post("/Account/Register", ("UserName", name), ("Email", name + "@example.org"), ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        // Register does not go through On, so the Referer is set by hand and the landing page is
        // never opened.
        Ref(u);
        // The new user's entity id is read from the email column of aspnet_membership, so the test
        // depends on that column holding a number after registration.
        int me = Convert.ToInt32(Site.Scalar("select email from aspnet_membership m join aspnet_users u on u.userid = m.userid where u.username = @p0", name));
        Assert.Contains("添加微博", await Text(u, $"/Entity/Index/{me}?Type=MicroBlog&Page=1"));
        Assert.DoesNotContain("添加微博", await Text(u, "/Entity/Index/101?Type=MicroBlog&Page=1"));
        await Add(u, me, "MicroBlog", "blog" + name, "TextArea");
        Assert.Contains("blog" + name, await Text(u, $"/Entity/Index/{me}?Type=MicroBlog&Page=1"));
        Assert.Contains("添加 微博： blog" + name, await Text(u, $"/Entity/Index/{me}?Type=All&Page=1"));
        Assert.Contains("加为好友", await Html(u, "/Entity/Index/101?Type=All&Page=1"));
        // AddSelect of Friend turns SelectID 101 into a child row. The row's name is '101', its
        // edid is 101 and its description is 'FK', as the Count below requires.
        var r = await u.Post("/Entity/AddSelect", ("ParentID", me + ""), ("Type", "Friend"), ("SelectID", "101"));
        Assert.Equal($"/Entity/Index/{me}?Type=Friend&Page=1", r.Location);
        Assert.Contains("张老师", await Text(u, r.Location));
        Assert.Equal(1, Count("parentid = @p0 and type = 'Friend' and name = '101' and edid = 101 and description = 'FK'", me));
        Assert.DoesNotContain("加为好友", await Html(u, "/Entity/Index/101?Type=All&Page=1"));
    }

    /// <summary>
    /// Each case opens one seeded record as teacher1. mine tells whether an Edit link for that id
    /// must appear.
    /// </summary>
    [Theory]
    [InlineData("Details/1021", "操场", true)]
    [InlineData("Details/1023", "张老师", true)]
    [InlineData("DetailsTextArea/1000", "<p>1月15日起进行期末考试。</p>", false)]
    [InlineData("DetailsImage/1024", "src=\"/Files/Image/blank.png\"", true)]
    [InlineData("DetailsAudio/1025", "<audio controls=\"controls\" src=\"/Files/Audio/blank.mp3\"", true)]
    [InlineData("DetailsVideo/1026", "<video controls=\"controls\" src=\"/Files/Video/blank.webm\"", true)]
    [InlineData("DetailsFile/1027", "href=\"/Files/File/blank.pdf\"", true)]
    [InlineData("ArticleTextArea/1033", "<p>因材施教。</p>", true)]
    [InlineData("ArticleImage/1034", "src=\"/Files/Image/blank.png\"", true)]
    [InlineData("ArticleAudio/1035", "src=\"/Files/Audio/blank.mp3\"", true)]
    [InlineData("ArticleVideo/1036", "src=\"/Files/Video/blank.webm\"", true)]
    [InlineData("ArticleFile/1037", "href=\"/Files/File/blank.pdf\"", true)]
    public async Task DetailsPagesShowTheRecordAndEditLinksOnlyToThoseWhoMayDelete(string path, string expected, bool mine)
    {
        var s = await On("teacher1");
        var b = await Html(s, "/Entity/" + path + "?Page=1");
        Assert.Contains(expected, b);
        // Every /Files/ source or link on the page must be served with status OK.
        foreach (Match m in Regex.Matches(b, "(?:src|href)=\"(/Files/[^\"]+)\""))
            Assert.Equal(HttpStatusCode.OK, (await s.Get(m.Groups[1].Value)).Status);
        // The id is the part of path after the slash, for example 1000 for "DetailsTextArea/1000".
        // Its Edit link must appear exactly when mine is true.
        Assert.Equal(mine, b.Contains("/Entity/Edit/" + path.Split('/')[1]));
    }

    /// <summary>
    /// The AddLeaf form for Activity comes prefilled, and its picker has a blank option plus
    /// teacher 114. After the post, each non-empty field becomes a child row of the new record and
    /// the empty date adds nothing.
    /// </summary>
    [Fact]
    public async Task AddLeafFormStoresTheRecordAndEachFilledFieldAsAChild()
    {
        var s = await On("teacher1");
        var f = await Html(s, "/Entity/AddLeaf?ParentID=8&Type=Activity");
        Assert.Contains("name=\"ActivityPlace\" value=\"礼堂\"", f);
        Assert.Contains("<option value=\"\"></option>", f);
        Assert.Contains("<option value=\"114\">张老师</option>", f);
        Assert.DoesNotContain("name=\"Student\"", await Html(s, "/Entity/AddLeaf?ParentID=110&Type=Class"));
        var n = "act" + Tag();
        // Name is padded with spaces, while Id looks up the bare name, so the stored name must
        // come out trimmed.
        var r = await s.Post("/Entity/UploadFile", ("ParentID", "8"), ("Type", "Activity"), ("Name", " " + n + " "), ("Description", ""), ("Page", "1"),
            ("ActivityPlace", "操场" + n), ("ActivityDate", ""), ("ActivityTeacher", "114"));
        Assert.Equal("/Entity/Index/8?Type=Activity&Page=1", r.Location);
        int id = Id("Activity", n);
        // Rows written by teacher1 carry authorid 101.
        Assert.Equal(101, (int)Site.Scalar("select authorid from entities where id = @p0", id));
        Assert.Contains("操场" + n, await Text(s, $"/Entity/Index/{id}?Type=ActivityPlace&Page=1"));
        Assert.Contains("张老师", await Text(s, $"/Entity/Index/{id}?Type=ActivityTeacher&Page=1"));
        // Choosing option 114 stores a child whose name and edid are both 101, not 114.
        Assert.Equal(1, Count("parentid = @p0 and type = 'ActivityTeacher' and name = '101' and edid = 101", id));
        Assert.Equal(0, Count("parentid = @p0 and type = 'ActivityDate'", id));
        await s.Post("/Entity/DeleteSelect", ("ParentID", "8"), ("Type", "Activity"), ("SelectID", id + ""), ("Page", "1"));
    }

    /// <summary>
    /// A multipart upload stores the file under a generated name and serves its exact bytes under
    /// /Files/Image/. DeleteSelect then removes both the row and the file.
    /// </summary>
    [Fact]
    public async Task UploadedFileIsServedAndDeleteSelectRemovesRecordAndFile()
    {
        var s = await On("teacher1");
        var tag = Tag();
        // The file content is "GIF89a" followed by the tag. The tag in Memo is what finds the row
        // again, because the stored name is generated.
        var c = new MultipartFormDataContent { { new StringContent("1010"), "ParentID" }, { new StringContent("Photo"), "Type" }, { new StringContent("Image"), "Description" },
            { new StringContent("m" + tag), "Memo" }, { new StringContent("1"), "Page" }, { new ByteArrayContent(Encoding.ASCII.GetBytes("GIF89a" + tag)), "upfile", "p.gif" } };
        Assert.Equal("/Entity/Index/1010?Type=Photo&Page=1", (await s.Post("/Entity/UploadFile", c)).Location);
        var name = (string)Site.Scalar("select name from entities where type = 'Photo' and memo = @p0", "m" + tag);
        // The name must be eight digits, a slash, six digits, an underscore, 32 lowercase hex
        // digits, an underscore and the original "p.gif".
        Assert.Matches(@"^\d{8}/\d{6}_[0-9a-f]{32}_p\.gif$", name);
        Assert.Equal("GIF89a" + tag, (await s.Get("/Files/Image/" + name)).Body);
        var r = await s.Post("/Entity/DeleteSelect", ("ParentID", "1010"), ("Type", "Photo"), ("SelectID", Id("Photo", name) + ""), ("Page", "1"));
        Assert.Equal("/Entity/Index/1010?Type=Photo&Page=1", r.Location);
        Assert.Equal(0, Count("name = @p0", name));
        Assert.Equal(HttpStatusCode.NotFound, (await s.Get("/Files/Image/" + name)).Status);
    }

    /// <summary>
    /// The Edit form's hidden fields, plus a new Name and Memo, save the change without moving the
    /// record to another parent or author.
    /// </summary>
    [Fact]
    public async Task EditFormCarriesTheRecordAndSavesTheChange()
    {
        var s = await On("teacher1");
        var n = "edit" + Tag();
        int id = await Add(s, 1010, "ActivityPlace", n);
        var f = await Html(s, $"/Entity/Edit/{id}?Page=1");
        var fields = Hidden(f);
        // The visible Name input carries the current name. Hidden does not collect it, so it is
        // added by hand below.
        Assert.Contains($"name=\"Name\" value=\"{n}\"", f);
        fields.Add(("Name", n + "改"));
        fields.Add(("Memo", "备注"));
        var r = await s.Post("/Entity/Edit", fields.ToArray());
        Assert.Equal("/Entity/Index/1010?Type=ActivityPlace&Page=1", r.Location);
        Assert.Equal(1, Count("id = @p0 and name = @p1 and memo = '备注' and parentid = 1010 and authorid = 101", id, n + "改"));
        await s.Post("/Entity/DeleteSelect", ("ParentID", "1010"), ("Type", "ActivityPlace"), ("SelectID", id + ""), ("Page", "1"));
    }

    /// <summary>
    /// A GET on Delete only asks for confirmation. The POST then removes the record together with
    /// the child added under it.
    /// </summary>
    [Fact]
    public async Task DeleteConfirmsThenDeletesTheRecordWithItsSubtree()
    {
        var s = await On("teacher1");
        var n = "del" + Tag();
        int id = await Add(s, 1010, "ActivityPlace", n);
        int child = await Add(s, id, "ActivityDate", "2026-05-01" + n);
        Assert.Contains("确定删除", await Html(s, $"/Entity/Delete/{id}?Page=1"));
        var r = await s.Post($"/Entity/Delete/{id}", ("Page", "1"));
        Assert.Equal("/Entity/Index/1010?Type=ActivityPlace&Page=1", r.Location);
        Assert.Equal(0, Count("id in (@p0, @p1)", id, child));
    }

    /// <summary>
    /// teacher1 may neither delete nor edit notice 1000. schooladmin cannot delete Account 1039,
    /// and affair1 can delete an Activity that teacher1 made.
    /// </summary>
    [Fact]
    public async Task DeleteRightsOwnerTypeListSystemAndTheSectionsTeachingAffairAdmin()
    {
        var t = await On("teacher1");
        var r = await t.Post("/Entity/DeleteSelect", ("ParentID", "8"), ("Type", "Notice"), ("SelectID", "1000"), ("Page", "1"));
        Assert.Contains("你没有删除其中某项的权限", await Text(t, r.Location));
        Assert.Contains("你没有此操作权限", await Text(t, "/Entity/Delete/1000?Page=1"));
        Assert.Contains("你没有此操作权限", await Text(t, "/Entity/Edit/1000?Page=1"));
        // The forged post claims AuthorID 101, teacher1's own id. The Count below proves that
        // neither the name nor the author changed.
        r = await t.Post("/Entity/Edit", ("ID", "1000"), ("ParentID", "8"), ("Type", "Notice"), ("Description", "TextArea"), ("AuthorID", "101"), ("Name", "改"), ("Page", "1"));
        Assert.Contains("你没有此操作权限", await Text(t, r.Location));
        Assert.Equal(1, Count("id = 1000 and name <> '改' and authorid <> 101"));
        r = await (await On("schooladmin")).Post("/Entity/DeleteSelect", ("ParentID", "102"), ("Type", "Account"), ("SelectID", "1039"), ("Page", "1"));
        Assert.Contains("ErrPage", r.Location);
        // Both rows that the refused deletes aimed at must still be there.
        Assert.Equal(2, Count("id in (1000, 1039)"));
        int act = await Add(t, 8, "Activity", "act" + Tag());
        r = await (await On("affair1")).Post("/Entity/DeleteSelect", ("ParentID", "8"), ("Type", "Activity"), ("SelectID", act + ""), ("Page", "1"));
        Assert.Equal("/Entity/Index/8?Type=Activity&Page=1", r.Location);
        Assert.Equal(0, Count("id = @p0", act));
    }

    /// <summary>
    /// The system update menu and upload form appear only for schooladmin, add-Notice only for
    /// affair1, and add-Activity for both teacher1 and affair1.
    /// </summary>
    [Fact]
    public async Task ReadAndWriteRightsDecideMenusAndAddForms()
    {
        var t = await On("teacher1");
        var a = await On("affair1");
        var sa = await On("schooladmin");
        Assert.Contains("系统升级", await Text(sa, "/Entity/Index/1?Type=All&Page=1"));
        Assert.Contains("name=\"upfile\"", await Html(sa, "/Entity/Index/1?Type=SysUpdate&Page=1"));
        Assert.DoesNotContain("系统升级", await Text(t, "/Entity/Index/1?Type=All&Page=1"));
        Assert.DoesNotContain("添加通知公告", await Text(t, "/Entity/Index/8?Type=Notice&Page=1"));
        Assert.Contains("添加通知公告", await Text(a, "/Entity/Index/8?Type=Notice&Page=1"));
        Assert.Contains("添加校园活动", await Text(a, "/Entity/Index/8?Type=Activity&Page=1"));
        Assert.Contains("添加校园活动", await Text(t, "/Entity/Index/8?Type=Activity&Page=1"));
        Assert.Contains("添加留言", await Text(sa, "/Entity/Index/101?Type=LeaveMeMsg&Page=1"));
        Assert.DoesNotContain("添加我发出的留言", await Text(sa, "/Entity/Index/101?Type=MySentMsg&Page=1"));
    }

    /// <summary>
    /// A dictionary upload is refused for teacher1. An upload from schooladmin with one bad row
    /// changes nothing, not even the good row.
    /// </summary>
    [Fact]
    public async Task SysUpdateIsTheSchoolAdminsAndKeepsTheDictionaryWhenARowFails()
    {
        static MultipartFormDataContent File(string text) => new MultipartFormDataContent { { new StringContent("1"), "ParentID" }, { new StringContent("SysUpdate"), "Type" },
            { new StringContent("File"), "Description" }, { new StringContent("1"), "Page" }, { new StringContent(text), "upfile", "dic.txt" } };
        var r = await (await On("teacher1")).Post("/Entity/UploadFile", File("1\tx"));
        // The refusal text arrives escaped inside the redirect's Location, so it is unescaped
        // before the check.
        Assert.Contains("你没有此操作权限", Uri.UnescapeDataString(r.Location));
        var tag = Tag();
        // Each row is fourteen tab-separated fields, with the tag as the second field. The last
        // field is sn, which is "1" in the first row and "x" in the second.
        string Row(string id, string sn) => string.Join("\t", id, tag, "T" + tag, "0", "NULL", "NULL", "NULL", "NULL", "NULL", "Node", "NULL", "NULL", "NULL", sn);
        await (await On("schooladmin")).Post("/Entity/UploadFile", File(Row("9001", "1") + "\r\n" + Row("9002", "x")));
        // The count is compared with a long because Scalar returns count(*) as one. Seed row 133
        // must survive the upload.
        Assert.Equal(1L, Site.Scalar("select count(*) from entitydics where id = 133"));
        // No row with the tag's name exists, so the valid first row was not kept either.
        Assert.Equal(0L, Site.Scalar("select count(*) from entitydics where name = @p0", tag));
    }

    /// <summary>
    /// Each picker page must list the expected choice. All except ListLayerIFrame must hold a form
    /// that posts to AddSelect, or to UploadFile for the date pickers.
    /// </summary>
    [Theory]
    [InlineData("Select?FromParentID=-1&FromType=Student&ParentID=111&Type=ClassMonitor", "value=\"112\" />李同学")]
    [InlineData("SelectLeaf?FromParentID=-2&FromType=Grade&ParentID=1010&Type=ActivityGrade", "value=\"110\" />高一年级")]
    [InlineData("Select3Leaf?FromParentID=-11&FromType=Class&ParentID=111&Type=ActivityClass", "value=\"111\" />高一(1)班")]
    [InlineData("SelectList?FromParentID=-10&FromType=Student&ParentID=112&Type=ActivityLeader", "<option value=\"112\">李同学</option>")]
    [InlineData("SelectListLeaf?FromParentID=-12&FromType=TeachingGroup&ParentID=111&Type=ActivityJudge", ">语文组</option>")]
    [InlineData("SelectList3Leaf?FromParentID=113&FromType=Teacher&ParentID=1010&Type=ActivityHost", "<option value=\"114\">张老师</option>")]
    [InlineData("GroupBySelectListLayer?FromParentID=-12&FromType=Grade.Class.Student&ParentID=1010&Type=ActivityStudent", "value=\"112\" />李同学")]
    [InlineData("GroupBySelectListLayer?FromParentID=8&FromType=Grade.Class&ParentID=1010&Type=ActivityClass", "value=\"111\" />高一(1)班")]
    [InlineData("ListLayerIFrame?FromParentID=1&FromType=User&ParentID=1010&Type=ActivityGuest", "src=\"/Entity/SelectLeaf?FromParentID=1&FromType=User&ParentID=1010&Type=ActivityGuest\"")]
    [InlineData("ListLayerSwitch?ParentID=1010&Type=ActivityStudent&TypeCount=3&ListTree3[0].ID1=110&ListTree3[0].Name1=G&ListTree3[0].ID2=111&ListTree3[0].Name2=C&ListTree3[0].ID3=112&ListTree3[0].Name3=S", "<summary>C</summary>")]
    [InlineData("SelectDate?ParentID=1010&Type=ActivityDate", "<input type=\"date\" name=\"Name\"")]
    [InlineData("SelectDateTime?ParentID=1010&Type=ActivityTime", "<input type=\"datetime-local\" name=\"Name\"")]
    public async Task PickersOfferTheirChoices(string url, string expected)
    {
        var b = await Html(await On("teacher1"), "/Entity/" + url);
        Assert.Contains(expected, b);
        // "SelectDate" as a prefix also matches "SelectDateTime", so both date pickers expect
        // UploadFile.
        if (!url.StartsWith("ListLayerIFrame")) Assert.Contains(url.StartsWith("SelectDate") ? "action=\"/Entity/UploadFile\"" : "action=\"/Entity/AddSelect\"", b);
    }

    /// <summary>
    /// Posting the same choice twice leaves a single ClassMonitor row. Choice 112 is stored with
    /// name '102' and edid 102.
    /// </summary>
    [Fact]
    public async Task PickedChoiceIsStoredOnceByAddSelectAsAForeignKey()
    {
        var s = await On("teacher1");
        var p = await Html(s, "/Entity/Index/111?Type=ClassMonitor&Page=1");
        Assert.Contains("value=\"112\" />李同学", p);
        for (int i = 0; i < 2; i++)
            Assert.Equal("/Entity/Index/111?Type=ClassMonitor&Page=1", (await s.Post("/Entity/AddSelect", ("ParentID", "111"), ("Type", "ClassMonitor"), ("SelectID", "112"))).Location);
        Assert.Equal(1, Count("parentid = 111 and type = 'ClassMonitor' and name = '102' and edid = 102"));
        int id = Convert.ToInt32(Site.Scalar("select id from entities where parentid = 111 and type = 'ClassMonitor'"));
        await s.Post("/Entity/DeleteSelect", ("ParentID", "111"), ("Type", "ClassMonitor"), ("SelectID", id + ""), ("Page", "1"));
        Assert.Equal(0, Count("id = @p0", id));
    }

    /// <summary>
    /// Two of three new students apply to a project and are then made members from their
    /// applications. The members point to the users, the applications are removed, and only the
    /// third student stays on the no-project list.
    /// </summary>
    [Fact]
    public async Task StudyProjectMembersAreMadeFromApplicationsAndTheStudentsStay()
    {
        var a = await On("affair1");
        var tag = Tag();
        int klass = ScheduleTests.Ins(110, "Class", "研学班" + tag);
        var users = Enumerable.Range(1, 3).Select(i => ScheduleTests.Ins(1, "User", $"研学生{i}{tag}")).ToArray();
        foreach (int u in users) ScheduleTests.Ins(klass, "Student", u + "", u);
        int p = await Add(a, 110, "OnlineStudyProject", "proj" + tag);
        Assert.Contains($"value=\"{users[0]}\" />研学生1{tag}", await Html(a, $"/Entity/Index/{p}?Type=JoinApply&Page=1"));
        await a.Post("/Entity/AddSelect", ("ParentID", p + ""), ("Type", "JoinApply"), ("SelectID", users[0] + ""), ("SelectID", users[1] + ""));
        // Each application is found by its edid, which must equal the chosen user's id.
        var apps = users.Take(2).Select(u => Convert.ToInt32(Site.Scalar("select id from entities where parentid = @p0 and type = 'JoinApply' and edid = @p1", p, u))).ToArray();
        // The Member picker offers application ids, not user ids.
        Assert.Contains($"value=\"{apps[1]}\"", await Html(a, $"/Entity/Index/{p}?Type=Member&Page=1"));
        var r = await a.Post("/Entity/AddSelect", ("ParentID", p + ""), ("Type", "Member"), ("SelectID", apps[0] + ""), ("SelectID", apps[1] + ""));
        Assert.Equal($"/Entity/Index/{p}?Type=Member&Page=1", r.Location);
        Assert.Contains($"研学生2{tag}", await Text(a, r.Location));
        Assert.Equal(2, Count("parentid = @p0 and type = 'Member' and edid in (@p1, @p2)", p, users[0], users[1]));
        Assert.Equal(0, Count("parentid = @p0 and type = 'JoinApply'", p));
        // Three user rows plus their three Student rows make six, so making members deletes none
        // of them.
        Assert.Equal(6, Count("id = any(@p0) or (parentid = @p1 and type = 'Student')", users, klass));
        var rest = await Text(a, $"/Entity/ListOneClassStudentNoStudyProject?ParentID={klass}&Type=NoStudyProjectStudent");
        Assert.DoesNotContain($"研学生1{tag}", rest);
        Assert.DoesNotContain($"研学生2{tag}", rest);
        Assert.Contains($"研学生3{tag}", rest);
    }

    /// <summary>
    /// A search posted through SearchLeafDB filters only the next Index view of the list. Commas in
    /// Award join alternatives, and an empty AwardLevel does not filter.
    /// </summary>
    [Fact]
    public async Task SearchLeafBuildsAQueryThatIndexListsOnce()
    {
        var a = await On("affair1");
        Assert.Contains("name=\"AwardLevel\"", await Html(a, "/Entity/SearchLeaf?ParentID=1040&Type=Award"));
        var r = await a.Post("/Entity/SearchLeafDB", ("ParentID", "1040"), ("Type", "Award"), ("Award", "奖"), ("AwardLevel", "市"));
        // This redirect uses a lowercase "page" parameter.
        Assert.Equal("/Entity/Index/1040?Type=Award&page=1", r.Location);
        var p = await Text(a, r.Location);
        Assert.Contains("作文比赛一等奖", p);
        Assert.DoesNotContain("数学竞赛二等奖", p);
        // Opening the same URL a second time shows the unfiltered list, since the stored query is
        // used once.
        Assert.Contains("数学竞赛二等奖", await Text(a, r.Location));
        await a.Post("/Entity/SearchLeafDB", ("ParentID", "1040"), ("Type", "Award"), ("Award", "作文,数学"), ("AwardLevel", ""));
        p = await Text(a, r.Location);
        Assert.Contains("作文比赛一等奖", p);
        Assert.Contains("数学竞赛二等奖", p);
        // With AwardLevel "区" added, only the maths award matches, even though Award names both.
        await a.Post("/Entity/SearchLeafDB", ("ParentID", "1040"), ("Type", "Award"), ("Award", "作文,数学"), ("AwardLevel", "区"));
        p = await Text(a, r.Location);
        Assert.DoesNotContain("作文比赛一等奖", p);
        Assert.Contains("数学竞赛二等奖", p);
    }

    /// <summary>
    /// The list of entity 8 pages ten Activity rows at a time. The first page links only forward,
    /// the last page only back, and the seeded 运动会 appears only on the first page.
    /// </summary>
    [Fact]
    public async Task PagingLinksStopAtTheFirstAndLastPage()
    {
        var s = await On("teacher1");
        // Rounds the count up to whole pages; for example, 23 rows give (23 + 9) / 10 = 3. The
        // assertions below need at least two pages.
        int last = (int)((Count("parentid = 8 and type = 'Activity'") + 9) / 10);
        var first = await Html(s, "/Entity/Index/8?Type=Activity&Page=1");
        Assert.Contains("href=\"/Entity/Index/8?Type=Activity&Page=2\">下一页", first);
        Assert.DoesNotContain("上一页", first);
        var end = await Html(s, $"/Entity/Index/8?Type=Activity&Page={last}");
        Assert.Contains($"href=\"/Entity/Index/8?Type=Activity&Page={last - 1}\">上一页", end);
        Assert.DoesNotContain("下一页", end);
        Assert.Contains("运动会", first);
        Assert.DoesNotContain("运动会", end);
    }
}
