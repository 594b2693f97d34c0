<%@ Page Language="C#" MasterPageFile="~/MasterPages/CommerceSite.Master" Title="Commerce" %>
<%@ MasterType VirtualPath="~/MasterPages/CommerceSite.Master" %>
<%-- Example page of the host site on the CommerceSite master, using its MVC helpers. --%>
<asp:Content ContentPlaceHolderID="NavigationContent" runat="server">
    <a href="<%= Master.Url.Content("~/Admin/SitePlugin/CommerceManager.aspx") %>">Management console</a>
</asp:Content>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <p><%= Master.Html.Encode("Commerce <sample> site") %></p>
</asp:Content>
