/*
 * Serves the admin page for tags to a session whose IsMaster value is "True". On the first request
 * ShowTagsList renders a paged list, and with action=edit the chosen row becomes a text field
 * named tagname. On postback UpdateTag renames that tag, or for any other action inserts a new tag
 * from the same form field, then redirects back to the list. A del action shows the confirmation
 * whose handler deletes the tag row.
 */
using System;
using System.Data;
using System.Text;
using System.Data.OleDb;
using mBlog.Class;
using mBlog.Data;

public partial class Admin_AdminTags : System.Web.UI.Page
{
	/// <summary>
	/// Set by ShowTagsList only on non-postback requests.
	/// </summary>
	public string PageBar = null;

	protected void Page_Load(object sender, EventArgs e)
	{
		//验证是否已经登录
		bool IsMaster = mBlog.Class.Session.Get("IsMaster") == "True";
		if (!IsMaster)
		{
			Response.Redirect("../Login.aspx");
		}

		switch (Request.QueryString["action"])
		{
			case "edit":
				taglist.Visible = true;
				UpdateTag();
				addtag.Visible = false;
				break;
			case "del":
				deltag.Visible = true;
				break;
			default:
				taglist.Visible = true;
				UpdateTag();
				break;
		}

	}

	/// <summary>
	/// 更新TAG
	/// </summary>
	protected void UpdateTag()
	{
		// Only postbacks write; a first load passes straight through to the list.
		if (IsPostBack)
		{
			if (Request.QueryString["action"] == "edit")
			{
				string strSql = "UPDATE mBlog_Tag SET TagName=@TagName WHERE TagId=@TagId";
				OleDbParameter[] param = {
										OleHelper.MakeInParam("@TagName",Request.Form["tagname"]),
										OleHelper.MakeInParam("@TagId",Request.QueryString["id"])
									};
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);
			}
			else
			{
				// Only TagName is supplied for a new tag.
				string strSql = "INSERT INTO mBlog_Tag(TagName) VALUES(@TagName)";
				OleDbParameter param = OleHelper.MakeInParam("@TagName", Request.Form["tagname"]);
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);
			}

			Response.Redirect("AdminTags.aspx");
		}
	}

	protected string ShowTagsList()
	{
		int pagesize = 11;            //每页显示的数量
		int page = 1;
		StringBuilder sb = new StringBuilder();

		//处理页码
		if (Request.QueryString["page"] != null)
		{
			page = int.Parse(Request.QueryString["page"]);
		}

		if (!IsPostBack)
		{
			int i = 1;
			string strSql = "SELECT TagId,TagName,ArticleCount FROM mBlog_Tag ORDER BY TagId DESC";
			DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);

			//总数量
			int count = ds.Tables[0].Rows.Count;
			if (count > 0)
			{
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					// Each page holds 11 rows; page 3 shows rows 23 to 33.
					if (i > (pagesize * (page - 1)) && i <= (pagesize * page))
					{
						// The row being edited becomes an input whose posted value UpdateTag reads
						// as tagname.
						if (Request.QueryString["action"] == "edit" && Request.QueryString["id"] == dr["TagId"].ToString())
						{
							sb.Append("<ul class=\"list\">\r\n");
							sb.Append("   <li class=\"tagname\"><input type=\"text\" id=\"tagname\" name=\"tagname\" size=\"50\" value=\"" + dr["TagName"].ToString() + "\" /></li>\r\n");
							sb.Append("   <li class=\"articlecount\">" + dr["ArticleCount"].ToString() + "</li>\r\n");
							sb.Append("   <li class=\"operate\"><input type=\"submit\" value=\"修改\" onClick=\"return ValidTagName();\" /> [<a href=\"?action=del&id=" + dr["TagId"].ToString() + "\">删除</a>]</li>\r\n");
							sb.Append("</ul>\r\n");
						}
						else
						{
							sb.Append("<ul class=\"list\">\r\n");
							sb.Append("   <li class=\"tagname\">" + dr["TagName"].ToString() + "</li>\r\n");
							sb.Append("   <li class=\"articlecount\">" + dr["ArticleCount"].ToString() + "</li>\r\n");
							sb.Append("   <li class=\"operate\">[<a href=\"?action=edit&id=" + dr["TagId"].ToString() + "\">修改</a>] [<a href=\"?action=del&id=" + dr["TagId"].ToString() + "\">删除</a>]</li>\r\n");
							sb.Append("</ul>\r\n");
						}
					}
					i++;
				}
			}

			PageBar = Pager.LoadPageBar(page, pagesize, count, Request.Url.ToString());
		}

		return sb.ToString();
	}

	protected void del_ServerClick(object sender, EventArgs e)
	{
		string strSql = "DELETE FROM mBlog_Tag WHERE TagId=@TagId";
		OleDbParameter param = OleHelper.MakeInParam("@TagId", Request.QueryString["id"]);
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		Response.Redirect("AdminTags.aspx");
	}
}
