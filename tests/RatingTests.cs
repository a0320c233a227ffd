/*
 * Drives the running site over HTTP as seeded users and checks the teacher-rating pages: the
 * listings, the averages, the rankings with their group and item filters, name masking, and the
 * AddRateDB store with its refusals. Each test logs on through Site and fetches pages either as
 * HTML or as text from Site.Text. It then asserts on fragments, on the order they appear in, or on
 * how often they occur. Some tests read the entities table directly through Site.Scalar to prove
 * what was or wasn't stored. Tests that store a rating use a freshly registered user or a freshly
 * built event, so they never collide with the seeded ratings or with each other.
 */
using System.Net;

namespace PridaVik.Tests;

/// <summary>Teacher rating (db/seed-rating.sql): event 2100 is closed and holds the seeded ratings, event 2200 is open.</summary>
public class RatingTests
{
    /// <summary>
    /// The closed event's ranking page, used by several tests; the filter tests append SelectID or
    /// SelectItemID to it.
    /// </summary>
    const string Rank = "/Entity/GroupBy?ParentID=2100&Type=TeacherRateRank&Page=1";

    /// <summary>
    /// Passes the GET response through Site.Follow and requires the final page to be 200, so an
    /// unexpected error page fails here rather than in a later content check.
    /// </summary>
    static async Task<string> Show(Site site, string url)
    {
        var page = await site.Follow(await site.Get(url));
        Assert.Equal(HttpStatusCode.OK, page.Status);
        return page.Body;
    }

    /// <summary>
    /// Same as Show, but hands back the body run through Site.Text, which is what the ordering and
    /// fragment checks compare against.
    /// </summary>
    static async Task<string> ShowText(Site site, string url) => Site.Text(await Show(site, url));

    /// <summary>
    /// Asserts that every part occurs and that their first occurrences come in the given order.
    /// Starting at -1 lets the first part sit at index 0. A missing part gives IndexOf -1, which is
    /// never greater than at, so a missing part fails too. Only first occurrences count: for parts
    /// "a","b" in "b a b", b is found at 0, before a at 2, so the check fails.
    /// </summary>
    static void InOrder(string text, params string[] parts)
    {
        int at = -1;
        foreach (var p in parts)
        {
            int i = text.IndexOf(p, StringComparison.Ordinal);
            Assert.True(i > at, $"'{p}' not after the previous part in: {text}");
            at = i;
        }
    }

    /// <summary>
    /// Counts non-overlapping occurrences by how much removing them shortens the text. For example,
    /// "x***y***" has length 8 and "xy" has length 2, so (8-2)/3 = 2. part must not be empty.
    /// </summary>
    static int Count(string text, string part) => (text.Length - text.Replace(part, "").Length) / part.Length;

    /// <summary>
    /// Builds the AddRateDB form for one rating on event ev. It has four field groups of
    /// ParentID/Type/Name/Description: the rated teacher and the rater (both FK), one Score item
    /// and one TextArea item. These are followed by answers keyed by the item ids.
    /// </summary>
    static (string, string)[] Rating(int ev, string teacher, string rater, string item, string comment, string score)
    {
        // Keys repeat across the groups, so the form is a list of pairs rather than a dictionary;
        // the comment answer is keyed by the comment item's id.
        var f = new List<(string, string)> {
            ("ParentID", ev.ToString()), ("Type", "TheRated"), ("Name", teacher), ("Description", "FK"),
            ("ParentID", ev.ToString()), ("Type", "TheRater"), ("Name", rater), ("Description", "FK"),
            ("ParentID", ev.ToString()), ("Type", item), ("Name", "教学态度"), ("Description", "Score"),
            ("ParentID", ev.ToString()), ("Type", comment), ("Name", "意见建议"), ("Description", "TextArea"),
            (comment, "很有耐心的老师") };
        // A null score leaves the score item unanswered, which the unchosen-item refusal test
        // relies on.
        if (score != null) f.Add((item, score));
        return f.ToArray();
    }

    /// <summary>
    /// Posts a form AddRateDB must turn down: a refusal is a redirect to ErrPage. The text of that
    /// page is returned so callers can check which message was given.
    /// </summary>
    static async Task<string> Refusal(Site site, (string, string)[] form)
    {
        var r = await site.Post("/Entity/AddRateDB", form);
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        Assert.Contains("/Entity/ErrPage", r.Location);
        return Site.Text((await site.Follow(r)).Body);
    }

