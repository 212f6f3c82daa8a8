/*
 * Shows the admin start page: a session without the master flag is redirected to the login page;
 * otherwise the member name is URL-decoded from the mBlog cookie and displayed.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using mBlog.Data;

public partial class Admin_Index : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        if (mBlog.Class.Session.Get("IsMaster") != "True")
        {
            Response.Redirect("../Login.aspx");
        }
        else
        {
            MemberName.Text = Server.UrlDecode(Request.Cookies["mBlog"]["MemberName"]);
        }
    }

}
