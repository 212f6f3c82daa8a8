/*
 * Receives trackback pings for an article and answers with the small XML reply the trackback
 * format uses: error 0 on success, or error 1 with a message. A ping needs id, blog_name and url.
 * It is rejected if this article already has a ping from the same URL or the same client IP;
 * otherwise it is stored, and both the article's and the site's TrackBackCount go up by one. Both
 * reply methods end the response, so nothing in Page_Load runs after them.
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

public partial class TrackBack : System.Web.UI.Page
{
	protected void Page_Load(object sender, System.EventArgs e)
	{
		// Title and excerpt are cut before the required-field check; a missing title is replaced
		// from blog_name below.
		string trackTitle = Str.CutString(TrackBackData("title"), 100);
		string trackExcerpt = Str.CutString(TrackBackData("excerpt"), 255);

		if (TrackBackData("id") == null || TrackBackData("blog_name") == null || TrackBackData("url") == null)
		{
			WriteTrackBackXml("Request data is bad.");
		}
		else
		{
			if (TrackBackData("title") == null)
			{
				trackTitle = Str.CutString(TrackBackData("blog_name"), 100);
			}

			if (trackExcerpt == null)
			{
				trackExcerpt = Str.CutString(TrackBackData("blog_name"), 100);
			}

			// A ping counts as a repeat when either its URL or the sender's IP matches an earlier
			// one for this article. The URL is cut to 255 and lower-cased here exactly as when
			// stored, so the two compare equal.
			string sqlStr = "SELECT COUNT(0) FROM mBlog_TrackBack WHERE ArticleId=@ArticleId AND (Url=@Url OR PostIp=@PostIp)";

			OleDbParameter[] prms = {
										OleHelper.MakeInParam("@ArticleId", TrackBackData("id")),
										OleHelper.MakeInParam("@Url", Str.CutString(TrackBackData("url"), 255).ToLower()),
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
													OleHelper.MakeInParam("@ArticleId", TrackBackData("id")),
													OleHelper.MakeInParam("@BlogName", Str.CutString(TrackBackData("blog_name"), 100)),
													OleHelper.MakeInParam("@Url", Str.CutString(TrackBackData("url"), 255).ToLower()),
													OleHelper.MakeInParam("@Title", trackTitle),
													OleHelper.MakeInParam("@Excerpt", trackExcerpt),
													OleHelper.MakeInParam("@PostIp", Request.UserHostAddress)
												};

				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prmTrackBack);

				sqlStr = "UPDATE mBlog_Article SET TrackBackCount=TrackBackCount+1 WHERE ArticleId=@ArticleId";
				OleDbParameter prm = OleHelper.MakeInParam("@ArticleId", TrackBackData("id"));
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr, prm);

				sqlStr = "UPDATE mBlog_Count SET TrackBackCount=TrackBackCount+1";
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, sqlStr);
				this.WriteTrackBackXml();
			}
		}
	}

	/// <summary>
	/// 通告数据：按标准以表单提交，也可以在地址中
	/// </summary>
	private string TrackBackData(string name)
	{
		// A form value takes precedence over a query-string value of the same name.
		return Request.Form[name] ?? Request.QueryString[name];
	}

	/// <summary>
	/// The message goes into the XML as given, with no escaping; callers here pass fixed text.
	/// </summary>
	protected void WriteTrackBackXml(string errorMessage)
	{
		Response.ContentType = "text/xml";
		Response.Write("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n");
		Response.Write("<response>\n");
		Response.Write("<error>1</error>\n");
		Response.Write("<message>" + errorMessage + "</message>\n");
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
