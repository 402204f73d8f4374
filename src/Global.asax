<%@ Application Codebehind="Global.asax.cs" Inherits="LanleRia.MvcApplication" Language="C#" %>
