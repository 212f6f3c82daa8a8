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
public sealed class Site : IDisposable
{
    static readonly string Repo = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
    static readonly string[] Generated = { "bin", "mBlog.db", "Index.html", "Include", "Html", "UpFile" };

    public readonly string Root = Path.Combine(Path.GetTempPath(), "mblog-" + Guid.NewGuid().ToString("N"));
    public readonly string Url;
    readonly Process server;
    HttpClient http;
    CookieContainer cookies;

    public Site()
    {
        Copy(Path.Combine(Repo, "002_WebSite/src/mBlog.Web"), Root);
        int port = FreePort();
        Url = "http://127.0.0.1:" + port + "/";
        server = Process.Start(new ProcessStartInfo(Path.Combine(Repo, "start.sh"), port + " " + Root)
        { RedirectStandardOutput = true, RedirectStandardError = true });
        server.OutputDataReceived += (s, e) => { };
        server.ErrorDataReceived += (s, e) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        NewBrowser();
        for (int i = 0; ; i++)
        {
            try { if (Get("Rss.aspx").Contains("<rss")) break; } catch (HttpRequestException) { }
            if (i > 300 || server.HasExited) throw new Exception("the site did not start");
            Thread.Sleep(500);
        }
    }

    /// <summary>A new browser: no cookies.</summary>
    public void NewBrowser()
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = cookies = new CookieContainer(), AllowAutoRedirect = false })
        { BaseAddress = new Uri(Url), Timeout = TimeSpan.FromMinutes(2) };
    }

    /// <summary>The value of the browser's mBlog cookie, or null.</summary>
    public string Cookie() => cookies.GetCookies(new Uri(Url))["mBlog"]?.Value;

    public HttpResponseMessage Send(HttpMethod method, string path, IDictionary<string, string> form = null, string referer = null)
    {
        var request = new HttpRequestMessage(method, path);
        if (referer != null) request.Headers.Referrer = new Uri(new Uri(Url), referer);
        if (form != null) request.Content = new FormUrlEncodedContent(form);
        return http.SendAsync(request).GetAwaiter().GetResult();
    }

    public string Get(string path) => Send(HttpMethod.Get, path).Content.ReadAsStringAsync().Result;

    public string Post(string path, IDictionary<string, string> form, string referer = null) =>
        Send(HttpMethod.Post, path, form, referer).Content.ReadAsStringAsync().Result;

    /// <summary>Posts the server form of the page back, as its submit button <paramref name="button"/> does.</summary>
    public HttpResponseMessage Postback(string path, string button, IDictionary<string, string> fields = null)
    {
        string page = Get(path);
        var form = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(page, "<input type=\"hidden\" name=\"(__\\w+)\" id=\"\\w+\" value=\"([^\"]*)\""))
            form[m.Groups[1].Value] = WebUtility.HtmlDecode(m.Groups[2].Value);
        form[button] = "x";
        foreach (var f in fields ?? new Dictionary<string, string>()) form[f.Key] = f.Value;
        return Send(HttpMethod.Post, path, form);
    }

    /// <summary>Runs SQL on the site's database and returns what sqlite3 prints.</summary>
    public string Sql(string sql)
    {
        var p = Process.Start(new ProcessStartInfo("sqlite3", "\"" + Path.Combine(Root, "App_Data/mBlog.db") + "\"")
        { RedirectStandardInput = true, RedirectStandardOutput = true });
        p.StandardInput.Write(sql);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        return output;
    }

    public void Dispose()
    {
        server.Kill(true);
        server.WaitForExit();
        Directory.Delete(Root, true);
    }

    static void Copy(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string path in Directory.GetFileSystemEntries(from))
        {
            string name = Path.GetFileName(path);
            if (Generated.Contains(name)) continue;
            if (Directory.Exists(path)) Copy(path, Path.Combine(to, name));
            else File.Copy(path, Path.Combine(to, name));
        }
    }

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
