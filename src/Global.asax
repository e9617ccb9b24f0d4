<%@ Application Codebehind="Global.asax.cs" Inherits="FitnessTime.MvcApplication" Language="C#" %>
