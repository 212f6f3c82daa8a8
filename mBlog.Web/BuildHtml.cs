/*
 * Generates the blog's static HTML by filling placeholder tokens in template files with rows
 * queried through OleHelper, then writing the results under the blog folder. Each sidebar fragment
 * is built as a string, written to the Include folder and returned: calendar, categories, latest
 * articles, comments and guestbook entries, archive, links and counters. BuildIndexFile splices
 * all of these fragments into the site template and writes the home page. Article pages are built
 * one at a time, each with an excerpt file that the home page later concatenates. Settings and
 * folder paths are static fields filled once from app settings; the remaining methods delete an
 * article and rewrite or strip UBB markup.
 */
using mBlog.Data;
using System;
using System.Configuration;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

/// <summary>
/// All state is static and read from configuration when the type is initialized, so every method
/// here shares one set of settings and paths.
/// </summary>
public class mblog
{
    /// <summary>
    /// Static initializers run in textual order, and these read AppSettings directly. A missing
    /// numeric key makes int.Parse throw, and a missing key for either split list makes Split
    /// throw, so the type fails to initialize.
    /// </summary>
    public static string ConnStr = ConfigurationManager.AppSettings["ConnStr"];
    public static int ExcerptSize = int.Parse(ConfigurationManager.AppSettings["ExcerptSize"]);
    public static int PageSize = int.Parse(ConfigurationManager.AppSettings["PageSize"]);
    /// <summary>
    /// Pairs with ShitWord by index after splitting on '|'; ReplaceShitWord only uses them when
    /// both arrays have the same length.
    /// </summary>
    public static string[] ReShitWord = ConfigurationManager.AppSettings["ReShitWord"].Split(new char[] { '|' });
    public static string RegKeyword = ConfigurationManager.AppSettings["RegKeyword"];
    public static string[] ShitWord = ConfigurationManager.AppSettings["ShitWord"].Split(new char[] { '|' });
    public static string UpFileName = ConfigurationManager.AppSettings["UpFileName"];
    public static string UpFileSize = ConfigurationManager.AppSettings["UpFileSize"];

