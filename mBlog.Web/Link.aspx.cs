/*
 * Serves the friend-links page and accepts link applications. With action=post, the submitted form
 * is checked and inserted into mBlog_Link. Otherwise ShowLink fills Link.html with two lists, logo
 * links and text links, each queried separately newest first. The result is placed in the
 * Index.html layout with an empty page bar.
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
using System.Text;
using mBlog.Data;
using mBlog.Class;
using System.Data.OleDb;

/// <summary>
/// 友情链接处理类
/// </summary>
public partial class Link : System.Web.UI.Page
{
    /// <summary>
    /// 页加载
    /// </summary>
    /// <param name="sender">触发对象</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        if (Request.QueryString["action"] == "post")
        {
            PostLink();
        }
        else
        {
            StringBuilder sb = new StringBuilder((IO.ReadFile(mblog.IncludeFolderPath + "Index.html")));
            sb.Replace("<#MBLOG_TITLE#>", "友情链接");
            sb.Replace("<#MBLOG_MAIN#>", ShowLink());
            sb.Replace("<#MBLOG_PAGE#>", "");
            Response.Write(sb);
        }
    }
    /// <summary>
    /// 显示链接
    /// </summary>
    /// <returns>链接页面</returns>
    private string ShowLink()
    {
        // The template has one placeholder per list, and each is replaced either by the list
        // markup or by a single no-links item.
        StringBuilder sb = new StringBuilder(IO.ReadFile(mblog.TemplateFolderPath + "Link.html"));
        StringBuilder sbLogo = new StringBuilder();
        StringBuilder sbTxt = new StringBuilder();
        string sql = "SELECT WebName,WebInfo,Url,Logo,Master FROM mBlog_Link WHERE IsLogo=True ORDER BY PostTime DESC";
        DataSet dsLogo = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sql);
        if (dsLogo.Tables[ 0 ].Rows.Count > 0)
        {
            foreach (DataRow drLogo in dsLogo.Tables[ 0 ].Rows)
            {
                sbLogo.Append("<li>\r\n");
                // Every database value is HTML-encoded before it goes into an attribute or text.
                sbLogo.Append("    <a href=\"" + Server.HtmlEncode(drLogo["Url"].ToString()) + "\" target=\"_blank\">\r\n");
                // Logo images are drawn at 88 by 31 pixels, and the alt text puts the site name,
                // description and owner on separate lines.
                sbLogo.Append("    <img width=\"88\" height=\"31\" alt=\"网站：" + Server.HtmlEncode(drLogo["WebName"].ToString()) + "\r\n介绍：" + Server.HtmlEncode(drLogo["WebInfo"].ToString()) + "\r\n站长：" + Server.HtmlEncode(drLogo["Master"].ToString()) + "\" src=\"" + Server.HtmlEncode(drLogo["Logo"].ToString()) + "\" /><br />\r\n");
                sbLogo.Append("    " + Server.HtmlEncode(drLogo["WebName"].ToString()) + "\r\n");
                sbLogo.Append("    </a>\r\n");
                sbLogo.Append("</li>\r\n");
            }
        }
        else
        {
            sbLogo.Append("<li>暂无链接！</li>");
        }
        sb.Replace("<#MBLOG_LOGOLINK#>", sbLogo.ToString());
        sql = "SELECT WebName,WebInfo,Url,Master FROM mBlog_Link WHERE IsLogo=False ORDER BY PostTime DESC";
        DataSet dsTxt=OleHelper.ExecuteDataSet(mblog.ConnStr,CommandType.Text,sql);
        if (dsTxt.Tables[0].Rows.Count > 0)
        {
            foreach (DataRow drTxt in dsTxt.Tables[0].Rows)
            {
                sbTxt.Append("<li>\r\n");
                // Text links show the description and owner in the title tooltip.
                sbTxt.Append("    <a href=\""+Server.HtmlEncode(drTxt["Url"].ToString())+"\" title=\"介绍："+Server.HtmlEncode(drTxt["WebInfo"].ToString())+"\r\n站长："+Server.HtmlEncode(drTxt["Master"].ToString())+"\" target=\"_blank\">\r\n");
                sbTxt.Append("    "+Server.HtmlEncode(drTxt["WebName"].ToString())+"\r\n");
                sbTxt.Append("    </a>\r\n");
                sbTxt.Append("</li>\r\n");
            }
        }
        else
        {
            sbTxt.Append("<li>暂无链接！</li>");
        }
        sb.Replace("<#MBLOG_TEXTLINK#>", sbTxt.ToString());
        return sb.ToString();
    }
    /// <summary>
    /// 提出申请链接
    /// </summary>
    private void PostLink()
    {
        #region 数据验证
        // Each failed check writes an alert that goes back to the form and calls Response.End, so
        // later checks and the insert do not run.
        if (Request.Form["webname"] == null || Request.Form["webname"].Trim().Length == 0 || Request.Form["webname"].Trim().Length > 20)
        {
            Response.Write(Js.Alert("网站1-20字内！", "history.back();"));
            Response.End();
        }
        if (Request.Form["url"] == null || Request.Form["url"].Trim().Length == 0 || Request.Form["url"].Trim().Length > 255)
        {
            Response.Write(Js.Alert("网址1-255字内！", "history.back();"));
            Response.End();
        }
        if (!System.Text.RegularExpressions.Regex.IsMatch(Request.Form["url"].Trim(), @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$"))
        {
            Response.Write(Js.Alert("网址格式不正确！", "history.back();"));
            Response.End();
        }
        // The logo field must be present but may be empty, up to 255 characters.
        if (Request.Form["logo"] == null || Request.Form["logo"].Trim().Length > 255)
        {
            Response.Write(Js.Alert("图标255字内！", "history.back();"));
            Response.End();
        }
        // An empty logo skips the format check and files the link as a text link.
        if (Request.Form["logo"].Trim().Length > 0 && !System.Text.RegularExpressions.Regex.IsMatch(Request.Form["logo"].Trim(), @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$"))
        {
            Response.Write(Js.Alert("图标格式不正确！", "history.back();"));
            Response.End();
        }
        // The description is limited to 50 characters and the owner to 20, and both may be empty.
        if (Request.Form["webinfo"].Trim().Length > 50)
        {
            Response.Write(Js.Alert("介绍50字内！", "history.back();"));
            Response.End();
        }
        if (Request.Form["master"].Trim().Length > 20)
        {
            Response.Write(Js.Alert("站长20字内！", "history.back();"));
            Response.End();
        }
        #endregion
        #region 处理插入语句
        // A non-empty logo puts the link in the logo list, matching the IsLogo filters that
        // ShowLink uses.
        bool isLogo = false;
        if (Request.Form["logo"].Trim().Length > 0)
        {
            isLogo = true;
        }
        string sql = "INSERT INTO mBlog_Link(WebName,WebInfo,Url,Logo,Master,IsLogo) VALUES(@WebName,@WebInfo,@Url,@Logo,@Master,@IsLogo)";
        // OLE DB binds parameters by position, so this order must match the VALUES list.
        OleDbParameter[] param = new OleDbParameter[]{
            OleHelper.MakeInParam("@WebName",Request.Form["webname"].Trim()),
            OleHelper.MakeInParam("@WebInfo",Request.Form["webinfo"].Trim()),
            OleHelper.MakeInParam("@Url",Request.Form["url"].Trim()),
            OleHelper.MakeInParam("@Logo",Request.Form["logo"].Trim()),
            OleHelper.MakeInParam("@Master",Request.Form["master"].Trim()),
            OleHelper.MakeInParam("@IsLogo",isLogo)
        };
        OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sql, param);
        // On success an alert returns the visitor to the link page.
        Response.Write(Js.Alert("申请成功！", "location.href=\"Link.aspx\""));
        Response.End();
        #endregion
    }
}
