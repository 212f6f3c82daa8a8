/*
 * Handles form posts for article comments and guestbook messages, choosing between them by the
 * "action" query value. Page_Load reads the poster fields from the form, lets a logged-in session
 * override the id and name, then dispatches to PostComment or PostGuestBook. Each of those checks
 * its content length and calls ValidPostInfo to check and normalize the shared poster fields,
 * which may also log the poster in by password. It then inserts the row, bumps the counters and
 * redirects back. A failed check writes a script alert that steps back in history and ends the
 * response, so no later step runs.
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
using mBlog.Data;
using mBlog.Class;
using System.Text.RegularExpressions;

public partial class Post : System.Web.UI.Page
{
    /// <summary>
    /// Stays "0" for guests. It is replaced from the session, or from the member row after a
    /// password login, and is stored with each post.
    /// </summary>
    public string MemberId = "0"; // 留言者ID
    public string MemberName = null; // 留言者
    public string Password = null; // 密码
    public string Url = null; // 网址
    public string Email = null; // 邮箱
    public string QQ = null; // QQ号码
    public string LastLoginIp = null; // 游客IP

    protected void Page_Load(object sender, EventArgs e)
    {
        // Form values are trimmed, and a missing field stays null; ValidPostInfo treats a null
        // url, email or QQ as empty.
        MemberName = Request.Form["membername"]?.Trim();
        Password = Request.Form["password"]?.Trim();
        Url = Request.Form["url"]?.Trim();
        Email = Request.Form["email"]?.Trim();
        QQ = Request.Form["qq"]?.Trim();
        LastLoginIp = Request.UserHostAddress;

        // A session with a member id overrides the typed name, so a logged-in member posts under
        // their own name whatever the form says.
        if (mBlog.Class.Session.Get("MemberId") != "")
        {
            MemberId = mBlog.Class.Session.Get("MemberId");
            MemberName = mBlog.Class.Session.Get("MemberName");
        }

        // Any other or missing action does nothing.
        switch (Request.QueryString["action"])
        {
            case "comment": // 插入评论
                PostComment();
                break;
            case "guestbook": // 插入留言
                PostGuestBook();
                break;
            default:
                break;
        }
    }

    #region 表单操作
    private void PostComment()
    {
        string commentContent = Request.Form["commentcontent"]?.Trim();
        // Length is counted after trimming: 1000 characters pass, while 1001 characters or
        // whitespace only fail.
        bool valid = commentContent != null && !commentContent.Equals("") && !(commentContent.Length > 1000);
        if (!valid)
        {
            Response.Write("<script>alert(\"评论内容1-1000字内\");history.back();</script>");
            // Response.End stops the request here, so ValidPostInfo and the insert never run for
            // bad content.
            Response.End();
        }
        // ValidPostInfo either ends the response or returns true, so the branch below runs
        // whenever the request is still alive.
        valid = ValidPostInfo();
        if (valid)
        {
            // Encoding runs before ReplaceShitWord, so that method sees and returns HTML-encoded
            // text, and the content is stored already encoded.
            commentContent = Server.HtmlEncode(commentContent);
            commentContent = mblog.ReplaceShitWord(commentContent);
            string SQLString = @"INSERT INTO mBlog_Comment(CommentContent,ArticleId,MemberId,MemberName,Url,Email,QQ,PostIp) 
            VALUES(@CommentContent,@ArticleId,@MemberId,@MemberName,@Url,@Email,@QQ,@PostIp)";
            // OleDb binds command parameters by position, so this array must keep the same order
            // as the VALUES list.
            OleDbParameter[] parameters = {
			            mBlog.Data.OleHelper.MakeInParam("@CommentContent", commentContent),
			            mBlog.Data.OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"].Trim()),
                        mBlog.Data.OleHelper.MakeInParam("@MemberId", MemberId),
                        mBlog.Data.OleHelper.MakeInParam("@MemberName",MemberName),
                        mBlog.Data.OleHelper.MakeInParam("@Url", Url),
                        mBlog.Data.OleHelper.MakeInParam("@Email", Email),
                        mBlog.Data.OleHelper.MakeInParam("@QQ", QQ),
			            mBlog.Data.OleHelper.MakeInParam("@PostIp", Request.UserHostAddress)};
            // @CommentContent,@ArticleId,@MemberId,@MemberName,@Url,@Email,@QQ,@PostIp
            mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString, parameters);

            // Runs after the insert succeeds: the article's own count is bumped first, then the
            // site-wide total in mBlog_Count.
            SQLString = "UPDATE mBlog_Article SET CommentCount=CommentCount+1 WHERE ArticleId=@ArticleId";
            // @ArticleId
            mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString,mBlog.Data.OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"].Trim()));

            SQLString = "UPDATE mBlog_Count SET CommentCount=CommentCount+1";
            mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString);

            // Sends the poster back to the referring page's path, which drops its query string, or
            // to the blog folder root when no referrer is sent.
            Response.Redirect(Request.UrlReferrer != null ? Request.UrlReferrer.AbsolutePath : "/" + mblog.BlogFolder);
        }
    }

    /// <summary>
    /// 留言表单
    /// </summary>
    private void PostGuestBook()
    {
        string GuestBookContent = Request.Form["guestbookcontent"]?.Trim();
        // Same 1 to 1000 character rule as comments, counted after trimming.
        bool valid = GuestBookContent != null && !GuestBookContent.Equals("") && !(GuestBookContent.Length > 1000);
        if (!valid)
        {
            Response.Write("<script>alert(\"留言内容1-1000字内\");history.back();</script>");
            Response.End();
        }
        valid = ValidPostInfo();
        if (valid)
        {
            GuestBookContent = Server.HtmlEncode(GuestBookContent);
            GuestBookContent = mblog.ReplaceShitWord(GuestBookContent);
            // Guestbook rows have no ArticleId, so only the site-wide GuestBookCount is bumped
            // afterwards.
            string SQLString = @"INSERT INTO mBlog_GuestBook(GuestBookContent,MemberId,MemberName,Url,Email,QQ,PostIp) 
            VALUES(@GuestBookContent,@MemberId,@MemberName,@Url,@Email,@QQ,@PostIp)";
            // @GuestBookContent,@MemberId,@MemberName,@Url,@Email,@QQ,@PostIp
            OleDbParameter[] parameters = {
			            mBlog.Data.OleHelper.MakeInParam("@GuestBookContent", GuestBookContent),
                        mBlog.Data.OleHelper.MakeInParam("@MemberId", MemberId),
                        mBlog.Data.OleHelper.MakeInParam("@MemberName",MemberName),
                        mBlog.Data.OleHelper.MakeInParam("@Url", Url),
                        mBlog.Data.OleHelper.MakeInParam("@Email", Email),
                        mBlog.Data.OleHelper.MakeInParam("@QQ", QQ),
			            mBlog.Data.OleHelper.MakeInParam("@PostIp", Request.UserHostAddress)}; 
            mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString, parameters);

            SQLString = "UPDATE mBlog_Count SET GuestBookCount=GuestBookCount+1";
            mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString);

            Response.Redirect(Request.UrlReferrer != null ? Request.UrlReferrer.AbsolutePath : "/" + mblog.BlogFolder);
        }
    }
    #endregion

    #region 验证表单数据
    /// <summary>
    /// Checks and normalizes the poster fields in place. Every failure ends the response instead of
    /// returning false. A typed password is used only when no session member exists, and it is
    /// ignored for logged-in members.
    /// </summary>
    private bool ValidPostInfo()
    {
        string SQLString = null;

        // 验证昵称
        bool valid = MemberName != null && !MemberName.Equals("") && !(MemberName.Length > 20);
        // The null case ends the response here, before Regex.IsMatch below could receive a null
        // name.
        if (!valid)
        {
            Response.Write(Js.Alert("昵称1-20字内！", "history.back();"));
            Response.End();
        }
        // The pattern matches any character that is neither a word character nor in the CJK range,
        // so a single space or "-" rejects the name.
        valid = !Regex.IsMatch(MemberName, @"[^\w\u4e00-\u9fa5]");
        if (!valid)
        {
            Response.Write(Js.Alert("昵称只能是中文、英文、数字和下划线！", "history.back();"));
            Response.End();
        }
        // 验证网址
        valid = Url != null && !Url.Equals("");
        if (!valid)
        {
            // An empty URL is stored as an empty string, not null.
            Url = ""; // 网址可以为空
        }
        else
        {
            valid = Regex.IsMatch(Url, @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$");
            if (valid)
            {
                // Cut to 255 characters and then lowercased, which also lowercases the path and
                // query.
                Url = Str.CutString(Url, 255).ToLower();
            }
            else
            {
                Response.Write(Js.Alert("网址格式不正确！", "history.back();"));
                Response.End();
            }
        }
        // 验证邮箱
        valid = Email != null && !Email.Equals("");
        if (!valid)
        {
            Email = ""; // 邮箱可以为空
        }
        else
        {
            valid = Regex.IsMatch(Email, @"^\w+([-+.']\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
            if (valid)
            {
                // Cut to 50 characters and then lowercased.
                Email = Str.CutString(Email, 50).ToLower();
            }
            else
            {
                Response.Write(Js.Alert("邮箱格式不正确！", "history.back();"));
                Response.End();
            }
        }
        // 验证QQ号码
        valid = QQ != null && QQ.Length >= 5 && !(QQ.Length > 11);
        if (!valid)
        {
            QQ = "0"; // QQ号码可为空
        }
        else
        {
            // Any non-digit character, such as "12a45", rejects the value.
            valid = !Regex.IsMatch(QQ, @"[^\d]");
            if (!valid)
            {
                Response.Write(Js.Alert("ＱＱ号码不是数字！", "history.back();"));
                Response.End();
            }
        }
        
        // 验证昵称与密码
        if(Password != null && Password.Length > 0) // 用于后台主人发布信息
        {
            // 未登录状态则要求填写密码，登录状态直接发言
            if (mBlog.Class.Session.Get("MemberId") == "" && MemberName != null && !MemberName.Equals(""))
            { 
                // The password is hashed as MD5 through FormsAuthentication before being compared
                // with the stored Password column.
                Password = FormsAuthentication.HashPasswordForStoringInConfigFile(Password, "MD5");
                // The login is checked with an UPDATE that also records the time and IP, and the
                // number of affected rows tells whether the name and hash matched.
                SQLString = "UPDATE mBlog_Member SET LastLoginTime=Now(),LastLoginIp=@LastLoginIp WHERE MemberName=@MemberName AND Password=@Password";
                // @LastLoginIp, @MemberName, @Password
                OleDbParameter[] parameters = {
					                          mBlog.Data.OleHelper.MakeInParam("@LastLoginIp", LastLoginIp),
					                          mBlog.Data.OleHelper.MakeInParam("@MemberName", MemberName),
					                          mBlog.Data.OleHelper.MakeInParam("@Password", Password)};
                // Here valid is true when no row matched, which means the login failed.
                valid = mBlog.Data.OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, SQLString, parameters) == 0;
                if (valid)
                {
                    Response.Write("<script>alert(\"昵称或密码不正确！\");history.back();</script>");
                    Response.End();
                }
                else
                {
                    // The same name and hash fetch the member's profile. Each matching row is
                    // copied, so the last one wins if several match.
                    SQLString = "SELECT MemberId,Url,Email,QQ,IsMaster FROM mBlog_Member WHERE MemberName=@MemberName AND Password=@Password";
                    // @MemberName, @Password
                    OleDbParameter[] parameters2 = {
					                              mBlog.Data.OleHelper.MakeInParam("@MemberName", MemberName),
					                              mBlog.Data.OleHelper.MakeInParam("@Password", Password)};
                    DataSet Ds = mBlog.Data.OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, SQLString, parameters2);
                    foreach (DataRow Dr in Ds.Tables[0].Rows)
                    {
                        // The name is URL-encoded for the cookie, while the other values are
                        // stored as read from the row.
                        Response.Cookies["mBlog"]["MemberName"] = Server.UrlEncode(MemberName);
                        Response.Cookies["mBlog"]["MemberId"] = Dr["MemberId"].ToString();
                        Response.Cookies["mBlog"]["Url"] = Dr["Url"].ToString();
                        Response.Cookies["mBlog"]["Email"] = Dr["Email"].ToString();
                        Response.Cookies["mBlog"]["QQ"] = Dr["QQ"].ToString();
                        Response.Cookies["mBlog"]["IsMaster"] = Dr["IsMaster"].ToString();
                        // Setting the session makes later posts take the logged-in path and skip
                        // the password check.
                        mBlog.Class.Session.Set("MemberId", Dr["MemberId"].ToString());
                        mBlog.Class.Session.Set("MemberName", MemberName);
                        mBlog.Class.Session.Set("IsMaster", Dr["IsMaster"].ToString());
                        // Replaces the form-supplied id, url, email and QQ with the stored profile
                        // values, which then go into the insert.
                        MemberId = Dr["MemberId"].ToString();
                        Url = Dr["Url"].ToString();
                        Email = Dr["Email"].ToString();
                        QQ = Dr["QQ"].ToString();
                    }
                }
            }
        }
        else
        {
            // 验证昵称与注册页面的 留言者相同
            if (mBlog.Class.Session.Get("MemberId") == "")
            {
                // Guests only. The name is tested against RegKeyword as a regex with both
                // lowercased, so reserved words match in any case.
                valid = Regex.IsMatch(MemberName.ToLower(), mblog.RegKeyword.ToLower());
                if (valid)
                {
                    Response.Write(Js.Alert("昵称为注册保留字！", "history.back();"));
                    Response.End();
                }
                // A guest may not post under a registered name without that member's password.
                SQLString = "SELECT COUNT(0) FROM mBlog_Member WHERE MemberName=@MemberName";
                // @MemberName
                OleDbParameter[] parameters = {mBlog.Data.OleHelper.MakeInParam("@MemberName", MemberName)};
                // The scalar result is compared as text, so any count other than "0" rejects the
                // name.
                valid = mBlog.Data.OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, SQLString, parameters).ToString() != "0";
                if (valid)
                {
                    Response.Write(Js.Alert("用户已被注册！", "history.back();"));
                    Response.End();
                }
            }
        }

        // Reached only when no check has ended the response.
        return true;
    }
    #endregion
}
