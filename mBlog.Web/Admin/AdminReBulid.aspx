<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminReBulid" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>重建文件</title></head>
<body>
<p><a href="./">管理首页</a></p>
<form id="rebulid" runat="server">
  <p><input type="submit" id="bulidarticle" runat="server" value="重建所有日志文件" onserverclick="bulidarticle_ServerClick" /></p>
  <p><input type="submit" id="bulidindex" runat="server" value="重建首页文件" onserverclick="bulidindex_ServerClick" /></p>
</form>
</body>
</html>
