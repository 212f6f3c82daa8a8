/*
 * Serves the admin page for members: a paged list, an edit form and a delete confirmation, chosen
 * by the action query value. On the first edit request, ShowMemberInfo fills the form controls
 * from the member row. The posted form is handled by edit_ServerClick, which saves the fields and,
 * when given, a new password. ShowMemberList renders one page of members and sets PageBar, and
 * del_ServerClick removes the member row.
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

public partial class Admin_AdminMember : System.Web.UI.Page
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
            case "edit":
                // Only the first request binds the form; on postback the controls carry the posted
                // values to edit_ServerClick.
                if (!IsPostBack)
                {
                    editmember.Visible = true;

                    //绑定会员信息
                    ShowMemberInfo();
                }
                break;
            case "del":
                delmember.Visible = true;
                break;
            default:

                memberlist.Visible = true;

                break;
        }
    }

    /// <summary>
    /// 显示会员信息
    /// </summary>
    private void ShowMemberInfo()
    {
        string sqlStr =
        @"SELECT
		  MemberName,Url,Email,QQ,IsMaster
		FROM mBlog_Member
		WHERE MemberId=@MemberId";
        OleDbParameter prams = OleHelper.MakeInParam("@MemberId", Request.QueryString["id"]);
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr, prams);
        // Each matching row overwrites the controls, so no match leaves them unchanged, and if
        // several rows match the last one wins.
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            MemberName.Text = Server.HtmlEncode(dr["MemberName"].ToString());
            url.Value = dr["Url"].ToString();
            email.Value = dr["Email"].ToString();
            qq.Value = dr["QQ"].ToString();
            // IsMaster is read back through its text form, which Boolean.Parse accepts as "True"
            // or "False".
            ismaster.Checked = Boolean.Parse(dr["IsMaster"].ToString());
        }
    }


    protected string PageBar = null;

    /// <summary>
    /// 显示会员列表
    /// </summary>
    protected string ShowMemberList()
    {
        int i = 1;
        int intPageSize = 12;
        int intPageNow = 1;
        StringBuilder stringBuilder = new StringBuilder();
        //如果存在页码
        if (Request.QueryString["page"] != null)
        {
            intPageNow = int.Parse(Request.QueryString["page"]);
        }

        // Sorting by IsMaster first groups members by that flag; within each group the most recent
        // login comes first.
        string sqlStr =
        @"SELECT 
		  MemberId,MemberName,Url,Email,QQ,IsMaster,LastLoginIp,LastLoginTime
		FROM mBlog_Member
		ORDER BY IsMaster, LastLoginTime DESC
		";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr);
        int intRS = ds.Tables[0].Rows.Count;
        if (intRS != 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // Rows outside the current page's window of 12 are skipped; page 3 keeps rows 25
                // to 36.
                if (i > intPageSize * (intPageNow - 1) && i <= intPageSize * intPageNow)
                {
                    stringBuilder.Append("<ul class=\"list\">\r\n");
                    stringBuilder.Append("   <li class=\"membername\">" + Server.HtmlEncode(dr["MemberName"].ToString()) + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"ismaster\">" + dr["IsMaster"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"lastlogintime\">" + dr["LastLoginTime"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"operate\">[<a href=\"?action=edit&id=" + dr["MemberId"].ToString() + @""">修改</a>] [<a href=""?action=del&id=" + dr["MemberId"].ToString() + @"""" + ">删除</a>]</li>" + "\r\n");
                    stringBuilder.Append("</ul>\r\n");
                }

                i++;
            }
        }
        else
        {
            // A placeholder row is shown when there are no members.
            stringBuilder.Append("<ul class=\"list\">\r\n");
            stringBuilder.Append("   <li class=\"membername\">暂无会员！</li>\r\n");
            stringBuilder.Append("   <li class=\"ismaster\">－</li>\r\n");
            stringBuilder.Append("   <li class=\"lastlogintime\">0000-00-00 00:00:00</li>\r\n");
            stringBuilder.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
            stringBuilder.Append("</ul>\r\n");
        }

        // PageBar is set only here, after the list is built.
        PageBar = mBlog.Class.Pager.LoadPageBar(intPageNow, intPageSize, intRS, Request.Url.ToString());
        return stringBuilder.ToString();
    }

    /// <summary>
    /// 删除会员
    /// </summary>
    protected void del_ServerClick(object sender, EventArgs e)
    {
        // Only the member row is deleted; nothing else keyed by MemberId is touched here.
        string sqlStr = "DELETE FROM mBlog_Member WHERE MemberId=@MemberId";
        OleDbParameter prams = OleHelper.MakeInParam("@MemberId", Request.QueryString["id"]);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        Response.Redirect("AdminMember.aspx");
    }


    /// <summary>
    /// 编辑会员信息
    /// </summary>
    protected void edit_ServerClick(object sender, EventArgs e)
    {
        //修改资料
        string sqlStr = "UPDATE mBlog_Member SET Url=@Url,Email=@Email,QQ=@QQ,IsMaster=@IsMaster WHERE MemberId=@MemberId";
        // OLE DB binds parameters by position, so this order must follow the placeholders in the
        // UPDATE. The member name is not part of it and cannot be changed here.
        OleDbParameter[] prams = {
									    OleHelper.MakeInParam("@Url", url.Value.Trim()),
									    OleHelper.MakeInParam("@Email", email.Value.Trim()),
									    OleHelper.MakeInParam("@QQ", qq.Value.Trim()),
									    OleHelper.MakeInParam("@IsMaster",ismaster.Checked),
									    OleHelper.MakeInParam("@MemberId", Request.QueryString["id"])
								    };
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        //修改密码
        if (password.Value.Trim() != null && password.Value.Trim().Length > 0)
        {
            // This runs only when the trimmed password field is non-empty, so a blank field keeps
            // the stored password. Otherwise the trimmed value is stored as an MD5 hex digest, and
            // the column name is bracketed so it is read as a name.
            sqlStr = "UPDATE mBlog_Member SET [Password]=@Password WHERE MemberId=@MemberId";
            prams = new OleDbParameter[] {
									            OleHelper.MakeInParam("@Password", FormsAuthentication.HashPasswordForStoringInConfigFile(password.Value.Trim(), "MD5")),
 										    OleHelper.MakeInParam("@MemberId", Request.QueryString["id"])
								            };
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);
        }

        Response.Redirect("AdminMember.aspx");
    }

}
