/*
 * Drives a five-step installer in which each button hides the current step panel and shows the
 * next. Step 2 creates the blog owner account and marks the session with an Install flag. Step 3
 * writes the edited web.config text back to disk, and step 4 generates the static home page.
 * CheckInstalled guards steps 2 and 3, stopping them once an owner exists unless this session did
 * the install or belongs to a logged-in owner.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.OleDb;
using mBlog.Data;
using mBlog.Class;

//安装处理类
public partial class Install : System.Web.UI.Page
{
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }
    #region 按钮事件

    

    /// <summary>
    /// 写入数据文件后提交
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void button1_ServerClick(object sender, System.EventArgs e)
    {
        step1.Visible = false;
        step2.Visible = true;
    }
    /// <summary>
    /// 写入数据库后提交
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void button2_ServerClick(object sender, System.EventArgs e)
    {
        // This check runs first, so an already installed blog stops at the alert before any panel
        // changes.
        CheckInstalled();
        step2.Visible = false;
        step3.Visible = true;
        //检查用户是否重名
        string sql = "SELECT COUNT(0) FROM mBlog_Member WHERE MemberName=@MemberName";
        OleDbParameter param = OleHelper.MakeInParam("@MemberName",membername.Value.Trim());
        // The count is compared as text, so any result other than "0" means the name is taken.
        if (OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, sql, param).ToString() != "0")
        {
            Response.Write(Js.Alert("此帐号已存在，请重新输入。", "history.back(1);"));
            Response.End();
        }
        else
        {
            sql = "INSERT INTO mBlog_Member(MemberName,[Password],IsMaster) VALUES(@MemberName,@Password,True)";
            OleDbParameter[] parms = new OleDbParameter[]{
                OleHelper.MakeInParam("@MemberName",membername.Value.Trim()),
                OleHelper.MakeInParam("@Password",FormsAuthentication.HashPasswordForStoringInConfigFile(password.Value.Trim(), "MD5").ToLower())
            };
            OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sql, parms);
            // This session flag lets the same installer pass CheckInstalled in later steps even
            // though an owner now exists.
            mBlog.Class.Session.Set("Install", "True");
        }
        // The current web.config text is loaded into the textarea so that step 3 can save the
        // edited version.
        webconfig.Value = IO.ReadFile(HttpContext.Current.Server.MapPath("~/web.config"));
    }
    /// <summary>
    /// 检查数据库配置信息后提交
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void button3_ServerClick(object sender, System.EventArgs e)
    {
        CheckInstalled();
        step3.Visible = false;
        step4.Visible = true;
        // Replaces web.config in the application root with whatever text the textarea holds.
        IO.WriteFile(webconfig.Value,HttpContext.Current.Server.MapPath("~/") + "web.config");
    }
    /// <summary>
    /// 生成首页静态文件后提交
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void button4_ServerClick(object sender, System.EventArgs e)
    {
        step4.Visible = false;
        step5.Visible = true;
        mblog.BuildIndexFile();
    }
    #endregion

    /// <summary>
    /// 已有博主时，只有本次建立博主的安装者或已登录的博主可以继续
    /// </summary>
    private void CheckInstalled()
    {
        string sql = "SELECT COUNT(0) FROM mBlog_Member WHERE IsMaster=True";
        // The request is blocked only when all three hold: no Install flag in this session, the
        // session is not an owner, and at least one IsMaster member exists.
        if (mBlog.Class.Session.Get("Install") == "" && mBlog.Class.Session.Get("IsMaster") != "True" && OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, sql).ToString() != "0")
        {
            Response.Write(Js.Alert("博客已经安装！", "history.back(1);"));
            Response.End();
        }
    }
}
