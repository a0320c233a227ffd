using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

namespace PridaVik.Tests;

/// <summary>A browser-like session against the running site (scripts/start.sh) on 127.0.0.1:8080.</summary>
public class Site
{
    public const string Root = "http://127.0.0.1:8080";
    readonly CookieContainer cookies = new CookieContainer();
    readonly HttpClient http;

    public Site()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = cookies, AllowAutoRedirect = false }) { BaseAddress = new Uri(Root), Timeout = TimeSpan.FromMinutes(3) };
    }

    /// <summary>A session logged on through the LogOn form (the name as typed there).</summary>
    public static async Task<Site> LogOn(string user, string password)
    {
        var site = new Site();
        var r = await site.Post("/Account/LogOn", ("UserName", user), ("Password", password), ("RememberMe", "false"));
        Assert.Equal(HttpStatusCode.Redirect, r.Status);
        return site;
    }

    public record Page(HttpStatusCode Status, string Location, string Body);

    public async Task<Page> Get(string url) => await Read(await http.GetAsync(url));

    /// <summary>A page's HTML as sent, not decoded.</summary>
    public Task<string> Raw(string url) => http.GetStringAsync(url);

    public async Task<Page> Post(string url, params (string, string)[] form) =>
        await Read(await http.PostAsync(url, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2)))));

    public async Task<Page> Post(string url, HttpContent content) => await Read(await http.PostAsync(url, content));

    /// <summary>Follows redirects within the site, as a browser would, and returns the last page.</summary>
    public async Task<Page> Follow(Page page)
    {
        for (int i = 0; i < 10 && page.Status is HttpStatusCode.Redirect or HttpStatusCode.Found or HttpStatusCode.MovedPermanently; i++)
            page = await Get(page.Location);
        return page;
    }

    static async Task<Page> Read(HttpResponseMessage r) =>
        new Page(r.StatusCode, r.Headers.Location?.ToString(), WebUtility.HtmlDecode(await r.Content.ReadAsStringAsync()));

    public static string Text(string html) => Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), @"\s+", " ");

    /// <summary>A value read straight from the database.</summary>
    public static object Scalar(string sql, params object[] args)
    {
        using var conn = new NpgsqlConnection("Host=127.0.0.1;Port=5432;Database=pridavik;Username=pridavik;Password=pridavik");
        conn.Open();
        using var cmd = new NpgsqlCommand(sql, conn);
        for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("p" + i, args[i]);
        return cmd.ExecuteScalar();
    }
}
