<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminGuestBook" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>留言管理</title>
<script type="text/javascript">
function view(id) {
  var element = document.getElementById("postmember" + id);
  element.style.display = element.style.display == "none" ? "" : "none";
}
</script>
</head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminGuestBook.aspx">留言管理</a></p>
<form id="form1" runat="server">
<div id="guestbooklist" runat="server" visible="false">
  <%= ShowGuestBookList() %>
  <p><%= PageBar %></p>
</div>
<div id="delguestbook" runat="server" visible="false">
  <p>确定要删除这条留言吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
