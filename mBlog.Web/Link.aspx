<%@ Page Language="C#" AutoEventWireup="true" Inherits="Link" %>
