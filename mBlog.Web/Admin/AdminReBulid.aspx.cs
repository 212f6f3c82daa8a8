/*
 * Admin page, open only when the session flag IsMaster is set, that regenerates the blog's static
 * files: one button rebuilds a file for every ArticleId in mBlog_Article, the other rebuilds the
 * index file.
 */
using System;
using System.Data;

using mBlog.Data;

public partial class Admin_AdminReBulid : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        bool IsMaster = mBlog.Class.Session.Get("IsMaster") == "True";
        if (!IsMaster)
        {
            Response.Redirect("../Login.aspx");
        }
    }
    protected void bulidarticle_ServerClick(object sender, EventArgs e)
    {
        string strSql = "SELECT ArticleId FROM mBlog_Article";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
        foreach (DataRow Row in ds.Tables[0].Rows)
        {
            mblog.BuildArticleFile(Row["ArticleId"].ToString());
        }
        // Response.End after the alert script stops normal page rendering; the script then reloads
        // this page.
        Response.Write(mBlog.Class.Js.Alert("重建日志文件成功！", "location.href=\"AdminReBulid.aspx\";"));
        Response.End();
    }
    protected void bulidindex_ServerClick(object sender, EventArgs e)
    {
        mblog.BuildIndexFile();
        Response.Write(mBlog.Class.Js.Alert("重建首页文件成功！", "location.href=\"AdminReBulid.aspx\";"));
        Response.End();
    }
}
