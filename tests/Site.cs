/*
 * Starts the site for tests and acts as a browser against it. The constructor copies the web root
 * to a fresh temp folder without generated items and starts start.sh on a free port. It then waits
 * until Rss.aspx answers, and fails fast if the server exits or 300 polls pass. Requests go
 * through one HttpClient whose cookie container NewBrowser replaces; redirects are not followed,
 * so tests can assert them. Postback rebuilds the ASP.NET hidden fields from a page, and Sql talks
 * to the site's SQLite file through the sqlite3 command line. Dispose kills the server and deletes
 * the copied root.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The site started with the README's command (start.sh) on a free port, in a fresh copy of the
/// web root with its own database; a browser-like client (cookies kept, Referer sent) talks to it.
/// </summary>
public class Site : IDisposable
{
    /// <summary>
    /// Climbs four levels from the test binaries' folder to the repository root that holds
    /// mBlog.Web and start.sh.
    /// </summary>
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    /// <summary>
    /// These are paths relative to the web root that are left out of the copy, so each site starts
    /// without build output, database, generated pages or uploads.
    /// </summary>
    static readonly string[] Generated = { "bin", "App_Data/mBlog.db", "Index.html", "Include", "Html", "UpFile" };

    /// <summary>
    /// A GUID makes every fixture's root folder unique.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "mblog-" + Guid.NewGuid().ToString("N"));
    public readonly string Url;
    readonly Process server;
    HttpClient http;
    CookieContainer cookies;

    public Site()
    {
        Copy(Path.Combine(Repo, "mBlog.Web"), Root, Root);
        int port = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        server = Process.Start(new ProcessStartInfo(Path.Combine(Repo, "start.sh"), port + " " + Root)
        { RedirectStandardOutput = true, RedirectStandardError = true });
        // The handlers drain the redirected output so a full pipe cannot stall the server.
        server.OutputDataReceived += (s, e) => { };
        server.ErrorDataReceived += (s, e) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        NewBrowser();
        for (int i = 0; ; i++)
        {
            // HttpRequestException is expected while nothing is listening yet; polling every 500
            // ms for up to about 300 tries allows roughly two and a half minutes.
            try { if (Get("Rss.aspx").Contains("<rss")) break; } catch (HttpRequestException) { }
            if (i > 300 || server.HasExited)
            {
                Dispose();
                throw new Exception("the site did not start");
            }
            Thread.Sleep(500);
        }
    }

    /// <summary>A new browser: no cookies.</summary>
    public void NewBrowser()
    {
        // Turning off auto-redirect lets tests check Redirect status and Location; the new cookie
        // container drops any login.
        http = new HttpClient(new HttpClientHandler { CookieContainer = cookies = new CookieContainer(), AllowAutoRedirect = false })
        { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
    }

    /// <summary>The value of the browser's mBlog cookie, or null.</summary>
    public string Cookie() => cookies.GetCookies(new Uri(Url))["mBlog"]?.Value;

    /// <summary>Gives the browser an mBlog cookie of its own making.</summary>
    public void SetCookie(string value) => cookies.SetCookies(new Uri(Url), "mBlog=" + value);

    public HttpResponseMessage Send(HttpMethod method, string path, IDictionary<string, string> form = null, string referer = null) =>
        Send(method, path, form == null ? null : new FormUrlEncodedContent(form), referer);

    public HttpResponseMessage Send(HttpMethod method, string path, HttpContent content, string referer = null)
    {
        var request = new HttpRequestMessage(method, path) { Content = content };
        // The referer is resolved against the site URL, so a relative path like "Html/x" becomes
        // absolute.
        if (referer != null) request.Headers.Referrer = new Uri(new Uri(Url), referer);
        return http.SendAsync(request).GetAwaiter().GetResult();
    }

    public string Get(string path) => Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;

    public string Post(string path, IDictionary<string, string> form, string referer = null) =>
        Send(HttpMethod.Post, path, form, referer).Content.ReadAsStringAsync().Result;

    /// <summary>Posts the server form of <paramref name="page"/> (or of the page as now fetched) back,
    /// as its submit button <paramref name="button"/> (or a plain submit, when null) does.</summary>
    public HttpResponseMessage Postback(string path, string button, IDictionary<string, string> fields = null, string page = null)
    {
        // A page passed in lets a test post back the form it fetched earlier, with that page's
        // view state; otherwise the page is fetched now. Fields override the hidden values, and
        // the button gets the value "x".
        var form = Hidden(page ?? Get(path));
        if (button != null) form[button] = "x";
        foreach (var f in fields ?? new Dictionary<string, string>()) form[f.Key] = f.Value;
        return Send(HttpMethod.Post, path, form);
    }

    /// <summary>The hidden fields (__VIEWSTATE, __EVENTVALIDATION, ...) of a server form.</summary>
    public static Dictionary<string, string> Hidden(string page) =>
        Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\"")
            .ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));

    /// <summary>
    /// Takes name/value pairs; an odd count throws on the last name, and a repeated name keeps its
    /// later value.
    /// </summary>
    public static Dictionary<string, string> Form(params string[] namesAndValues)
    {
        var form = new Dictionary<string, string>();
        for (int i = 0; i < namesAndValues.Length; i += 2) form[namesAndValues[i]] = namesAndValues[i + 1];
        return form;
    }

    /// <summary>A copy of <paramref name="defaults"/> with the fields named here set anew.</summary>
    public static Dictionary<string, string> Form(Dictionary<string, string> defaults, params string[] namesAndValues)
    {
        var form = new Dictionary<string, string>(defaults);
        foreach (var f in Form(namesAndValues)) form[f.Key] = f.Value;
        return form;
    }

    public static string Text(HttpResponseMessage response) => response.Content.ReadAsStringAsync().Result;

    public string Login(string name, string password) =>
        Post("Login.aspx?action=checklogin", Form("membername", name, "password", password), "Login.aspx");

    /// <summary>Runs SQL on the site's database and returns what sqlite3 prints.</summary>
    public string Sql(string sql)
    {
        // The .timeout setting lets sqlite3 wait up to 10 seconds on a database the site holds
        // locked. Its default output prints one row per line with columns joined by '|', which the
        // tests compare against.
        var p = Process.Start(new ProcessStartInfo("sqlite3", "-cmd \".timeout 10000\" \"" + Path.Combine(Root, "App_Data/mBlog.db") + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true });
        p.StandardInput.Write(sql);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }

    public void Dispose()
    {
        // Kill(true) also ends the processes start.sh launched, before the root they use is
        // deleted.
        server.Kill(true);
        server.WaitForExit();
        Directory.Delete(Root, true);
    }

    static void Copy(string from, string to, string root)
    {
        Directory.CreateDirectory(to);
        foreach (string path in Directory.GetFileSystemEntries(from))
        {
            string target = Path.Combine(to, Path.GetFileName(path));
            // Matching the path relative to the first root lets nested entries such as
            // App_Data/mBlog.db be skipped.
            if (Generated.Contains(Path.GetRelativePath(root, target))) continue;
            if (Directory.Exists(path)) Copy(path, target, root);
            else File.Copy(path, target);
        }
    }

    /// <summary>
    /// Takes a port the OS hands out and returns it only if port + 1 can also be bound; otherwise
    /// it tries again.
    /// </summary>
    static int FreePort()
    {
        while (true)
        {
            var a = new TcpListener(IPAddress.Loopback, 0);
            a.Start();
            int port = ((IPEndPoint)a.LocalEndpoint).Port;
            a.Stop();
            try { var b = new TcpListener(IPAddress.Loopback, port + 1); b.Start(); b.Stop(); return port; }
            catch (SocketException) { }
        }
    }
}
