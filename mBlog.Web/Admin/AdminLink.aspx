<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminLink" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>链接管理</title></head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminLink.aspx">链接管理</a></p>
<form id="link" runat="server">
<div id="linklist" runat="server" visible="false">
  <%= ShowLinkList() %>
  <p><%= PageBar %></p>
</div>
<div id="editlink" runat="server" visible="false">
  <p>网站 <input type="text" id="webname" runat="server" /> 网址 <input type="text" id="url" runat="server" size="40" /></p>
  <p>图标 <input type="text" id="logo" runat="server" size="40" /> <input type="checkbox" id="islogo" runat="server" /> 图标链接</p>
  <p>介绍 <input type="text" id="webinfo" runat="server" size="40" /> 站长 <input type="text" id="master" runat="server" /></p>
  <p><input type="submit" id="edit" runat="server" value="修改" onserverclick="edit_ServerClick" /></p>
</div>
<div id="dellink" runat="server" visible="false">
  <p>确定要删除这个链接吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
