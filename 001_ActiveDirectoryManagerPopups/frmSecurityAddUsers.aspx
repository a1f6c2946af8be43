<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.frmSecurityAddUsers" %>
<!DOCTYPE html>
<html>
<head><title>Add users to the role</title><script src="popup.js"></script></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
    <div id="alertbox" style="display:none"></div>
    <p><adm:Literal ID="Literal10" runat="server" Text="Domain" />
        <uc:SelectDomainControl ID="uCtrlSelectDomain" runat="server" OnSelectedIndexChanged="uCtrlSelectDomain_SelectedIndexChanged" /></p>
    <div id="divMembers">
        <p>Name <input type="text" id="memberName" /> objectGUID <input type="text" id="memberGuid" />
            <button type="button" onclick="addMember(memberName.value, memberGuid.value)">Add</button></p>
        <p><adm:Literal ID="Literal11" runat="server" Text="Users" /></p>
        <asp:ListBox ID="lstMembers" runat="server" Rows="8" />
        <input type="hidden" id="hdnLstMembers" runat="server" />
    </div>
    <asp:ImageButton ID="imgSaveUsers" runat="server" AlternateText="Save" OnClick="imgSaveUsers_Click" />
    <asp:ImageButton ID="btnCancel2" runat="server" AlternateText="Cancel" OnClientClick="jPopUpParentClose();return false;" />
</form>
</body>
</html>
