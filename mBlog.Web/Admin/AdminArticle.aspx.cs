/*
 * Serves the admin page for blog articles to a session whose IsMaster value is "True". By the
 * action query value it shows a paged list, an add or edit form, or a delete confirmation. Saving
 * runs through post_ServerClick. It turns the tag text into a stored "{id},{id}" list via
 * UpdateTags, writes the article and adjusts the tag and category counters. It then gives each
 * article whose Url is null a path and a static file, and only after that sends an optional
 * trackback. Pager and category option HTML are kept in the PageBar and SelectCategory fields.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.OleDb;
using System.Text;
using System.Text.RegularExpressions;
using mBlog.Data;
using mBlog.Class;

public partial class Admin_AdminArticle : System.Web.UI.Page
{
	/// <summary>
	/// Pager HTML, set as a side effect of ShowArticleList, so it holds nothing until that method
	/// has run.
	/// </summary>
	protected string PageBar = null;
	/// <summary>
	/// Option tags for the category select, filled by LoadSelectCategory from Page_Load or
	/// ShowEditArticle.
	/// </summary>
	protected string SelectCategory = null;

	protected void Page_Load(object sender, EventArgs e)
	{
		//验证是否已经登录
		bool IsMaster = mBlog.Class.Session.Get("IsMaster") == "True";
		if (!IsMaster)
		{
			// Redirect ends the response, so the switch below does not run for a session that is
			// not master.
			Response.Redirect("../Login.aspx");
		}

		switch (Request.QueryString["action"])
		{
			case "add":
				postarticle.Visible = true;
				posttime.Value = DateTime.Now.ToString();
				SelectCategory = LoadSelectCategory(Request.QueryString["categoryid"]);
				break;
			case "edit":
				// Filling the form only on the first request keeps the posted values intact for
				// post_ServerClick on postback.
				if (!IsPostBack)
				{
					postarticle.Visible = true;
					ShowEditArticle();
				}
				break;
			case "del":
				delarticle.Visible = true;
				break;
			default:
				articlelist.Visible = true;
				// The categoryid from the query marks the current filter as the selected option.
				SelectCategory = LoadSelectCategory(Request.QueryString["categoryid"]);
				break;
		}
	}

	/// <summary>
	/// 返回日志列表
	/// </summary>
	/// <returns></returns>
	protected string ShowArticleList()
	{
		// i is the 1-based position of each row across all results, not within the page.
		int i = 1;
		int pagesize = 12; //每页显示的数量
		int page = 1;
		if (Request.QueryString["page"] != null)
		{
			page = int.Parse(Request.QueryString["page"]);
		}

		//数据库查询SQL
		string strSql = "SELECT ArticleId,ArticleTitle,Url,PostTime FROM mBlog_Article";
		// An empty parameter is passed when no filter applies, so one ExecuteDataSet call serves
		// both forms of the query.
		OleDbParameter opara = new OleDbParameter();
		// A categoryid of "0", or none at all, lists every category.
		if (Request.QueryString["categoryid"] != "0" && Request.QueryString["categoryid"] != null)
		{
			strSql += " WHERE CategoryId=@CategoryId";
			opara = OleHelper.MakeInParam("@CategoryId", Request.QueryString["categoryid"]);
		}
		strSql += " ORDER BY IsTop,PostTime DESC";

		// All matching rows are loaded; paging is done in memory below.
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql, opara);

		int count = ds.Tables[0].Rows.Count;

		//写文章列表
		StringBuilder sb = new StringBuilder();
		if (count == 0)
		{
			sb.Append("<ul class=\"list\">\r\n");
			sb.Append("   <li class=\"articletitle\">暂无日志！</li>\r\n");
			sb.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
			sb.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
			sb.Append("</ul>\r\n");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				// Keeps only rows in the window (pagesize*(page-1), pagesize*page]; for example
				// page 2 shows rows 13 to 24.
				if (i > (pagesize * (page - 1)) && i <= (pagesize * page))
				{
					sb.Append("<ul class=\"list\">\r\n");
					sb.Append("   <li class=\"articletitle\"><a href=\"../" + mblog.HtmlFolder + dr["Url"].ToString() + "\" target=\"_blank\" title=\"" + dr["ArticleTitle"].ToString() + "\">" + dr["ArticleTitle"].ToString() + "</a></li>\r\n");
					sb.Append("   <li class=\"posttime\">" + dr["PostTime"].ToString() + "</li>\r\n");
					sb.Append("   <li class=\"operate\">[<a href=\"?action=edit&id=" + dr["ArticleId"].ToString() + "\">修改</a>] [<a href=\"?action=del&id=" + dr["ArticleId"].ToString() + "\">删除</a>]</li>\r\n");
					sb.Append("</ul>\r\n");
				}
				i++;
			}
		}

		//页码条
		PageBar = Pager.LoadPageBar(page, pagesize, count, Request.Url.ToString());

		return sb.ToString();
	}

	/// <summary>
	/// 提交文章
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	protected void post_ServerClick(object sender, EventArgs e)
	{
		//日志内容(生成摘录)
		string ArticleContent = mblog.ReplaceShitWord(articlecontent.Value.Trim());
		//TAG标签
		string Tags = UpdateTags(tags.Value.Trim());

		// Short content becomes its own excerpt with its markup. Longer content has its HTML
		// cleared, is cut to ExcerptSize and gets <br /> for each newline.
		string ArticleExcerpt = ArticleContent;
		if (ArticleContent.Length > mblog.ExcerptSize)
		{
			ArticleExcerpt = Str.ClearHTMLCode(ArticleContent); //清除HTML代码(摘录相关代码保留)
			ArticleExcerpt = Str.CutString(ArticleExcerpt, mblog.ExcerptSize);
			ArticleExcerpt = Regex.Replace(ArticleExcerpt, "\n", "<br />");
		}

		DateTime time = DateTime.Now;
		// An empty or unparsable time field leaves the current time in place.
		try
		{
			time = DateTime.Parse(posttime.Value.Trim());
		}
		catch { }

		// Any other action saves nothing here but still runs the rebuild and redirect below.
		switch (Request.QueryString["action"])
		{
			case "add":
				string strSql = "INSERT INTO mBlog_Article(ArticleTitle,ArticleExcerpt,ArticleContent,CategoryId,Tags,PostTime,IsTop) VALUES(\r\n                @ArticleTitle,@ArticleExcerpt,@ArticleContent,@CategoryId,@Tags,@PostTime,@IsTop)";
				// OleDb binds parameters by position, so this array must keep the order of the
				// placeholders in the INSERT.
				OleDbParameter[] param1 = {
											OleHelper.MakeInParam("@ArticleTitle", Server.HtmlEncode(articletitle.Value.Trim())),
											OleHelper.MakeInParam("@ArticleExcerpt", ArticleExcerpt),
											OleHelper.MakeInParam("@ArticleContent",mblog.ReplaceShitWord(articlecontent.Value.Trim()) ),
											OleHelper.MakeInParam("@CategoryId", Request.Form["categoryid"]),
											OleHelper.MakeInParam("@Tags", Tags),
											OleHelper.MakeInParam("@PostTime", time),
											OleHelper.MakeInParam("@IsTop",istop.Checked)                   
										  };
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param1);

				//增加日志数
				strSql = "UPDATE mBlog_Count SET ArticleCount=ArticleCount+1";
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql);

				//增加栏目文章数
				strSql = "UPDATE mBlog_Category SET ArticleCount=ArticleCount+1 WHERE CategoryId=@CategoryId";
				// The category count uses the posted categoryid, the same value stored with the
				// article.
				OleDbParameter oparam0 = OleHelper.MakeInParam("@CategoryId", Request.Form["categoryid"]);
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, oparam0);

				break;
			case "edit":
				//若已经生成过静态文件则删除
				string tagid = null;
				// Reads the old Url and tags before the row is overwritten, so the old file and
				// old tag counts can be undone.
				strSql = "SELECT Url,Tags FROM mBlog_Article WHERE ArticleId=@ArticleId";
				OleDbParameter oparam = OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]);
				DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql, oparam);
				foreach (DataRow dr in ds.Tables[0].Rows)
				{
					IO.DeleteFile(mblog.HtmlFolderPath + dr["Url"].ToString());
					// Both the page file and its "_excerpt" companion are removed; the rebuild
					// below writes the article again.
					IO.DeleteFile(mblog.HtmlFolderPath + dr["Url"].ToString() + "_excerpt");

					//删除TAG标签数量
					tagid = dr["Tags"].ToString();
					if (tagid != null && tagid.Length > 0)
					{
						string[] ListTagID = Regex.Split(tagid, ",");
						for (int i = 0; i < ListTagID.Length; i++)
						{
							strSql = "UPDATE mBlog_Tag SET ArticleCount=ArticleCount-1 WHERE TagId=@TagId";
							// Stored tags look like "{3},{7}"; dropping the first and last
							// character turns "{3}" into 3. UpdateTags already counted the new
							// tags up, so a tag kept across the edit ends unchanged.
							oparam = OleHelper.MakeInParam("@TagId", ListTagID[i].Substring(1, ListTagID[i].Length - 2));
							OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, oparam);
						}
					}
				}

				//原栏目文章数减1
				strSql = "UPDATE mBlog_Category SET ArticleCount=ArticleCount-1 WHERE CategoryId IN (SELECT CategoryId FROM mBlog_Article WHERE ArticleId=@ArticleId)";
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]));

				//更新日志
				strSql = "UPDATE mBlog_Article SET ArticleTitle=@ArticleTitle,ArticleExcerpt=@ArticleExcerpt,ArticleContent=@ArticleContent,CategoryId=@CategoryId,Url=NULL,Tags=@Tags,PostTime=@PostTime,IsTop=@IsTop WHERE ArticleId=@ArticleId";
				// ArticleId is last to match the WHERE placeholder by position.
				OleDbParameter[] param2 = {
											OleHelper.MakeInParam("@ArticleTitle", Server.HtmlEncode(articletitle.Value.Trim())),
											OleHelper.MakeInParam("@ArticleExcerpt", ArticleExcerpt),
											OleHelper.MakeInParam("@ArticleContent",mblog.ReplaceShitWord(articlecontent.Value.Trim()) ),
											OleHelper.MakeInParam("@CategoryId", Request.Form["categoryid"]),
											OleHelper.MakeInParam("@Tags", Tags),
											OleHelper.MakeInParam("@PostTime", time),
											OleHelper.MakeInParam("@IsTop",istop.Checked),
											OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"])
										};
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param2);

				//新栏目文章数加1
				strSql = "UPDATE mBlog_Category SET ArticleCount=ArticleCount+1 WHERE CategoryId=@CategoryId";
				OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, OleHelper.MakeInParam("@CategoryId", Request.Form["categoryid"]));
				break;
		}

		//重建文章
		BulidNullUrlArticleFile();
		//引用通告（重建后日志才有地址）
		if (trackback.Value.Trim().Length > 0)
		{
			PostTrackBack(trackback.Value.Trim(), Server.HtmlEncode(articletitle.Value.Trim()), Str.CutString(ArticleExcerpt, 200));
		}

		Response.Redirect("AdminArticle.aspx");
	}

	/// <summary>
	/// 删除日志
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	protected void del_ServerClick(object sender, EventArgs e)
	{
		//删除日志
		mblog.DeleteArticle(Request.QueryString["id"]);
		Response.Redirect("AdminArticle.aspx");
	}

	/// <summary>
	/// 编辑时显示的日志内容
	/// </summary>
	private void ShowEditArticle()
	{
		string strSql = "SELECT ArticleTitle,ArticleContent,CategoryId,Tags,PostTime,IsTop FROM mBlog_Article WHERE ArticleId=@ArticleId";
		OleDbParameter oparam = OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]);
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql, oparam);
		foreach (DataRow dr in ds.Tables[0].Rows)
		{
			// The title is HTML-encoded on save and decoded here, so saving again does not encode
			// it twice.
			articletitle.Value = Server.HtmlDecode(dr["ArticleTitle"].ToString());
			articlecontent.Value = dr["ArticleContent"].ToString();
			if (dr["Tags"].ToString().Length > 0)
			{
				string strTag = null;
				string[] ListTagID = dr["Tags"].ToString().Split(',');
				for (int i = 0; i < ListTagID.Length; i++)
				{
					strSql = "SELECT TagName FROM mBlog_Tag WHERE TagId=@TagId";
					// Each "{id}" is stripped and looked up; "{3},{7}" with names a and b builds
					// ",a,b", and the leading comma is dropped below.
					oparam = OleHelper.MakeInParam("@TagId", ListTagID[i].Substring(1, ListTagID[i].Length - 2));
					strTag += "," + OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, oparam).ToString();
				}
				tags.Value = strTag.Substring(1);
			}
			posttime.Value = dr["PostTime"].ToString();
			// The stored IsTop text must be "True" or "False" for bool.Parse.
			istop.Checked = bool.Parse(dr["IsTop"].ToString());
			SelectCategory = LoadSelectCategory(dr["CategoryId"].ToString());
		}
	}

	/// <summary>
	/// 引用通告
	/// </summary>
	/// <param name="remoteUrl">目标Url</param>
	/// <param name="title">文章标题</param>
	/// <param name="excerpt">摘录</param>
	private void PostTrackBack(string remoteUrl, string title, string excerpt)
	{
		// Only a value that matches an http or https address is posted; anything else is passed
		// over without notice.
		if (System.Text.RegularExpressions.Regex.IsMatch(remoteUrl, @"http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?"))
		{
			//本日志的地址：修改时为所改日志，添加时为最新添加的日志
			string strSql = Request.QueryString["id"] == null ? "SELECT TOP 1 Url FROM mBlog_Article ORDER BY ArticleId DESC" : "SELECT Url FROM mBlog_Article WHERE ArticleId=@ArticleId";
			// The full address joins the site authority, BlogFolder, HtmlFolder and the stored
			// relative Url.
			string articleUrl = Request.Url.GetLeftPart(UriPartial.Authority) + "/" + mblog.BlogFolder + mblog.HtmlFolder + OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, OleHelper.MakeInParam("@ArticleId", Request.QueryString["id"]));
			//开始拼装POST数据
			string postStr = "blog_name=" + Server.UrlEncode(mblog.BlogName);
			postStr += "&url=" + Server.UrlEncode(articleUrl);
			postStr += "&title=" + Server.UrlEncode(title);
			postStr += "&excerpt=" + Server.UrlEncode(excerpt);
			//转换编码
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postStr);

			System.Net.WebRequest request = System.Net.WebRequest.Create(remoteUrl);

			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// ContentLength must equal the byte count written below, taken after UTF-8 encoding.
			request.ContentLength = bytes.Length;

			try
			{
				System.IO.Stream requestStream = request.GetRequestStream();
				requestStream.Write(bytes, 0, bytes.Length); //POST文章
				requestStream.Close();
				request.GetResponse().Close(); //等对方收下
			}
			catch (System.Net.WebException) { } //对方不可达时日志照常保存
		}
	}

	/// <summary>
	/// 更新Tags
	/// </summary>
	/// <param name="tags">文章中的TAG</param>
	private string UpdateTags(string tags)
	{
		string StrSql;
		string TagsAndId = "";
		if (tags != null && tags.Length > 0)
		{
			// Spaces and '|' become separators, and braces become parentheses, so a name cannot
			// clash with the "{id}" wrapping used in the stored list.
			tags = Regex.Replace(tags, " ", ",");
			tags = Regex.Replace(tags, @"\|", ",");
			tags = Regex.Replace(tags, @"\{", "(");
			tags = Regex.Replace(tags, @"\}", ")");
			// Encoding happens before the split, so duplicate and length checks compare the
			// encoded text.
			tags = Server.HtmlEncode(tags);

			OleDbParameter param;
			ArrayList addedTags = new ArrayList();
			string[] arrTags = tags.Split(',');
			foreach (string item in arrTags)
			{
				//跳过重复、空及过长的TAG
				if (addedTags.Contains(item) || item.Length == 0 || item.Length > 20)
				{
					continue;
				}
				addedTags.Add(item);

				StrSql = "UPDATE mBlog_Tag SET ArticleCount=ArticleCount+1 WHERE TagName=@TagName";
				param = OleHelper.MakeInParam("@TagName", item);
				// ExecuteNonQuery returns the affected row count; 0 means no tag by that name, so
				// one is inserted with ArticleCount 1.
				if (OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, StrSql, param) == 0)
				{
					StrSql = "INSERT INTO mBlog_Tag(TagName,ArticleCount) VALUES(@TagName,1)";
					param = OleHelper.MakeInParam("@TagName", Str.CutString(item, 20));
					OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, StrSql, param);
				}
				StrSql = "SELECT TagId FROM mBlog_Tag WHERE  TagName=@TagName";
				param = OleHelper.MakeInParam("@TagName", item);
				// Each tag id is wrapped in braces and joined by commas; input "a b|a" counts a
				// and b once each and yields "{idA},{idB}".
				TagsAndId += "," + "{" + OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, StrSql, param) + "}";
			}

			if (TagsAndId.Length > 0)
			{
				// Drops the leading comma; the result stays empty when no tag passed the checks.
				TagsAndId = TagsAndId.Substring(1);//存储的是记录ID
			}

		}
		return TagsAndId;
	}

	/// <summary>
	/// 重建链接为空的文章
	/// </summary>
	private void BulidNullUrlArticleFile()
	{
		string url = null;
		string StrSql = "SELECT ArticleId,PostTime FROM mBlog_Article WHERE Url IS NULL";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, StrSql);
		foreach (DataRow dr in ds.Tables[0].Rows)
		{
			// The path is the date part of PostTime before the first space, with '-' turned into
			// '/', then the id and HtmlName; id 42 gives ".../42" plus HtmlName.
			url = dr["PostTime"].ToString().Split(' ')[0].Replace("-", "/") + "/" + dr["ArticleId"].ToString() + mblog.HtmlName;
			StrSql = "UPDATE mBlog_Article SET Url=@Url WHERE ArticleId=@ArticleId";
			OleDbParameter[] param = {
										OleHelper.MakeInParam("@Url",url),
										OleHelper.MakeInParam("@ArticleId",dr["ArticleId"].ToString())
									 };
			OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, StrSql, param);

			// The file is built only after its Url is stored, which the trackback in
			// post_ServerClick relies on.
			mblog.BuildArticleFile(dr["ArticleId"].ToString());
		}
	}

	/// <summary>
	/// 加载分类列表
	/// </summary>
	/// <returns></returns>
	private string LoadSelectCategory(string categoryId)
	{
		// Returns null when there are no categories.
		string sb = null;
		string StrSql = "SELECT CategoryId,CategoryName FROM mBlog_Category ORDER BY Sort";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, StrSql);
		foreach (DataRow dr in ds.Tables[0].Rows)
		{
			sb += "<option value=\"" + dr["CategoryId"].ToString() + "\"";
			// Ids are compared as strings, so the query value must match the stored text exactly.
			if (categoryId != null && categoryId == dr["CategoryId"].ToString())
			{
				sb += " selected=\"selected\"";
			}
			sb += ">" + dr["CategoryName"].ToString() + "</option>\n";
		}

		return sb;
	}
}
