/*
 * Drives an installed site over HTTP through the shared InstalledSite fixture and checks the
 * visitor-facing pages. It covers the Ajax endpoint's "|||"-separated answers for article counts,
 * comment lists, the login box and the calendar, along with category filtering and paging, comment
 * and guestbook posting with their validation messages, link applications, registration, search
 * and tags. Tests seed or rewrite rows with site.Sql so that times and ordering are fixed, then
 * match page text. Counters that other tests also move are read first and compared as deltas.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The visitor pages: Ajax.aspx (as the front-end script calls it), categories, comments, guestbook, links,
/// register, search and tags.</summary>
public class VisitorTests : IClassFixture<InstalledSite>
{
    /// <summary>
    /// xUnit hands every test in this class the same InstalledSite instance, so anything it keeps
    /// carries from one test to the next.
    /// </summary>
    readonly InstalledSite site;

    public VisitorTests(InstalledSite site)
    {
        this.site = site;
        // xUnit builds a fresh class instance per test, so every test starts logged in as the
        // master; tests that need a guest call NewBrowser first.
        site.LoginAsMaster();
    }

    /// <summary>
    /// The id is pasted into the SQL unquoted, so it must be a numeric id string.
    /// </summary>
    string ArticlePath(string id) => "Html/" + site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + id + ";");

    HttpResponseMessage Comment(string id, params string[] fields)
    {
        var form = Site.Form(Site.Form("membername", "", "password", "", "url", "", "email", "", "qq", "", "commentcontent", "a comment"), fields);
        return site.Send(HttpMethod.Post, "Post.aspx?action=comment&id=" + id, form, ArticlePath(id));
    }

    [Fact]
    public void ArticlePageCountsAHitAndShowsItsCommentsOldestFirst()
    {
        string id = site.AddArticleInNewCategory("Counted");
        Assert.Contains("var articleId = \"" + id + "\"", site.Get(ArticlePath(id)));
        Assert.Contains("src=\"/Script/mBlog.js\"", site.Get(ArticlePath(id)));
        // Views read 1 although the static page was fetched twice, so the hit is counted by this
        // Ajax call, before the counts are rendered.
        Assert.Equal(" | 评论：0 | 浏览：1 | 引用：0|||<li>暂无评论！</li>", site.Get("Ajax.aspx?articleid=" + id));
        // An unknown id gives an empty counts segment but still the no-comments list.
        Assert.Equal("|||<li>暂无评论！</li>", site.Get("Ajax.aspx?articleid=99999"));

        Comment(id, "membername", "early", "commentcontent", "first words");
        site.Sql("UPDATE mBlog_Comment SET PostTime='2026-01-01 00:00:00' WHERE MemberName='early';");
        Comment(id, "membername", "late", "commentcontent", "second words");
        string answer = site.Get("Ajax.aspx?articleid=" + id);
        Assert.StartsWith(" | 评论：2 | 浏览：2 | 引用：0|||", answer);
        Assert.True(answer.IndexOf("first words") > 0 && answer.IndexOf("second words") > answer.IndexOf("first words"), answer);
    }

    [Fact]
    public void ListCountsComeInTheHomePagesOrderAndCountTodaysHits()
    {
        string older = site.AddArticleInNewCategory("Listed older"), newer = site.AddArticleInNewCategory("Listed newer");
        // Backdates the older article and gives the newer one seven comments, so the two answers
        // can be told apart.
        site.Sql("UPDATE mBlog_Article SET PostTime='2020-01-01 00:00:00' WHERE ArticleId=" + older + ";UPDATE mBlog_Article SET CommentCount=7 WHERE ArticleId=" + newer + ";");
        int today = int.Parse(site.Sql("SELECT TodayHits FROM mBlog_Count;"));
        // The ids are requested older first, but the answer leads with the newer article's 7
        // comments, so segments follow the home page's newest-first order, not the query's. Both
        // views stay 0 because this call does not count per-article hits.
        Assert.Equal(" | 评论：7 | 浏览：0 | 引用：0||| | 评论：0 | 浏览：0 | 引用：0", site.Get("Ajax.aspx?allarticleid=" + older + "," + newer));
        // This one request raised the site-wide TodayHits by exactly one.
        Assert.Equal((today + 1).ToString(), site.Sql("SELECT TodayHits FROM mBlog_Count;"));
    }

    [Fact]
    public void LoginBoxTellsGuestsMembersAndTheMasterApart()
    {
        Assert.StartsWith(InstalledSite.Master + "，已登录 [<a href=\"/Admin/\">管理</a>] [<a href=\"/Login.aspx?action=logout\">退出</a>]|||" + InstalledSite.Master + "|||",
            site.Get("Ajax.aspx?action=showlogininfo"));
        site.NewBrowser();
        // A guest gets the same six segments as a member, all empty after the label (five "|||"
        // separators).
        Assert.Equal("游客，未登录|||||||||||||||", site.Get("Ajax.aspx?action=showlogininfo"));
        // Registering signs the new member in on this browser, which the next call confirms.
        site.Post("Reg.aspx?action=reg", Site.Form("membername", "boxmember", "password", "abc123", "repassword", "abc123", "url", "", "email", "b@x.example", "qq", ""));
        string member = site.Get("Ajax.aspx?action=showlogininfo");
        Assert.StartsWith("boxmember，已登录 [<a href=\"/Login.aspx?action=logout\">退出</a>]|||boxmember|||", member);
        // The email is the second-to-last segment; the last is empty for this member.
        Assert.EndsWith("|||b@x.example|||", member);
    }

    [Fact]
    public void CalendarOfAnotherMonthLinksTheDaysWithArticles()
    {
        string id = site.AddArticleInNewCategory("In March");
        // Moves the article into a fixed past month so the calendar for that month has exactly one
        // day with an article.
        site.Sql("UPDATE mBlog_Article SET PostTime='2025-03-07 12:00:00' WHERE ArticleId=" + id + ";");
        string march = site.Get("Ajax.aspx?date=2025-03-01");
        Assert.Contains("calendar('2025-03',1)", march);
        // Day links use the unpadded day number, unlike the zero-padded date in the request.
        Assert.Contains("<li><a href=\"/Category.aspx?date=2025-03-7\">7</a></li>", march);
        // The leading cells are the prior month's trailing days, marked otherday, ending at 28
        // just before day 1.
        Assert.Contains("<li class=\"otherday\">28</li>\n<li>1</li>", march);
        // A month with no articles renders no day links at all.
        Assert.DoesNotContain("Category.aspx?date=", site.Get("Ajax.aspx?date=2025-04-01"));
    }

    [Fact]
    public void CategoryPageFiltersByCategoryTagDayAndMonthAndPages()
    {
        string cat = site.AddCategory("Filtered", 11);
        var ids = Enumerable.Range(1, 11).Select(i => site.AddArticle("Filtered " + i, cat, i == 1 ? "onlyone" : "")).ToList();
        // Needs consecutive ids. ids[0..8] get days 1 to 9 of one month; the "-0" prefix only fits
        // a single digit, so no more than nine articles can be dated this way. ids[9] and ids[10]
        // get hours 10 and 11 on the first day of the next month.
        site.Sql("UPDATE mBlog_Article SET PostTime='2025-05-0' || (ArticleId - " + ids[0] + " + 1) || ' 10:00:00' WHERE ArticleId BETWEEN " + ids[0] + " AND " + ids[8] + ";" +
                 "UPDATE mBlog_Article SET PostTime='2025-06-01 1' || (ArticleId - " + ids[9] + ") || ':00:00' WHERE ArticleId IN (" + ids[9] + "," + ids[10] + ");");

        Func<string, string[]> titles = query => Regex.Matches(site.Get("Category.aspx?" + query), ">(Filtered \\d+)</a></h3>").Select(m => m.Groups[1].Value).ToArray();
        // Eleven articles at ten a page leave one for page 2.
        Assert.Equal(10, titles("id=" + cat).Length);
        // Page 2 holds the oldest article, so the list runs newest first.
        Assert.Equal(new[] { "Filtered 1" }, titles("id=" + cat + "&page=2"));
        Assert.Equal(new[] { "Filtered 1" }, titles("tag=onlyone"));
        // An unpadded year-month-day selects that single day.
        Assert.Equal(new[] { "Filtered 3" }, titles("date=2025-5-3"));
        // A year-month selects the whole month, with the later hour first.
        Assert.Equal(new[] { "Filtered 11", "Filtered 10" }, titles("date=2025-06"));
        // The script variable lists the ids in the page's order, which is the order the Ajax
        // counts call will use.
        Assert.Contains("var allarticleId = \"" + ids[10] + "," + ids[9] + "\"", site.Get("Category.aspx?date=2025-06"));
        Assert.Contains("Category.aspx?id=" + cat + "&amp;page=2\">2</a>", site.Get("Category.aspx?id=" + cat));
        // With no id, tag or date, the page shows the parameter error.
        Assert.Contains("参数错误！", site.Get("Category.aspx"));
        // a pinned older article is listed first, and the counts the script asks for in the page's order are its own
        site.Sql("UPDATE mBlog_Article SET IsTop=-1,CommentCount=5 WHERE ArticleId=" + ids[0] + ";");
        string listed = Regex.Match(site.Get("Category.aspx?id=" + cat), "allarticleId = \"([\\d,]+)\"").Groups[1].Value;
        // The pinned oldest article now leads the list ahead of the newest, and the first Ajax
        // segment carries its 5 comments, so the counts follow the listed order.
        Assert.StartsWith(ids[0] + "," + ids[10] + ": | 评论：5 | 浏览：0 | 引用：0||| | 评论：0 |",
            string.Join(",", listed.Split(',').Take(2)) + ":" + site.Get("Ajax.aspx?allarticleid=" + listed));
    }

    [Fact]
    public void CommentsArePostedByGuestsMembersAndTheMasterAndEveryCheckAnswers()
    {
        string id = site.AddArticleInNewCategory("Commented");
        site.NewBrowser();
        // The empty content and the 1001-character content both fail the 1 to 1000 limit.
        Assert.Contains("评论内容1-1000字内", Site.Text(Comment(id, "membername", "guest", "commentcontent", "")));
        Assert.Contains("评论内容1-1000字内", Site.Text(Comment(id, "membername", "guest", "commentcontent", new string('x', 1001))));
        // 21 characters is one over the 20-character nickname limit.
        Assert.Contains("昵称1-20字内！", Site.Text(Comment(id, "membername", new string('g', 21))));
        Assert.Contains("昵称只能是中文、英文、数字和下划线！", Site.Text(Comment(id, "membername", "g-uest")));
        Assert.Contains("网址格式不正确！", Site.Text(Comment(id, "membername", "guest", "url", "nowhere")));
        Assert.Contains("邮箱格式不正确！", Site.Text(Comment(id, "membername", "guest", "email", "nobody")));
        Assert.Contains("ＱＱ号码不是数字！", Site.Text(Comment(id, "membername", "guest", "qq", "12a45")));
        Assert.Contains("昵称或密码不正确！", Site.Text(Comment(id, "membername", InstalledSite.Master, "password", "wrong1")));
        Assert.Contains("昵称为注册保留字！", Site.Text(Comment(id, "membername", "admin")));
        Assert.Contains("用户已被注册！", Site.Text(Comment(id, "membername", InstalledSite.Master)));
        // None of the rejected posts stored a row.
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_Comment WHERE ArticleId=" + id + ";"));

        // Text in front of a valid URL is still rejected, so the whole value must be a URL.
        Assert.Contains("网址格式不正确！", Site.Text(Comment(id, "membername", "guest", "url", "my site http://g.example")));
        // The script tag comes back HTML-escaped, and a filtered word is replaced by asterisks of
        // the same length.
        var guest = Comment(id, "membername", "guest", "commentcontent", "<script>x</script> shit", "url", "http://g.example/?a=1&b=2", "qq", "12345");
        Assert.Equal("/" + ArticlePath(id), guest.Headers.Location.OriginalString);
        Assert.Contains("&lt;script&gt;x&lt;/script&gt; ****", site.Get("Ajax.aspx?articleid=" + id));
        // The ampersand in the guest's URL is encoded as &amp; inside the href.
        Assert.Contains("<a href=\"http://g.example/?a=1&amp;b=2\"", site.Get("Ajax.aspx?articleid=" + id));
        Assert.Contains("（游客）", site.Get("Ajax.aspx?articleid=" + id));

        // a cookie made by the visitor does not make them the member it names
        site.SetCookie("MemberId=1&MemberName=" + InstalledSite.Master + "&IsMaster=True");
        // A hand-set cookie naming the master does not count as a login: the name is still
        // reported as registered.
        Assert.Contains("用户已被注册！", Site.Text(Comment(id, "membername", InstalledSite.Master)));
        site.NewBrowser();
        // Posting with the master's password signs the browser in, giving the IsMaster cookie.
        Comment(id, "membername", InstalledSite.Master, "password", InstalledSite.Password, "commentcontent", "from the master");
        Assert.Contains("IsMaster=True", site.Cookie());
        // The nickname is left blank, so this comment is attributed to the logged-in master.
        Comment(id, "commentcontent", "as a logged-in member");
        Assert.Equal(InstalledSite.Master + "|" + InstalledSite.Master, string.Join("|", site.Sql("SELECT MemberName FROM mBlog_Comment WHERE MemberId>0 AND ArticleId=" + id + ";").Split('\n')));
        // Three comments in all: the guest's and the master's two.
        Assert.Equal("3", site.Sql("SELECT CommentCount FROM mBlog_Article WHERE ArticleId=" + id + ";"));
        Assert.Contains("as a logged-in member", site.Get("Ajax.aspx?articleid=" + id));
    }

    [Fact]
    public void GuestbookShowsTheNewestFirstTwelveAPageWithUbbCodes()
    {
        site.NewBrowser();
        // The counter is read first because other tests may have added guestbook entries.
        int count = int.Parse(site.Sql("SELECT GuestBookCount FROM mBlog_Count;"));
        var form = Site.Form("membername", "signer", "password", "", "url", "", "email", "", "qq", "", "guestbookcontent", "");
        Assert.Contains("留言内容1-1000字内", site.Post("Post.aspx?action=guestbook", form, "GuestBook.aspx"));
        for (int i = 1; i <= 13; i++)
        {
            form["guestbookcontent"] = i == 13 ? "[b]bold[/b] [url]http://u.example[/url] [quote]said[/quote]" : "entry " + i;
            Assert.Equal(HttpStatusCode.Redirect, site.Send(HttpMethod.Post, "Post.aspx?action=guestbook", form, "GuestBook.aspx").StatusCode);
            // Sets entry i's seconds to i padded to two digits with substr: 3 becomes "03" and 13
            // becomes "13". The newest-first order is then fixed regardless of how fast the posts
            // were made.
            site.Sql("UPDATE mBlog_GuestBook SET PostTime='2030-01-01 00:00:' || substr('0' || " + i + ", -2) WHERE GuestBookId=(SELECT MAX(GuestBookId) FROM mBlog_GuestBook);");
        }
        Assert.Equal((count + 13).ToString(), site.Sql("SELECT GuestBookCount FROM mBlog_Count;"));
        string first = site.Get("GuestBook.aspx");
        Assert.Contains("<b>bold</b> <a href=\"http://u.example\" target=_blank>http://u.example</a> <div class=quote>said</div>", first);
        // Page 1 holds entries 13 down to 2, twelve in all, with the UBB entry first. Matching
        // "entry 1<" keeps entries 10 to 12 from matching.
        Assert.True(first.IndexOf("<b>bold</b>") < first.IndexOf("entry 12") && first.IndexOf("entry 2<") > 0, first);
        Assert.DoesNotContain("entry 1<", first);
        Assert.Contains("entry 1<", site.Get("GuestBook.aspx?page=2"));
    }

    [Fact]
    public void LinksAreAppliedForWithEveryFieldCheckedAndShown()
    {
        var link = Site.Form("webname", "Friend", "url", "http://friend.example", "logo", "http://friend.example/l.gif", "webinfo", "info", "master", "owner");
        // Overlays the given fields on a valid application, so each case breaks one field.
        Func<string[], string> apply = fields => site.Post("Link.aspx?action=post", Site.Form(link, fields), "Link.aspx");
        Assert.Contains("网站1-20字内！", apply(new[] { "webname", "" }));
        Assert.Contains("网址1-255字内！", apply(new[] { "url", "" }));
        Assert.Contains("网址格式不正确！", apply(new[] { "url", "friend" }));
        Assert.Contains("图标255字内！", apply(new[] { "logo", "http://friend.example/" + new string('l', 240) }));
        Assert.Contains("图标格式不正确！", apply(new[] { "logo", "logo" }));
        Assert.Contains("介绍50字内！", apply(new[] { "webinfo", new string('i', 51) }));
        Assert.Contains("站长20字内！", apply(new[] { "master", new string('o', 21) }));
        Assert.Contains("申请成功！", apply(new string[0]));
        Assert.Contains("src=\"http://friend.example/l.gif\"", site.Get("Link.aspx"));
        // A text-only link (IsLogo 0) inserted directly still renders as a plain anchor.
        site.Sql("INSERT INTO mBlog_Link(WebName,Url,IsLogo) VALUES('Text only','http://text.example',0);");
        Assert.Contains("<a href=\"http://text.example\"", site.Get("Link.aspx"));
    }

    [Fact]
    public void RegisterChecksEveryFieldSignsTheMemberInAndLogoutEndsIt()
    {
        site.NewBrowser();
        var member = Site.Form("membername", "newbie", "password", "abc123", "repassword", "abc123", "url", "", "email", "", "qq", "");
        Func<string[], string> reg = fields => site.Post("Reg.aspx?action=reg", Site.Form(member, fields), "Reg.aspx");
        Assert.Contains("昵称或密码不能为空！", reg(new[] { "password", "" }));
        Assert.Contains("密码重复不相同！", reg(new[] { "repassword", "abc124" }));
        Assert.Contains("昵称只能是中文、英文、数字和下划线！", reg(new[] { "membername", "--" }));
        Assert.Contains("昵称只能是中文、英文、数字和下划线！", reg(new[] { "membername", "n.b" }));
        Assert.Contains("昵称为注册保留字！", reg(new[] { "membername", "master1" }));
        // A single character is below the 2-character minimum.
        Assert.Contains("昵称2-20字内！", reg(new[] { "membername", "n" }));
        // The leading hyphen fails the letters-and-digits rule before length is checked.
        Assert.Contains("密码只能是英文和数字！", reg(new[] { "password", "-abc123", "repassword", "-abc123" }));
        Assert.Contains("密码6-20字内！", reg(new[] { "password", "abc", "repassword", "abc" }));
        Assert.Contains("网址格式不正确！", reg(new[] { "url", "somewhere" }));
        Assert.Contains("网址格式不正确！", reg(new[] { "url", "my site http://a.example" }));
        Assert.Contains("邮件格式不正确！", reg(new[] { "email", "someone" }));
        // A four-digit number is refused, so QQ numbers have a minimum length above four.
        Assert.Contains("ＱＱ格式不正确！", reg(new[] { "qq", "1234" }));
        Assert.Contains("注册成功！", reg(new string[0]));
        Assert.Contains("MemberName=newbie", site.Cookie());
        // Repeating the successful registration hits the duplicate-name check.
        Assert.Contains("用户已被注册！", reg(new string[0]));

        var admin = site.Send(HttpMethod.Get, "Admin/");
        // A signed-in member who is not the master is sent to the login page.
        Assert.Equal("/Login.aspx", admin.Headers.Location.OriginalString);
        Assert.Equal(HttpStatusCode.Redirect, site.Send(HttpMethod.Get, "Login.aspx?action=logout", referer: "Tags.aspx").StatusCode);
        // Logout answers with a redirect and leaves no cookie; the member can then log in again.
        Assert.Null(site.Cookie());
        Assert.Contains("欢迎您登录！", site.Login("newbie", "abc123"));
    }

    [Fact]
    public void SearchFindsTitlesWithTheirCategoryTwentyAPage()
    {
        string cat = site.AddCategory("Searched", 12);
        site.Sql(string.Concat(Enumerable.Range(1, 21).Select(i =>
            "INSERT INTO mBlog_Article(ArticleTitle,CategoryId,Url,PostTime) VALUES('needle " + i + "'," + cat + ",'n" + i + ".html','2024-01-01 00:00:' || substr('0' || " + i + ", -2));")));
        // The upper-case keyword finds the lower-case titles, so the search ignores case.
        string first = site.Get("Search.aspx?keyword=NEEDLE");
        Assert.Equal(20, Regex.Matches(first, ">needle \\d+</a>").Count);
        // Each hit is prefixed by its category link, and the newest title is listed on page 1.
        Assert.Contains("[<a href=\"Category.aspx?id=" + cat + "\">Searched</a>] <a href=\"Html/n21.html\">needle 21</a>", first);
        // Twenty a page leaves the oldest title for page 2.
        Assert.Contains(">needle 1</a>", site.Get("Search.aspx?keyword=NEEDLE&page=2"));
        Assert.Contains("关键字不能为空！", site.Get("Search.aspx?keyword="));
    }

    [Fact]
    public void TagsPageListsEveryTagWithItsCount()
    {
        // The tags argument is space-separated, so this article gets two tags.
        site.AddArticleInNewCategory("Tagged one", "shared solo");
        site.AddArticleInNewCategory("Tagged two", "shared");
        string tags = site.Get("Tags.aspx");
        // "shared" is on both articles, so its count is 2, written after a CRLF.
        Assert.Contains("<a href=\"Category.aspx?tag=shared\" title=\"shared\">shared</a>\r\n [2]", tags);
        Assert.Contains("<a href=\"Category.aspx?tag=solo\" title=\"solo\">solo</a>\r\n [1]", tags);
    }
}
