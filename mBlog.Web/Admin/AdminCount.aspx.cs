/*
 * Shows the blog statistics stored in mBlog_Count, lets an administrator overwrite the two hit
 * counters, and rebuilds the content totals by counting the source tables. Page_Load checks the
 * master session flag first. It fills the fields only on the first GET. Both buttons redirect back
 * here, so the freshly stored numbers are read again by that first-load branch. Recounting also
 * rewrites the cached counts kept on every category row and every article row, one query pair per
 * row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using mBlog.Data;
using System.Data;
using System.Data.OleDb;

public partial class Admin_AdminCount : System.Web.UI.Page
{
	protected void Page_Load(object sender, EventArgs e)
	{
		//是否为管理员
		if (mBlog.Class.Session.Get("IsMaster") != "True")
		{
			// Response.Redirect with one argument ends the request, so nothing below runs for a
			// session without the master flag.
			Response.Redirect("../Login.aspx");
		}

		// The fields are filled only on the first load, so on a postback they still hold what the
		// administrator typed, which edit_ServerClick then saves.
		if (!IsPostBack)
		{
			string strSql = "SELECT TotalHits,TodayHits,ArticleCount,CommentCount,GuestBookCount,TrackBackCount FROM mBlog_Count";
			DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
			// The query has no WHERE, so with several rows in mBlog_Count the last row read would
			// fill the fields; the page relies on a single row.
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				totalhits.Value = dr["TotalHits"].ToString();
				todayhits.Value = dr["TodayHits"].ToString();
				ArticleCount.Text = dr["ArticleCount"].ToString();
				CommentCount.Text = dr["CommentCount"].ToString();
				GuestBookCount.Text = dr["GuestBookCount"].ToString();
				TrackBackCount.Text = dr["TrackBackCount"].ToString();
			}
		}
	}

	protected void edit_ServerClick(object sender, EventArgs e)
	{
		// With no WHERE clause, every row of mBlog_Count receives the two values typed into the
		// fields.
		string strSql = "UPDATE mBlog_Count SET TotalHits=@TotalHits,TodayHits=@TodayHits";
		OleDbParameter[] param = new OleDbParameter[]{
		OleHelper.MakeInParam("@TotalHits",totalhits.Value),
		OleHelper.MakeInParam("@TodayHits",todayhits.Value)
		};
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		// Redirecting turns the postback into a fresh GET, so Page_Load's first-load branch
		// reloads the stored values.
		Response.Redirect("AdminCount.aspx");
	}

	protected void recount_ServerClick(object sender, EventArgs e)
	{
		// Each total is counted from its own table and then replaces the stored value, whatever
		// the add and delete pages had left there.
		string strSql = "SELECT COUNT(0) FROM mBlog_Article";
		//文章总数
		string ArticleCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql).ToString();
		strSql = "SELECT COUNT(0) FROM mBlog_Comment";
		//评论总数
		string CommentCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql).ToString();
		strSql = "SELECT COUNT(0) FROM mBlog_GuestBook";
		//留言总数
		string GuestBookCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql).ToString();
		strSql = "SELECT COUNT(0) FROM mBlog_TrackBack";
		//引用总数
		string TrackBackCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql).ToString();
		strSql = "UPDATE mBlog_Count SET ArticleCount=@ArticleCount,CommentCount=@CommentCount,GuestBookCount=@GuestBookCount,TrackBackCount=@TrackBackCount";
		OleDbParameter[] param = new OleDbParameter[]{
		OleHelper.MakeInParam("@ArticleCount",ArticleCount),
		OleHelper.MakeInParam("@CommentCount",CommentCount),
		OleHelper.MakeInParam("@GuestBookCount",GuestBookCount),
		OleHelper.MakeInParam("@TrackBackCount",TrackBackCount)
		};
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		//分类文章统计
		strSql = "SELECT CategoryId FROM mBlog_Category";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
		// One COUNT and one UPDATE run per category, so the work grows with the number of
		// categories; a category with no articles is set to 0.
		foreach (DataRow dr in ds.Tables[0].Rows)
		{
			strSql = "SELECT COUNT(*) FROM mBlog_Article WHERE CategoryId=@CategoryId";
			OleDbParameter param1 = OleHelper.MakeInParam("@CategoryId", dr["CategoryId"].ToString());
			ArticleCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, param1).ToString();
			strSql = "UPDATE mBlog_Category SET ArticleCount=@ArticleCount WHERE CategoryId=@CategoryId";
			OleDbParameter[] param2 = new OleDbParameter[]{
			OleHelper.MakeInParam("@ArticleCount",ArticleCount),
			OleHelper.MakeInParam("@CategoryId",dr["CategoryId"].ToString())
			};
			OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param2);
		}

		//文章评论引用统计
		strSql = "SELECT ArticleId FROM mBlog_Article";
		ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
		foreach (DataRow dr in ds.Tables[0].Rows)
		{
			strSql = "SELECT COUNT(*) FROM mBlog_Comment WHERE ArticleId=@ArticleId";
			OleDbParameter param1 = OleHelper.MakeInParam("@ArticleId", dr["ArticleId"].ToString());
			// param1 holds this row's ArticleId and is used for both the comment count and the
			// trackback count below.
			CommentCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, param1).ToString();
			strSql = "SELECT COUNT(*) FROM mBlog_TrackBack WHERE ArticleId=@ArticleId";
			TrackBackCount = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, param1).ToString();
			strSql = "UPDATE mBlog_Article SET CommentCount=@CommentCount,TrackBackCount=@TrackBackCount WHERE ArticleId=@ArticleId";
			OleDbParameter[] param2 = new OleDbParameter[]{
			OleHelper.MakeInParam("@CommentCount",CommentCount),
			OleHelper.MakeInParam("@TrackBackCount",TrackBackCount),
			OleHelper.MakeInParam("@ArticleId",dr["ArticleId"].ToString())
			};
			OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param2);
		}

		Response.Redirect("AdminCount.aspx");
	}
}
