<%@ Page Language="C#" AutoEventWireup="true" Inherits="ActiveDirectoryManager.Popups.frmComputerCustomAttributes" %>
<!DOCTYPE html>
<html>
<head><title>Computer custom attributes</title><script src="popup.js"></script></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="false" />
    <div id="alertbox" style="display:none"></div>
    <div id="divhead" runat="server"><adm:Literal ID="Literal1" runat="server" Text="Custom attributes of computers" /></div>
    <p>Records: <asp:Literal ID="lblNoOfRecords" runat="server" /> <uc:DisplayPageSize ID="uclDsplayPageSize" runat="server" /></p>
    <asp:GridView ID="gridCustomAttributes" runat="server" AutoGenerateColumns="false" AllowSorting="true" AllowPaging="true"
        OnSorting="gridCustomAttributes_Sorting" OnPageIndexChanging="gridCustomAttributes_PageIndexChanging">
        <Columns>
            <asp:BoundField DataField="ATTR_NAME" HeaderText="Attribute" SortExpression="ATTR_NAME" />
            <asp:BoundField DataField="ATTR_DATA_TYPE" HeaderText="Data type" SortExpression="ATTR_DATA_TYPE" />
            <asp:BoundField DataField="MINIMUM" HeaderText="Minimum" SortExpression="MINIMUM" />
            <asp:BoundField DataField="MAXIMUM" HeaderText="Maximum" SortExpression="MAXIMUM" />
        </Columns>
    </asp:GridView>
</form>
</body>
</html>
