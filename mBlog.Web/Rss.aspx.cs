/*
 * Builds an RSS 2.0 feed by hand from the blog settings and the newest articles, optionally
 * limited to one category, and writes it as text/xml.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using mBlog.Data;
using System.Data.OleDb;

/// <summary>
/// 博客RSS处理类
/// </summary>
public partial class Rss : System.Web.UI.Page
{
    private void Page_Load(object sender, System.EventArgs e)
    {
        StringBuilder sb = new StringBuilder();
        #region 显示RSS代码
        sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
        sb.Append("<rss version=\"2.0\">\r\n");
        sb.Append("<channel>\r\n");
        sb.Append("<title>" + mblog.BlogName + "</title>\r\n");
        sb.Append("<link></link>\r\n");
        sb.Append("<description>" + mblog.BlogInfo + "</description>\r\n");
        sb.Append("<copyright>" + mblog.Copyright + "</copyright>\r\n");

        // Takes at most mblog.PageSize articles joined with their category, and the count is
        // placed directly into the SQL text.
        string sql = "SELECT TOP " + mblog.PageSize + " ArticleTitle,ArticleExcerpt,mBlog_Article.CategoryId,CategoryName,Url,PostTime FROM mBlog_Article,mBlog_Category WHERE mBlog_Article.CategoryId=mBlog_Category.CategoryId";
        // When no id is given, an empty parameter is passed so that one ExecuteDataSet call serves
        // both cases.
        OleDbParameter para = new OleDbParameter();
        if (Request.QueryString["id"]!=null)
        {
            sql += " AND mBlog_Category.CategoryId=@CategoryId";
            para = OleHelper.MakeInParam("@CategoryId", Request.QueryString["id"]);
        }
        // Uses the same order as the category page: IsTop first, then newest PostTime.
        sql += " ORDER BY IsTop,PostTime DESC";

        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sql, para);
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            sb.Append("<item>\r\n");
            sb.Append("<title>" + dr["ArticleTitle"].ToString() + "</title>\r\n");
            // The item link is HtmlFolder followed by the article's stored Url.
            sb.Append("<link>" + mblog.HtmlFolder + dr["Url"].ToString() + "</link>\r\n");
            // The excerpt is wrapped in CDATA so its HTML markup is kept as text inside the feed.
            sb.Append("<description><![CDATA[" + dr["ArticleExcerpt"].ToString() + "]]></description>\r\n");
            // PostTime is written with its default ToString format.
            sb.Append("<pubDate>" + dr["PostTime"].ToString() + "</pubDate>\r\n");
            sb.Append("</item>\r\n");
        }
        sb.Append("</channel>\r\n");
        sb.Append("</rss>\r\n");
        #endregion
        Response.ContentType = "text/xml";
        Response.Write(sb);
    }
}
