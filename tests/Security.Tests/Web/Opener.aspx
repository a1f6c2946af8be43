<%@ Page Language="C#" %>
<%-- Test page standing in for the pages that open the popups: ?users=guid:name,... puts the users
     of the Exchange features popup in the session (GET_EXCH_USERS); it shows the message a popup
     left for its opener (PersistantDisplayMessage) as code|IsError. --%>
<script runat="server">
    void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["users"] != null)
        {
            System.Data.DataTable users = new System.Data.DataTable();
            users.Columns.Add("UserGuid");
            users.Columns.Add("UserName");
            foreach (string user in Request.QueryString["users"].Split(','))
            {
                users.Rows.Add(user.Split(':'));
            }
            Session["GET_EXCH_USERS"] = users;
        }
        DataClasses.Entities.TortatiaMessage message = Session["PersistantDisplayMessage"] as DataClasses.Entities.TortatiaMessage;
        Response.Write(message == null ? "no message" : message.Code + "|" + message.IsError);
    }
</script>
