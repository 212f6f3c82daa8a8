<%@ Page Language="C#" AutoEventWireup="true" Inherits="Reg" %>
