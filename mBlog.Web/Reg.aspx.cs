/*
 * Handles member sign-up. With action=reg it validates the posted form, stores the new member and
 * logs them in; otherwise it shows the registration form inside the site's page frame. Each
 * rejection writes a script alert that sends the browser back and ends the response, so the checks
 * run in order and the first failure stops the request. On success it writes the cookie sub-keys
 * and session values that Ajax.aspx reads to report login state.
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

public partial class Reg : System.Web.UI.Page
{
	#region PageLoad
	protected void Page_Load(object sender, EventArgs e)
	{
		switch (Request.QueryString["action"])
		{
			case "reg":
				RegMember();
				break;
			default:
				ShowRegFile();
				break;
		}
	}
	#endregion

	#region RegMember() 注册会员
	/// <summary>
	/// Validates the posted fields and rejects a name already taken. It then inserts the member
	/// with an MD5 hash of the password and reads the new MemberId back by name to fill the mBlog
	/// cookie and the session.
	/// </summary>
	private void RegMember()
	{
		// Response.End stops the request inside each branch, which is why the duplicate-name check
		// and insert after this chain do not run for rejected input.
		if (Request.Form["membername"].Trim().Length == 0 || Request.Form["password"].Trim().Length == 0)
		{
			Response.Write(Js.Alert("昵称或密码不能为空！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["password"].Trim() != Request.Form["repassword"].Trim())
		{
			Response.Write(Js.Alert("密码重复不相同！", "history.back();"));
			Response.End();
		}
		else if (!Regex.IsMatch(Request.Form["membername"].Trim(), @"^[\w\u4e00-\u9fa5]+$"))
		{
			Response.Write(Js.Alert("昵称只能是中文、英文、数字和下划线！", "history.back();"));
			Response.End();
		}
		else if (Regex.IsMatch(Request.Form["membername"].Trim().ToLower(), mblog.RegKeyword.ToLower()))
		{
			Response.Write(Js.Alert("昵称为注册保留字！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["membername"].Trim().Length < 2 || Request.Form["membername"].Trim().Length > 20)
		{
			Response.Write(Js.Alert("昵称2-20字内！", "history.back();"));
			Response.End();
		}
		else if (!Regex.IsMatch(Request.Form["password"].Trim(), @"^[A-Za-z0-9]+$"))
		{
			Response.Write(Js.Alert("密码只能是英文和数字！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["password"].Trim().Length < 6 || Request.Form["password"].Trim().Length > 20)
		{
			Response.Write(Js.Alert("密码6-20字内！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["url"].Trim().Length > 0 && !Regex.IsMatch(Request.Form["url"].Trim(), @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$"))
		{
			Response.Write(Js.Alert("网址格式不正确！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["url"].Trim().Length > 255)
		{
			Response.Write(Js.Alert("网址255字内！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["email"].Trim().Length > 0 && !Regex.IsMatch(Request.Form["email"].Trim(), @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$"))
		{
			Response.Write(Js.Alert("邮件格式不正确！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["email"].Trim().Length > 50)
		{
			Response.Write(Js.Alert("邮件50字内！", "history.back();"));
			Response.End();
		}
		else if (Request.Form["qq"].Trim().Length > 0 && !Regex.IsMatch(Request.Form["qq"].Trim(), @"^\d{5,11}$"))
		{
			Response.Write(Js.Alert("ＱＱ格式不正确！", "history.back();"));
			Response.End();
		}

		string sqlStr = "SELECT COUNT(0) FROM mBlog_Member WHERE MemberName=@MemberName";
		OleDbParameter prm = OleHelper.MakeInParam("@MemberName", Request.Form["membername"].Trim());

		// A count other than "0" means the name already exists.
		if (OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, sqlStr, prm).ToString() != "0")
		{
			Response.Write(Js.Alert("用户已被注册！", "history.back();"));
			Response.End();
		}

		sqlStr = "INSERT INTO mBlog_Member(MemberName,[Password],Url,Email,QQ,LastLoginIp) VALUES(@MemberName,@Password,@Url,@Email,@QQ,@LastLoginIp)";

		// The password is stored only as the MD5 hex string from
		// HashPasswordForStoringInConfigFile, not as entered.
		OleDbParameter[] prms = {
			OleHelper.MakeInParam("@MemberName", Request.Form["membername"].Trim()),
			OleHelper.MakeInParam("@Password", FormsAuthentication.HashPasswordForStoringInConfigFile(Request.Form["password"].Trim(), "MD5")),
			OleHelper.MakeInParam("@Url", Request.Form["url"].Trim()),
			OleHelper.MakeInParam("@Email", Request.Form["email"].Trim()),
			OleHelper.MakeInParam("@QQ", Request.Form["qq"].Trim()),
			OleHelper.MakeInParam("@LastLoginIp", Request.UserHostAddress)
		};

		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prms);

		// The new id is found by name, which depends on the duplicate check above so that the name
		// matches a single row.
		sqlStr = "SELECT MemberId FROM mBlog_Member WHERE MemberName=@MemberName";
		prm = OleHelper.MakeInParam("@MemberName", Request.Form["membername"].Trim());
		Response.Cookies["mBlog"]["MemberId"] = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, sqlStr, prm).ToString();
		// The name is URL-encoded in the cookie and decoded again by Ajax.aspx; IsMaster is
		// "False", so a new member gets no admin link.
		Response.Cookies["mBlog"]["MemberName"] = Server.UrlEncode(Request.Form["membername"].Trim());
		Response.Cookies["mBlog"]["Url"] = Request.Form["url"].Trim();
		Response.Cookies["mBlog"]["Email"] = Request.Form["email"].Trim();
		Response.Cookies["mBlog"]["QQ"] = Request.Form["qq"].Trim();
		Response.Cookies["mBlog"]["IsMaster"] = "False";
		mBlog.Class.Session.Set("MemberId", Response.Cookies["mBlog"]["MemberId"]);
		mBlog.Class.Session.Set("MemberName", Request.Form["membername"].Trim());
		mBlog.Class.Session.Set("IsMaster", "False");

		Response.Write(Js.Alert("注册成功！", "location.href=\"/" + mblog.BlogFolder + "\";"));
		Response.End();
	}
	#endregion

	#region ShowRegFile() 显示注册视图
	/// <summary>
	/// Fills the shared Index.html frame with a title, the Reg.html form as main content and an
	/// empty pager slot.
	/// </summary>
	private void ShowRegFile()
	{
		StringBuilder sb = new StringBuilder(IO.ReadFile(mblog.IncludeFolderPath + "Index.html"));

		sb.Replace("<#MBLOG_TITLE#>", "用户注册");
		sb.Replace("<#MBLOG_MAIN#>", IO.ReadFile(mblog.TemplateFolderPath + "Reg.html"));
		sb.Replace("<#MBLOG_PAGE#>", "");
		Response.Write(sb.ToString());
		Response.End();
	}
	#endregion
}
