<%@ Application Codebehind="Global.asax.cs" Inherits="PridaVik.MvcApplication" Language="C#" %>
