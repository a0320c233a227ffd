/*
 * Drives the account pages over HTTP through Site and checks both the returned pages and the
 * database, via Site.Scalar. It covers registration, log-on and log-off, password change, quick
 * registration and the public Home pages. Each Site carries its own session, so one instance can
 * register, post and log off in sequence. Typed log-on names omit the 1234 suffix that registered
 * names carry.
 */
using System.Net;

namespace PridaVik.Tests;

public class AccountTests
{
    /// <summary>
    /// Builds an 11-character name, u plus the first 10 hex digits of a hyphen-free GUID, so each
    /// registration uses a name no earlier run has stored.
    /// </summary>
    static string NewName() => "u" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public async Task RegisterThenLogOnReachesTheSchoolPage()
    {
        var name = NewName();
        var site = new Site();
        var r = await site.Post("/Account/Register", ("UserName", name + "1234"), ("Email", name + "@example.org"),
            ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        // The membership row's email column is read back as a number and used as an entities id;
        // the next two checks require that entity to be a User with exactly one Account child.
        var id = Convert.ToInt32(Site.Scalar("select email from aspnet_membership m join aspnet_users u on u.userid = m.userid where u.username = @p0", name + "1234"));
        Assert.Equal("User", Site.Scalar("select type from entities where id = @p0", id));
        Assert.Equal(1L, Site.Scalar("select count(*) from entities where parentid = @p0 and type = 'Account'", id));

        // Logs on with the bare name, without 1234, because log-on appends that suffix to what is
        // typed.
        var again = await Site.LogOn(name, "secret1");
        var page = await again.Follow(await again.Get("/Entity/Index/8?Type=All&Page=1"));
        Assert.Equal(HttpStatusCode.OK, page.Status);
        Assert.Contains("中学部", page.Body);
    }

    [Fact]
    public async Task LogOnRedirectsToTheLandingPageAndLogOffEndsTheSession()
    {
        var site = await Site.LogOn("teacher1", "pass123");
        var page = await site.Follow(await site.Get("/Account/ChangePassword"));
        Assert.Contains("OldPassword", page.Body);
        var off = await site.Get("/Account/LogOff");
        Assert.Equal(HttpStatusCode.Redirect, off.Status);
        // After log-off, the same Site asking for ChangePassword again is sent to the log-on page.
        Assert.Contains("/Account/LogOn", (await site.Get("/Account/ChangePassword")).Location);
    }

    [Fact]
    public async Task LogOnLandsOnSectionEightWithItsMenu()
    {
        var site = new Site();
        var r = await site.Post("/Account/LogOn", ("UserName", "teacher1"), ("Password", "pass123"), ("RememberMe", "false"));
        Assert.Contains("/Entity/Index", r.Location);
        // Rewriting Index/8 as id=8 lets the check pass whether the id is in the path or the
        // query, e.g. /Entity/Index/8 and /Entity/Index?id=8 both then contain id=8.
        Assert.Contains("id=8", r.Location.Replace("Index/8", "id=8"));
        var page = await site.Follow(r);
        Assert.Equal(HttpStatusCode.OK, page.Status);
        Assert.Contains("年级", Site.Text(page.Body));
    }

    [Fact]
    public async Task WrongPasswordAndUnsuffixedNameAreRefused()
    {
        var site = new Site();
        var wrong = await site.Post("/Account/LogOn", ("UserName", "teacher1"), ("Password", "nope"), ("RememberMe", "false"));
        // A refused log-on re-renders the form with 200 and the error text rather than
        // redirecting.
        Assert.Equal(HttpStatusCode.OK, wrong.Status);
        Assert.Contains("用户名或者密码错误", wrong.Body);
        // the stored name is teacher11234; typing it gives teacher112341234
        var full = await site.Post("/Account/LogOn", ("UserName", "teacher11234"), ("Password", "pass123"), ("RememberMe", "false"));
        Assert.Contains("用户名或者密码错误", full.Body);
    }

    [Fact]
    public async Task SchoolAdminLogOnStopsAtTheLicenceCheck()
    {
        var site = new Site();
        var r = await site.Follow(await site.Post("/Account/LogOn", ("UserName", "schooladmin"), ("Password", "admin123"), ("RememberMe", "false")));
        Assert.Contains("系统无法访问", r.Body);
    }

    [Fact]
    public async Task ChangePasswordNeedsTheOldOne()
    {
        var name = NewName();
        var site = new Site();
        await site.Post("/Account/Register", ("UserName", name + "1234"), ("Email", name + "@example.org"), ("Password", "first1"), ("ConfirmPassword", "first1"));
        // No log-on precedes this post, so it relies on the registration having signed this Site
        // in.
        var wrong = await site.Post("/Account/ChangePassword", ("OldPassword", "bad"), ("NewPassword", "second2"), ("ConfirmNewPassword", "second2"));
        Assert.Contains("旧密码或新密码输入不正确", wrong.Body);
        var ok = await site.Post("/Account/ChangePassword", ("OldPassword", "first1"), ("NewPassword", "second2"), ("ConfirmNewPassword", "second2"));
        Assert.Contains("ChangePasswordSuccess", ok.Location);
        // Logging on with the new password is the last step; its result is not inspected here.
        await Site.LogOn(name, "second2");
    }

    [Fact]
    public async Task QuickRegisterByALoggedOnUserAnswersSuccessThenFailedForTheSameName()
    {
        var name = NewName();
        var site = await Site.LogOn("affair1", "pass123");
        var first = await site.Post("/Account/QuickRegister", ("UserName", name), ("Email", name + "@example.org"), ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        Assert.Equal("Success", first.Body);
        var second = await site.Post("/Account/QuickRegister", ("UserName", name), ("Email", name + "@example.org"), ("Password", "secret1"), ("ConfirmPassword", "secret1"));
        Assert.Equal("Failed", second.Body);
    }

    [Fact]
    public async Task VisitorIsSentToLogOnFromRecordsFromEightUp()
    {
        var site = new Site();
        var form = await site.Follow(await site.Get("/Entity/Index/8?Type=All&Page=1"));
        Assert.Contains("<form action=\"/Account/LogOn\"", form.Body);
        var school = await site.Follow(await site.Post("/Account/LogOn", ("UserName", "teacher1"), ("Password", "pass123"), ("RememberMe", "false")));
        Assert.Contains("中学部", school.Body);
        var help = await site.Follow(await site.Get("/Home/Help"));
        Assert.Equal(HttpStatusCode.OK, help.Status);
    }

    [Theory]
    [InlineData("/Home/Index")]
    [InlineData("/Home/About")]
    [InlineData("/Home/AlarmClock")]
    [InlineData("/Home/BrowserInfo")]
    [InlineData("/Home/Info")]
    [InlineData("/Home/Intro")]
    [InlineData("/Home/Contact")]
    public async Task HomePagesOpen(string url)
    {
        // The response is not followed, so a redirect from any of these pages fails the 200 check.
        var page = await new Site().Get(url);
        Assert.Equal(HttpStatusCode.OK, page.Status);
    }

    [Fact]
    public async Task ProductRegShowsThisMachinesNumber()
    {
        string board = File.Exists("/sys/class/dmi/id/board_serial") ? File.ReadAllText("/sys/class/dmi/id/board_serial").Trim() : "";
        // Reads only the first processor block of /proc/cpuinfo and keeps lines that split into
        // exactly one key and one value; GroupBy keeps the first value of a repeated key.
        var cpu = File.ReadAllText("/proc/cpuinfo").Split("\n\n")[0].Split('\n').Select(l => l.Split(':'))
            .Where(f => f.Length == 2).GroupBy(f => f[0].Trim()).ToDictionary(g => g.Key, g => g.First()[1].Trim());
        // x86 blocks carry cpu family, model and stepping; otherwise the ARM implementer, part and
        // revision keys are used, and keys missing from the block are skipped.
        string[] keys = cpu.ContainsKey("cpu family") ? new[] { "cpu family", "model", "stepping" } : new[] { "CPU implementer", "CPU part", "CPU revision" };
        // Each value is parsed as hex when it starts with 0x, else as decimal, then written as at
        // least two upper-case hex digits: family 6, model 158, stepping 10 give 069E0A.
        string id = string.Concat(keys.Where(cpu.ContainsKey).Select(k => Convert.ToInt64(cpu[k], cpu[k].StartsWith("0x") ? 16 : 10).ToString("X2")));
        var page = await new Site().Get("/Home/ProductReg");
        Assert.Equal(HttpStatusCode.OK, page.Status);
        // The page must show the board serial, or nothing when that file is absent, directly
        // followed by the CPU string.
        Assert.Contains(board + id, page.Body);
    }
}
