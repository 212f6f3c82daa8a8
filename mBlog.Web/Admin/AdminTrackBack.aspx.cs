/*
 * Trackback admin page. Page_Load checks the master session flag, then the action query value
 * picks the delete panel or the list panel. ShowTrackBackList, called from the markup, builds the
 * current page of trackbacks as HTML and sets PageBar as a side effect. Deleting first lowers the
 * site-wide trackback total, then lowers the owning article's count, and only then removes the
 * row. Both lowering steps find their target through the trackback row, so they must run while it
 * still exists.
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

public partial class Admin_AdminTrackBack : System.Web.UI.Page
{
	#region 方法
	/// <summary>
	/// Holds the pager HTML. It stays null until ShowTrackBackList has run.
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

		switch (Request.QueryString["action"])
		{
			case "del":
				deltrackback.Visible = true;
				break;
			default:
				trackbacklist.Visible = true;
				break;
		}
	}

	/// <summary>
	/// 显示引用列表
	/// </summary>
	protected String ShowTrackBackList()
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

		string strSql = "SELECT TrackBackId,ArticleId,Title,BlogName,Excerpt,Url,PostTime FROM mBlog_TrackBack ORDER BY PostTime DESC";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
		int RecordCount = ds.Tables[0].Rows.Count;
		if (RecordCount == 0)
		{
			strTemp.Append("<ul class=\"list\">\r\n");
			strTemp.Append("   <li class=\"blogtitle\">暂无引用！</li>\r\n");
			strTemp.Append("   <li class=\"blogname\">－－－－－－－－－</li>\r\n");
			strTemp.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
			strTemp.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
			strTemp.Append("</ul>\r\n");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{

				// i is the 1-based row number in newest-first order, and page p shows rows
				// 12*(p-1)+1 to 12*p; page 3 covers rows 25 to 36.
				if (i > intPageSize * (intCurrPage - 1) && i <= intPageSize * intCurrPage)
				{
					strTemp.Append("<ul class=\"list\">\r\n");
					strTemp.Append("   <li class=\"blogtitle\"><a href=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\" target=\"_blank\" title=\"" + Server.HtmlEncode(dr["Title"].ToString()) + "\">" + Server.HtmlEncode(dr["Title"].ToString()) + "</a></li>\r\n");
					strTemp.Append("   <li class=\"blogname\"><a href=\"" + Server.HtmlEncode(dr["Url"].ToString()) + "\" target=\"_blank\" title=\"" + Server.HtmlEncode(dr["BlogName"].ToString()) + "\">" + Server.HtmlEncode(dr["BlogName"].ToString()) + "</a></li>\r\n");
					strTemp.Append("   <li class=\"posttime\">" + dr["PostTime"].ToString() + "</li>\r\n");
					strTemp.Append("   <li class=\"operate\">[<a href=\"javascript:view(" + dr["TrackBackId"].ToString() + ")\">查看</a>] [<a href=\"?action=del&id=" + dr["TrackBackId"].ToString() + "&articleid=" + dr["ArticleId"].ToString() + "\">删除</a>]</li>\r\n");
					strTemp.Append("</ul>\r\n");
					// This changes only the in-memory DataRow used for the rendering below. The
					// stored excerpt is not touched.
					if (dr["Excerpt"].ToString().Length == 0)
					{
						dr["Excerpt"] = "暂无摘要！";
					}
					// HTML is stripped, then the text is encoded, and only after that are CRLF
					// pairs turned into <br />, so those tags survive the encoding.
					strTemp.Append("<h3 id=\"excerpt" + dr["TrackBackId"].ToString() + "\" style=\"display: none;\">日志摘要：<br />" + Server.HtmlEncode(Str.ClearHTMLCode(dr["Excerpt"].ToString())).Replace("\r\n", "<br />") + "</h3>\r\n");

				}
				i++;
			}
		}

		PageBar = Pager.LoadPageBar(intCurrPage, intPageSize, RecordCount, Request.Url.ToString());

		return strTemp.ToString();
	}

	protected void del_ServerClick(object sender, EventArgs e)
	{
		// The EXISTS test lowers the total only when the id matches a trackback, so a stale or
		// repeated id changes nothing.
		string strSql = "UPDATE mBlog_Count SET TrackBackCount=TrackBackCount-1 WHERE EXISTS (SELECT 0 FROM mBlog_TrackBack WHERE TrackBackId=@TrackBackId)";
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, OleHelper.MakeInParam("@TrackBackId", Request.QueryString["id"]));

		// The article is found through the trackback row's ArticleId, so this step has to come
		// before the DELETE; an unknown id matches no article.
		strSql = "UPDATE mBlog_Article SET TrackBackCount=TrackBackCount-1 WHERE ArticleId IN (SELECT ArticleId FROM mBlog_TrackBack WHERE TrackBackId=@TrackBackId)";
		OleDbParameter param = OleHelper.MakeInParam("@TrackBackId", Request.QueryString["id"]);
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		strSql = "DELETE FROM mBlog_TrackBack WHERE TrackBackId=@TrackBackId";
		// A new parameter object is built for the final statement, again from the id query value.
		param = OleHelper.MakeInParam("@TrackBackId", Request.QueryString["id"]);
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		Response.Redirect("AdminTrackBack.aspx");
	}
}
