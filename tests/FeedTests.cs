/*
 * These tests check Rss.aspx and TrackBack.aspx on a started but not installed Site fixture, whose
 * tables start empty, as the first assertions expect. Rows are written straight into the SQLite
 * database with site.Sql, and the answers are checked as raw XML text. The trackback test sends
 * pings both as GET query strings and as a form post, and checks the kept rows, the blog-wide
 * count and the refusal messages.
 */
using Xunit;

/// <summary>Rss.aspx and TrackBack.aspx, answering from the site's database.</summary>
public class FeedTests : IClassFixture<Site>
{
    readonly Site site;

    public FeedTests(Site site) => this.site = site;

    [Fact]
    public void RssListsTheNewestArticlesPinnedFirstAndByCategory()
    {
        string rss = site.Get("Rss.aspx");
        Assert.Contains("<title>mBlog</title>", rss);
        Assert.DoesNotContain("<item>", rss);

        // Adds two categories, then two articles in category 1, where the pinned one (IsTop -1) is
        // a month older than the other.
        site.Sql("INSERT INTO mBlog_Category(CategoryName) VALUES('one');INSERT INTO mBlog_Category(CategoryName) VALUES('two');" +
                 "INSERT INTO mBlog_Article(ArticleTitle,ArticleExcerpt,CategoryId,Url,PostTime,IsTop) VALUES" +
                 "('pinned','e',1,'1.html','2026-11-01 10:00:00',-1),('newer','e',1,'2.html','2026-12-01 10:00:00',0);");
        rss = site.Get("Rss.aspx");
        int pinned = rss.IndexOf("<title>pinned</title>"), newer = rss.IndexOf("<title>newer</title>");
        // The pinned article must come first even though it is older.
        Assert.True(pinned > 0 && newer > pinned, rss);
        Assert.Contains("<link>Html/1.html</link>", rss);
        Assert.Contains("<title>pinned</title>", site.Get("Rss.aspx?id=1"));
        // Category 2 has no articles, so its feed has no items.
        Assert.DoesNotContain("<item>", site.Get("Rss.aspx?id=2"));
    }

    [Fact]
    public void TrackBackIsKeptOnceAndCounted()
    {
        const string ping = "TrackBack.aspx?id=1&blog_name=b&url=http://a.example/x&title=t";
        Assert.Contains("<error>0</error>", site.Get(ping));
        Assert.Equal("1|b|http://a.example/x|t", site.Sql("SELECT ArticleId,BlogName,Url,Title FROM mBlog_TrackBack;"));
        Assert.Equal("1", site.Sql("SELECT TrackBackCount FROM mBlog_Count;"));

        string again = site.Get(ping);
        // The same ping sent again is refused and adds no row.
        Assert.Contains("<error>1</error>", again);
        Assert.Contains("Your character is bad.", again);
        // A ping without a url is refused.
        Assert.Contains("Request data is bad.", site.Get("TrackBack.aspx?id=1&blog_name=b&title=t"));
        Assert.Equal("1", site.Sql("SELECT COUNT(*) FROM mBlog_TrackBack;"));
        // a ping as the standard sends it: a form post
        Assert.Contains("<error>0</error>", site.Post("TrackBack.aspx?id=2", Site.Form("blog_name", "p", "url", "http://p.example/", "title", "posted")));
        Assert.Equal("2|p|posted", site.Sql("SELECT ArticleId,BlogName,Title FROM mBlog_TrackBack WHERE Url='http://p.example/';"));
    }
}
