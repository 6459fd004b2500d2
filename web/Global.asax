<%@ Application Inherits="SOLRANEX.PayLinkManagement.Global" Language="C#" %>