    /// <summary>
    /// Renders one article into two files: a full page at HtmlFolderPath + Url, and an excerpt at
    /// the same path with "_excerpt" appended. The inner join on CategoryId means an article with
    /// no matching category row yields no row, and then nothing is written.
    /// </summary>
    public static void BuildArticleFile(string articleId)
    {
        string commandText = "SELECT ArticleTitle,ArticleExcerpt,ArticleContent,Tags,mBlog_Article.CategoryId,CategoryName,Url,PostTime,IsTop \r\n            FROM mBlog_Article,mBlog_Category \r\n            WHERE mBlog_Article.CategoryId=mBlog_Category.CategoryId AND ArticleId=@ArticleId";
        OleDbParameter articleIdParm = OleHelper.MakeInParam("@ArticleId", articleId);
        foreach (DataRow dr in OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, commandText, new OleDbParameter[] { articleIdParm }).Tables[0].Rows)
        {
            // Both templates are loaded fresh for each row, because StringBuilder.Replace edits
            // the buffer in place and replaces every occurrence of a token.
            StringBuilder strContent = new StringBuilder(mBlog.Class.IO.ReadFile(TemplateFolderPath + @"ArticleView.html"));
            StringBuilder strExcerpt = new StringBuilder(mBlog.Class.IO.ReadFile(TemplateFolderPath + @"ArticleExcerpt.html"));

            string title = dr["ArticleTitle"].ToString();
            // DataRow booleans stringify as "True" or "False", which bool.Parse accepts.
            bool isTop = bool.Parse(dr["IsTop"].ToString());
            if (isTop)
            {
                title = "[置顶] " + title;
            }

            // Links are built as "/" + BlogFolder + page, so BlogFolder is expected to end with
            // '/'.
            strContent.Replace("<#MBLOG_ARTICLE@TRACKBACKURL#>", "/" + BlogFolder + @"TrackBack.aspx?id=" + articleId);
            strContent.Replace("<#MBLOG_ARTICLE@ARTICLECONTENT#>", dr["ArticleContent"].ToString());

            // The excerpt link is relative (HtmlFolder + Url) rather than rooted like the sidebar
            // lists. It resolves from the home page, which is written directly under the blog
            // folder.
            strExcerpt.Replace("<#MBLOG_ARTICLE@URL#>", HtmlFolder + dr["Url"].ToString());
            strExcerpt.Replace("<#MBLOG_ARTICLE@ARTICLEEXCERPT#>", dr["ArticleExcerpt"].ToString());

            //ID TITLE POSTTIME
            strContent.Replace("<#MBLOG_ARTICLE@ARTICLEID#>", articleId);
            strExcerpt.Replace("<#MBLOG_ARTICLE@ARTICLEID#>", articleId);
            strContent.Replace("<#MBLOG_ARTICLE@ARTICLETITLE#>", title);
            strExcerpt.Replace("<#MBLOG_ARTICLE@ARTICLETITLE#>", title);
            strContent.Replace("<#MBLOG_ARTICLE@POSTTIME#>", dr["PostTime"].ToString());
            strExcerpt.Replace("<#MBLOG_ARTICLE@POSTTIME#>", dr["PostTime"].ToString());

            //TAG
            strContent.Replace("<#MBLOG_ARTICLE@TAGS#>", ReplaceTagsUrl(dr["Tags"].ToString()));
            strExcerpt.Replace("<#MBLOG_ARTICLE@TAGS#>", ReplaceTagsUrl(dr["Tags"].ToString()));

            //CATEGORY
            strContent.Replace("<#MBLOG_ARTICLE@CATEGORYID#>", dr["CategoryId"].ToString());
            strExcerpt.Replace("<#MBLOG_ARTICLE@CATEGORYID#>", dr["CategoryId"].ToString());
            strContent.Replace("<#MBLOG_ARTICLE@CATEGORYNAME#>", dr["CategoryName"].ToString());
            strExcerpt.Replace("<#MBLOG_ARTICLE@CATEGORYNAME#>", dr["CategoryName"].ToString());

            strContent.Replace("<#MBLOG_FOLDER#>", BlogFolder);
            strExcerpt.Replace("<#MBLOG_FOLDER#>", BlogFolder);

            //JS
            strContent.Append(mBlog.Class.Js.Eval("var articleId = \"" + articleId + "\";var categoryId = \"" + dr["CategoryId"].ToString() + "\";var blogFolder = \"" + BlogFolder + "\";"));

            // The excerpt must exist before BuildIndexFile runs, because the home page
            // concatenates these _excerpt files.
            mBlog.Class.IO.WriteFile(strExcerpt.ToString(), HtmlFolderPath + dr["Url"].ToString() + "_excerpt");

            // The article page reuses the site template, but every sidebar token is blanked, so
            // only the title, the article body and an empty pager remain.
            StringBuilder strContent2 = new StringBuilder(ReplaceIndexTemplate());
            strContent2.Replace("<#MBLOG_CALENDAR#>", "");
            strContent2.Replace("<#MBLOG_CATEGORY#>", "");
            strContent2.Replace("<#MBLOG_NEWARTICLE#>", "");
            strContent2.Replace("<#MBLOG_NEWCOMMENT#>", "");
            strContent2.Replace("<#MBLOG_NEWGUESTBOOK#>", "");
            strContent2.Replace("<#MBLOG_ARCHIVE#>", "");
            strContent2.Replace("<#MBLOG_TOPLINK#>", "");
            strContent2.Replace("<#MBLOG_COUNT#>", "");

            strContent2.Replace("<#MBLOG_TITLE#>", title);
            strContent2.Replace("<#MBLOG_MAIN#>", strContent.ToString());
            strContent2.Replace("<#MBLOG_PAGE#>", "");
            mBlog.Class.IO.WriteFile(strContent2.ToString(), HtmlFolderPath + dr["Url"].ToString());
        }
    }

    /// <summary>
    /// Lists one entry per year and month that has articles, newest first. It writes the list to
    /// Include/Archive.html and returns it.
    /// </summary>
    public static string BuildArchiveFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT YEAR(PostTime) AS PostYear,MONTH(PostTime) AS PostMonth,COUNT(*) AS ArticleCount FROM mBlog_Article GROUP BY YEAR(PostTime),MONTH(PostTime) ORDER BY YEAR(PostTime) DESC,MONTH(PostTime) DESC";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + "Archive.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                string month = null;
                // Zero-pads single-digit months, so month 3 becomes "03" in both the date token
                // and the display name.
                if (dr["PostMonth"].ToString().Length == 1)
                {
                    month = "0" + dr["PostMonth"].ToString();
                }
                else
                {
                    month = dr["PostMonth"].ToString();
                }

                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_ARCHIVE@DATE#>", dr["PostYear"].ToString() + "-" + month);
                str.Replace("<#MBLOG_ARCHIVE@ARCHIVENAME#>", dr["PostYear"].ToString() + "年" + month + "月");
                str.Replace("<#MBLOG_ARCHIVE@ARTICLECOUNT#>", dr["ArticleCount"].ToString());
                str.Replace("<#MBLOG_FOLDER#>", BlogFolder);
                sb.Append(str);
            }
        }
        else
        {
            // Used when no articles exist; the same placeholder text is still written to the
            // include file.
            sb.Append("<li>暂无归档！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "Archive.html");
        return sb.ToString();
    }

    /// <summary>
    /// Builds a 6×7 month grid (42 cells, weeks starting Sunday) for the month containing today.
    /// Days that have articles become links to Category.aspx. The file is written only when isWrite
    /// is true; the HTML is returned either way.
    /// </summary>
    public static string BuildCalendarFile(DateTime today, bool isWrite)
    {
        int year = today.Year;
        int month = today.Month;
        int day = today.Day;

        int thisMonthDays = DateTime.DaysInMonth(year, month);
        int nDate = 1;

        // Steps back to the 1st of the month; for day 15 this is AddDays(-14).
        DateTime firstDateOfMonth = today.AddDays(-day + 1);
        // DayOfWeek counts from Sunday = 0, so this equals the number of leading cells taken by
        // the previous month.
        int firstWeekOfMonth = (int)firstDateOfMonth.DayOfWeek;

        int lastMonthYear = year;
        int lastMonthMonth = month - 1;
        // January borrows December of the previous year for its leading cells.
        if ((month - 1) == 0)
        {
            lastMonthYear = year - 1;
            lastMonthMonth = 12;
        }
        int lastMonthDays = DateTime.DaysInMonth(lastMonthYear, lastMonthMonth);
        // Starts the leading-cell counter just before the trailing days of the previous month.
        // Example: the month starts on Wednesday (3) and the previous month has 30 days, giving
        // 27, so cells 1–3 show 28, 29 and 30.
        int nLastMonthDate = lastMonthDays - firstWeekOfMonth;

        int nextMonthYear = year;
        int nextMonthMonth = month + 1;
        if ((month - 1) == 12)
        {
            nextMonthYear = year + 1;
            nextMonthMonth = 1;
        }
        int nNextMonthDate = 1;

        bool isbreak = true;
        string todayStr = null;

        StringBuilder sb = new StringBuilder();
        // Fetches the distinct day numbers in this month that have at least one article; each grid
        // cell is compared against them by string.
        string sql = "SELECT DISTINCT DAY(PostTime) FROM mBlog_Article WHERE YEAR(PostTime)=@Year AND MONTH(PostTime)=@Month";
        OleDbParameter[] parms = { OleHelper.MakeInParam("@Year", year), OleHelper.MakeInParam("@Month", month) };
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql, parms);

        for (int i = 1; i <= 42; i++)
        {
            // Cells 1, 8, 15, … open a new week row, and cells 7, 14, … close it.
            if ((i % 7) == 1)
            {
                sb.Append("<ul class=\"day\">\n");
            }

            // Leading cells are emitted until the counter reaches the previous month's last day;
            // only then does the current month begin.
            if (nLastMonthDate != lastMonthDays)
            {
                sb.Append("<li class=\"otherday\">" + (nLastMonthDate + 1) + "</li>\n");
                nLastMonthDate++;
            }
            else
            {
                // After the last day of this month, nDate equals thisMonthDays + 1, and the
                // remaining cells count up from 1 as next-month days.
                if (nDate != thisMonthDays + 1)
                {
                    isbreak = true;
                    todayStr = null;

                    // The "today" class is added only when the requested date is the real current
                    // date, so rendering another month or day highlights nothing.
                    if (nDate == day)
                    {
                        if (today.Date == DateTime.Today.Date)
                        {
                            todayStr += " class=\"today\"";
                        }
                    }

                    // Linear scan over the article days. A match emits a link and clears isbreak,
                    // so the plain cell below is skipped.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if (dr[0].ToString() == nDate.ToString())
                        {
                            sb.Append("<li" + todayStr + "><a href=\"/" + BlogFolder + "Category.aspx?date=" + today.ToString("yyy-MM-" + nDate) + "\">" + nDate + "</a></li>\n");
                            isbreak = false;
                            break;
                        }
                    }

                    if (isbreak)
                    {
                        sb.Append("<li" + todayStr + ">" + nDate + "</li>\n");
                    }

                    nDate++;
                }
                else
                {
                    sb.Append("<li class=\"otherday\">" + nNextMonthDate + "</li>\n");
                    nNextMonthDate++;
                }
            }

            if ((i % 7) == 0)
            {
                sb.Append("</ul>\n");
            }
        }

        StringBuilder str = new StringBuilder(mBlog.Class.IO.ReadFile(TemplateFolderPath + @"Calendar.html"));
        str.Replace("<#MBLOG_CALENDAR#>", sb.ToString());
        // The heading token is filled from the requested date, not the current date.
        str.Replace("<#MBLOG_YEARMONTH#>", today.ToString("yyyy-MM"));

        if (isWrite)
        {
            mBlog.Class.IO.WriteFile(str.ToString(), IncludeFolderPath + @"Calendar.html");
        }

        return str.ToString();
    }

    /// <summary>
    /// Writes the category list in Sort order to Include/Category.html. As a side effect it
    /// rebuilds each category's recent-article include.
    /// </summary>
    public static string BuildCategoryFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT CategoryId,CategoryName,ArticleCount FROM mBlog_Category ORDER BY Sort";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"Category.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_FOLDER#>", BlogFolder);
                str.Replace("<#MBLOG_CATEGORY@CATEGORYID#>", dr["CategoryId"].ToString());
                str.Replace("<#MBLOG_CATEGORY@CATEGORYNAME#>", dr["CategoryName"].ToString());
                str.Replace("<#MBLOG_CATEGORY@ARTICLECOUNT#>", dr["ArticleCount"].ToString());
                sb.Append(str);

                // Runs once per category, so calling BuildCategoryFile refreshes every
                // CategoryArticle{id}.html file as well.
                BuildCategoryArticleFile(dr["CategoryId"].ToString());
            }
        }
        else
        {
            sb.Append("<li>暂无分类！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "Category.html");
        return sb.ToString();
    }

    /// <summary>
    /// Writes the ten newest article links of one category to
    /// Include/CategoryArticle{categoryId}.html. A category with no articles gets placeholder text
    /// instead.
    /// </summary>
    public static void BuildCategoryArticleFile(string categoryId)
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT TOP 10 ArticleTitle,Url,PostTime FROM mBlog_Article WHERE CategoryId=@CategoryId ORDER BY PostTime DESC";
        OleDbParameter parm = OleHelper.MakeInParam("@CategoryId", categoryId);
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"ArticleList.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_ARTICLE@URL#>", "/" + BlogFolder + HtmlFolder + dr["Url"].ToString());
                str.Replace("<#MBLOG_ARTICLE@ARTICLETITLE#>", dr["ArticleTitle"].ToString());
                str.Replace("<#MBLOG_ARTICLE@POSTTIME#>", dr["PostTime"].ToString());
                sb.Append(str);
            }
        }
        else
        {
            sb.Append("<li>暂无相关日志！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "CategoryArticle" + categoryId + ".html");
    }

    /// <summary>
    /// Fills the counters template from mBlog_Count. If that table has no row, the tokens stay
    /// unreplaced; if it has several, later rows find no tokens left.
    /// </summary>
    public static string BuildCountFile()
    {
        StringBuilder str = new StringBuilder(mBlog.Class.IO.ReadFile(TemplateFolderPath + @"Count.html"));
        string sql = "SELECT TotalHits,TodayHits,ArticleCount,CommentCount,GuestBookCount,TrackBackCount FROM mBlog_Count";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            str.Replace("<#MBLOG_COUNT@TOTALHITS#>", dr["TotalHits"].ToString());
            str.Replace("<#MBLOG_COUNT@TODAYHITS#>", dr["TodayHits"].ToString());
            str.Replace("<#MBLOG_COUNT@ARTICLECOUNT#>", dr["ArticleCount"].ToString());
            str.Replace("<#MBLOG_COUNT@COMMENTCOUNT#>", dr["CommentCount"].ToString());
            str.Replace("<#MBLOG_COUNT@GUESTBOOKCOUNT#>", dr["GuestBookCount"].ToString());
            str.Replace("<#MBLOG_COUNT@TRACKBACKCOUNT#>", dr["TrackBackCount"].ToString());
        }
        mBlog.Class.IO.WriteFile(str.ToString(), IncludeFolderPath + "Count.html");
        return str.ToString();
    }

    /// <summary>
    /// Rebuilds every sidebar fragment and then the home page. The order matters: each article's
    /// _excerpt file must already exist, and Include/Index.html is written before the page-specific
    /// tokens are filled.
    /// </summary>
    public static void BuildIndexFile()
    {
        StringBuilder str = new StringBuilder();

        string sql = "SELECT ArticleCount FROM mBlog_Count";
        // The total comes from the stored ArticleCount counter, not from counting rows; it drives
        // both the empty check and the pager.
        int count = int.Parse(OleHelper.ExecuteScalar(ConnStr, CommandType.Text, sql).ToString());

        if (count > 0)
        {
            string idStr = "";
            // PageSize is concatenated into the TOP clause because it is a number from
            // configuration.
            sql = "SELECT TOP " + PageSize.ToString() + " ArticleId,Url FROM mBlog_Article ORDER BY IsTop, PostTime DESC";

            DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Builds a comma-separated id list in query order, e.g. "7,5,3", which is exported
                // to the page script as allarticleId.
                if (idStr.Length > 0)
                {
                    idStr += ",";
                }
                idStr += dr["ArticleId"].ToString();

                str.Append(mBlog.Class.IO.ReadFile(HtmlFolderPath + dr["Url"].ToString() + "_excerpt"));
            }
            str.Append(mBlog.Class.Js.Eval("var allarticleId = \"" + idStr + "\";var blogFolder = \"" + BlogFolder + "\";"));
        }
        else
        {
            str.Append("暂无日志！");
        }
        StringBuilder strContent = new StringBuilder(ReplaceIndexTemplate());
        strContent.Replace("<#MBLOG_CALENDAR#>", BuildCalendarFile(DateTime.Today, true));
        strContent.Replace("<#MBLOG_CATEGORY#>", BuildCategoryFile());
        strContent.Replace("<#MBLOG_NEWARTICLE#>", BuildNewArticleFile());
        strContent.Replace("<#MBLOG_NEWCOMMENT#>", BuildNewCommentFile());
        strContent.Replace("<#MBLOG_NEWGUESTBOOK#>", BuildNewGuestBookFile());
        strContent.Replace("<#MBLOG_ARCHIVE#>", BuildArchiveFile());
        strContent.Replace("<#MBLOG_TOPLINK#>", BuildTopLinkFile());
        strContent.Replace("<#MBLOG_COUNT#>", BuildCountFile());
        // Saves the shared layout with the title, main and pager tokens still present, so
        // ReplaceMainFile can fill them later for other pages.
        mBlog.Class.IO.WriteFile(strContent.ToString(), IncludeFolderPath + "Index.html");

        strContent.Replace("<#MBLOG_TITLE#>", "博客首页");
        strContent.Replace("<#MBLOG_MAIN#>", str.ToString());
        // The pager is built for page 1 of count articles at PageSize per page, with Category.aspx
        // as its target.
        strContent.Replace("<#MBLOG_PAGE#>", mBlog.Class.Pager.LoadPageBar(1, PageSize, count, "Category.aspx"));
        mBlog.Class.IO.WriteFile(strContent.ToString(), BlogFolderPath + "Index" + HtmlName);
    }

    /// <summary>
    /// Ten newest articles with full and 12-length cut titles, written to Include/NewArticle.html.
    /// </summary>
    public static string BuildNewArticleFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT TOP 10 ArticleTitle,Url,PostTime FROM mBlog_Article ORDER BY PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"NewArticle.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_ARTICLE@URL#>", "/" + BlogFolder + HtmlFolder + dr["Url"].ToString());
                str.Replace("<#MBLOG_ARTICLE@POSTTIME#>", dr["PostTime"].ToString());
                str.Replace("<#MBLOG_ARTICLE@ARTICLETITLE#>", dr["ArticleTitle"].ToString());
                str.Replace("<#MBLOG_ARTICLE@CUTARTICLETITLE#>", mBlog.Class.Str.CutString(dr["ArticleTitle"].ToString(), 12));
                sb.Append(str);
            }
        }
        else
        {
            sb.Append("<li>暂无日志！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "NewArticle.html");
        return sb.ToString();
    }

    /// <summary>
    /// Ten newest comments joined to their article, each linked as article URL + "#" + CommentId,
    /// written to Include/NewComment.html.
    /// </summary>
    public static string BuildNewCommentFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT TOP 10 CommentId,CommentContent,MemberName,mBlog_Article.Url,mBlog_Comment.PostTime FROM mBlog_Comment,mBlog_Article WHERE mBlog_Comment.ArticleId=mBlog_Article.ArticleId ORDER BY mBlog_Comment.PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"NewComment.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_COMMENT@URL#>", "/" + BlogFolder + HtmlFolder + dr["Url"].ToString() + "#" + dr["CommentId"].ToString());
                str.Replace("<#MBLOG_COMMENT@MEMBERNAME#>", HttpUtility.HtmlEncode(dr["MemberName"].ToString()));
                str.Replace("<#MBLOG_COMMENT@POSTTIME#>", dr["PostTime"].ToString());
                // Quote blocks are stripped first, so the 12-length snippet shows the commenter's
                // own text rather than the quoted comment.
                str.Replace("<#MBLOG_COMMENT@COMMENTCONTENT#>", mBlog.Class.Str.CutString(ClearUBBCode(dr["CommentContent"].ToString()), 12));
                sb.Append(str);
            }
        }
        else
        {
            sb.Append("<li>暂无评论！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "NewComment.html");
        return sb.ToString();
    }

    /// <summary>
    /// Ten newest guestbook entries, written to Include/NewGuestBook.html; member names are
    /// HTML-encoded.
    /// </summary>
    public static string BuildNewGuestBookFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT TOP 10 GuestBookId,GuestBookContent,MemberName,PostTime FROM mBlog_GuestBook ORDER BY PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"NewGuestBook.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_FOLDER#>", BlogFolder);
                str.Replace("<#MBLOG_GUESTBOOK@GUESTBOOKID#>", dr["GuestBookId"].ToString());
                str.Replace("<#MBLOG_GUESTBOOK@MEMBERNAME#>", HttpUtility.HtmlEncode(dr["MemberName"].ToString()));
                str.Replace("<#MBLOG_GUESTBOOK@POSTTIME#>", dr["PostTime"].ToString());
                str.Replace("<#MBLOG_GUESTBOOK@GUESTBOOKCONTENT#>", mBlog.Class.Str.CutString(dr["GuestBookContent"].ToString(), 12));
                sb.Append(str);
            }
        }
        else
        {
            sb.Append("<li>暂无留言！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "NewGuestBook.html");
        return sb.ToString();
    }

    /// <summary>
    /// Lists all links ordered by IsLogo and then newest first. Logo links render as an 88×31
    /// image, and the others as their name cut to 12.
    /// </summary>
    public static string BuildTopLinkFile()
    {
        StringBuilder sb = new StringBuilder();
        string sql = "SELECT WebName,WebInfo,Url,Master,Logo,PostTime,IsLogo FROM mBlog_Link ORDER BY IsLogo,PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql);
        if (ds.Tables[0].Rows.Count > 0)
        {
            string templateStr = mBlog.Class.IO.ReadFile(TemplateFolderPath + @"TopLink.html");
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                StringBuilder str = new StringBuilder(templateStr);
                str.Replace("<#MBLOG_LINK@URL#>", HttpUtility.HtmlEncode(dr["Url"].ToString()));
                str.Replace("<#MBLOG_LINK@WEBNAME#>", HttpUtility.HtmlEncode(dr["WebName"].ToString()));
                str.Replace("<#MBLOG_LINK@MASTER#>", HttpUtility.HtmlEncode(dr["Master"].ToString()));
                str.Replace("<#MBLOG_LINK@WEBINFO#>", HttpUtility.HtmlEncode(dr["WebInfo"].ToString()));
                if (bool.Parse(dr["IsLogo"].ToString()))
                {
                    str.Replace("<#MBLOG_LINK@LINK#>", @"<img width=""88"" height=""31"" src=""" + HttpUtility.HtmlEncode(dr["Logo"].ToString()) + @""" />");
                }
                else
                {
                    str.Replace("<#MBLOG_LINK@LINK#>", HttpUtility.HtmlEncode(mBlog.Class.Str.CutString(dr["WebName"].ToString(), 12)));
                }
                sb.Append(str);
            }
        }
        else
        {
            sb.Append("<li>暂无链接！</li>");
        }
        mBlog.Class.IO.WriteFile(sb.ToString(), IncludeFolderPath + "TopLink.html");
        return sb.ToString();
    }

    /// <summary>
    /// Removes UBB quote blocks and returns null unchanged. For example, "[quote]a[/quote]hi"
    /// becomes "hi".
    /// </summary>
    public static string ClearUBBCode(string str)
    {
        if (str != null)
        {
            // The greedy ".*" without Singleline runs from the first [quote] to the last [/quote]
            // on the same line, taking everything between them.
            str = Regex.Replace(str, @"\[quote](?<x>.*)\[/quote]", "", RegexOptions.IgnoreCase);
            // Only removes a [quote=name] block whose body contains no ']' character.
            str = Regex.Replace(str, @"\[quote=(?<x>[^\]]*)\](?<y>[^\]]*)\[/quote\]", "", RegexOptions.IgnoreCase);
        }
        return str;
    }

    /// <summary>
    /// Removes an article and keeps the counters consistent. The article row is read first, because
    /// its tags, category and Url are needed before it is gone. The row itself is deleted last.
    /// </summary>
    public static void DeleteArticle(string articleId)
    {
        int count;

        string sql = "SELECT CategoryId,Url,Tags FROM mBlog_Article WHERE ArticleId=@ArticleId";
        OleDbParameter parm = OleHelper.MakeInParam("@ArticleId", articleId);
        DataSet ds = OleHelper.ExecuteDataSet(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            //TAGS
            if (dr["Tags"].ToString() != null && dr["Tags"].ToString().Length > 0)
            {
                // Tags is a comma-separated list. Each entry has one wrapping character stripped
                // from each side to get the TagId, so "{5}" gives "5". An entry shorter than two
                // characters makes Substring throw.
                string[] tags = Regex.Split(dr["Tags"].ToString(), ",");
                for (int i = 0; i < tags.Length; i++)
                {
                    sql = "UPDATE mBlog_Tag SET ArticleCount=ArticleCount-1 WHERE TagId=@TagId";
                    parm = OleHelper.MakeInParam("@TagId", tags[i].Substring(1, tags[i].Length - 2));
                    OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });
                }
            }

            //CATEGORY
            sql = "UPDATE mBlog_Category SET ArticleCount=ArticleCount-1 WHERE CategoryId=@CategoryId";
            parm = OleHelper.MakeInParam("@CategoryId", dr["CategoryId"].ToString());
            OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });

            // Deletes both the page and the excerpt produced by BuildArticleFile.
            mBlog.Class.IO.DeleteFile(HtmlFolderPath + dr["Url"].ToString());
            mBlog.Class.IO.DeleteFile(HtmlFolderPath + dr["Url"].ToString() + "_excerpt");
        }

        sql = "DELETE FROM mBlog_Comment WHERE ArticleId=@ArticleId";
        parm = OleHelper.MakeInParam("@ArticleId", articleId);
        // The value returned by each delete is kept and subtracted from the site totals below.
        count = OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });

        sql = "DELETE FROM mBlog_TrackBack WHERE ArticleId=@ArticleId";
        parm = OleHelper.MakeInParam("@ArticleId", articleId);
        int trackBackCount = OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });

        sql = "UPDATE mBlog_Count SET CommentCount=CommentCount-@DeleteCommentCount,TrackBackCount=TrackBackCount-@DeleteTrackBackCount,ArticleCount=ArticleCount-1";
        OleDbParameter[] parms = { OleHelper.MakeInParam("@DeleteCommentCount", count), OleHelper.MakeInParam("@DeleteTrackBackCount", trackBackCount) };
        OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, parms);

        sql = "DELETE FROM mBlog_Article WHERE ArticleId=@ArticleId";
        parm = OleHelper.MakeInParam("@ArticleId", articleId);
        OleHelper.ExecuteNonQuery(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm });
    }

    /// <summary>
    /// Substitutes each ShitWord[i] with ReShitWord[i], in array order. It does nothing when the
    /// two lists differ in length, and it passes null through to the StringBuilder constructor.
    /// </summary>
    public static string ReplaceShitWord(string str)
    {
        StringBuilder strRet = new StringBuilder(str);
        if ((str != null) && (ShitWord.Length == ReShitWord.Length))
        {
            for (int i = 0; i < ShitWord.Length; i++)
            {
                strRet.Replace(ShitWord[i], ReShitWord[i]);
            }
        }
        return strRet.ToString();
    }

    /// <summary>
    /// Turns the stored tag list into comma-separated Category.aspx?tag= links. It looks up each
    /// TagName by the id inside each entry, and an empty or null list gives "".
    /// </summary>
    public static string ReplaceTagsUrl(string tags)
    {
        StringBuilder sb = new StringBuilder();
        if ((tags != null) && (tags.Length > 0))
        {
            string tag = null;
            string[] tags2 = Regex.Split(tags, ",");
            for (int i = 0; i < tags2.Length; i++)
            {
                string sql = "SELECT TagName FROM mBlog_Tag WHERE TagId=@TagId";
                OleDbParameter parm = OleHelper.MakeInParam("@TagId", tags2[i].Substring(1, tags2[i].Length - 2));
                // One query runs per tag. An empty TagName is skipped, so no link or separator is
                // emitted for it.
                tag = OleHelper.ExecuteScalar(ConnStr, CommandType.Text, sql, new OleDbParameter[] { parm }).ToString();
                if ((tag != null) && (tag.Length > 0))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(",");
                    }
                    // The tag is URL-encoded in the href and inserted as-is in the title and the
                    // link text.
                    sb.Append("<a href=\"Category.aspx?tag=" + HttpUtility.UrlEncode(tag) + "\" title=\"" + tag + "\">" + tag + "</a> ");
                }
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Fills the title, main and pager tokens of the shared layout saved by BuildIndexFile. That
    /// file must exist first.
    /// </summary>
    public static string ReplaceMainFile(string title, string main, string page)
    {
        StringBuilder str = new StringBuilder(mBlog.Class.IO.ReadFile(IncludeFolderPath + @"Index.html"));
        str.Replace("<#MBLOG_TITLE#>", title);
        str.Replace("<#MBLOG_MAIN#>", main);
        str.Replace("<#MBLOG_PAGE#>", page);
        return str.ToString();
    }

    /// <summary>
    /// Loads the site template and fills only the site-wide tokens from configuration, leaving
    /// sidebar and page tokens for the caller.
    /// </summary>
    public static string ReplaceIndexTemplate()
    {
        StringBuilder str = new StringBuilder(mBlog.Class.IO.ReadFile(TemplateFolderPath + @"Index.html"));
        str.Replace("<#MBLOG_NAME#>", BlogName);
        str.Replace("<#MBLOG_INFO#>", BlogInfo);
        str.Replace("<#MBLOG_KEYWORD#>", Keyword);
        str.Replace("<#MBLOG_THEME#>", BlogTheme);
        str.Replace("<#MBLOG_FOLDER#>", BlogFolder);
        str.Replace("<#MBLOG_COPYRIGHT#>", Copyright);
        return str.ToString();
    }

    /// <summary>
    /// Converts stored UBB markup to HTML. Null is returned unchanged.
    /// </summary>
    public static string UBBEncode(string str)
    {
        if (str != null)
        {
            // Newlines become <br /> first, so the whole text is a single line; the greedy quote
            // rule below can then span from the first [quote] to the last [/quote] across the
            // original lines.
            str = Regex.Replace(str, "\r", "");
            str = Regex.Replace(str, "\n", "<br />");
            str = Regex.Replace(str, @"\[url=(?<x>https?://[^\]]*)\](?<y>[^\]]*)\[/url\]", @"<a href=""$1"" target=_blank>$2</a>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[url\](?<x>https?://[^\]]*)\[/url\]", @"<a href=""$1"" target=_blank>$1</a>", RegexOptions.IgnoreCase);
            // An address containing ':' is left as literal UBB text.
            str = Regex.Replace(str, @"\[email=(?<x>[^\]:]*)\](?<y>[^\]]*)\[/email\]", @"<a href=""$1"">$2</a>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[email\](?<x>[^\]:]*)\[/email\]", @"<a href=""$1"">$1</a>", RegexOptions.IgnoreCase);
            // Bodies cannot contain ']', so nested tags are handled only partly. "[b][i]x[/i][/b]"
            // becomes "[b]<i>x</i>[/b]", because the b rule has already run before i converts the
            // inner tag.
            str = Regex.Replace(str, @"\[b\](?<x>[^\]]*)\[/b\]", @"<b>$1</b>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[i\](?<x>[^\]]*)\[/i\]", @"<i>$1</i>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[u\](?<x>[^\]]*)\[/u\]", @"<u>$1</u>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[quote](?<x>.*)\[/quote]", @"<div class=quote>$1</div>", RegexOptions.IgnoreCase);
            str = Regex.Replace(str, @"\[quote=(?<x>[^\]]*)\](?<y>[^\]]*)\[/quote\]", @"<div class=quote><span style=font-weight:bold;>引用“$1”的评论：</span><p />$2</div>", RegexOptions.IgnoreCase);
            // "[f]name[/f]" becomes an image at /BlogFolder + Images/Face/name.gif.
            str = Regex.Replace(str, @"\[f\](?<x>[^\]]*)\[/f\]", "<img border=0 src=\"/" + BlogFolder + "Images/Face/$1.gif\" />", RegexOptions.IgnoreCase);
        }
        return str;
    }

    public static string BlogName = ConfigurationManager.AppSettings["BlogName"];
    public static string BlogInfo = ConfigurationManager.AppSettings["BlogInfo"];
    public static string BlogTheme = ConfigurationManager.AppSettings["BlogTheme"];
    /// <summary>
    /// It must stay declared before BlogFolderPath, because static initializers run in textual
    /// order and BlogFolderPath reads this value.
    /// </summary>
    public static string BlogFolder = ConfigurationManager.AppSettings["BlogFolder"];
    public static string Keyword = ConfigurationManager.AppSettings["Keyword"];
    public static string Copyright = ConfigurationManager.AppSettings["Copyright"];
    public static string HtmlName = ConfigurationManager.AppSettings["HtmlName"];
    public static string HtmlFolder = ConfigurationManager.AppSettings["HtmlFolder"];

    /// <summary>
    /// HttpContext.Current is read once during type initialization, so the first use of this class
    /// must happen inside a web request.
    /// </summary>
    public static string BlogFolderPath = HttpContext.Current.Server.MapPath(@"~/" + BlogFolder);
    /// <summary>
    /// The path pieces are joined by plain concatenation, so HtmlFolder and the mapped blog path
    /// must supply their own separators.
    /// </summary>
    public static string HtmlFolderPath = BlogFolderPath + HtmlFolder;
    public static string IncludeFolderPath = BlogFolderPath + @"Include/";
    public static string TemplateFolderPath = BlogFolderPath + @"Template/";
    public static string UpFileFolderPath = BlogFolderPath + @"UpFile/";
}
