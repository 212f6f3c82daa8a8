/*
 * File-upload admin page. The action query value picks the upload panel, the delete panel or the
 * paged file list. The list also shows the summed size of all stored files. Uploads are saved
 * under a year\month\day subfolder of the upload root, and that relative path is stored as the
 * row's Url. Deletion later joins that Url back onto the upload root. The master session flag is
 * checked before any of this.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using mBlog.Data;
using System.Data;
using mBlog.Class;
using System.Data.OleDb;

public partial class Admin_AdminUpFile : System.Web.UI.Page
{
	#region 方法
	/// <summary>
	/// Holds the pager HTML. It stays null until ShowFileList has run.
	/// </summary>
	protected String PageBar = null;
	#endregion

	protected void Page_Load(object sender, EventArgs e)
	{
		//是否为管理员
		if (mBlog.Class.Session.Get("IsMaster") != "True")
		{
			Response.Redirect("../Login.aspx");
		}

		switch (Request.QueryString["action"])
		{
			case "upfile":
				upfile.Visible = true;

				// These labels show the allowed file names and the size limit from the mblog
				// settings. up_ServerClick reads them back when it builds the UpFile.
				UpFileName.Text = mblog.UpFileName;
				UpFileSize.Text = mblog.UpFileSize;
				break;
			case "del":
				delfile.Visible = true;
				break;
			default:
				filelist.Visible = true;
				break;
		}
	}

	/// <summary>
	/// 显示文件列表
	/// </summary>
	protected String ShowFileList()
	{
		int i = 1;
		int intPageSize = 12;//每页显示篇数
		int intCurrPage = 1;//当前页数
		StringBuilder strTemp = new StringBuilder();

		if (Request.QueryString["page"] != null)
		{
			// The page value must parse as an integer, or int.Parse throws.
			intCurrPage = int.Parse(Request.QueryString["page"]);
		}

		string strSql = "SELECT FileId,FileName,FileSize,Url,PostTime FROM mBlog_UpFile ORDER BY PostTime DESC";
		DataSet ds = OleHelper.ExecuteDataSet(mblog.ConnStr, CommandType.Text, strSql);
		int RecordCount = ds.Tables[0].Rows.Count;
		if (RecordCount == 0)
		{
			strTemp.Append("<ul class=\"list\">\r\n");
			strTemp.Append("   <li class=\"filename\">暂无文件！</li>\r\n");
			strTemp.Append("   <li class=\"filesize\">0KB</li>\r\n");
			strTemp.Append("   <li class=\"posttime\">0000-00-00 00:00:00</li>\r\n");
			strTemp.Append("   <li class=\"operate\">[－－] [－－]</li>\r\n");
			strTemp.Append("</ul>\r\n");
		}
		else
		{
			foreach (DataRow dr in ds.Tables[0].Rows)
			{
				// i counts rows from 1, newest first, and page p shows rows 12*(p-1)+1 to 12*p.
				if (i > intPageSize * (intCurrPage - 1) && i <= intPageSize * intCurrPage)
				{
					strTemp.Append("<ul class=\"list\">\r\n");
					strTemp.Append("   <li class=\"filename\">" + dr["FileName"].ToString() + "</li>\r\n");
					strTemp.Append("   <li class=\"filesize\">" + dr["FileSize"].ToString() + "KB</li>\r\n");
					strTemp.Append("   <li class=\"posttime\">" + dr["PostTime"].ToString() + "</li>\r\n");
					// Url is stored relative to the upload root, so the view link adds the
					// ../UpFile/ prefix.
					strTemp.Append("   <li class=\"operate\">[<a href=\"../UpFile/" + dr["Url"].ToString() + "\">查看</a>] [<a href=\"?action=del&id=" + dr["FileId"].ToString() + "\">删除</a>]</li>\r\n");
					strTemp.Append("</ul>\r\n");
				}
				i++;
			}
		}

		// FileSize is stored in whole KB, so this sum is in KB.
		strSql = "SELECT SUM(FileSize) FROM mBlog_UpFile";
		TotalFileSize.Text = OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql).ToString();
		// An empty result, as returned when the table has no files, is shown as 0KB.
		if (TotalFileSize.Text == null || TotalFileSize.Text.Length == 0)
		{
			TotalFileSize.Text = "0KB";
		}
		else
		{
			if (int.Parse(TotalFileSize.Text) < 1024)
			{
				TotalFileSize.Text = TotalFileSize.Text + "KB";
			}
			else
			{
				// Integer division truncates, so 2560 KB shows as 2MB, while 1023 KB stays 1023KB.
				int size = int.Parse(TotalFileSize.Text) / 1024;
				TotalFileSize.Text = size.ToString() + "MB";
			}
		}

		PageBar = Pager.LoadPageBar(intCurrPage, intPageSize, RecordCount, Request.Url.ToString());

		return strTemp.ToString();
	}

	protected void up_ServerClick(object sender, EventArgs e)
	{
		// Today's year, month and day, without zero padding, each followed by a backslash. The
		// result serves both as the folder under the upload root and as the start of the stored
		// Url.
		string strPath = DateTime.Today.Year.ToString() + "\\" + DateTime.Today.Month.ToString() + "\\" + DateTime.Today.Day.ToString() + "\\";
		String Path = mblog.UpFileFolderPath + strPath;
		// UpFile gets the allowed names, the size limit parsed as a double from its label, and the
		// target folder. UpLoad(filepath) reports whether the posted file was taken.
		UpFile UpLoadFile = new UpFile(UpFileName.Text, double.Parse(UpFileSize.Text), Path);
		if (UpLoadFile.UpLoad(filepath))
		{
			string strSql = "INSERT INTO mBlog_UpFile(FileName,FileSize,Url) VALUES(@FileName,@FileSize,@Url)";
			// The size is stored as ContentLength/1024 in integer division, so a 1,500-byte file
			// is recorded as 1 KB and any file under 1,024 bytes as 0.
			OleDbParameter[] param = new OleDbParameter[]{
			OleHelper.MakeInParam("@FileName",UpLoadFile.FileName),
			OleHelper.MakeInParam("@FileSize",filepath.PostedFile.ContentLength/1024),
			OleHelper.MakeInParam("@Url",strPath+UpLoadFile.FileName)
			};
			OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

			Response.Redirect("AdminUpFile.aspx");
		}
		else
		{
			// On failure, the UpFile error message is shown in a script alert that steps the
			// browser back, and Response.End stops the page.
			Response.Write("<script>alert(\"" + UpLoadFile.ErrorMessage + "\");history.back();</script>");
			Response.End();
		}
	}

	protected void del_ServerClick(object sender, EventArgs e)
	{
		//查询文件名
		string strSql = "SELECT Url FROM mBlog_UpFile WHERE FileId=@FileId";
		// The row's Url is joined onto the upload root and passed to IO.DeleteFile before the row
		// is removed. The same param object then serves the DELETE.
		OleDbParameter param = OleHelper.MakeInParam("@FileId", Request.QueryString["id"]);
		//删除文件
		IO.DeleteFile(mblog.UpFileFolderPath + OleHelper.ExecuteScalar(mblog.ConnStr, CommandType.Text, strSql, param).ToString());
		strSql = "DELETE FROM mBlog_UpFile WHERE FileId=@FileId";
		//删除数据
		OleHelper.ExecuteNonQuery(mblog.ConnStr, CommandType.Text, strSql, param);

		Response.Redirect("AdminUpFile.aspx");
	}
}
