<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.frmOUPrivilages" %>
<!DOCTYPE html>
<html>
<head><title>OU privileges</title><script src="popup.js"></script></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
    <div id="alertbox" style="display:none"></div>
    <p><adm:Literal ID="Literal5" runat="server" Text="Choose the OUs the user may manage." />
        <asp:Label ID="lblNote" runat="server" Text="Ticking an OU ticks the OUs below it." /></p>
    <table>
        <tr>
            <td><adm:Literal ID="Literal1" runat="server" Text="Available OUs" /></td>
            <td></td>
            <td>Selected OUs</td>
        </tr>
        <tr>
            <td>
                <asp:TreeView ID="tvLeft" runat="server" ShowCheckBoxes="All">
                    <DataBindings><asp:TreeNodeBinding TextField="OU_NAME" ValueField="OU_GUID" /></DataBindings>
                </asp:TreeView>
            </td>
            <td>
                <asp:Button ID="btnSelect" runat="server" Text="&gt;&gt;" OnClick="btnSelect_Click" /><br />
                <asp:Button ID="btnDeSelect" runat="server" Text="&lt;&lt;" OnClick="btnDeSelect_Click" />
            </td>
            <td>
                <asp:TreeView ID="tvRight" runat="server" ShowCheckBoxes="All">
                    <DataBindings><asp:TreeNodeBinding TextField="OU_NAME" ValueField="OU_GUID" /></DataBindings>
                </asp:TreeView>
            </td>
        </tr>
    </table>
    <asp:Button ID="btnOk" runat="server" Text="OK" OnClick="btnOk_Click" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