    /// <summary>
    /// Registers a throwaway account with a random ten-character name, so every call yields a rater
    /// with no earlier ratings. The rater id returned is the e-mail that aspnet_membership holds
    /// for the registered user name.
    /// </summary>
    static async Task<(Site, string)> NewUser()
    {
        var name = "r" + Guid.NewGuid().ToString("N").Substring(0, 10);
        // The registered UserName is name followed by "1234", and the membership lookup below uses
        // that same string; LogOn uses name alone.
        var r = await new Site().Post("/Account/Register", ("UserName", name + "1234"), ("Email", name + "@example.org"),
            ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        var id = (string)Site.Scalar("select m.email from aspnet_membership m join aspnet_users u on u.userid = m.userid where u.username = @p0", name + "1234");
        var site = await Site.LogOn(name, "secret1");
        // Opens the section page before handing the session back, the same first step other tests
        // take before the rating and ranking pages.
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        return (site, id);
    }

    /// <summary>
    /// Counts TheRater rows under one rated-teacher entity for a given rater name. A refused post
    /// must leave this at 0, and a repeated post must leave it at 1. count(*) comes back as a long,
    /// hence the cast and the 1L/0L expectations.
    /// </summary>
    static long Raters(int rated, string rater) =>
        (long)Site.Scalar("select count(*) from entities where parentid = @p0 and type = 'TheRater' and name = @p1", rated, rater);

    // ---- one short test a page ----

    [Fact]
    public async Task ListTeacherAndRateListsTheRatedTeachersByAverage()
    {
        var site = await Site.LogOn("teacher1", "pass123");
        var text = await ShowText(site, "/Entity/Index/2100?Type=TheRated&Page=1");
        // The list is ordered by average, highest first, and shows each teacher's average to two
        // decimals.
        InOrder(text, "钱老师 4.83", "张老师 4.67", "赵老师 3.67", "孙老师 2.67");
        // The raw HTML must link each rated teacher to that teacher's rater list.
        Assert.Contains("/Entity/Index/2120?Type=TheRater", await Show(site, "/Entity/Index/2100?Type=TheRated&Page=1"));
    }

    [Fact]
    public async Task ListRateShowsScoresAveragesAndCommentSummary()
    {
        var site = await Site.LogOn("affair1", "pass123");
        var text = await ShowText(site, "/Entity/Index/2120?Type=TheRater&Page=1");
        // A rating row shows its item scores, then their mean and the comment. For example, 4, 5
        // and 4 give 13/3 = 4.33.
        Assert.Contains("[ 5 ] [ 5 ] [ 5 ] [ 平均分：5.00 ] 意见建议：讲解清楚，作业适量。", text);
        Assert.Contains("[ 4 ] [ 5 ] [ 4 ] [ 平均分：4.33 ] 意见建议：很好", text);
        // The comment summary includes the first rating's comment but not the second one's.
        Assert.Contains("（问题1）：讲解清楚，作业适量。", text);
        Assert.DoesNotContain("（问题1）：很好", text);
        // Total over the two ratings: (15 + 13) / 6 = 4.67.
        Assert.Contains("[ 总平均分：4.67 ]", text);
        Assert.Contains("教学方法：5.00", text);
    }

    [Fact]
    public async Task GroupByRanksTeachersWithItemAndSchoolFigures()
    {
        var site = await Site.LogOn("affair1", "pass123");
        // Opens the section page first, as the other ranking tests do.
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        var text = await ShowText(site, Rank);
        // Each teacher row is the overall average followed by one figure per item in header order.
        // For example, 5.00, 4.50 and 5.00 give 14.5/3 = 4.83. The last row holds the per-item
        // averages.
        InOrder(text, "教学态度 教学方法 作业批改", "钱老师 4.83 5.00 4.50 5.00", "张老师 4.67 4.50 5.00 4.50",
            "赵老师 3.67 3.50 4.00 3.50", "孙老师 2.67 2.00 3.00 3.00", "单项总平均分 4.00 4.29 4.14");
        Assert.Contains("全校最高平均分 4.83", text);
        // The school average is the mean of the four teacher averages: (29 + 28 + 22 + 16) / 6 / 4
        // = 95/24 = 3.96.
        Assert.Contains("全校平均分 3.96", text);
        Assert.Contains("全校最低平均分 2.67", text);
        // Without a group filter a manager sees neither a group average nor rank labels.
        Assert.DoesNotContain("本组平均分", text);
        Assert.DoesNotContain("排名（", text);
    }

    [Fact]
    public async Task GroupByScoreFromTheEventPageShowsAllRowsWithItemHeaders()
    {
        var site = await Site.LogOn("affair1", "pass123");
        // The score-ranking variant adds the comment column to the item headers and still lists
        // every teacher.
        var text = await ShowText(site, "/Entity/Index/2100?Type=TeacherRateScoreRank&Page=1");
        InOrder(text, "教学态度 教学方法 作业批改 意见建议", "钱老师 4.83", "张老师 4.67", "赵老师 3.67", "孙老师 2.67", "全校平均分 3.96");
    }

    [Fact]
    public async Task GroupByAreaAndGroupByScoreAreaOfferGroupsAndItems()
    {
        var site = await Site.LogOn("affair1", "pass123");
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        // The filter form posts back to GroupBy and offers group choices (113 is the SelectID the
        // filter test below uses) and item choices.
        var area = await Show(site, "/Entity/GroupByArea?ParentID=2100&Type=TeacherRateRank");
        Assert.Contains("action=\"/Entity/GroupBy\"", area);
        Assert.Contains("name=\"SelectID\" value=\"113\"", area);
        Assert.Contains("name=\"SelectItemID\" value=\"2111\"", area);
        var score = await Show(site, "/Entity/GroupByScoreArea?ParentID=2100&Type=TeacherRateScoreRank");
        Assert.Contains("action=\"/Entity/GroupByScore\"", score);
        // The score variant posts to GroupByScore and offers its own item choice.
        Assert.Contains("name=\"SelectItemID\" value=\"2115\"", score);
    }

    [Fact]
    public async Task RateGroupByTeacherAndClassAveragesEachTeacherPerClass()
    {
        var site = await Site.LogOn("affair1", "pass123");
        var text = await ShowText(site, "/Entity/Index/2100?Type=RateByTeacherClass&Page=1");
        // One row per teacher and class. A class where every rating scored 5 averages 5.00 overall
        // and for each item.
        Assert.Contains("张老师 高一年级 - 高一(1)班 5.00 5.00 5.00 5.00", text);
        Assert.Contains("张老师 高二年级 - 高二(1)班 4.33", text);
        Assert.Contains("钱老师 高一年级 - 高一(1)班 4.67", text);
    }

    [Fact]
    public async Task RateGroupByClassAndTeacherRanksWithinClassAndMasksOthers()
    {
        // teacher1 is not a manager. Each class heading carries a number in parentheses, only this
        // teacher's own name is shown, and every other teacher in the class is replaced by "***",
        // four times in all here.
        var site = await Site.LogOn("teacher1", "pass123");
        var text = await ShowText(site, "/Entity/Index/2100?Type=RateByClassTeacher&Page=1");
        InOrder(text, "高一年级 - 高一(1)班 (1)", "张老师 5.00", "高二年级 - 高二(1)班 (2)", "张老师 4.33");
        Assert.Equal(4, Count(text, "***"));
        Assert.DoesNotContain("钱老师", text);
    }

    [Fact]
    public async Task SearchLessonRateFindsTheRatedTeacher()
    {
        var site = await Site.LogOn("affair1", "pass123");
        var form = await Show(site, "/Entity/Index/2100?Type=LessonRateSearch&Page=1");
        Assert.Contains("action=\"/Entity/SearchLeafDB\"", form);
        // Searches the closed event for one rated teacher with no rater given. The result must
        // report 1 of 4 and link only to that teacher's rater list (2122), not another teacher's
        // (2120).
        var r = await site.Post("/Entity/SearchLeafDB", ("ParentID", "2100"), ("Type", "TheRated"), ("TheRated", "2002"), ("TheRater", ""));
        var body = (await site.Follow(r)).Body;
        Assert.Contains("被评教师（1 / 4）", Site.Text(body));
        Assert.Contains("/Entity/Index/2122?Type=TheRater", body);
        Assert.DoesNotContain("/Entity/Index/2120?Type=TheRater", body);
    }

    [Fact]
    public async Task AddScoreAndMailAndSMSShowTheirForms()
    {
        var site = await Site.LogOn("affair1", "pass123");
        // The open event's scoring form posts to AddRateDB. Its radio buttons and textarea are
        // named by the item ids, the same keys that Rating(2200, …, "2211", "2213", …) posts.
        var add = await Show(site, "/Entity/Index/2200?Type=TeacherRateScore&Page=1");
        Assert.Contains("action=\"/Entity/AddRateDB\"", add);
        Assert.Contains("<option value=\"2001\">赵老师</option>", add);
        Assert.Contains("type=\"radio\" name=\"2211\" value=\"5\"", add);
        Assert.Contains("<textarea name=\"2213\"", add);
        // The notice page lists the rated teachers, but this user gets no mail/SMS form and no
        // content field.
        var mail = await Show(site, "/Entity/Index/2100?Type=RateNotice&Page=1");
        Assert.Contains("<span>张老师</span>", mail);
        Assert.DoesNotContain("<form action=\"/Entity/MailAndSMS\"", mail);
        Assert.DoesNotContain("name=\"Content\"", mail);
    }

    [Fact]
    public async Task AnEventIsSetUpFromItsPagesRatedAndRanked()
    {
        // Builds a whole event through the site. The event is created with an end date, two items
        // are added and selected, and two teachers are chosen as rated. A fresh user then rates
        // one teacher, and the listing, both rankings and the search must all reflect that one
        // rating.
        var a = await Site.LogOn("affair1", "pass123");
        await Show(a, "/Entity/Index/8?Type=All&Page=1");
        // A random tag keeps the event and item names unique, so the lookups by name below find
        // this run's rows only.
        var tag = Guid.NewGuid().ToString("N")[..8];
        Assert.Contains("name=\"EndDateforTeacherRate\"", await Show(a, "/Entity/AddLeaf?ParentID=8&Type=TeacherRate"));
        await a.Post("/Entity/UploadFile", ("ParentID", "8"), ("Type", "TeacherRate"), ("Name", "ev" + tag), ("Description", ""), ("Page", "1"), ("EndDateforTeacherRate", "2099-12-31"));
        // The upload response isn't checked; the event's existence is proved by finding its id by
        // name.
        int ev = Convert.ToInt32(Site.Scalar("select id from entities where type = 'TeacherRate' and name = @p0", "ev" + tag));
        Assert.Contains("2099-12-31", await ShowText(a, $"/Entity/Index/{ev}?Type=EndDateforTeacherRate&Page=1"));
        Assert.Contains($"/Entity/AddLeaf?ParentID={ev}&Type=TeacherRateItem", await Show(a, $"/Entity/Index/{ev}?Type=TeacherRateItem&Page=1"));
        var items = new List<string>();
        foreach (var item in new[] { "守时" + tag, "耐心" + tag })
        {
            await a.Post("/Entity/UploadFile", ("ParentID", ev + ""), ("Type", "TeacherRateItem"), ("Name", item), ("Description", ""), ("Page", "1"));
            items.Add(Site.Scalar("select id from entities where parentid = @p0 and name = @p1", ev, item).ToString());
        }
        // The item page offers the newly created items as SelectID choices.
        Assert.Contains($"name=\"SelectID\" value=\"{items[1]}\"", await Show(a, $"/Entity/Index/{ev}?Type=TheTeacherRateItem&Page=1"));
        // Repeating SelectID binds both items to the event in one post.
        await a.Post("/Entity/AddSelect", ("ParentID", ev + ""), ("Type", "TheTeacherRateItem"), ("SelectID", items[0]), ("SelectID", items[1]));
        var layer = await Show(a, $"/Entity/AddLeaf?ParentID={ev}&Type=TheRated");
        Assert.Contains("name=\"SelectID\" value=\"114\" />张老师", layer);
        Assert.Contains("name=\"SelectID\" value=\"2024\" />赵老师", layer);
        // The teachers are chosen here by SelectID 114 and 2024. The rating below names its
        // teacher as 101, the value that the search option for that teacher carries further down.
        await a.Post("/Entity/AddSelect", ("ParentID", ev + ""), ("Type", "TheRated"), ("SelectID", "114"), ("SelectID", "2024"));

        var (student, me) = await NewUser();
        var form = await Show(student, $"/Entity/Index/{ev}?Type=TeacherRateScore&Page=1");
        Assert.Contains($"type=\"radio\" name=\"{items[0]}\" value=\"5\"", form);
        // The form has no comment item, only two scores, 5 and 3, so the teacher's average must
        // come out as (5 + 3) / 2 = 4.00.
        var r = await student.Post("/Entity/AddRateDB", ("ParentID", ev + ""), ("Type", "TheRated"), ("Name", "101"), ("Description", "FK"),
            ("ParentID", ev + ""), ("Type", "TheRater"), ("Name", me), ("Description", "FK"),
            ("ParentID", ev + ""), ("Type", items[0]), ("Name", "守时" + tag), ("Description", "Score"), (items[0], "5"),
            ("ParentID", ev + ""), ("Type", items[1]), ("Name", "耐心" + tag), ("Description", "Score"), (items[1], "3"));
        // A stored rating redirects back to the event's rated list.
        Assert.Contains($"/Entity/Index/{ev}?Type=TheRated", r.Location);

        InOrder(await ShowText(a, $"/Entity/Index/{ev}?Type=TheRated&Page=1"), "被评教师（1 / 2）", "张老师 4.00");
        // Both ranking pages show the two new items as headers and the row 4.00, 5.00, 3.00.
        InOrder(await ShowText(a, $"/Entity/Index/{ev}?Type=TeacherRateRank&Page=1"), "守时" + tag + " 耐心" + tag, "张老师 4.00 5.00 3.00");
        InOrder(await ShowText(a, $"/Entity/Index/{ev}?Type=TeacherRateScoreRank&Page=1"), "守时" + tag + " 耐心" + tag, "张老师 4.00 5.00 3.00");
        Assert.Contains("<option value=\"101\">张老师</option>", await Show(a, $"/Entity/SearchLeaf?ParentID={ev}&Type=TheRated"));
        r = await a.Post("/Entity/SearchLeafDB", ("ParentID", ev + ""), ("Type", "TheRated"), ("TheRated", "101"));
        // The id of the rated-teacher entity that the search result must link to.
        var rated = Site.Scalar("select id from entities where parentid = @p0 and type = 'TheRated' and name = '101'", ev);
        Assert.Contains($"/Entity/Index/{rated}?Type=TheRater", (await a.Follow(r)).Body);
    }

    // ---- AddRateDB: store, then the refusals ----

    [Fact]
    public async Task AddRateDBStoresOneRatingAndRefusesTheSecond()
    {
        var (site, me) = await NewUser();
        // User me rates teacher 2001 on the open event with score 4.
        var r = await site.Post("/Entity/AddRateDB", Rating(2200, "2001", me, "2211", "2213", "4"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        Assert.Contains("/Entity/Index/2200?Type=TheRated&Page=1", r.Location);
        Assert.Contains("赵老师", Site.Text((await site.Follow(r)).Body));
        // The rater row lands under the rated entity 2220, once.
        Assert.Equal(1L, Raters(2220, me));
        // The score is stored as the name of a child row of the rater row, typed by the item id;
        // the comment is stored in the memo of the TextArea child.
        Assert.Equal("4", Site.Scalar("select s.name from entities s join entities r on s.parentid = r.id where r.parentid = 2220 and r.name = @p0 and s.type = '2211'", me));
        Assert.Equal("很有耐心的老师", Site.Scalar("select s.memo from entities s join entities r on s.parentid = r.id where r.parentid = 2220 and r.name = @p0 and s.description = 'TextArea'", me));

        // A second rating of the same teacher by the same user is refused, and no second rater row
        // appears.
        Assert.Contains("您已经为该被评人提交过评价了", await Refusal(site, Rating(2200, "2001", me, "2211", "2213", "5")));
        Assert.Equal(1L, Raters(2220, me));
        // the rater is the one logged on, whatever the form names
        Assert.Contains("您已经为该被评人提交过评价了", await Refusal(site, Rating(2200, "2001", "101", "2211", "2213", "5")));
        // Nothing is stored under the name the form gave.
        Assert.Equal(0L, Raters(2220, "101"));
    }

    [Fact]
    public async Task AddRateDBRefusesPastDeadlineEmptyFieldAndUnchosenItem()
    {
        var site = await Site.LogOn("teacher1", "pass123");
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        // Event 2100 is closed, so even a complete form is refused with the deadline message and
        // leaves no row.
        Assert.Contains("已经超出了截止日期", await Refusal(site, Rating(2100, "2001", "101", "2111", "2117", "4")));
        Assert.Equal(0L, Raters(2121, "101"));
        // An empty rated-teacher field gets the incomplete-form message.
        Assert.Contains("没有填写完整", await Refusal(site, Rating(2200, "", "101", "2211", "2213", "4")));
        // A missing score gets the every-item message.
        Assert.Contains("请完整选择/填写每个评分项", await Refusal(site, Rating(2200, "2001", "101", "2211", "2213", null)));
        // None of the refused posts on the open event stored a row for rater 101.
        Assert.Equal(0L, Raters(2220, "101"));
    }

    // ---- masking and filters ----

    [Fact]
    public async Task NonManagerSeesOnlyOwnRankAndMaskedNames()
    {
        var site = await Site.LogOn("teacher1", "pass123");
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        var rank = await ShowText(site, Rank);
        // A non-manager's ranking keeps only their own row, with its rank in parentheses; the
        // other teachers' names are absent.
        InOrder(rank, "排名（2）", "张老师 4.67");
        Assert.DoesNotContain("钱老师", rank);
        Assert.DoesNotContain("赵老师", rank);
        var score = await ShowText(site, "/Entity/GroupByScore?ParentID=2100&Type=TeacherRateScoreRank&Page=1");
        // On the score ranking the three other teachers show as "***" while the user's own row
        // keeps its name.
        Assert.Equal(3, Count(score, "***"));
        Assert.Contains("张老师 4.67", score);
        // Another teacher's rater list hides the individual scores but still shows that teacher's
        // total average.
        var other = await ShowText(site, "/Entity/Index/2122?Type=TheRater&Page=1");
        Assert.DoesNotContain("[ 5 ]", other);
        Assert.Contains("[ 总平均分：4.83 ]", other);
        var own = await ShowText(site, "/Entity/Index/2120?Type=TheRater&Page=1");
        // The user's own rater list masks two entries.
        Assert.Equal(2, Count(own, "***"));
    }

    [Fact]
    public async Task GroupAndGradeManagerSeeTheirTeachers()
    {
        var site = await Site.LogOn("ratemgr", "pass123");
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        var rank = await ShowText(site, Rank);
        // ratemgr sees ranked rows for three teachers, each with its rank, and not the top-ranked
        // teacher.
        InOrder(rank, "排名（2）", "张老师 4.67", "排名（3）", "赵老师 3.67", "排名（4）", "孙老师 2.67");
        Assert.DoesNotContain("钱老师", rank);
    }

    [Fact]
    public async Task GroupAndItemFiltersNarrowTheRanking()
    {
        var site = await Site.LogOn("affair1", "pass123");
        await Show(site, "/Entity/Index/8?Type=All&Page=1");
        var group = await ShowText(site, Rank + "&SelectID=113");
        // The group filter keeps two teachers and adds group figures: the group average is (28/6 +
        // 22/6) / 2 = 4.17. The school-wide maximum stays 4.83.
        InOrder(group, "语文组", "张老师 4.67", "赵老师 3.67", "最高平均分 4.67", "本组平均分 4.17", "最低平均分 3.67", "全校最高平均分 4.83");
        Assert.DoesNotContain("钱老师", group);
        var item = await ShowText(site, Rank + "&SelectItemID=2111");
        // With one item chosen, each teacher's average equals that item's figure. The school
        // average becomes (5 + 4.5 + 3.5 + 2) / 4 = 3.75.
        InOrder(item, "教学态度", "钱老师 5.00 5.00", "张老师 4.50 4.50", "赵老师 3.50", "孙老师 2.00", "全校平均分 3.75");
        Assert.DoesNotContain("教学方法", item);
        var both = await ShowText(site, "/Entity/GroupByScore?ParentID=2100&Type=TeacherRateScoreRank&Page=1&SelectID=113&SelectItemID=2113");
        // Group and item together: the group average is (5.00 + 4.00) / 2 = 4.50. The school-wide
        // maximum and minimum are taken over all four teachers' figures for that item, so they are
        // 5.00 and 3.00.
        InOrder(both, "张老师 5.00 5.00", "赵老师 4.00 4.00", "本组平均分 4.50", "全校最高平均分 5.00", "全校最低平均分 3.00");
    }
}
