<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminMember" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>会员管理</title></head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminMember.aspx">会员管理</a></p>
<form id="member" runat="server">
<div id="memberlist" runat="server" visible="false">
  <%= ShowMemberList() %>
  <p><%= PageBar %></p>
</div>
<div id="editmember" runat="server" visible="false">
  <p>昵称：<asp:Label ID="MemberName" runat="server" /></p>
  <p>网址 <input type="text" id="url" runat="server" size="40" /></p>
  <p>邮箱 <input type="text" id="email" runat="server" /> ＱＱ <input type="text" id="qq" runat="server" /></p>
  <p>新密码 <input type="password" id="password" runat="server" />（不修改请留空）</p>
  <p><input type="checkbox" id="ismaster" runat="server" /> 博主 <input type="submit" id="edit" runat="server" value="修改" onserverclick="edit_ServerClick" /></p>
</div>
<div id="delmember" runat="server" visible="false">
  <p>确定要删除这个会员吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
