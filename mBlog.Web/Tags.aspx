<%@ Page Language="C#" AutoEventWireup="true" Inherits="Tags" %>
