/*
 * Serves the admin page for blog categories: a list ordered by Sort with inline editing, an add
 * form, and a delete confirmation, chosen by the action query value. Page_Load checks the session
 * flag, shows panels and, on postback, calls UpdateCategory, which inserts or updates a row and
 * redirects back to the list. ShowCategoryList renders each row as HTML and turns the row named by
 * id into input fields when action is edit; those field names are the form keys UpdateCategory
 * reads. del_ServerClick removes the category's articles, then the category row and its cached
 * HTML file.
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
using System.Text.RegularExpressions;

using mBlog.Data;
using mBlog.Class;

public partial class Admin_AdminCategory : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        //管理员
        if (mBlog.Class.Session.Get("IsMaster") != "True")
        {
            // Response.Redirect ends the response here, so a session without the master flag never
            // reaches the action handling below.
            Response.Redirect("../Login.aspx");
        }

        switch (Request.QueryString["action"])
        {
            case "edit":
                // The first request only shows the list, with the chosen row as inputs; the posted
                // form then goes to UpdateCategory, which takes its edit branch.
                if (!IsPostBack)
                {
                    categorylist.Visible = true;
                }
                else
                {
                    UpdateCategory();
                }
                break;
            case "del":
                delcategory.Visible = true;
                break;
            default:
                categorylist.Visible = true;
                addcategory.Visible = true;

                ShowCategoryList();
                // In the default view a postback comes from the add form, so UpdateCategory
                // inserts a new row.
                if (IsPostBack)
                {
                    UpdateCategory();
                }
                break;
        }

    }



    /// <summary>
    /// 更新分类
    /// </summary>
    private void UpdateCategory()
    {
        //验证整理数字
        if (Request.Form["sort"] == null || !Regex.IsMatch(Request.Form["sort"], @"^\d+$"))
        {
            // Sort must be all digits: "10" passes, while "-1" or "" fail. On failure a script
            // alert sends the browser back, and Response.End stops before any database write.
            Response.Write(mBlog.Class.Js.Alert("排序只为数字！", "history.back();"));
            Response.End();
        }

        //修改分类
        if (Request.QueryString["action"] == "edit")
        {
            string sqlStr = "UPDATE mBlog_Category SET CategoryName=@CategoryName,Sort=@Sort WHERE CategoryId=@CategoryId";

            // OLE DB binds parameters by position, not by name, so this array must keep the order
            // of the placeholders in the SQL. The name is HTML-encoded before it is stored, which
            // is why the list prints it without encoding again.
            OleDbParameter[] prams = {
									        OleHelper.MakeInParam("@CategoryName",Server.HtmlEncode(Request.Form["categoryname"])),
									        OleHelper.MakeInParam("@Sort",Request.Form["sort"]),
									        OleHelper.MakeInParam("@CategoryId",Request.QueryString["id"])
								        };
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);
        }
        else//添加分类
        {
            string sqlStr = @"INSERT INTO mBlog_Category(CategoryName,Sort) VALUES(@CategoryName,@Sort)";

            OleDbParameter[] prams = {
									        OleHelper.MakeInParam("@CategoryName",Server.HtmlEncode(Request.Form["categoryname"])),
									        OleHelper.MakeInParam("@Sort",Request.Form["sort"])
								        };
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);
        }

        // Redirecting to the plain page drops action and id, so the refreshed list has no row in
        // edit mode.
        Response.Redirect("AdminCategory.aspx");
    }

    /// <summary>
    /// 显示分类列表
    /// </summary>
    protected string ShowCategoryList()
    {
        StringBuilder stringBuilder = new StringBuilder();

        string sqlStr =
        @"SELECT
	  CategoryId,CategoryName,ArticleCount,Sort
		FROM mBlog_Category
    ORDER BY Sort";
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr);
        int intRS = ds.Tables[0].Rows.Count;
        if (intRS > 0)
        {
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                if (Request.QueryString["action"] == "edit" && Request.QueryString["id"] == dr["CategoryId"].ToString())
                {
                    stringBuilder.Append("<ul class=\"list\">\r\n");
                    // The stored name is already encoded, so it is decoded and then encoded once
                    // more to show correctly inside the value attribute.
                    stringBuilder.Append("   <li class=\"categoryname\"><input type=\"text\" id=\"categoryname\" name=\"categoryname\" size=\"45\" maxlength=\"100\" value=\"" + Server.HtmlEncode(Server.HtmlDecode(dr["CategoryName"].ToString())) + "\"></li>\r\n");
                    stringBuilder.Append("   <li class=\"articlecount\">" + dr["ArticleCount"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"sort\"><input type=\"text\" name=\"sort\" size=\"5\" maxlength=\"4\" value=\"" + dr["sort"].ToString() + "\"></li>\r\n");
                    stringBuilder.Append("   <li class=\"operate\"><input type=\"submit\" value=\"修改\" onClick=\"return ValidCategoryName();\" /> [<a href=\"?action=del&id=" + dr["CategoryId"].ToString() + @""">删除</a>]</li>" + "\r\n");
                    stringBuilder.Append("</ul>\r\n");
                }
                else
                {
                    stringBuilder.Append("<ul class=\"list\">\r\n");
                    // Other rows print the stored, already-encoded name as it is.
                    stringBuilder.Append("   <li class=\"categoryname\">" + dr["CategoryName"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"articlecount\">" + dr["ArticleCount"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"sort\">" + dr["Sort"].ToString() + "</li>\r\n");
                    stringBuilder.Append("   <li class=\"operate\">[<a href=\"?action=edit&id=" + dr["CategoryId"].ToString() + @""">修改</a>] [<a href=""?action=del&id=" + dr["CategoryId"].ToString() + @"""" + ">删除</a>]</li>\r\n");
                    stringBuilder.Append("</ul>\r\n");
                }
            }
        }


        return stringBuilder.ToString();
    }

    /// <summary>
    /// 删除分类及其相关文章
    /// </summary>
    protected void del_ServerClick(object sender, EventArgs e)
    {
        //删除分类下的文章及评论
        string sqlStr = @"SELECT ArticleId FROM mBlog_Article WHERE CategoryId=@CategoryId";
        OleDbParameter prams = OleHelper.MakeInParam("@CategoryId", Request.QueryString["id"]);
        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr, prams);
        // Each article in the category goes to mblog.DeleteArticle one at a time, before the
        // category row itself is removed.
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            mblog.DeleteArticle(dr["ArticleId"].ToString());
        }

        //删除分类
        sqlStr = "DELETE FROM mBlog_Category WHERE CategoryId=@CategoryId";
        // Once the row is deleted, the cached page named CategoryArticle plus the id and .html
        // under HtmlFolderPath is removed too.
        prams = OleHelper.MakeInParam("@CategoryId", Request.QueryString["id"]);
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prams);

        //删除缓存
        IO.DeleteFile(mblog.HtmlFolderPath + "CategoryArticle" + Request.QueryString["id"] + ".html");

        Response.Redirect("AdminCategory.aspx");
    }

}
