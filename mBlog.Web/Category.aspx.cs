/*
 * Renders a paged list of article excerpts inside the shared Index.html layout, filtered by
 * category id, tag name or date taken from the query string. Page_Load adds a WHERE clause for the
 * filter it finds and runs one query for every matching article. It then walks all the rows but
 * reads excerpt files only for those on the requested page. The full row count goes to
 * Pager.LoadPageBar to build the page bar.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data;
using mBlog.Data;
using mBlog.Class;

/// <summary>
/// 分类日志
/// </summary>
public partial class Category : System.Web.UI.Page
{
    /// <summary>
    /// 页面加载
    /// </summary>
    /// <param name="sender">触发对象</param>
    /// <param name="e">参数</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        // iRecord is the 1-based position of the current row across the whole result and is
        // compared against the page window below.
        int iRecord = 1;
        int iPageSize = 10; // 每页显示数量
        int iCurrentPage = 1;
        System.Text.StringBuilder html = new System.Text.StringBuilder();
        // The page number is 1-based; without a page value the first page is shown.
        if (Request.QueryString["page"] != null)
        {
            iCurrentPage = int.Parse(Request.QueryString["page"]);
        }
        string sql = "SELECT ArticleId,Url FROM mBlog_Article";
        // Both slots are filled on every path that reaches the query, so ExecuteDataSet always
        // receives a two-element array; a branch with fewer real parameters puts an empty
        // OleDbParameter in each unused slot.
        OleDbParameter[] param = new OleDbParameter[2];
        if (Request.QueryString["id"] != null)
        {
            sql += " WHERE CategoryId=@CategoryId";
            param[0] = OleHelper.MakeInParam("@CategoryId", Request.QueryString["id"].Trim());
            param[1] = new OleDbParameter();
        }
        else if (Request.QueryString["tag"] != null)
        {
            string tagSQL = "SELECT TagId FROM mBlog_Tag WHERE TagName=@TagName";
            OleDbParameter tagParam = OleHelper.MakeInParam("@TagName", Request.QueryString["tag"].Trim());
            sql += " WHERE Tags LIKE @TagId";
            // The tag name is first resolved to its TagId, and an article matches when its Tags
            // column contains that id wrapped in braces; TagId 7 gives the pattern %{7}%.
            param[0] = OleHelper.MakeInParam("@TagId", "%{" + OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, tagSQL, tagParam) + "}%");
            param[1] = new OleDbParameter();
        }
        else if (Request.QueryString["date"] != null)
        {
            // The date is split only to count its parts: three dash-separated parts mean a single
            // day, so the end is one day later, and any other form covers one month from the
            // parsed start.
            string[] arrDate = Regex.Split(Request.QueryString["date"].Trim(),"-");
            sql += " WHERE PostTime BETWEEN @StartPostTime AND @EndPostTime";
            param[0] = OleHelper.MakeInParam("@StartPostTime", DateTime.Parse(Request.QueryString["date"].Trim()));
            if (arrDate.Length == 3)
            {
                param[1] = OleHelper.MakeInParam("@EndPostTime", DateTime.Parse(Request.QueryString["date"].Trim()).AddDays(1));
            }
            else
            {
                param[1] = OleHelper.MakeInParam("@EndPostTime", DateTime.Parse(Request.QueryString["date"].Trim()).AddMonths(1));
            }
        }
        else if (Request.QueryString["page"] != null)
        {
            param[0] = new OleDbParameter();
            param[1] = new OleDbParameter();
        }
        else
        {
            // With no recognised parameter an alert sends the browser to the blog root, and
            // Response.End stops the request before the query runs.
            Response.Write(Js.Alert("参数错误！","location.href=\"/"+mblog.BlogFolder+"\";"));
            Response.End();
        }
        // Rows are sorted by IsTop first, then by newest PostTime.
        sql += " ORDER BY IsTop,PostTime DESC";

        DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, sql, param);
        int recordCount = ds.Tables[0].Rows.Count;
        if (recordCount == 0)
        {
            html.Append("暂无日志！\r\n");
        }
        else
        {
            string articleId=null;
            foreach (DataRow row in ds.Tables[ 0 ].Rows)
            {
                // Only rows inside the window for the current page are kept; with 10 per page,
                // page 3 keeps positions 21 through 30.
                if (iRecord > iPageSize * (iCurrentPage - 1) && iRecord <= iPageSize * iCurrentPage)
                {
                    // Ids build up with a leading comma, as in ",5,9", which Substring(1) removes
                    // further down.
                    articleId = articleId + "," + row["ArticleId"].ToString();
                    // Each excerpt is a pre-generated file under HtmlFolderPath, named by the
                    // article's Url plus the suffix _excerpt.
                    html.Append(IO.ReadFile(mblog.HtmlFolderPath + row["Url"].ToString() + "_excerpt"));
                }
                iRecord++;
            }
            // The ids shown on this page are exposed to page script as allarticleId; a page past
            // the last row gives an empty string.
            html.Append("<script type=\"text/javascript\" language=\"javascript\">var allarticleId = \"" + (articleId == null ? "" : articleId.Substring(1)) + "\";</script>\r\n");
        }
        StringBuilder sb = new StringBuilder((IO.ReadFile(mblog.IncludeFolderPath + "Index.html")));
        sb.Replace("<#MBLOG_TITLE#>", "分类日志");
        sb.Replace("<#MBLOG_MAIN#>", html.ToString());
        // recordCount counts rows across all pages, so the pager can work out how many pages there
        // are.
        sb.Replace("<#MBLOG_PAGE#>", Pager.LoadPageBar(iCurrentPage, iPageSize, recordCount, Request.Url.ToString()));
        Response.Write(sb);
    }
}
