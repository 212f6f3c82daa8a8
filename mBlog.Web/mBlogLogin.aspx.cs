/*
 * Handles login, logout and the login form, chosen by the action query value. CheckLogin checks
 * the name and MD5 password with an UPDATE that stamps the last-login time and IP, and treats zero
 * affected rows as a failed login. On success it reloads the member row, writes display fields to
 * the mBlog cookie and stores identity in the server session. Logout expires that cookie and
 * abandons the session.
 */
using System;
using System.Data;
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
/// 博客登录处理类
/// </summary>
public partial class mBlogLogin : System.Web.UI.Page
{
    /// <summary>
    /// 页加载
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // A missing or unknown action shows the login form.
        switch (Request.QueryString["action"])
        {
            case "checklogin":
                CheckLogin();
                break;
            case "logout":
                Logout();
                break;
            default:
                ShowLoginFile();
                break;
        }
    }

    /// <summary>
    /// 退出
    /// </summary>
    private void Logout()
    {
        // Setting Expires to the current time makes the browser drop the mBlog cookie.
        Response.Cookies["mBlog"].Expires=System.DateTime.Now;
        Session.Abandon();
        // Returns to the referring page's path without its query string, or to the blog root when
        // there is no referrer.
        Response.Redirect(Request.UrlReferrer != null ? Request.UrlReferrer.AbsolutePath : "/" + mblog.BlogFolder);
    }

    /// <summary>
    /// 检查登录
    /// </summary>
    private void CheckLogin()
    {
        if ((Request.Form["membername"].Trim().Length == 0) || (Request.Form["password"].Trim().Length == 0))
        {
            Response.Write(Js.Alert("昵称或密码不能为空！", "history.back();"));
            Response.End();
        }
        else
        {
            // The UPDATE doubles as the credential check: its affected-row count shows whether a
            // member with this name and password hash exists.
            string sql = "UPDATE mBlog_Member SET LastLoginTime=Now(),LastLoginIp=@LastLoginIp WHERE MemberName=@MemberName AND [Password]=@Password";
            OleDbParameter[] param = new OleDbParameter[]{
                OleHelper.MakeInParam("@LastLoginIp", Request.UserHostAddress),
                OleHelper.MakeInParam("@MemberName", Request.Form["membername"].Trim()),
                OleHelper.MakeInParam("@Password", FormsAuthentication.HashPasswordForStoringInConfigFile(Request.Form["password"].Trim(), "MD5"))
            };
            if (OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sql, param) == 0)
            {
                Response.Write(Js.Alert("昵称或密码不正确！", "history.back();"));
                Response.End();
            }
            else
            {
                // A second query with the same name and hash fetches the member fields for the
                // cookie and the session.
                sql = "SELECT MemberId,Url,Email,QQ,IsMaster FROM mBlog_Member WHERE MemberName=@MemberName AND [Password]=@Password";
                param = new OleDbParameter[]{
                    OleHelper.MakeInParam("@MemberName", Request.Form["membername"].Trim()),
                    OleHelper.MakeInParam("@Password", FormsAuthentication.HashPasswordForStoringInConfigFile(Request.Form["password"].Trim(),"MD5"))
                };
                DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sql, param);
                // If several rows match, each pass overwrites the same cookie and session values,
                // so the last row wins.
                foreach (DataRow dr in ds.Tables[ 0 ].Rows)
                {
                    // Only the member name is URL-encoded in the cookie; the other fields are
                    // written as read.
                    Response.Cookies["mBlog"]["MemberName"] = Server.UrlEncode(Request.Form["membername"].Trim());
                    Response.Cookies["mBlog"]["MemberId"] = dr["MemberId"].ToString();
                    Response.Cookies["mBlog"]["Url"] = dr["Url"].ToString();
                    Response.Cookies["mBlog"]["Email"] = dr["Email"].ToString();
                    Response.Cookies["mBlog"]["QQ"] = dr["QQ"].ToString();
                    Response.Cookies["mBlog"]["IsMaster"] = dr["IsMaster"].ToString();
                    //登录身份记在服务器端，Cookie 只供显示
                    mBlog.Class.Session.Set("MemberId", dr["MemberId"].ToString());
                    mBlog.Class.Session.Set("MemberName", Request.Form["membername"].Trim());
                    mBlog.Class.Session.Set("IsMaster", dr["IsMaster"].ToString());
                }
                // After a successful login an alert sends the browser to the blog root.
                Response.Write(Js.Alert("欢迎您登录！", "location.href=\"/" + mblog.BlogFolder + "\";"));
                Response.End();
            }
        }
    }

    /// <summary>
    /// 显示登录界面
    /// </summary>
    private void ShowLoginFile()
    {
        StringBuilder sb = new StringBuilder((IO.ReadFile(mblog.IncludeFolderPath + "Index.html")));
        sb.Replace("<#MBLOG_TITLE#>", "用户登录");
        // The login form is the Login.html template placed into the main section without changes.
        sb.Replace("<#MBLOG_MAIN#>", IO.ReadFile(mblog.TemplateFolderPath + "Login.html"));
        sb.Replace("<#MBLOG_PAGE#>", "");
        Response.Write(sb);
        Response.End();
    }
}
