/*
 * These tests drive the admin pages for comments, members, links, guestbook entries, trackbacks,
 * uploads and counters on one installed site shared through the InstalledSite fixture. Each test
 * creates its data either through the public pages as a visitor or by writing rows straight into
 * the SQLite database with site.Sql. It then logs in as the master, reads the admin HTML to check
 * order and escaping, and checks the database after a delete postback. Because the fixture and its
 * database persist across tests, rows are found by MAX id or by name, and counters are compared
 * with their value before the action.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The admin pages that look after what visitors post: comments, members, links, guestbook, trackbacks,
/// uploads and counts.</summary>
public class AdminTests : IClassFixture<InstalledSite>
{
    readonly InstalledSite site;

    /// <summary>
    /// xUnit builds a new instance for every test, so each test starts with a fresh browser holding
    /// a new master login.
    /// </summary>
    public AdminTests(InstalledSite site)
    {
        this.site = site;
        site.LoginAsMaster();
    }

    /// <summary>
    /// Only for queries that print one integer; an empty result, such as SUM over no rows, makes
    /// int.Parse throw.
    /// </summary>
    int Count(string sql) => int.Parse(site.Sql(sql));

    [Fact]
    public void CommentsAreListedNewestFirstViewedAndDeleted()
    {
        string id = site.AddArticleInNewCategory("Much discussed");
        string url = site.Sql("SELECT Url FROM mBlog_Article WHERE ArticleId=" + id + ";");
        // The comments are posted from a fresh browser with no login cookie, as a visitor, with
        // the article's page sent as Referer.
        site.NewBrowser();
        // The url value carries a query with '&' so the list can be checked for HTML escaping;
        // commentcontent is filled in on each pass of the loop.
        var form = Site.Form("membername", "talker", "password", "", "url", "http://t.example/?a=1&b=2", "email", "t@t.example", "qq", "54321", "commentcontent", "");
        // Thirteen comments are enough to push the oldest, remark 1, onto page 2 of the admin
        // list, which the assertions below require.
        for (int i = 1; i <= 13; i++)
        {
            form["commentcontent"] = "remark " + i;
            site.Send(HttpMethod.Post, "Post.aspx?action=comment&id=" + id, form, "Html/" + url);
            // Gives each new comment a distinct PostTime whose seconds are i padded to two digits:
            // for i = 3, substr('03', -2) gives '03', and for i = 13, substr('013', -2) gives
            // '13'. As a result, time order matches posting order however fast the posts arrive.
            site.Sql("UPDATE mBlog_Comment SET PostTime='2031-01-01 00:00:' || substr('0' || " + i + ", -2) WHERE CommentId=(SELECT MAX(CommentId) FROM mBlog_Comment);");
        }
        site.LoginAsMaster();
        string newest = site.Sql("SELECT MAX(CommentId) FROM mBlog_Comment;");
        string list = site.Get("Admin/AdminComment.aspx");
        // The IndexOf > 0 check is needed because a missing remark would give -1, which is smaller
        // than any index found.
        Assert.True(list.IndexOf(">remark 13<") < list.IndexOf(">remark 2<") && list.IndexOf(">remark 13<") > 0, list);
        // The closing '<' keeps ">remark 1<" from matching remark 10 to 13.
        Assert.DoesNotContain(">remark 1<", list);
        Assert.Contains(">remark 1<", site.Get("Admin/AdminComment.aspx?page=2"));
        // The admin list links to the article's static page one folder up, with the comment id as
        // the anchor.
        Assert.Contains("href=\"../Html/" + url + "#" + newest + "\"", list);
        // The poster's details sit in a hidden block, and the '&' in the URL must appear as &amp;.
        Assert.Matches("id=\"postmember" + newest + "\" style=\"display: none;\">\\s*<li>昵称：talker</li>\\s*<li>网址：<a href=\"http://t.example/\\?a=1&amp;b=2\">.*\\s*<li>邮件：t@t.example</li>\\s*<li>ＱＱ：54321</li>", list);

        int blog = Count("SELECT CommentCount FROM mBlog_Count;");
        site.Postback("Admin/AdminComment.aspx?action=del&id=" + newest + "&articleid=" + id, "del");
        // sqlite3 prints each statement's result on its own line, so the two results join as "rows
        // left|article comment count": 13 comments minus one gives 12.
        Assert.Equal("0|12", site.Sql("SELECT COUNT(*) FROM mBlog_Comment WHERE CommentId=" + newest + ";SELECT CommentCount FROM mBlog_Article WHERE ArticleId=" + id + ";").Replace("\n", "|"));
        Assert.Equal(blog - 1, Count("SELECT CommentCount FROM mBlog_Count;"));
    }

    [Fact]
    public void MembersAreListedMastersFirstEditedAndDeleted()
    {
        site.NewBrowser();
        site.Post("Reg.aspx?action=reg", Site.Form("membername", "promoted", "password", "abc123", "repassword", "abc123", "url", "", "email", "", "qq", ""));
        site.LoginAsMaster();
        // Setting the new member's last login later than any other means the master can only come
        // first in the list if masters sort ahead of login time.
        site.Sql("UPDATE mBlog_Member SET LastLoginTime='2099-01-01 00:00:00' WHERE MemberName='promoted';");
        string list = site.Get("Admin/AdminMember.aspx");
        Assert.True(list.IndexOf(">" + InstalledSite.Master + "<") < list.IndexOf(">promoted<") && list.IndexOf(">promoted<") > 0, list);

        string id = site.Sql("SELECT MemberId FROM mBlog_Member WHERE MemberName='promoted';");
        string edit = "Admin/AdminMember.aspx?action=edit&id=" + id;
        string page = site.Get(edit);
        Assert.Contains("<span id=\"MemberName\">promoted</span>", page);
        // The checkbox posts "on", and the row stores IsMaster as -1, as the next assertion shows.
        site.Postback(edit, "edit", Site.Form("url", "http://p.example", "email", "p@p.example", "qq", "123456", "password", "newpass1", "ismaster", "on"), page);
        Assert.Equal("http://p.example|p@p.example|123456|-1", site.Sql("SELECT Url,Email,QQ,IsMaster FROM mBlog_Member WHERE MemberId=" + id + ";"));
        site.NewBrowser();
        Assert.Contains("欢迎您登录！", site.Login("promoted", "newpass1"));
        // The new password works, and the login cookie now marks the member as a master.
        Assert.Contains("IsMaster=True", site.Cookie());

        site.Postback("Admin/AdminMember.aspx?action=del&id=" + id, "del");
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_Member WHERE MemberId=" + id + ";"));
    }

    [Fact]
    public void LinksAreEditedAsShownOnTheLinkPageAndDeleted()
    {
        // The link is inserted straight into the table with IsLogo 0, so it starts out as a text
        // link.
        site.Sql("INSERT INTO mBlog_Link(WebName,Url,Logo,WebInfo,Master,IsLogo) VALUES('Old name','http://old.example','','old info','keeper',0);");
        string id = site.Sql("SELECT MAX(LinkId) FROM mBlog_Link;");
        Assert.Contains(">Old name</a>", site.Get("Admin/AdminLink.aspx"));
        string edit = "Admin/AdminLink.aspx?action=edit&id=" + id;
        string page = site.Get(edit);
        Assert.Contains("value=\"old info\"", page);
        // The quotes in webinfo and the '&' in the url test escaping; islogo "on" switches the
        // link page to show the logo image.
        site.Postback(edit, "edit", Site.Form("webname", "New name", "url", "http://new.example/?a=1&b=2", "logo", "http://new.example/l.png",
            "webinfo", "new \"info\"", "master", "keeper", "islogo", "on"), page);
        // The image's alt text joins name, info and owner with CRLF, and the quotes in the info
        // become &quot;.
        Assert.Contains("alt=\"网站：New name\r\n介绍：new &quot;info&quot;\r\n站长：keeper\" src=\"http://new.example/l.png\"", site.Get("Link.aspx"));
        Assert.Contains("<a href=\"http://new.example/?a=1&amp;b=2\" target=\"_blank\">New name</a>", site.Get("Admin/AdminLink.aspx"));

        site.Postback("Admin/AdminLink.aspx?action=del&id=" + id, "del");
        Assert.DoesNotContain("New name", site.Get("Link.aspx"));
    }

    [Fact]
    public void GuestbookEntriesShowTheirPosterAndAreDeleted()
    {
        site.NewBrowser();
        // The entry is posted as a visitor, with GuestBook.aspx sent as Referer.
        site.Send(HttpMethod.Post, "Post.aspx?action=guestbook", Site.Form("membername", "visitor", "password", "", "url", "http://v.example/?a=1&b=2",
            "email", "v@v.example", "qq", "", "guestbookcontent", "a visit"), "GuestBook.aspx");
        site.LoginAsMaster();
        string id = site.Sql("SELECT MAX(GuestBookId) FROM mBlog_GuestBook;");
        // [\s\S]* lets the match run across the lines between the entry text and its hidden poster
        // block.
        Assert.Matches(">a visit</a>[\\s\\S]*id=\"postmember" + id + "\" style=\"display: none;\">\\s*<li>昵称：visitor</li>\\s*<li>网址：<a href=\"http://v.example/\\?a=1&amp;b=2\">", site.Get("Admin/AdminGuestBook.aspx"));

        int count = Count("SELECT GuestBookCount FROM mBlog_Count;");
        site.Postback("Admin/AdminGuestBook.aspx?action=del&id=" + id, "del");
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_GuestBook WHERE GuestBookId=" + id + ";"));
        Assert.Equal(count - 1, Count("SELECT GuestBookCount FROM mBlog_Count;"));
    }

    [Fact]
    public void TrackbacksShowTheirExcerptAndAreDeletedWithTheirCounts()
    {
        string article = site.AddArticleInNewCategory("Referenced");
        // This first ping has an empty excerpt, so the list must show the no-excerpt text for it.
        site.Get("TrackBack.aspx?id=" + article + "&blog_name=other&url=http://other.example/a&title=About&excerpt=");
        site.Sql("UPDATE mBlog_TrackBack SET PostIp='elsewhere';");
        // %26 decodes to '&' in the title, which the list must escape as &amp;.
        site.Get("TrackBack.aspx?id=" + article + "&blog_name=third&url=http://third.example/b&title=Quoted+%26+more&excerpt=some+words");
        string id = site.Sql("SELECT TrackBackId FROM mBlog_TrackBack WHERE Title='About';");
        string list = site.Get("Admin/AdminTrackBack.aspx");
        Assert.Contains("<h3 id=\"excerpt" + id + "\" style=\"display: none;\">日志摘要：<br />暂无摘要！</h3>", list);
        Assert.Contains("日志摘要：<br />some words</h3>", list);
        Assert.Contains(">Quoted &amp; more</a>", list);

        int blog = Count("SELECT TrackBackCount FROM mBlog_Count;");
        site.Postback("Admin/AdminTrackBack.aspx?action=del&id=" + id + "&articleid=" + article, "del");
        // The article had two trackbacks, so after one is deleted its count must read 1.
        Assert.Equal("0|1", site.Sql("SELECT COUNT(*) FROM mBlog_TrackBack WHERE TrackBackId=" + id + ";SELECT TrackBackCount FROM mBlog_Article WHERE ArticleId=" + article + ";").Replace("\n", "|"));
        Assert.Equal(blog - 1, Count("SELECT TrackBackCount FROM mBlog_Count;"));
    }

    /// <summary>
    /// Sends a multipart post carrying the page's hidden fields, the 'up' submit button and the
    /// file under the field 'filepath'. A redirect is read as success and reported as "saved"; any
    /// other answer returns the page text, which holds the refusal message.
    /// </summary>
    string Upload(string name, byte[] content)
    {
        const string page = "Admin/AdminUpFile.aspx?action=upfile";
        var form = new MultipartFormDataContent();
        foreach (var field in Site.Hidden(site.Get(page))) form.Add(new StringContent(field.Value), field.Key);
        form.Add(new StringContent("x"), "up");
        form.Add(new ByteArrayContent(content), "filepath", name);
        var answer = site.Send(HttpMethod.Post, page, form);
        return answer.StatusCode == HttpStatusCode.Redirect ? "saved" : Site.Text(answer);
    }

    [Fact]
    public void UploadedFilesAreSavedListedFetchedAndDeleted()
    {
        // 3000 bytes is 2.93 KB; the list must show 2KB, so the size is rounded down.
        byte[] content = Encoding.UTF8.GetBytes(new string('u', 3000));
        Assert.Equal("saved", Upload("notes.txt", content));
        DateTime today = DateTime.Today;
        // The file lands under UpFile/year/month/day, with month and day not zero-padded.
        string saved = Path.Combine(site.Root, "UpFile", today.Year.ToString(), today.Month.ToString(), today.Day.ToString(), "notes.txt");
        Assert.True(File.Exists(saved));

        string list = site.Get("Admin/AdminUpFile.aspx");
        Assert.Contains("<li class=\"filename\">notes.txt</li>\r\n   <li class=\"filesize\">2KB</li>", list);
        // The total shown must equal the sum of the FileSize column, followed by KB.
        Assert.Contains("<span id=\"TotalFileSize\">" + Count("SELECT SUM(FileSize) FROM mBlog_UpFile;") + "KB</span>", list);
        string link = Regex.Match(list, "<a href=\"([^\"]*notes.txt)\">查看</a>").Groups[1].Value;
        // The 查看 link is relative to the Admin folder, so it is resolved against that folder
        // before the file is fetched; the bytes must match what was uploaded.
        Assert.Equal(content, site.Send(HttpMethod.Get, new Uri(new Uri(site.Url + "Admin/"), link).ToString()).Content.ReadAsByteArrayAsync().Result);

        string id = site.Sql("SELECT FileId FROM mBlog_UpFile WHERE FileName='notes.txt';");
        site.Postback("Admin/AdminUpFile.aspx?action=del&id=" + id, "del");
        Assert.False(File.Exists(saved));
        Assert.Equal("0", site.Sql("SELECT COUNT(*) FROM mBlog_UpFile WHERE FileId=" + id + ";"));
    }

    [Fact]
    public void UploadsOfAnotherTypeTooLargeOrTwiceAreRefused()
    {
        Assert.Contains("文件类型.exe不允许！", Upload("tool.exe", new byte[10]));
        // The .gifv name checks that the whole extension is compared, not just its first letters.
        Assert.Contains("文件类型.gifv不允许！", Upload("clip.gifv", new byte[10]));
        // One byte over 1 MiB must be refused.
        Assert.Contains("文件大小超出范允许的范围！", Upload("big.txt", new byte[1024 * 1024 + 1]));
        Assert.Equal("saved", Upload("twice.txt", new byte[10]));
        Assert.Contains("文件已存在！", Upload("twice.txt", new byte[10]));
        // Of the three names, only the first twice.txt upload may leave a row.
        Assert.Equal("1", site.Sql("SELECT COUNT(*) FROM mBlog_UpFile WHERE FileName IN ('twice.txt','big.txt','tool.exe');"));
    }

    [Fact]
    public void CountsAreShownSetAndRecounted()
    {
        string article = site.AddArticleInNewCategory("Recounted");
        // Puts wrong values into every blog-wide counter, the article's own counters and its
        // category's article count, so the recount has something to correct.
        site.Sql("UPDATE mBlog_Count SET ArticleCount=99,CommentCount=99,GuestBookCount=99,TrackBackCount=99;" +
                 "UPDATE mBlog_Article SET CommentCount=5,TrackBackCount=5 WHERE ArticleId=" + article + ";" +
                 "UPDATE mBlog_Category SET ArticleCount=9 WHERE CategoryId=(SELECT CategoryId FROM mBlog_Article WHERE ArticleId=" + article + ");");
        string page = site.Get("Admin/AdminCount.aspx");
        Assert.Contains("<span id=\"ArticleCount\">99</span>", page);
        Assert.Contains("<span id=\"TrackBackCount\">99</span>", page);

        // The hit counters are plain form fields that the edit button saves as entered.
        site.Postback("Admin/AdminCount.aspx", "edit", Site.Form("totalhits", "1234", "todayhits", "56"), page);
        Assert.Equal("1234|56", site.Sql("SELECT TotalHits,TodayHits FROM mBlog_Count;"));
        Assert.Contains("value=\"1234\"", site.Get("Admin/AdminCount.aspx"));

        site.Postback("Admin/AdminCount.aspx", "recount");
        // After recount, each blog-wide counter must equal the real row count of its table.
        Assert.Equal(site.Sql("SELECT (SELECT COUNT(*) FROM mBlog_Article),(SELECT COUNT(*) FROM mBlog_Comment),(SELECT COUNT(*) FROM mBlog_GuestBook),(SELECT COUNT(*) FROM mBlog_TrackBack);"),
            site.Sql("SELECT ArticleCount,CommentCount,GuestBookCount,TrackBackCount FROM mBlog_Count;"));
        // The article has no comments or trackbacks, and its category holds only this one article.
        Assert.Equal("0|0|1", site.Sql("SELECT CommentCount,TrackBackCount FROM mBlog_Article WHERE ArticleId=" + article + ";SELECT ArticleCount FROM mBlog_Category WHERE CategoryId=(SELECT CategoryId FROM mBlog_Article WHERE ArticleId=" + article + ");").Replace("\n", "|"));
    }
}
