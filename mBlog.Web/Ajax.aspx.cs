/*
 * Serves small text fragments to the blog's page script, chosen by query string: hit, comment and
 * trackback counts for one or more articles, one article's rendered comments, the visitor's login
 * state, or a calendar. Replies are plain strings split by "|||", so the script must split on that
 * marker. For a single article, LoadArticleInfo writes the counts and LoadComment then appends
 * "|||" and the comment HTML, so one reply carries both. ReBuildIndexFile keeps a timestamp in
 * Application["Today"] that every request shares.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Text;
using mBlog.Data;
using mBlog.Class;

public partial class Ajax : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // Expires of 0 asks the browser not to cache, since each reply reflects current counters
        // and login state.
        Response.Expires = 0;

        // Only the first matching key is handled, so a request carrying both allarticleid and
        // articleid counts as an index-page view and records no article hit.
        if (Request.QueryString["allarticleid"] != null)
        {
            LoadArticleInfo(Request.QueryString["allarticleid"]);
            ReBuildIndexFile();
        }
        else if (Request.QueryString["articleid"] != null)
        {
            // The hit is recorded before the counts are read, so the view count returned already
            // includes this visit.
            UpdateHits(Request.QueryString["articleid"]);
            this.LoadArticleInfo(Request.QueryString["articleid"]);
            LoadComment(Request.QueryString["articleid"]);
        }
        else if (Request.QueryString["action"] != null && Request.QueryString["action"] == "showlogininfo")
        {
            this.LoadLoginInfo();
        }
        else if (Request.QueryString["date"] != null)
        {
            Response.Write(mblog.BuildCalendarFile(DateTime.Parse(Request.QueryString["date"]), false));
        }
    }

    /// <summary>
    /// Counts an index-page view in TodayHits and regenerates the static index page at most once
    /// every 15 minutes. Application["Today"] holds the time of the last rebuild; on first use it
    /// is seeded from the index file's last write time, so a fresh application does not rebuild on
    /// its first request unless that file is already older than 15 minutes.
    /// </summary>
    private void ReBuildIndexFile()
    {
        if (Application["Today"] == null)
            Application["Today"] = IO.ReadFileLastWriteTime(mblog.BlogFolderPath + "Index" + mblog.HtmlName).ToString();

        // The day is compared with the stored rebuild time, not with the previous hit: if the last
        // rebuild was today TodayHits grows by one, otherwise it restarts at 1.
        if (System.DateTime.Now.Date.Equals(System.DateTime.Parse(Application["Today"].ToString()).Date))
        {
            string updateSqlStrCount = "UPDATE mBlog_Count SET TodayHits=TodayHits+1";
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, updateSqlStrCount);
        }
        else
        {
            string updateSqlStrCount = "UPDATE mBlog_Count SET TodayHits=1";
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, updateSqlStrCount);
        }

        // Example: last rebuild at 10:00 and a request at 10:16 gives 16 minutes, so the index is
        // rebuilt and the stamp moves to 10:16; a request at 10:10 only counts the hit.
        if ((System.DateTime.Now - System.DateTime.Parse(Application["Today"].ToString())).TotalMinutes > 15)
        {
            mblog.BuildIndexFile();
            Application["Today"] = System.DateTime.Now.ToString();
        }
    }

    /// <summary>
    /// Adds one to this article's Hits and one to both the site-wide TotalHits and TodayHits.
    /// </summary>
    private void UpdateHits(string articleId)
    {
        string updateSqlStrArticle = "UPDATE mBlog_Article SET Hits=Hits+1 WHERE ArticleId=@ArticleId";
        OleDbParameter prm = OleHelper.MakeInParam("@ArticleId", articleId);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, updateSqlStrArticle, prm);

        string updateSqlStrCount = "UPDATE mBlog_Count SET TotalHits=TotalHits+1,TodayHits=TodayHits+1";
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, updateSqlStrCount, prm);
    }

    /// <summary>
    /// Writes one fragment of comment, view and trackback counts per article id in a
    /// comma-separated list, with "|||" between fragments.
    /// </summary>
    private void LoadArticleInfo(string articleId)
    {
        StringBuilder sb = new StringBuilder();
        List<string> ids = new List<string>();

        foreach (string id in articleId.Split(','))
        {
            int value;

            // Only entries that parse as integers are kept, re-formatted from the int, so nothing
            // else from the query string reaches the SQL text built below; "5,x, 7" becomes "5,7".
            if (int.TryParse(id.Trim(), out value))
            {
                ids.Add(value.ToString());
            }
        }

        // Rows come back ordered by IsTop and then newest PostTime, not in the order the ids were
        // given, so the caller must match fragments to articles in that same order.
        string sqlStr = "SELECT CommentCount,Hits,TrackBackCount FROM mBlog_Article WHERE ArticleId IN (" + string.Join(",", ids.ToArray()) + ") ORDER BY IsTop,PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr);

        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            // Each row is prefixed with "|||" and the first three characters are cut at the end;
            // two rows give "||| | 评论：3 | 浏览：10 | 引用：0||| | 评论：1 | 浏览：4 | 引用：0", which after the
            // cut has the separator only between the fragments.
            sb.Append("|||");
            sb.Append(" | 评论：" + dr["CommentCount"].ToString());
            sb.Append(" | 浏览：" + dr["Hits"].ToString());
            sb.Append(" | 引用：" + dr["TrackBackCount"].ToString());
        }

        // With no rows the builder is empty, so an empty string is written instead of calling
        // Substring on it.
        Response.Write(sb.Length > 0 ? sb.ToString().Substring(3) : "");
    }

    /// <summary>
    /// Renders each comment of one article through the CommentView.html template, oldest first. The
    /// join keeps only comments whose article row exists. The response is ended after writing, so
    /// nothing written after this call reaches the client.
    /// </summary>
    private void LoadComment(string articleId)
    {
        StringBuilder sb = new StringBuilder();
        string isMember = null;
        string online = null;
        string sqlStr = "SELECT CommentId,CommentContent,MemberId,MemberName,mBlog_Comment.Url,Email,QQ,mBlog_Comment.PostTime FROM mBlog_Comment,mBlog_Article WHERE mBlog_Comment.ArticleId=mBlog_Article.ArticleId AND mBlog_Comment.ArticleId=@ArticleId ORDER BY mBlog_Comment.PostTime";
        OleDbParameter prm = OleHelper.MakeInParam("@ArticleId", articleId);
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr, prm);

        if (ds.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                online = "";

                // A MemberId of "0" marks a guest comment; any other value is shown as a member.
                if (dr["MemberId"].ToString() != "0")
                {
                    isMember = "会员";
                }
                else
                {
                    isMember = "游客";
                }

                // Url and Email each add a link to the info line only when non-empty, with the
                // value HTML-encoded in both the attribute and the title.
                if (dr["Url"].ToString() != null && dr["Url"].ToString().Length > 0)
                {
                    online = " | <a href=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\" target=\"_blank\" title=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\">网址</a>";
                }

                if (dr["Email"].ToString() != null && dr["Email"].ToString().Length > 0)
                {
                    online = online + " | <a href=\"mailto:" + Server.HtmlEncode(dr["Email"].ToString()) + "\" target=\"_blank\" title=\"mailto:" + Server.HtmlEncode(dr["Email"].ToString()) + "\">邮箱</a>";
                }

                // A QQ value of "0" is treated as none given.
                if (dr["QQ"].ToString() != "0")
                {
                    online = online + " | <span style=\"cursor:pointer;\" title=\"" + Server.HtmlEncode(dr["QQ"].ToString()) + "\">ＱＱ</span>";
                }

                // Each comment starts from a fresh copy of the template, so one row's replacements
                // do not carry into the next.
                StringBuilder sbComment = new StringBuilder(IO.ReadFile(mblog.TemplateFolderPath + "CommentView.html"));

                sbComment.Replace("<#MBLOG_COMMENT@MEMBERNAME#>", Server.HtmlEncode(dr["MemberName"].ToString()));
                sbComment.Replace("<#MBLOG_COMMENT@ISMEMBER#>", isMember);
                sbComment.Replace("<#MBLOG_COMMENT@COMMENTINFO#>", online);
                sbComment.Replace("<#MBLOG_COMMENT@COMMENTID#>", dr["CommentId"].ToString());
                // The comment text goes through mblog.UBBEncode, unlike the name and links, which
                // are HTML-encoded.
                sbComment.Replace("<#MBLOG_COMMENT@COMMENTCONTENT#>", mblog.UBBEncode(dr["CommentContent"].ToString()));
                sbComment.Replace("<#MBLOG_COMMENT@POSTTIME#>", dr["PostTime"].ToString());

                sb.Append(sbComment.ToString());
            }
        }
        else
        {
            sb.Append("<li>暂无评论！</li>");
        }

        // The leading "|||" separates this block from the counts LoadArticleInfo wrote earlier in
        // the same reply.
        Response.Write("|||" + sb.ToString());
        Response.End();
    }

    /// <summary>
    /// Writes the login line and profile fields as six "|||"-separated parts: status HTML, name,
    /// id, url, email and QQ. A visitor counts as logged in only when the mBlog cookie exists and
    /// the session holds a non-empty MemberId, which are the values Reg.aspx sets at sign-up.
    /// </summary>
    private void LoadLoginInfo()
    {
        StringBuilder sbInfo = new StringBuilder();

        if (Request.Cookies["mBlog"] != null && mBlog.Class.Session.Get("MemberId") != "")
        {
            sbInfo.Append(Server.UrlDecode(Request.Cookies["mBlog"]["MemberName"]) + "，已登录");

            bool isMaster;

            // The admin link is added only when the IsMaster cookie value parses as a boolean
            // true; a missing or malformed value leaves it out.
            if (bool.TryParse(Request.Cookies["mBlog"]["IsMaster"], out isMaster) && isMaster)
            {
                sbInfo.Append(" [<a href=\"/" + mblog.BlogFolder + "Admin/\">管理</a>]");
            }

            sbInfo.Append(" [<a href=\"/" + mblog.BlogFolder + "Login.aspx?action=logout\">退出</a>]");
            sbInfo.Append("|||" + Server.UrlDecode(Request.Cookies["mBlog"]["MemberName"].ToString()));
            sbInfo.Append("|||" + Request.Cookies["mBlog"]["MemberId"].ToString());
            sbInfo.Append("|||" + Request.Cookies["mBlog"]["Url"].ToString());
            sbInfo.Append("|||" + Request.Cookies["mBlog"]["Email"].ToString());
            sbInfo.Append("|||" + Request.Cookies["mBlog"]["QQ"].ToString());
        }
        else
        {
            sbInfo.Append("游客，未登录");
            // Fifteen pipes are five "|||" separators, so the guest reply also has six parts, the
            // last five empty.
            sbInfo.Append("|||||||||||||||");
        }

        Response.Write(sbInfo.ToString());
        Response.End();
    }
}
