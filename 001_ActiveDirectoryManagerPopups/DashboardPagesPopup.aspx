<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.DashboardPagesPopup" %>
<!DOCTYPE html>
<html>
<head><title>Dashboard group</title><script src="popup.js"></script></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
    <div id="alertbox" style="display:none"></div>
    <p><adm:Literal ID="Literal1" runat="server" Text="Group name" />
        <asp:TextBox ID="txtGrpName" runat="server" /><input type="hidden" id="hdnGrpId" runat="server" /></p>
    <p><adm:Literal ID="Literal2" runat="server" Text="Pages" />: <adm:Literal ID="Literal3" runat="server" Text="tick a page and name it as it shows in the group" /></p>
    <asp:GridView ID="gvPages" runat="server" AutoGenerateColumns="false" OnRowDataBound="gvPages_RowDataBound">
        <Columns>
            <asp:TemplateField>
                <ItemTemplate>
                    <asp:CheckBox ID="chksel" runat="server" />
                    <asp:HiddenField ID="hdnPageId" runat="server" Value='<%# Eval("PAGE_ID") %>' />
                </ItemTemplate>
            </asp:TemplateField>
            <asp:BoundField DataField="PAGE_DESC" HeaderText="Page" />
            <asp:TemplateField HeaderText="Visible as">
                <ItemTemplate><asp:TextBox ID="txtPage" runat="server" /></ItemTemplate>
            </asp:TemplateField>
        </Columns>
    </asp:GridView>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
    <asp:Button ID="imgBtnCancel" runat="server" Text="Cancel" OnClick="imgBtnCancel_Click" />
</form>
</body>
</html>
