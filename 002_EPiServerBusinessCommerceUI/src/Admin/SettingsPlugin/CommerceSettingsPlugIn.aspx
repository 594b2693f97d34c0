<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/MasterPages/CommerceShellSettings.Master" Inherits="EPiServer.Business.Commerce.UI.Admin.SettingsPlugin.CommerceSettingsPlugIn" %>
<asp:Content ContentPlaceHolderID="ShellMainContent" runat="server">
    <EPiServerShell:ShellMenu ID="CommerceManagerMainMenu" SelectionPath="/global/Commerce/setting" runat="server" />
    <EPiServerShell:ShellMenu ID="CommerceManagerLeftMenu" SelectionPath="/global/user/LocalCommerceSettingsMenu/MainMenu/Settings" runat="server" />
    <asp:ValidationSummary ID="ValidationSummary" runat="server" />
    <EPiServerUI:TabStrip ID="actionTab" runat="server">
        <EPiServerUI:Tab ID="Tab1" runat="server" />
        <EPiServerUI:Tab ID="Tab2" Text="Licence" runat="server" />
    </EPiServerUI:TabStrip>
    <asp:Panel ID="tabView" runat="server">
        <asp:Panel ID="SiteSettings" runat="server">
            <p>Site id: <asp:TextBox ID="SiteId" ReadOnly="true" runat="server" /></p>
            <p>Commerce Manager URL: <asp:TextBox ID="CommerceManagerUrl" Columns="60" runat="server" />
                <asp:RegularExpressionValidator ID="CommerceManagerUrlValidator" ControlToValidate="CommerceManagerUrl" ValidationExpression="^https?://\S+$" Text="*" runat="server" /></p>
            <p>Product list page type: <asp:DropDownList ID="ProductListPageType" runat="server" /></p>
            <p>Product detail page type: <asp:DropDownList ID="ProductDetailPageType" runat="server" /></p>
        </asp:Panel>
        <asp:Panel ID="LicenseSettings" runat="server">
            <asp:Label ID="licenseSavedInformation" runat="server" />
            <p><asp:Literal ID="Literal1" Text="Licence number: " runat="server" /><asp:Label ID="LicenseNumber" runat="server" /></p>
            <p><asp:Literal ID="Literal2" Text="Licence file: " runat="server" /><asp:Label ID="LicenseFilePath" runat="server" /></p>
            <p><asp:Literal ID="Literal9" Text="Licensed to: " runat="server" /><asp:Label ID="Owner" runat="server" /></p>
            <p><asp:Literal ID="Literal10" Text="Company: " runat="server" /><asp:Label ID="Company" runat="server" /></p>
            <p><asp:Literal ID="Literal11" Text="Licence type: " runat="server" /><asp:Label ID="LicenseType" runat="server" /></p>
            <p><asp:Literal ID="Literal3" Text="Expires: " runat="server" /><asp:Label ID="ExpirationDate" runat="server" /></p>
            <asp:Literal ID="Literal4" Text="Features:" runat="server" />
            <asp:Repeater ID="featuresRepeater" runat="server"><ItemTemplate><div><%# Container.DataItem %></div></ItemTemplate></asp:Repeater>
            <asp:Literal ID="Literal12" Text="Restrictions:" runat="server" />
            <asp:Repeater ID="Restrictions" runat="server"><ItemTemplate><div><%# Container.DataItem %></div></ItemTemplate></asp:Repeater>
            <h2><EPiServer:Translate ID="Translate7" Text="/Commerce/Admin/License/ManagementOptions" runat="server" /></h2>
            <asp:Literal ID="Literal6" Text="When the licence runs out:" runat="server" />
            <asp:RadioButtonList ID="LicenseManagementOptions" runat="server">
                <asp:ListItem Value="EmailAlert" Text="Send an e-mail alert" />
                <asp:ListItem Value="AutoRenewMonthly" Text="Renew monthly" />
                <asp:ListItem Value="None" Text="Do nothing" />
            </asp:RadioButtonList>
            <asp:Label ID="Label3" AssociatedControlID="EmailAddress" Text="E-mail address: " runat="server" />
            <asp:TextBox ID="EmailAddress" runat="server" />
            <asp:CustomValidator ID="CustomValidator1" ControlToValidate="EmailAddress" ValidateEmptyText="true" OnServerValidate="ValidateEmailAddress" ErrorMessage="A valid e-mail address is needed for the e-mail alert." Text="*" runat="server" />
            <asp:Panel ID="ActivateLicensePanel" runat="server">
                <h2><EPiServer:Translate ID="Translate2" Text="/Commerce/Admin/License/Download" runat="server" /></h2>
                <asp:RadioButtonList ID="DownloadRadioList" runat="server">
                    <asp:ListItem Value="0" Text="Activate" Selected="True" />
                    <asp:ListItem Value="1" Text="Update" />
                    <asp:ListItem Value="2" Text="Demo" />
                </asp:RadioButtonList>
                <asp:Label ID="Label4" AssociatedControlID="ActivationKey" Text="Activation key: " runat="server" />
                <asp:TextBox ID="ActivationKey" runat="server" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator2" ControlToValidate="ActivationKey" ValidationGroup="Activate" ValidationExpression="^[A-Za-z0-9-]*$" Text="*" ErrorMessage="The activation key has letters, digits and dashes only." runat="server" />
                <EPiServerUI:ToolButton ID="ActivateLicense" Text="Download licence" ValidationGroup="Activate" OnClick="ActivateButton_Click" runat="server" />
            </asp:Panel>
            <asp:Panel ID="UploadLicensePanel" runat="server">
                <asp:Label ID="Label5" AssociatedControlID="fileUploadLicenseFile" Text="Licence file: " runat="server" />
                <asp:FileUpload ID="fileUploadLicenseFile" runat="server" />
                <EPiServerUI:ToolButton ID="UploadLicense" Text="Upload licence" CausesValidation="false" OnClick="UploadButton_Click" runat="server" />
            </asp:Panel>
        </asp:Panel>
    </asp:Panel>
    <EPiServerUI:ToolButton ID="saveChanges" Text="Save" OnClick="SaveSettings" runat="server" />
    <EPiServerUI:ToolButton ID="cancelChanges" Text="Cancel" CausesValidation="false" OnClick="CancelSettings" runat="server" />
</asp:Content>
