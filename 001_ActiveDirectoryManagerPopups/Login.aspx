<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.Login" %>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
<form id="form1" runat="server">
    <p>Domain <uc:SelectDomainControl ID="ddlDomain" runat="server" AutoPostBack="false" /></p>
    <p>User name <asp:TextBox ID="txtUserName" runat="server" /></p>
    <p>Password <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></p>
    <asp:Button ID="btnLogin" runat="server" Text="Sign in" OnClick="btnLogin_Click" />
    <asp:Label ID="lblMessage" runat="server" />
</form>
</body>
</html>
