/*
 * These tests cover installing, logging in and the admin pages that write and publish, on one
 * InstalledSite shared by the class. Each test logs in afresh as the master and then adds
 * categories, articles and tags through admin postbacks. It checks the results three ways: in the
 * database through site.Sql, in the generated files under the site root, and in the pages the site
 * serves. Rows from earlier tests remain, so each test works with the ids its own helpers return.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Install, log in, and the admin pages that write and publish: index, articles, categories, tags, rebuild.</summary>
public class PublishTests : IClassFixture<InstalledSite>
{
    /// <summary>
    /// Index comes first so the index test can skip it; every page here must be shut to anyone but
    /// a logged-in master.
    /// </summary>
    static readonly string[] AdminPages = { "Index", "AdminArticle", "AdminCategory", "AdminTags", "AdminReBulid", "AdminComment",
        "AdminMember", "AdminLink", "AdminGuestBook", "AdminTrackBack", "AdminUpFile", "AdminCount" };
    readonly InstalledSite site;

    public PublishTests(InstalledSite site)
    {
        this.site = site;
        site.LoginAsMaster();
    }

    [Fact]
    public void InstallCreatesTheMasterKeepsWebConfigAndBuildsTheHomePage()
    {
        // The stored password must equal a fixed hash string, and IsMaster is stored as -1.
        Assert.Equal("e52d98c459819a11775936d8dfbb7929|-1",
            site.Sql("SELECT Password,IsMaster FROM mBlog_Member WHERE MemberName='" + InstalledSite.Master + "';"));
        // The install must leave web.config exactly as it was before the install.
        Assert.Equal(site.WebConfigBefore, File.ReadAllText(Path.Combine(site.Root, "web.config")));
        Assert.Contains("暂无日志！", site.HomeAfterInstall);

        // once installed, another visitor can neither add a master nor save web.config with a step 3 page
        site.NewBrowser();
        // A fresh visitor with no cookie gets past step 1 and then tries to add a second master.
        string page = Site.Text(site.Postback("Install.aspx", "button1"));
        Assert.Contains("博客已经安装！", Site.Text(site.Postback("Install.aspx", "button2", Site.Form("membername", "second", "password", "pw"), page)));
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_Member WHERE MemberName='second';"));
        string config = site.WebConfigBefore.Replace("\"mBlog\"", "\"Other\"");
        // Reposting the step 3 page saved during install, with an altered config, must also be
        // refused and leave the file untouched.
        Assert.Contains("博客已经安装！", Site.Text(site.Postback("Install.aspx", "button3", Site.Form("webconfig", config), site.Step3Page)));
        Assert.Equal(site.WebConfigBefore, File.ReadAllText(Path.Combine(site.Root, "web.config")));
    }

    [Fact]
    public void LoginGreetsTheMasterAndRefusesWrongOrEmptyFields()
    {
        site.NewBrowser();
        Assert.Contains("昵称或密码不正确！", site.Login(InstalledSite.Master, "wrong1"));
        // A failed login must set no cookie.
        Assert.Null(site.Cookie());
        Assert.Contains("昵称或密码不能为空！", site.Login(InstalledSite.Master, ""));
        // The member name is matched regardless of case.
        Assert.Contains("欢迎您登录！", site.Login(InstalledSite.Master.ToUpper(), InstalledSite.Password));
        Assert.Contains("IsMaster=True", site.Cookie());
    }

    [Fact]
    public void AdminPagesSendAnyoneButTheMasterToLogin()
    {
        // The second browser carries a hand-made cookie that claims to be the master, with no real
        // login behind it; both browsers must be sent to login.
        foreach (string cookie in new[] { null, "MemberId=1&MemberName=boss&IsMaster=True" })
        {
            site.NewBrowser();
            if (cookie != null) site.SetCookie(cookie);
            foreach (string page in AdminPages)
            {
                var answer = site.Send(HttpMethod.Get, "Admin/" + page + ".aspx");
                Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
                // The redirect goes to the site-root path /Login.aspx.
                Assert.Equal("/Login.aspx", answer.Headers.Location.OriginalString);
            }
        }
    }

    [Fact]
    public void AdminIndexNamesTheMasterAndLinksEveryAdminPage()
    {
        string index = site.Get("Admin/");
        Assert.Contains(">" + InstalledSite.Master + "</span>", index);
        // The index itself is skipped; it must link every other admin page.
        foreach (string page in AdminPages.Skip(1)) Assert.Contains("href=\"" + page + ".aspx\"", index);
    }

    [Fact]
    public void CategoriesAreAddedEditedInSortOrderAndDeletedWithTheirArticles()
    {
        string z = site.AddCategory("Zeta", 90), y = site.AddCategory("Ypsilon", 91);
        // A non-numeric sort value is refused.
        Assert.Contains("排序只为数字！", Site.Text(site.Postback("Admin/AdminCategory.aspx", null, Site.Form("categoryname", "Bad", "sort", "x"))));

        string edit = "Admin/AdminCategory.aspx?action=edit&id=" + z;
        site.Postback(edit, null, Site.Form("categoryname", "Zeta \"2\"", "sort", "92"));
        // Quotes in the name must come back escaped inside the value attribute.
        Assert.Contains("value=\"Zeta &quot;2&quot;\"", site.Get(edit));
        site.Postback(edit, null, Site.Form("categoryname", "Zeta2", "sort", "92"));
        string list = site.Get("Admin/AdminCategory.aspx");
        // After the edit, Zeta2 has sort 92 and Ypsilon has 91, so Ypsilon listed first shows the
        // list is ordered by sort ascending.
        Assert.True(list.IndexOf(">Ypsilon<") < list.IndexOf(">Zeta2<") && list.IndexOf(">Ypsilon<") > 0, list);

        string article = site.AddArticle("In Zeta", z);
        string page = site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + article + ";");
        site.Postback("Admin/AdminCategory.aspx?action=del&id=" + z, "del");
        Assert.Equal("0|0", site.Sql("SELECT COUNT(*) FROM mBlog_Category WHERE CategoryId=" + z + ";SELECT COUNT(*) FROM mBlog_Article WHERE ArticleId=" + article + ";").Replace("\n", "|"));
        Assert.False(File.Exists(Path.Combine(site.Root, "Html", page)));
        Assert.Equal("1", site.Sql("SELECT COUNT(*) FROM mBlog_Category WHERE CategoryId=" + y + ";"));
    }

    [Fact]
    public void ArticlesGetTheirPagesAndTheRebuiltHomePageShowsThemPinnedFirst()
    {
        string news = site.AddCategory("News", 1), misc = site.AddCategory("Misc", 2);
        // The trackback URL points at this same site's TrackBack.aspx for article 1, so the ping
        // lands in this database.
        string pinned = site.AddArticle("Pinned one", news, "alpha beta", top: true, trackback: site.Url + "TrackBack.aspx?id=1");
        // the ping is a form post that names the new article's page, answered before the admin goes on
        Assert.Equal("mBlog|" + (site.Url + "Html/" + site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + pinned + ";")).ToLower(),
            site.Sql("SELECT BlogName,Url FROM mBlog_TrackBack WHERE Title='Pinned one';"));
        // Moves the pinned article into an earlier month, which the archive list must then show
        // with a count of 1.
        site.Sql("UPDATE mBlog_Article SET PostTime='2026-01-15 10:00:00' WHERE ArticleId=" + pinned + ";");
        site.AddArticle("Plain two", news, "beta gamma");
        site.AddArticle("Plain three", misc);
        // The paging link must keep the title filter, HTML-escaped.
        Assert.Contains("?page=1&amp;title=&quot;x&quot;\">", site.Get("Admin/AdminArticle.aspx?page=2&title=%22x%22"));

        string page = site.ArticlePage(pinned);
        Assert.Contains("<h3>[置顶] Pinned one</h3>", page);
        Assert.Contains("<p>Pinned one content</p>", page);
        Assert.Contains(">News</a>", page);
        Assert.Contains("<a href=\"Category.aspx?tag=alpha\"", page);
        Assert.Contains("/TrackBack.aspx?id=" + pinned, page);

        // The home page is rebuilt on request, so it must be rebuilt here before it can show the
        // new articles.
        Assert.Contains("重建首页文件成功！", site.RebuildIndex());
        string home = site.Get("");
        int first = home.IndexOf(">[置顶] Pinned one</a></h3>"), last = home.IndexOf(">Plain three</a></h3>");
        Assert.True(first > 0 && last > first, home);
        // Today's calendar link writes the day without zero padding.
        Assert.Contains("<li class=\"today\"><a href=\"/Category.aspx?date=" + DateTime.Today.ToString("yyyy-MM-") + DateTime.Today.Day + "\">", home);
        Assert.Contains(">News</a> (2)", home);
        Assert.Contains("title=\"Plain two ", home);
        Assert.Contains(">2026年01月</a> (1)", home);
        Assert.Contains("var allarticleId = \"", home);
        Assert.Contains("color: #990000;\">1</span>", home);
    }

    [Fact]
    public void EditingAnArticleRewritesItsPageAndMovesItsTagCounts()
    {
        string one = site.AddCategory("Edit one", 3), two = site.AddCategory("Edit two", 4);
        string id = site.AddArticle("Before edit", one, "keep drop");
        string oldPath = Path.Combine(site.Root, "Html", site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + id + ";"));

        string edit = "Admin/AdminArticle.aspx?action=edit&id=" + id;
        string form = site.Get(edit);
        // Tags entered space-separated come back comma-joined in the edit form.
        Assert.Contains("value=\"keep,drop\"", form);
        site.Postback(edit, "post", Site.Form("articletitle", "After edit", "categoryid", two, "posttime", "2026-02-03 04:05:06",
            "tags", "keep add", "trackback", "", "articlecontent", "edited"), form);

        // The edit writes the page anew and deletes the old file.
        Assert.False(File.Exists(oldPath));
        string page = site.ArticlePage(id);
        Assert.Contains("<h3>After edit</h3>", page);
        Assert.Contains(">Edit two</a>", page);
        Assert.Contains("tag=add", page);
        // ORDER BY TagName='drop' puts drop last, since false sorts before true; the rest sort by
        // name descending, giving keep then add.
        Assert.Equal("keep|1\nadd|1\ndrop|0", site.Sql("SELECT TagName,ArticleCount FROM mBlog_Tag WHERE TagName IN ('keep','add','drop') ORDER BY TagName='drop',TagName DESC;"));
    }

    [Fact]
    public void DeletingAnArticleRemovesItsPagesAndLowersTheCounts()
    {
        string cat = site.AddCategory("Doomed", 5);
        string id = site.AddArticle("To delete", cat, "gone");
        string path = Path.Combine(site.Root, "Html", site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + id + ";"));
        // Each article gets both its page and a page_excerpt file.
        Assert.True(File.Exists(path) && File.Exists(path + "_excerpt"));
        int articles = int.Parse(site.Sql("SELECT ArticleCount FROM mBlog_Count;"));

        // A GET on the delete link only asks for confirmation; the postback below is what deletes.
        Assert.Contains("确定要删除", site.Get("Admin/AdminArticle.aspx?action=del&id=" + id));
        site.Postback("Admin/AdminArticle.aspx?action=del&id=" + id, "del");
        Assert.False(File.Exists(path) || File.Exists(path + "_excerpt"));
        Assert.Equal((articles - 1).ToString(), site.Sql("SELECT ArticleCount FROM mBlog_Count;"));
        Assert.Equal("0|0", site.Sql("SELECT ArticleCount FROM mBlog_Category WHERE CategoryId=" + cat + ";SELECT ArticleCount FROM mBlog_Tag WHERE TagName='gone';").Replace("\n", "|"));
    }

    [Fact]
    public void TagsAreListedAddedRenamedAndDeleted()
    {
        site.Postback("Admin/AdminTags.aspx", null, Site.Form("tagname", "fresh"));
        string id = site.Sql("SELECT TagId FROM mBlog_Tag WHERE TagName='fresh';");
        Assert.Matches("<li class=\"tagname\">fresh</li>\\s*<li class=\"articlecount\">0</li>", site.Get("Admin/AdminTags.aspx"));

        string edit = "Admin/AdminTags.aspx?action=edit&id=" + id;
        Assert.Contains("value=\"fresh\"", site.Get(edit));
        site.Postback(edit, null, Site.Form("tagname", "renamed"));
        Assert.Contains(">renamed</li>", site.Get("Admin/AdminTags.aspx"));

        // The delete uses the id captured before the rename, so the renamed tag keeps its id.
        site.Postback("Admin/AdminTags.aspx?action=del&id=" + id, "del");
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_Tag WHERE TagId=" + id + ";"));
    }

    [Fact]
    public void RebuildWritesEveryArticlePageAndTheHomePageAgain()
    {
        string id = site.AddArticle("Rebuilt", site.AddCategory("Rebuild", 6));
        string path = Path.Combine(site.Root, "Html", site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + id + ";"));
        // Both files are deleted by hand, so only a rebuild can bring them back.
        File.Delete(path);
        File.Delete(Path.Combine(site.Root, "Index.html"));

        Assert.Contains("重建日志文件成功！", Site.Text(site.Postback("Admin/AdminReBulid.aspx", "bulidarticle")));
        Assert.True(File.Exists(path));
        Assert.Contains("重建首页文件成功！", site.RebuildIndex());
        Assert.Contains(">Rebuilt</a>", site.Get(""));
    }
}
