<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminCount" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>统计管理</title></head>
<body>
<p><a href="./">管理首页</a></p>
<form id="count" runat="server">
  <p>总访问 <input type="text" id="totalhits" runat="server" /> 今日访问 <input type="text" id="todayhits" runat="server" />
  <input type="submit" id="edit" runat="server" value="修改" onserverclick="edit_ServerClick" /></p>
  <p>日志：<asp:Label ID="ArticleCount" runat="server" /> 评论：<asp:Label ID="CommentCount" runat="server" />
  留言：<asp:Label ID="GuestBookCount" runat="server" /> 引用：<asp:Label ID="TrackBackCount" runat="server" /></p>
  <p><input type="submit" id="recount" runat="server" value="重新统计" onserverclick="recount_ServerClick" /></p>
</form>
</body>
</html>
