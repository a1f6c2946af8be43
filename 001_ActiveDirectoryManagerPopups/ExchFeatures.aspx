<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.ExchFeatures" %>
<!DOCTYPE html>
<html>
<head><title>Exchange features</title><script src="popup.js"></script></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
    <div id="alertbox" style="display:none"></div>
    <p><adm:Literal ID="Literal6" runat="server" Text="Mobile services" /></p>
    <p><adm:Literal ID="Literal7" runat="server" Text="Outlook Mobile Access" />
        <asp:RadioButton ID="rbtnOutLookMobAccessEnable" runat="server" GroupName="OutLookMobAccess" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnOutLookMobAccessDisable" runat="server" GroupName="OutLookMobAccess" Text="Disable" /></p>
    <p>Up-to-date notifications
        <asp:RadioButton ID="rbtnNotifiEnable" runat="server" GroupName="Notifi" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnNotifiDisable" runat="server" GroupName="Notifi" Text="Disable" /></p>
    <p><adm:Literal ID="Literal9" runat="server" Text="User initiated synchronization" />
        <asp:RadioButton ID="rbtnInitSyncEnable" runat="server" GroupName="InitSync" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnInitSyncDisable" runat="server" GroupName="InitSync" Text="Disable" /></p>
    <p><adm:Literal ID="Literal8" runat="server" Text="Protocols" /></p>
    <p>Outlook Web Access
        <asp:RadioButton ID="rbtnOutLookWebEnable" runat="server" GroupName="OutLookWeb" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnOutLookWebDisable" runat="server" GroupName="OutLookWeb" Text="Disable" /></p>
    <p>POP3
        <asp:RadioButton ID="rbtnPOP3Enable" runat="server" GroupName="POP3" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnPOP3Disable" runat="server" GroupName="POP3" Text="Disable" /></p>
    <p>IMAP4
        <asp:RadioButton ID="rbtnIMAP4Enable" runat="server" GroupName="IMAP4" Text="Enable" Checked="true" />
        <asp:RadioButton ID="rbtnIMAP4Disable" runat="server" GroupName="IMAP4" Text="Disable" /></p>
    <asp:Button ID="imgbtnExchFeatures" runat="server" Text="Save" OnClick="imgbtnExchFeatures_Click1" />
    <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClientClick="jPopUpParentClose();return false;" />
</form>
</body>
</html>
