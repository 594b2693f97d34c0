<%@ Page Language="C#" AutoEventWireup="false" Inherits="EPiServer.Business.Commerce.UI.Admin.SitePlugin.CommerceManager" %>
<asp:Content ContentPlaceHolderID="FullRegion" runat="server">
    <EPiServerShell:ShellMenu ID="CommerceManagerShellMenu" runat="server" />
    <iframe id="CommerceManagerFrame" src="<%: FrameSource %>" style="width: 100%; height: 90vh; border: 0"></iframe>
</asp:Content>
