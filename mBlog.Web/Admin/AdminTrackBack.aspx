<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminTrackBack" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>引用管理</title>
<script type="text/javascript">
function view(id) {
  var element = document.getElementById("excerpt" + id);
  element.style.display = element.style.display == "none" ? "" : "none";
}
</script>
</head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminTrackBack.aspx">引用管理</a></p>
<form id="form1" runat="server">
<div id="trackbacklist" runat="server" visible="false">
  <%= ShowTrackBackList() %>
  <p><%= PageBar %></p>
</div>
<div id="deltrackback" runat="server" visible="false">
  <p>确定要删除这条引用吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
