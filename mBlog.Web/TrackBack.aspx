<%@ Page Language="C#" AutoEventWireup="true" Inherits="TrackBack" %>
