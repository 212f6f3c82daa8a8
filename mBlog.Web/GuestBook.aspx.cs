/*
 * Shows the guestbook as pages of 12 messages inside the Index.html layout. Page_Load calls
 * ShowGuestBook while it builds the main section. ShowGuestBook loads every message newest first
 * and renders only the rows for the requested page through the GuestBookView.html template. It
 * also stores the pager markup in the PageBar field, so PageBar can be read only after
 * ShowGuestBook has returned.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using System.Text;
using mBlog.Data;
using mBlog.Class;

/// <summary>
/// 博客留言处理类
/// </summary>
public partial class GuestBook : System.Web.UI.Page
{
    /// <summary>
    /// Set by ShowGuestBook as a side effect and null until that call.
    /// </summary>
    protected string PageBar = null;

    /// <summary>
    /// 页加载
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">事件</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        StringBuilder sb = new StringBuilder((IO.ReadFile(mblog.IncludeFolderPath + "Index.html")));
        sb.Replace("<#MBLOG_TITLE#>", "留言本");
        // ShowGuestBook runs inside this line, which fills PageBar before the next line reads it.
        sb.Replace("<#MBLOG_MAIN#>", (IO.ReadFile(mblog.TemplateFolderPath + "GuestBook.html")).Replace("<#MBLOG_GUESTBOOK#>", ShowGuestBook()));
        sb.Replace("<#MBLOG_PAGE#>", PageBar);
        Response.Write(sb);
        Response.End();
    }

    /// <summary>
    /// 显示留言
    /// </summary>
    /// <returns>留言列表</returns>
    private string ShowGuestBook()
    {
        int iRecord = 1;
        int iPageSize = 12; // 每页显示数量
        int iCurrentPage = 1;
        StringBuilder sbGuestBook = new StringBuilder();
        string sIsMember;
        // The page number is 1-based and defaults to the first page.
        if (Request.QueryString["page"] != null)
        {
            iCurrentPage = int.Parse(Request.QueryString["page"]);
        }
        string sql = "SELECT GuestBookId,GuestBookContent,MemberId,MemberName,Url,Email,QQ,PostTime FROM mBlog_GuestBook ORDER BY mBlog_GuestBook.PostTime DESC";
        // Every message is loaded, and paging happens in the loop below rather than in SQL.
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sql);
        int recordCount = ds.Tables[0].Rows.Count;
        if (recordCount == 0)
        {
            sbGuestBook.Append("<ul>\r\n");
            sbGuestBook.Append("    <li>暂无留言！</li>\r\n");
            sbGuestBook.Append("</ul>\r\n");
        }
        else
        {
            foreach (DataRow row in ds.Tables[ 0 ].Rows)
            {
                // Keeps only the rows for the current page; with 12 per page, page 2 keeps
                // positions 13 through 24.
                if (iRecord > iPageSize * (iCurrentPage - 1) && iRecord <= iPageSize * iCurrentPage)
                {
                    string sGuestBookInfo="";
                    // A MemberId of 0 marks a guest post, and any other id is labelled as a
                    // member.
                    if (row["MemberId"].ToString() != "0")
                    {
                        sIsMember = "会员";
                    }
                    else
                    {
                        sIsMember = "游客";
                    }
                    // Each optional contact piece is added only when present, and each is prefixed
                    // with " | " so they join into one line.
                    if (row["Url"].ToString()!=null && row["Url"].ToString().Length>0)
                    {
                        sGuestBookInfo = " | <a href=\"" + Server.HtmlEncode(row["Url"].ToString()) + "\" target=\"_blank\" title=\"" + Server.HtmlEncode(row["Url"].ToString()) + "\">网址</a>";
                    }
                    if (row["Email"].ToString() != null && row["Email"].ToString().Length > 0)
                    {
                        sGuestBookInfo = sGuestBookInfo + " | <a href=\"mailto:" + Server.HtmlEncode(row["Email"].ToString()) + "\" target=\"_blank\" title=\"mailto:" + Server.HtmlEncode(row["Email"].ToString()) + "\">邮箱</a>";
                    }
                    // A QQ value of "0" means none was given; otherwise the number appears only in
                    // the tooltip.
                    if (row["QQ"].ToString() != "0")
                    {
                        sGuestBookInfo = sGuestBookInfo + " | <span style=\"cursor:pointer;\" title=\"" + Server.HtmlEncode(row["QQ"].ToString()) + "\">ＱＱ</span>";
                    }

                    // The view template is read from disk again for each message on the page.
                    StringBuilder sb = new StringBuilder(IO.ReadFile(mblog.TemplateFolderPath + "GuestBookView.html"));
                    sb.Replace("<#MBLOG_GUESTBOOK@MEMBERNAME#>", Server.HtmlEncode(row["MemberName"].ToString()));
                    sb.Replace("<#MBLOG_GUESTBOOK@ISMEMBER#>", sIsMember);
                    sb.Replace("<#MBLOG_GUESTBOOK@GUESTBOOKINFO#>", sGuestBookInfo);
                    sb.Replace("<#MBLOG_GUESTBOOK@GUESTBOOKID#>", row["GuestBookId"].ToString());
                    // Message content goes through mblog.UBBEncode, while the name and contact
                    // fields use HtmlEncode.
                    sb.Replace("<#MBLOG_GUESTBOOK@GUESTBOOKCONTENT#>", mblog.UBBEncode(row["GuestBookContent"].ToString()));
                    sb.Replace("<#MBLOG_GUESTBOOK@POSTTIME#>", row["PostTime"].ToString());
                    sbGuestBook.Append(sb);
                }
                iRecord++;
            }
        }
        // The pager uses the total message count, not just the rows on this page.
        PageBar = Pager.LoadPageBar(iCurrentPage, iPageSize, recordCount, Request.Url.ToString());
        return sbGuestBook.ToString();
    }
}
