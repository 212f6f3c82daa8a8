<%@ Page Language="C#" AutoEventWireup="true" Inherits="Search" %>
