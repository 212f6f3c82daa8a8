/*
 * Serves the admin page for comments: a paged list, newest first, and a delete confirmation,
 * chosen by the action query value. ShowCommentList reads every comment joined to its article,
 * renders only the rows of the current page and fills PageBar from the total count.
 * del_ServerClick lowers the article and site comment counters and then deletes the comment.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;

using mBlog.Data;
using mBlog.Class;

public partial class Admin_AdminComment : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //管理员
        if (mBlog.Class.Session.Get("IsMaster") != "True")
        {
            Response.Redirect("../Login.aspx");
        }

        switch (Request.QueryString["action"])
        {
            case "del":
                delcomment.Visible = true;
                break;
            default:
                commentlist.Visible = true;
                break;
        }
    }


    /// <summary>
    /// Empty until ShowCommentList runs; after that it holds the pager markup built from the page
    /// number, page size and total row count.
    /// </summary>
    protected string PageBar = null;

    /// <summary>
    /// 显示评论列表
    /// </summary>
    protected string ShowCommentList()
    {
        int i = 1;
        int intPageSize = 12;
        int intPageNow = 1;
        StringBuilder stringBuilder = new StringBuilder();
        //如果存在页码
        if (Request.QueryString["page"] != null)
        {
            // The page number stays 1 when the query has no page value.
            intPageNow = int.Parse(Request.QueryString["page"]);
        }

        // The join keeps only comments whose article row exists, and the article's Url is aliased
        // ArticleUrl for the link.
        string sqlStr =
        @"SELECT 
		  CommentId, CommentContent, mBlog_Comment.ArticleId, MemberId, MemberName, QQ, mBlog_Comment.Url, mBlog_Article.Url AS ArticleUrl, Email, mBlog_Comment.PostTime
		FROM mBlog_Comment, mBlog_Article
		WHERE mBlog_Comment.ArticleId=mBlog_Article.ArticleId
		ORDER BY mBlog_Comment.PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr);
        int intRS = ds.Tables[0].Rows.Count;
        //如果有评论
        if (intRS != 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // i counts rows from 1, and only rows inside the current page's window are
                // rendered; with 12 per page, page 2 keeps rows 13 to 24. All rows are still
                // fetched and walked.
                if (i > intPageSize * (intPageNow - 1) && i <= intPageSize * intPageNow)
                {
                    stringBuilder.Append("<ul class=\"list\">\r\n");
                    // The link opens the article's static page with the comment id as the anchor.
                    // The content has its UBB code cleared and goes through Str.CutString with 50.
                    stringBuilder.Append("   <li class=\"commentcontent\"><a href=\"../" + mblog.HtmlFolder + dr["ArticleUrl"].ToString() + "#" + dr["CommentId"].ToString() + "\" target=\"_blank\">" + Str.CutString(mblog.ClearUBBCode(dr["CommentContent"].ToString()), 50) + "</a></li>\r\n");
                    stringBuilder.Append("   <li class=\"posttime\">" + dr["PostTime"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"operate\">[<a href=\"javascript:view(" + dr["CommentId"].ToString() + @")"">查看</a>] [<a href=""?action=del&id=" + dr["CommentId"].ToString() + "&articleid=" + dr["ArticleId"].ToString() + @"""" + ">删除</a>]</li>" + "\r\n");
                    stringBuilder.Append("</ul>\r\n");

                    // This hidden block carries the comment id in its element id, the same id the
                    // view call in the link above receives; member fields are HTML-encoded.
                    stringBuilder.Append("<ul class=\"postmember\" id=\"postmember" + dr["CommentId"].ToString() + "\" style=\"display: none;\">\r\n");
                    stringBuilder.Append("   <li>昵称：" + Server.HtmlEncode(dr["MemberName"].ToString()) + "</li>\r\n");
                    stringBuilder.Append("   <li>网址：<a href=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\">" + Server.HtmlEncode(dr["Url"].ToString()) + "</a></li>\r\n");
                    stringBuilder.Append("   <li>邮件：" + Server.HtmlEncode(dr["Email"].ToString()) + "</li>\r\n");
                    stringBuilder.Append("   <li>ＱＱ：" + Server.HtmlEncode(dr["QQ"].ToString()) + "</li>\r\n");
                    stringBuilder.Append("</ul>\r\n");
                }

                i++;
            }
        }
        else
        {
            // A single placeholder row stands in when there are no comments.
            stringBuilder.Append("<ul class=\"list\">\r\n");
            stringBuilder.Append("   <li class=\"commentcontent\">暂无评论！</li>\r\n");
            stringBuilder.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
            stringBuilder.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
            stringBuilder.Append("</ul>\r\n");
        }

        PageBar = mBlog.Class.Pager.LoadPageBar(intPageNow, intPageSize, intRS, Request.Url.ToString());
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 删除评论
    /// </summary>
    protected void del_ServerClick(object sender, EventArgs e)
    {
        //将文章的评论次数减1
        string sqlStr = "UPDATE mBlog_Article SET CommentCount=CommentCount-1 WHERE ArticleId IN (SELECT ArticleId FROM mBlog_Comment WHERE CommentId=@CommentId)";
        // Both counter updates find the comment through a subquery, so they must run before the
        // DELETE; once the row is gone they would match nothing. For an unknown id neither counter
        // changes.
        OleDbParameter prams = OleHelper.MakeInParam("@CommentId", Request.QueryString["id"]);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        //将网站的评论次数减1
        sqlStr = "UPDATE mBlog_Count SET CommentCount=CommentCount-1 WHERE EXISTS (SELECT 0 FROM mBlog_Comment WHERE CommentId=@CommentId)";
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        //删除评论
        sqlStr = "DELETE FROM mBlog_Comment WHERE CommentId=@CommentId";
        prams = OleHelper.MakeInParam("@CommentId", Request.QueryString["id"]);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        Response.Redirect("AdminComment.aspx");
    }

}
