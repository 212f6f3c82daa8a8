<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_Index" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>mBlog 管理</title></head>
<body>
<h1>mBlog 管理</h1>
<p>欢迎您，<asp:Label ID="MemberName" runat="server" />！ <a href="../">博客首页</a></p>
<ul>
  <li><a href="AdminArticle.aspx">日志管理</a></li>
  <li><a href="AdminCategory.aspx">分类管理</a></li>
  <li><a href="AdminTags.aspx">标签管理</a></li>
  <li><a href="AdminReBulid.aspx">重建文件</a></li>
  <li><a href="AdminComment.aspx">评论管理</a></li>
  <li><a href="AdminMember.aspx">会员管理</a></li>
  <li><a href="AdminLink.aspx">链接管理</a></li>
  <li><a href="AdminGuestBook.aspx">留言管理</a></li>
  <li><a href="AdminTrackBack.aspx">引用管理</a></li>
  <li><a href="AdminUpFile.aspx">上传管理</a></li>
  <li><a href="AdminCount.aspx">统计管理</a></li>
</ul>
</body>
</html>
