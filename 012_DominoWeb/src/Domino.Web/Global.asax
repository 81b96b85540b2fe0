<%@ Application Inherits="Domino.Web.MvcApplication" Language="C#" %>
