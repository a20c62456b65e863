<%@ Application Codebehind="Global.asax.cs" Inherits="ValraVik.MvcApplication" Language="C#" %>
