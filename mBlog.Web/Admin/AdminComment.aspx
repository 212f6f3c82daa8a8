<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminComment" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>评论管理</title>
<script type="text/javascript">
function view(id) {
  var element = document.getElementById("postmember" + id);
  element.style.display = element.style.display == "none" ? "" : "none";
}
</script>
</head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminComment.aspx">评论管理</a></p>
<form id="form1" runat="server">
<div id="commentlist" runat="server" visible="false">
  <%= ShowCommentList() %>
  <p><%= PageBar %></p>
</div>
<div id="delcomment" runat="server" visible="false">
  <p>确定要删除这条评论吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
