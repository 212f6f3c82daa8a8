<%@ Page Language="C#" AutoEventWireup="true" Inherits="Install" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>安装 mBlog</title></head>
<body>
<h1>安装 mBlog</h1>
<form id="install" runat="server">
<div id="step1" runat="server">
  <h2>第一步：数据库</h2>
  <p>请确认数据库文件 App_Data/mBlog.db 已经就位（启动时由 App_Data/mBlog.sql 建立），且网站可以写入 web.config 和网站目录。</p>
  <input type="submit" id="button1" runat="server" value="下一步" onserverclick="button1_ServerClick" />
</div>
<div id="step2" runat="server" visible="false">
  <h2>第二步：建立博主帐号</h2>
  <p>昵称 <input type="text" id="membername" runat="server" /></p>
  <p>密码 <input type="password" id="password" runat="server" /></p>
  <input type="submit" id="button2" runat="server" value="下一步" onserverclick="button2_ServerClick" />
</div>
<div id="step3" runat="server" visible="false">
  <h2>第三步：网站配置（web.config）</h2>
  <p><textarea id="webconfig" runat="server" rows="30" cols="100"></textarea></p>
  <input type="submit" id="button3" runat="server" value="保存并下一步" onserverclick="button3_ServerClick" />
</div>
<div id="step4" runat="server" visible="false">
  <h2>第四步：生成首页</h2>
  <input type="submit" id="button4" runat="server" value="生成首页" onserverclick="button4_ServerClick" />
</div>
<div id="step5" runat="server" visible="false">
  <h2>安装完成</h2>
  <p><a href="./">进入博客</a> | <a href="Login.aspx">登录</a></p>
</div>
</form>
</body>
</html>
