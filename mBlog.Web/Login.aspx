<%@ Page Language="C#" AutoEventWireup="true" Inherits="mBlogLogin" %>
