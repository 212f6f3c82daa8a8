/*
 * Searches article titles and shows one page of results inside the shared page frame. Every
 * matching row is fetched newest first, and the current page is picked out in memory. The pager is
 * then built from the full match count.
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
using mBlog.Data;
using mBlog.Class;

public partial class Search : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		int iStartRow = 1;
		int iPageSize = 20;
		int curPage = 1;

		StringBuilder sbBody = new StringBuilder();

		// A missing or blank keyword alerts, goes back and ends the response.
		if (Request.QueryString["keyword"] == null || Request.QueryString["keyword"].Trim().Length == 0)
		{
			Response.Write(Js.Alert("关键字不能为空！", "history.back();"));
			Response.End();
		}

		if (Request.QueryString["page"] != null)
		{
			curPage = int.Parse(Request.QueryString["page"]);
		}

		string sqlStr = "SELECT ArticleTitle,Url,mBlog_Article.CategoryId,CategoryName,PostTime FROM mBlog_Article,mBlog_Category WHERE mBlog_Article.CategoryId=mBlog_Category.CategoryId AND ArticleTitle LIKE @Keyword ORDER BY PostTime DESC";
		// The keyword is HTML-encoded before being wrapped in % wildcards, so titles are matched
		// against its encoded form: "a&b" searches for "%a&amp;b%".
		OleDbParameter prm = OleHelper.MakeInParam("@Keyword", "%" + Server.HtmlEncode(Request.QueryString["keyword"].Trim()) + "%");
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sqlStr, prm);
		int ArticleCount = ds.Tables[0].Rows.Count;

		if (ArticleCount == 0)
		{
			sbBody.Append("暂无日志！");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				// iStartRow is the row's 1-based position; with 20 per page, page 2 takes rows 21
				// to 40 because 20 < row <= 40.
				if (iStartRow > iPageSize * (curPage - 1) && iStartRow <= iPageSize * curPage)
				{
					StringBuilder sbArticle = new StringBuilder(IO.ReadFile(mblog.TemplateFolderPath + "SearchList.html"));

					sbArticle.Replace("<#MBLOG_CATEGORY@URL#>", "Category.aspx?id=" + dr["CategoryId"].ToString());
					sbArticle.Replace("<#MBLOG_CATEGORY@CATEGORYNAME#>", dr["CategoryName"].ToString());
					sbArticle.Replace("<#MBLOG_ARTICLE@URL#>", mblog.HtmlFolder + dr["Url"].ToString());
					sbArticle.Replace("<#MBLOG_ARTICLE@ARTICLETITLE#>", dr["ArticleTitle"].ToString());
					sbArticle.Replace("<#MBLOG_ARTICLE@POSTTIME#>", dr["PostTime"].ToString());

					sbBody.Append(sbArticle.ToString());
				}

				iStartRow++;
			}
		}

		string search = IO.ReadFile(mblog.TemplateFolderPath + "Search.html").Replace("<#MBLOG_KEYWORD#>", Server.HtmlEncode(Request.QueryString["keyword"].Trim())).Replace("<#MBLOG_SEARCH#>", sbBody.ToString());

		StringBuilder sb = new StringBuilder(IO.ReadFile(mblog.IncludeFolderPath + "Index.html"));

		sb.Replace("<#MBLOG_TITLE#>", "站内搜索");
		sb.Replace("<#MBLOG_MAIN#>", search);
		// The pager gets the total number of matches, not only this page's rows.
		sb.Replace("<#MBLOG_PAGE#>", Pager.LoadPageBar(curPage, iPageSize, ArticleCount, Request.Url.ToString()));
		Response.Write(sb.ToString());
	}
}
