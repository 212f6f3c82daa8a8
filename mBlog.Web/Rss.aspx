<%@ Page Language="C#" AutoEventWireup="true" Inherits="Rss" %>
