<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminTags" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>标签管理</title>
<script type="text/javascript">
function ValidTagName() {
  if (document.getElementById("tagname").value.replace(/\s/g, "").length == 0) { alert("标签名称不能为空！"); return false; }
  return true;
}
</script>
</head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminTags.aspx">标签列表</a></p>
<form id="tag" runat="server">
<div id="taglist" runat="server" visible="false">
  <%= ShowTagsList() %>
  <p><%= PageBar %></p>
</div>
<div id="addtag" runat="server">
  <p>标签名称 <input type="text" id="tagname" name="tagname" maxlength="20" /> <input type="submit" value="添加" onclick="return ValidTagName();" /></p>
</div>
<div id="deltag" runat="server" visible="false">
  <p>确定要删除这个标签吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
