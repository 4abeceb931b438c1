<%@ Application Inherits="velbeVo.MvcApplication" Language="C#" %>
