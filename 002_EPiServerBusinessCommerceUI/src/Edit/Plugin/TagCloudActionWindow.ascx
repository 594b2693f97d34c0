<%@ Control Language="C#" AutoEventWireup="true" Inherits="EPiServer.Business.Commerce.UI.Edit.Plugin.TagCloudActionWindow" %>
<script type="text/javascript">
    // Searches as the user types: the phrase goes into the hidden search box whose button posts it back.
    function AsyncSearch() {
        document.getElementById('<%= asyncSearchText.ClientID %>').value = document.getElementById('<%= searchBox.ClientID %>').value;
        document.getElementById('<%= asyncSearchButton.ClientID %>').click();
    }
</script>
<div class="tagcloud">
    <asp:TextBox ID="searchBox" OnTextChanged="searchBox_TextChanged" runat="server" />
    <EPiServerUI:ToolButton ID="SearchButton" Text="Search" CausesValidation="false" runat="server" />
    <asp:UpdateProgress ID="UpdateProgress1" AssociatedUpdatePanelID="UpdatePanel1" runat="server">
        <ProgressTemplate>Searching...</ProgressTemplate>
    </asp:UpdateProgress>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server">
        <ContentTemplate>
            <div style="display: none">
                <asp:TextBox ID="asyncSearchText" runat="server" />
                <asp:Button ID="asyncSearchButton" CausesValidation="false" OnClick="asyncSearchButton_Click" runat="server" />
            </div>
            <div id="ErrorSummary" class="EP-validationSummary" runat="server"></div>
            <asp:ValidationSummary ID="ValidationSummary" runat="server" />
            <asp:GridView ID="tagCloudDataGridView" AutoGenerateColumns="false" AllowPaging="true" PageSize="10" AllowSorting="true"
                OnRowCreated="tagCloudDataGridView_RowCreated" OnRowEditing="tagCloudDataGridView_RowEditing"
                OnRowCancelingEdit="tagCloudDataGridView_RowCancelingEdit" OnRowUpdating="tagCloudDataGridView_RowUpdating"
                OnRowDeleting="tagCloudDataGridView_RowDeleting" OnPageIndexChanging="tagCloudDataGridView_PageIndexChanging"
                OnSorting="tagCloudDataGridView_Sorting" OnRowCommand="tagCloudDataGridView_RowCommand" runat="server">
                <Columns>
                    <asp:TemplateField HeaderText="Name" SortExpression="Name">
                        <ItemTemplate><%# HttpUtility.HtmlEncode(Eval("Name")) %></ItemTemplate>
                        <EditItemTemplate>
                            <asp:TextBox ID="tagNameTextBox" Text='<%# Eval("Name") %>' runat="server" />
                            <asp:CustomValidator ID="UniqueTagNameValidator" ControlToValidate="tagNameTextBox" ValidateEmptyText="true"
                                OnServerValidate="UniqueTagNameValidator_Validate" ErrorMessage="Another tag has this name." Text="*" runat="server" />
                        </EditItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField HeaderText="Count" SortExpression="TagItemsCount">
                        <ItemTemplate><%# Eval("TagItemsCount") %></ItemTemplate>
                        <EditItemTemplate><asp:TextBox ID="hitCountTextBox" Text='<%# Eval("TagItemsCount") %>' runat="server" /></EditItemTemplate>
                    </asp:TemplateField>
                    <asp:TemplateField>
                        <ItemTemplate>
                            <asp:ImageButton ID="editImageButton" CommandName="Edit" CommandArgument='<%# Eval("Id") %>' ImageUrl='<%# EditImageThemeUrl %>' AlternateText="Edit" CausesValidation="false" runat="server" />
                            <asp:ImageButton ID="deleteImageButton" CommandName="Delete" CommandArgument='<%# Eval("Id") %>' ImageUrl='<%# DeleteImageThemeUrl %>' AlternateText="Delete" CausesValidation="false" runat="server" />
                        </ItemTemplate>
                        <EditItemTemplate>
                            <asp:ImageButton ID="updateImageButton" CommandName="Update" CommandArgument='<%# Eval("Id") %>' ImageUrl='<%# SaveImageThemeUrl %>' AlternateText="Update" runat="server" />
                            <asp:ImageButton ID="cancelImageButton" CommandName="Cancel" ImageUrl='<%# CancelImageThemeUrl %>' AlternateText="Cancel" CausesValidation="false" runat="server" />
                            <asp:ImageButton ID="deleteImageButton" CommandName="Delete" CommandArgument='<%# Eval("Id") %>' ImageUrl='<%# DeleteImageThemeUrl %>' AlternateText="Delete" CausesValidation="false" runat="server" />
                        </EditItemTemplate>
                    </asp:TemplateField>
                </Columns>
            </asp:GridView>
            <span id="warningMessageSpan" runat="server">
                <asp:ImageButton ID="warningImageButton" ImageUrl='<%# WarningImageThemeUrl %>' Enabled="false" runat="server" />
                <asp:Literal ID="warningMessageLiteral" Text="No tags found." runat="server" />
            </span>
        </ContentTemplate>
    </asp:UpdatePanel>
</div>
