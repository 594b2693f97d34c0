<%@ Page Language="C#" AutoEventWireup="false" Inherits="EPiServer.Business.Commerce.UI.Edit.CatalogNodeBrowser.CatalogNodeBrowser" %>
<asp:Content ContentPlaceHolderID="MainRegion" runat="server">
    <script type="text/javascript">
        // Hands the chosen node's name and code to the page that opened this browser, then closes it.
        function HandBack(name, code) {
            if (window.opener && window.opener.CatalogNodeBrowserClosed)
                window.opener.CatalogNodeBrowserClosed(name, code);
            window.close();
        }
        function HandBackSelected() {
            HandBack(document.getElementById('<%= nameField.ClientID %>').value, document.getElementById('<%= codeField.ClientID %>').value);
        }
    </script>
    <asp:ScriptManager ID="scriptManager" runat="server" />
    <asp:UpdateProgress ID="updateProgress" AssociatedUpdatePanelID="updatePanel" runat="server">
        <ProgressTemplate>Loading...</ProgressTemplate>
    </asp:UpdateProgress>
    <asp:UpdatePanel ID="updatePanel" runat="server">
        <ContentTemplate>
            <div id="errorDiv" runat="server"></div>
            <asp:TreeView ID="catalogTree" PopulateNodesFromClient="false" runat="server" />
            <asp:HiddenField ID="nameField" runat="server" />
            <asp:HiddenField ID="codeField" runat="server" />
        </ContentTemplate>
    </asp:UpdatePanel>
    <EPiServerUI:ToolButton ID="saveChanges" Text="Select" OnClientClick="HandBackSelected(); return false;" runat="server" />
    <EPiServerUI:ToolButton ID="nothingButton" Text="Nothing" OnClientClick="HandBack('', ''); return false;" runat="server" />
    <EPiServerUI:ToolButton ID="cancelButton" Text="Cancel" OnClientClick="window.close(); return false;" runat="server" />
</asp:Content>
