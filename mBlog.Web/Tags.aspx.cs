/*
 * Lists each tag alphabetically with its article count, linking each one to Category.aspx filtered
 * by that tag, inside the shared page frame.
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

public partial class Tags : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		StringBuilder sb = new StringBuilder(IO.ReadFile(mblog.IncludeFolderPath + "Index.html"));

		sb.Replace("<#MBLOG_TITLE#>", "查看标签");
		sb.Replace("<#MBLOG_MAIN#>", IO.ReadFile(mblog.TemplateFolderPath + "Tags.html").Replace("<#MBLOG_TAGS#>", this.ShowTags()));
		sb.Replace("<#MBLOG_PAGE#>", "");
		Response.Write(sb.ToString());
	}

	private string ShowTags()
	{
		StringBuilder sbBody = new StringBuilder();
		string sqlStr = "SELECT TagName,ArticleCount FROM mBlog_Tag ORDER BY TagName";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr);

		if (ds.Tables[0].Rows.Count == 0)
		{
			// With no tags, a single placeholder item is written in place of the list.
			sbBody.Append("<li>暂无标签！</li>\r\n");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				sbBody.Append("<li>\r\n");
				// The tag is URL-encoded for the link and passed through Str.CutString with a
				// limit of 20 for the visible text. The title attribute keeps the name as stored.
				sbBody.Append("<a href=\"Category.aspx?tag=" + Server.UrlEncode(dr["TagName"].ToString()) + "\" title=\"" + dr["TagName"].ToString() + "\">" + Str.CutString(dr["TagName"].ToString(), 20) + "</a>\r\n");
				sbBody.Append(" [" + dr["ArticleCount"].ToString() + "]\r\n");
				sbBody.Append("</li>\r\n");
			}
		}

		return sbBody.ToString();
	}
}
