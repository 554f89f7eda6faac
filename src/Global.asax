<%@ Application Language="C#" Inherits="sysDataTransfer.Global" %>
