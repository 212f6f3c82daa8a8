<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminCategory" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>分类管理</title>
<script type="text/javascript">
function ValidCategoryName() {
  if (document.getElementById("categoryname").value.replace(/\s/g, "").length == 0) { alert("分类名称不能为空！"); return false; }
  return true;
}
</script>
</head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminCategory.aspx">分类列表</a></p>
<form id="category" runat="server">
<div id="categorylist" runat="server" visible="false">
  <%= ShowCategoryList() %>
</div>
<div id="addcategory" runat="server" visible="false">
  <p>分类名称 <input type="text" id="categoryname" name="categoryname" maxlength="100" /> 排序 <input type="text" name="sort" size="5" maxlength="4" value="0" />
  <input type="submit" value="添加" onclick="return ValidCategoryName();" /></p>
</div>
<div id="delcategory" runat="server" visible="false">
  <p>确定要删除这个分类及其所有日志吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
