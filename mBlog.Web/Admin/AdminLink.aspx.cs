/*
 * Admin page for the blog's link entries in the mBlog_Link table, open only when the session flag
 * IsMaster is set. Page_Load reads the action query value and shows one of three panels: edit
 * (filled once by ShowLinkInfo), delete, or the paged list whose HTML the markup gets from
 * ShowLinkList. The id query value carries the chosen link across requests, so the button handlers
 * read it again for their UPDATE or DELETE and then redirect back to the list.
 */
using System;
using System.Text;
using System.Data;
using System.Data.OleDb;

using mBlog.Data;
using mBlog.Class;

public partial class Admin_AdminLink : System.Web.UI.Page
{
    /// <summary>
    /// Pager navigation HTML, set only as a side effect of ShowLinkList, so it holds a value only
    /// after that method has run during rendering.
    /// </summary>
    protected string PageBar = null;
    protected void Page_Load(object sender, EventArgs e)
    {
        // A missing session value, or any value other than the exact string True, counts as not an
        // administrator.
        bool IsMaster = mBlog.Class.Session.Get("IsMaster") == "True";
        if (!IsMaster)
        {
            Response.Redirect("../Login.aspx");
        }
        switch (Request.QueryString["action"])
        {
            case "edit":
                // Fields are filled only on the first GET; on postback they keep the submitted
                // values, so edit_ServerClick reads what the user typed rather than the stored
                // row.
                if (!IsPostBack)
                {
                    editlink.Visible = true;
                    ShowLinkInfo();
                }
                break;
            case "del":
                dellink.Visible = true;
                break;
            default:
                linklist.Visible = true;
                break;
        }
    }
    private void ShowLinkInfo()
    {
        string strSql = "SELECT WebName,Url,Logo,WebInfo,Master,IsLogo FROM mBlog_Link WHERE LinkId=@LinkId";
        OleDbParameter PId = OleHelper.MakeInParam("@LinkId", Request.QueryString["id"]);
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql, PId);
        // With no matching row the fields stay empty; with several rows the last one wins.
        foreach (DataRow Row in ds.Tables[0].Rows)
        {
            webname.Value = Row["WebName"].ToString();
            url.Value = Row["Url"].ToString();
            logo.Value = Row["Logo"].ToString();
            webinfo.Value = Row["WebInfo"].ToString();
            master.Value = Row["Master"].ToString();
            islogo.Checked = bool.Parse(Row["IsLogo"].ToString());
        }
    }
    protected string ShowLinkList()
    {
        int i = 1;
        int PageSize = 12;
        int PageNumber = 1;
        StringBuilder Builder = new StringBuilder();
        if (Request.QueryString["page"] != null) { PageNumber = int.Parse(Request.QueryString["page"]); }
        string strSql = "SELECT LinkId,WebName,Url,IsLogo,PostTime FROM mBlog_Link ORDER BY IsLogo,PostTime DESC";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
        int LinkCount = ds.Tables[0].Rows.Count;
        // An empty table gives one placeholder row, and the pager is still built with a count of
        // zero.
        if (LinkCount == 0)
        {
            Builder.Append("<ul class=\"list\">\r\n");
            Builder.Append("   <li class=\"webname\">暂无链接！</li>\r\n");
            Builder.Append("   <li class=\"islogo\">－－</li>\r\n");
            Builder.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
            Builder.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
            Builder.Append("</ul>\r\n");
            PageBar = Pager.LoadPageBar(PageNumber, PageSize, LinkCount, Request.Url.ToString());
            return Builder.ToString();
        }
        foreach (DataRow Row in ds.Tables[0].Rows)
        {
            // Every row is fetched and filtered here, with i counting from 1: with PageSize 12 and
            // page 2, only rows 13 through 24 are appended.
            if (i > (PageSize * (PageNumber - 1)) && i <= PageSize * PageNumber)
            {
                Builder.Append("<ul class=\"list\">\r\n");
                Builder.Append("   <li class=\"webname\"><a href=\"" + Server.HtmlEncode(Row["Url"].ToString()) + "\" target=\"_blank\">" + Server.HtmlEncode(Row["WebName"].ToString()) + "</a></li>\r\n");
                Builder.Append("   <li class=\"islogo\">" + Row["IsLogo"].ToString() + "</li>\r\n");
                Builder.Append("   <li class=\"posttime\">" + Row["PostTime"].ToString() + "</li>\r\n");
                // The edit and delete links point back to this page with action and id, which
                // Page_Load and the handlers read.
                Builder.Append("   <li class=\"operate\">[<a href=\"?action=edit&id=" + Row["LinkId"].ToString() + "\">修改</a>] [<a href=\"?action=del&id=" + Row["LinkId"].ToString() + "\">删除</a>]</li>\r\n");
                Builder.Append("</ul>\r\n");
            }
            i++;
        }
        PageBar = Pager.LoadPageBar(PageNumber, PageSize, LinkCount, Request.Url.ToString());
        return Builder.ToString();
    }
    protected void del_ServerClick(object sender, EventArgs e)
    {
        string strSql = "DELETE FROM mBlog_Link WHERE LinkId=@LinkId";
        OleDbParameter PId = OleHelper.MakeInParam("@LinkId", Request.QueryString["id"]);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, PId);
        Response.Redirect("AdminLink.aspx");
    }
    protected void edit_ServerClick(object sender, EventArgs e)
    {
        string strSql = "UPDATE mBlog_Link SET WebName=@WebName,Url=@Url,Logo=@Logo,WebInfo=@WebInfo,IsLogo=@IsLogo WHERE LinkId=@LinkId";
        // OleDb binds parameters by position, not by name, so this array must keep the same order
        // as the placeholders in strSql.
        OleDbParameter[] PArray ={
                                     OleHelper.MakeInParam("@WebName",webname.Value.Trim()),
                                     OleHelper.MakeInParam("@Url",url.Value.Trim()),
                                     OleHelper.MakeInParam("@Logo",logo.Value.Trim()),
                                     OleHelper.MakeInParam("@WebInfo",webinfo.Value.Trim()),
                                     OleHelper.MakeInParam("@IsLogo",islogo.Checked),
                                     OleHelper.MakeInParam("@LinkId",Request.QueryString["id"])};
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, PArray);
        Response.Redirect("AdminLink.aspx");
    }
}
