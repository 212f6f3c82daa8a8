<%@ Page Language="C#" AutoEventWireup="true" Inherits="Category" %>
