using System.Net;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>A started site installed as a new user does: the five steps of Install.aspx.</summary>
public class InstalledSite : Site
{
    public const string Master = "boss", Password = "secret1";
    public readonly string WebConfigBefore, HomeAfterInstall, Step3Page;

    public InstalledSite()
    {
        try
        {
            WebConfigBefore = File.ReadAllText(Path.Combine(Root, "web.config"));
            string page = Get("Install.aspx");
            Assert.Contains("第一步", page);
            page = Step(page, "button1", null, "第二步");
            page = Step3Page = Step(page, "button2", Form("membername", Master, "password", Password), "第三步");
            // posted as a browser posts a textarea: CRLF line ends
            string config = WebUtility.HtmlDecode(Regex.Match(page, "<textarea[^>]*>\n?(.*?)</textarea>", RegexOptions.Singleline).Groups[1].Value);
            // Line ends are first made LF and then CRLF, so CRLF already present is not doubled:
            // "a\r\nb" gives "a\r\nb", not "a\r\r\nb".
            page = Step(page, "button3", Form("webconfig", config.Replace("\r\n", "\n").Replace("\n", "\r\n")), "第四步");
            // saving web.config restarts the application; Mono's runtime can fail on a request that comes in
            // while the old one unloads, so go on after a pause, as a user who reads the page does
            Thread.Sleep(5000);
            Step(page, "button4", null, "安装完成");
            HomeAfterInstall = Get("");
        }
        catch
        {
            // A constructor that throws leaves no object for xUnit to dispose, so the server is
            // killed and the copy deleted here.
            Dispose();
            throw;
        }
    }

    string Step(string page, string button, Dictionary<string, string> fields, string next)
    {
        // Up to 41 posts with 500 ms between them, about 20 seconds. An empty 41st answer fails
        // the assertion rather than looping on.
        for (int i = 0; ; i++)
        {
            string answer = Text(Postback("Install.aspx", button, fields, page));
            // Mono answers nothing while the application restarts
            if (answer.Length > 0 || i == 40)
            {
                Assert.True(answer.Contains(next), answer);
                return answer;
            }
            Thread.Sleep(500);
        }
    }

    public void LoginAsMaster()
    {
        NewBrowser();
        Assert.Contains("欢迎您登录！", Login(Master, Password));
    }

    public string AddCategory(string name, int sort)
    {
        // A null button sends a plain submit.
        Postback("Admin/AdminCategory.aspx", null, Form("categoryname", name, "sort", sort.ToString()));
        // The new id is taken as the largest, so this relies on ids only growing.
        return Sql("SELECT MAX(CategoryId) FROM mBlog_Category;");
    }

    public string AddArticle(string title, string categoryId, string tags = "", bool top = false, string trackback = "")
    {
        var form = Form("articletitle", title, "categoryid", categoryId, "posttime", "", "tags", tags, "trackback", trackback,
                        "articlecontent", "<p>" + title + " content</p>");
        // A checkbox is posted only when it is checked, as a browser does.
        if (top) form["istop"] = "on";
        // Only a redirect counts as saved.
        Assert.Equal(HttpStatusCode.Redirect, Postback("Admin/AdminArticle.aspx?action=add", "post", form).StatusCode);
        return Sql("SELECT MAX(ArticleId) FROM mBlog_Article;");
    }

    public string AddArticleInNewCategory(string title, string tags = "") => AddArticle(title, AddCategory("For " + title, 10), tags);

    /// <summary>The article's page, as the site serves it from the HtmlFolder.</summary>
    public string ArticlePage(string articleId) => Get("Html/" + Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + articleId + ";"));

    public string RebuildIndex() => Text(Postback("Admin/AdminReBulid.aspx", "bulidindex"));
}
