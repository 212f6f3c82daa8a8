<%@ Page Language="C#" AutoEventWireup="true" Inherits="Admin_AdminUpFile" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>上传管理</title></head>
<body>
<p><a href="./">管理首页</a> | <a href="AdminUpFile.aspx">文件列表</a> | <a href="?action=upfile">上传文件</a></p>
<form id="upload" runat="server" enctype="multipart/form-data">
<div id="filelist" runat="server" visible="false">
  <%= ShowFileList() %>
  <p><%= PageBar %></p>
  <p>文件总大小：<asp:Label ID="TotalFileSize" runat="server" /></p>
</div>
<div id="upfile" runat="server" visible="false">
  <p>允许的类型：<asp:Label ID="UpFileName" runat="server" />，最大：<asp:Label ID="UpFileSize" runat="server" />KB</p>
  <p><asp:FileUpload ID="filepath" runat="server" /> <input type="submit" id="up" runat="server" value="上传" onserverclick="up_ServerClick" /></p>
</div>
<div id="delfile" runat="server" visible="false">
  <p>确定要删除这个文件吗？</p>
  <input type="submit" id="del" runat="server" value="删除" onserverclick="del_ServerClick" />
</div>
</form>
</body>
</html>
