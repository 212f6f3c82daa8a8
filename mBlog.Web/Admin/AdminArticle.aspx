<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminArticle" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>日志管理</title></head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminArticle.aspx">日志列表</a> | <a href="?action=add">发表日志</a></p>
<form id="article" runat="server">
<div id="articlelist" runat="server" visible="false">
  <p><select onchange="location.href='?categoryid='+this.value"><option value="0">全部分类</option><%= SelectCategory %></select></p>
  <%= ShowArticleList() %>
  <p><%= PageBar %></p>
</div>
<div id="postarticle" runat="server" visible="false">
  <p>标题 <input type="text" id="articletitle" runat="server" size="60" /></p>
  <p>分类 <select name="categoryid"><%= SelectCategory %></select> 时间 <input type="text" id="posttime" runat="server" /></p>
  <p>标签 <input type="text" id="tags" runat="server" size="40" />（以空格分隔）</p>
  <p>引用通告 <input type="text" id="trackback" runat="server" size="60" /></p>
  <p><textarea id="articlecontent" runat="server" rows="20" cols="80"></textarea></p>
  <p><input type="checkbox" id="istop" runat="server" /> 置顶 <input type="submit" id="post" runat="server" value="提交" onserverclick="post_ServerClick" /></p>
</div>
<div id="delarticle" runat="server" visible="false">
  <p>确定要删除这篇日志吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
