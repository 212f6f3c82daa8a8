<%@ Page Language="C#" AutoEventWireup="true" Inherits="GuestBook" %>
