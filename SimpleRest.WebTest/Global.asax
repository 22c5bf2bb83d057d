<%@ Application Language="C#" Inherits="SimpleRest.WebTest.Global" %>
