/*
 * Guestbook admin page. Page_Load checks the master session flag, then the action query value
 * picks the delete panel or the list panel. The markup calls ShowGuestBookList, which builds the
 * current page of messages as HTML and fills PageBar on the way, so PageBar is only ready after
 * the list has been built. The delete button lowers the stored guestbook total, then removes the
 * message named by the id query value.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using mBlog.Data;
using System.Data.OleDb;
using System.Data;
using mBlog.Class;

public partial class Admin_AdminGuestBook : System.Web.UI.Page
{
	#region 方法
	/// <summary>
	/// Holds the pager HTML. It stays null until ShowGuestBookList has run.
	/// </summary>
	protected String PageBar = null;
	#endregion

	protected void Page_Load(object sender, EventArgs e)
	{
		//是否为管理员
		if (mBlog.Class.Session.Get("IsMaster") != "True")
		{
			Response.Redirect("../Login.aspx");
		}

		// Any action other than del, including no action at all, shows the list.
		switch (Request.QueryString["action"])
		{
			case "del":
				delguestbook.Visible = true;
				break;
			default:
				guestbooklist.Visible = true;
				break;
		}
	}

	/// <summary>
	/// 显示留言列表
	/// </summary>
	protected String ShowGuestBookList()
	{
		int i = 1;
		int intPageSize = 12;//每页显示篇数
		int intCurrPage = 1;//当前页数
		StringBuilder strTemp = new StringBuilder();

		if (Request.QueryString["page"] != null)
		{
			// The page value must parse as an integer, or int.Parse throws.
			intCurrPage = int.Parse(Request.QueryString["page"]);
		}

		string strSql = "SELECT GuestBookId,GuestBookContent,MemberId,MemberName,QQ,Url,Email,PostTime FROM mBlog_GuestBook ORDER BY PostTime DESC";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
		int RecordCount = ds.Tables[0].Rows.Count;
		if (RecordCount == 0)
		{
			strTemp.Append("<ul class=\"list\">\r\n");
			strTemp.Append("   <li class=\"guestbookcontent\">暂无留言！</li>\r\n");
			strTemp.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
			strTemp.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
			strTemp.Append("</ul>\r\n");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{

				// i is the 1-based row number in newest-first order, and page p keeps rows
				// 12*(p-1)+1 to 12*p; for page 2 that is rows 13 to 24. Every row is fetched, and
				// rows outside the page are skipped here.
				if (i > intPageSize * (intCurrPage - 1) && i <= intPageSize * intCurrPage)
				{
					strTemp.Append("<ul class=\"list\">\r\n");
					// The link opens the public guestbook at the same page number, jumping to the
					// message's id anchor. UBB codes are stripped first, then the text is cut with
					// Str.CutString and 50.
					strTemp.Append("   <li class=\"guestbookcontent\"><a href=\"../GuestBook.aspx?page=" + intCurrPage + "#" + dr["GuestBookId"].ToString() + "\" target=\"_blank\">" + Str.CutString(mblog.ClearUBBCode(dr["GuestBookContent"].ToString()), 50) + "</a></li>\r\n");
					strTemp.Append("   <li class=\"posttime\">" + dr["PostTime"].ToString() + "</li>\r\n");
					strTemp.Append("   <li class=\"operate\">[<a href=\"javascript:view(" + dr["GuestBookId"].ToString() + ")\">查看</a>] [<a href=\"?action=del&id=" + dr["GuestBookId"].ToString() + "\">删除</a>]</li>\r\n");
					strTemp.Append("</ul>\r\n");
					// This hidden block is tied to the message id through its postmember id, which
					// the view(id) link in the row above uses.
					strTemp.Append("<ul class=\"postmember\" id=\"postmember" + dr["GuestBookId"].ToString() + "\" style=\"display: none;\">\r\n");
					strTemp.Append("   <li>昵称：" + Server.HtmlEncode(dr["MemberName"].ToString()) + "</li>\r\n");
					strTemp.Append("   <li>网址：<a href=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\">" + Server.HtmlEncode(dr["Url"].ToString()) + "</a></li>\r\n");
					strTemp.Append("   <li>邮件：" + Server.HtmlEncode(dr["Email"].ToString()) + "</li>\r\n");
					strTemp.Append("   <li>ＱＱ：" + Server.HtmlEncode(dr["QQ"].ToString()) + "</li>\r\n");
					strTemp.Append("</ul>\r\n");

				}
				i++;
			}
		}


		PageBar = Pager.LoadPageBar(intCurrPage, intPageSize, RecordCount, Request.Url.ToString());

		return strTemp.ToString();
	}

	protected void del_ServerClick(object sender, EventArgs e)
	{
		// The EXISTS test lowers the total only when the id matches a stored message, so it must
		// run before the DELETE; a stale or repeated id leaves the total as it was.
		string strSql = "UPDATE mBlog_Count SET GuestBookCount=GuestBookCount-1 WHERE EXISTS (SELECT 0 FROM mBlog_GuestBook WHERE GuestBookId=@GuestBookId)";
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, OleHelper.MakeInParam("@GuestBookId", Request.QueryString["id"]));

		strSql = "DELETE FROM mBlog_GuestBook WHERE GuestBookId=@GuestBookId";
		OleDbParameter param = OleHelper.MakeInParam("@GuestBookId", Request.QueryString["id"]);
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		Response.Redirect("AdminGuestBook.aspx");
	}
}
