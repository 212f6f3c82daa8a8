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

public partial class TrackBack : System.Web.UI.Page
{
	protected void Page_Load(object sender, System.EventArgs e)
	{
		string trackTitle = Str.CutString(Request.QueryString["title"], 100);
		string trackExcerpt = Str.CutString(Request.QueryString["excerpt"], 255);

		if (Request.QueryString["id"] == null || Request.QueryString["blog_name"] == null || Request.QueryString["url"] == null)
		{
			WriteTrackBackXml("Request data is bad.");
		}
		else
		{
			if (Request.QueryString["title"] == null)
			{
				trackTitle = Str.CutString(Request.QueryString["blog_name"], 100);
			}

			if (trackExcerpt == null)
			{
				trackExcerpt = Str.CutString(Request.QueryString["blog_name"], 100);
			}

			string sqlStr = "SELECT COUNT(0) FROM mBlog_TrackBack WHERE ArticleId=@ArticleId AND (Url=@Url OR PostIp=@PostIp)";

			OleDbParameter[] prms = {
										OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]),
										OleHelper.MakeInParam("@Url", Str.CutString(Request.QueryString["url"], 255).ToLower()),
										OleHelper.MakeInParam("@PostIp", Request.UserHostAddress)
									};

			if (OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, sqlStr, prms).ToString() != "0")
			{
				this.WriteTrackBackXml("Your character is bad.");
			}
			else
			{
				sqlStr = "INSERT INTO mBlog_TrackBack(ArticleId,BlogName,Url,Title,Excerpt,PostIp) VALUES(@ArticleId,@BlogName,@Url,@Title,@Excerpt,@PostIp)";

				OleDbParameter[] prmTrackBack = {
													OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]),
													OleHelper.MakeInParam("@BlogName", Str.CutString(Request.QueryString["blog_name"], 100)),
													OleHelper.MakeInParam("@Url", Str.CutString(Request.QueryString["url"], 255).ToLower()),
													OleHelper.MakeInParam("@Title", trackTitle),
													OleHelper.MakeInParam("@Excerpt", trackExcerpt),
													OleHelper.MakeInParam("@PostIp", Request.UserHostAddress)
												};

				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prmTrackBack);

				sqlStr = "UPDATE mBlog_Article SET TrackBackCount=TrackBackCount+1 WHERE ArticleId=@ArticleId";
				OleDbParameter prm = OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]);
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prm);

				sqlStr = "UPDATE mBlog_Count SET TrackBackCount=TrackBackCount+1";
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr);
				this.WriteTrackBackXml();
			}
		}
	}

	protected void WriteTrackBackXml(string errorMessgae)
	{
		Response.ContentType = "text/xml";
		Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");
		Response.Write("<response>\n");
		Response.Write("<error>1</error>\n");
		Response.Write("<message>" + errorMessgae + "</message>\n");
		Response.Write("</response>");
		Response.End();
	}

	protected void WriteTrackBackXml()
	{
		Response.ContentType = "text/xml";
		Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");
		Response.Write("<response>\n");
		Response.Write("<error>0</error>\n");
		Response.Write("</response>");
		Response.End();
	}
}
