using EPiServer.Business.Commerce.Exception;
using EPiServer.Business.Commerce.Tags;
using EPiServer.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace EPiServer.Business.Commerce.UI.Edit.Plugin
{
    /// <summary>
    /// Commerce tag cloud management window
    /// </summary>
    [EPiServer.PlugIn.GuiPlugIn(DisplayName = "Cloud", Description = "Management tag cloud", Area = EPiServer.PlugIn.PlugInArea.EditPanel, LanguagePath = "/Commerce/Edit/Plugin/TagCloud", Url = "~/Edit/Plugin/TagCloudActionWindow.ascx")]
    public partial class TagCloudActionWindow : EPiServer.UserControlBase
    {
        /// <summary>
        /// Reloaded from the tag factory on every request in Page_Load, then filtered and sorted in
        /// place by BindTagCloudData.
        /// </summary>
        private List<Tag> tags;
        
        #region Protected properties

        /// <summary>
        /// True while a row is being edited; paging and sorting are refused while it is set.
        /// Defaults to false and is kept in view state so it survives postbacks.
        /// </summary>
        protected bool EditMode
        {
            get
            {
                if (ViewState["EditMode"] == null)
                    ViewState["EditMode"] = false;

                return (bool)ViewState["EditMode"];
            }
            set { ViewState["EditMode"] = value; }
        }

        /// <summary>
        /// Id of the tag chosen by the Edit command. Guid.Empty means no tag has been chosen.
        /// </summary>
        protected Guid EditingTagId
        {
            get
            {
                if (ViewState["EditingTagId"] == null)
                    ViewState["EditingTagId"] = Guid.Empty;

                return (Guid)ViewState["EditingTagId"];
            }
            set { ViewState["EditingTagId"] = value; }
        }

        protected SortDirection SortDirection
        {
            get
            {
                if (ViewState["SortDirection"] == null)
                    ViewState["SortDirection"] = SortDirection.Ascending;

                return (SortDirection)ViewState["SortDirection"];
            }
            set { ViewState["SortDirection"] = value; }
        }

        /// <summary>
        /// Matched against the grid columns' SortExpression. "Name" sorts by name, and any other
        /// value sorts by item count.
        /// </summary>
        protected string SortExpression
        {
            get
            {
                if (ViewState["SortExpression"] == null)
                    ViewState["SortExpression"] = "Name";
                
                return (string)ViewState["SortExpression"];
            }
            set { ViewState["SortExpression"] = value; }
        }

        /// <summary>
        /// Gets url of delete image button.
        /// </summary>
        /// <value>URL of delete image button</value>
        protected string DeleteImageThemeUrl
        {
            get
            {
                return EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Delete.gif");
            }
        }

        /// <summary>
        /// Gets url of edit image button.
        /// </summary>
        /// <value>URL of edit image button</value>
        protected string EditImageThemeUrl
        {
            get
            {
                return EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Edit.gif");
            }
        }

        /// <summary>
        /// Gets url of save image button.
        /// </summary>
        /// <value>URL of save image button</value>
        protected string SaveImageThemeUrl
        {
            get
            {
                return EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Save.gif");
            }
        }

        /// <summary>
        /// Gets url of cancel image button.
        /// </summary>
        /// <value>URL of cancel image button</value>
        protected string CancelImageThemeUrl
        {
            get
            {
                return EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Cancel.gif");
            }
        }

        /// <summary>
        /// Gets url of warning image.
        /// </summary>
        /// <value>URL of warning image button</value>
        protected string WarningImageThemeUrl
        {
            get
            {
                return EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Warning.gif");
            }
        }

        #endregion

        #region Event handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            // Pressing Enter anywhere in the form triggers the search button rather than a grid
            // button.
            Page.Form.DefaultButton = SearchButton.UniqueID;
            ErrorSummary.Visible = false;

            // Loaded before the postback events run, so the command, paging and sort handlers
            // rebind from the current list.
            tags = TagFactory.Instance.ListTags().ToList();
            //Bind data when page loads for the first time
            if (!IsPostBack)
            {
                BindTagCloudData();
            }

            searchBox.Attributes.Add("onkeyup", "AsyncSearch()");
        }
        /// <summary>
        /// Runs for every row as it is created; only the header row gets the sort icon.
        /// </summary>
        protected void tagCloudDataGridView_RowCreated(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.Header)
            {
                //Add icon to header cell for sorting column.
                int sortColumnIndex = GetSortColumnIndex();
                if (sortColumnIndex != -1)
                {
                    AddSortDirectionIcon(sortColumnIndex, e.Row);
                }
            }
        }
        /// <summary>
        /// Returns -1 when no column carries the current sort expression, in which case no icon is
        /// added.
        /// </summary>
        private int GetSortColumnIndex()
        {
            foreach (DataControlField column in tagCloudDataGridView.Columns)
            {
                if (column.SortExpression == SortExpression)
                {
                    return tagCloudDataGridView.Columns.IndexOf(column);
                }
            }

            return -1;
        }

        private void AddSortDirectionIcon(int columnIndex, GridViewRow headerRow)
        {
            System.Web.UI.WebControls.Label label = new System.Web.UI.WebControls.Label();
            if (SortDirection == SortDirection.Ascending)
            {
                label.ToolTip = LanguageManager.Instance.Translate("/Commerce/Edit/Plugin/TagCloud/AscendingOrder");
                label.CssClass = "TagCloudSortAscending";
            }
            else
            {
                label.ToolTip = LanguageManager.Instance.Translate("/Commerce/Edit/Plugin/TagCloud/DescendingOrder");
                label.CssClass = "TagCloudSortDescending";
            }
                

            headerRow.Cells[columnIndex].Controls.Add(label);
        }

        /// <summary>
        /// GridView raises RowCommand before RowEditing, so EditingTagId has already been set by
        /// the Edit command. When it is still empty, the row is not put into edit mode.
        /// </summary>
        protected void tagCloudDataGridView_RowEditing(object sender, GridViewEditEventArgs e)
        {
            if (this.EditingTagId != Guid.Empty)
            {
                tagCloudDataGridView.EditIndex = e.NewEditIndex;
                BindTagCloudData();
                // Called after binding because DataBind recreates the rows, and the buttons must
                // be disabled on the new ones.
                TurnOnEditMode(tagCloudDataGridView.EditIndex);
            }
        }
        protected void tagCloudDataGridView_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            tagCloudDataGridView.EditIndex = -1;
            this.EditingTagId = Guid.Empty;
            BindTagCloudData();
            TurnOffEditMode(e.RowIndex);
        }
        /// <summary>
        /// Update and Delete are built-in GridView commands, and without handlers for these events
        /// the grid throws because it has no data source control. The work is done in RowCommand.
        /// </summary>
        protected void tagCloudDataGridView_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
        }


        protected void tagCloudDataGridView_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
        }

        protected void tagCloudDataGridView_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            if (EditMode)
            {
                e.Cancel = true;
                return;
            }
            
            tagCloudDataGridView.PageIndex = e.NewPageIndex;
            BindTagCloudData();
        }

        protected void tagCloudDataGridView_Sorting(object sender, GridViewSortEventArgs e)
        {
            if (EditMode)
            {
                e.Cancel = true;
                return;
            }

            SortExpression = e.SortExpression;
            // Each sort request flips the direction, so clicking Name three times goes descending,
            // ascending, descending from the ascending default.
            SortDirection = SortDirection == SortDirection.Ascending ? SortDirection.Descending : SortDirection.Ascending;
            BindTagCloudData();
        }

        protected void tagCloudDataGridView_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            try
            {
                // Any exception below is caught and shown in ErrorSummary instead of failing the
                // request. This includes a malformed Guid and a non-numeric hit count.
                if (e.CommandName == "Delete")
                {
                    TagFactory.Instance.Delete(new Guid(Convert.ToString(e.CommandArgument)));
                    tags = TagFactory.Instance.ListTags().ToList();
                    BindTagCloudData();
                }
                else if (e.CommandName == "Edit")
                {
                    Tag tag = TagFactory.GetTag(new Guid(Convert.ToString(e.CommandArgument)));
                    // The tag may have been deleted elsewhere. The list is rebound so it drops out
                    // of the grid before the message is shown.
                    if (tag == null)
                    {
                        tags = TagFactory.Instance.ListTags().ToList();
                        BindTagCloudData();
                        throw new TagNotFoundException(Translate("/Commerce/Edit/Plugin/TagCloud/Messages/TagNotFoundToUpdate"));
                    }

                    this.EditingTagId = new Guid(Convert.ToString(e.CommandArgument));
                }
                else if (e.CommandName == "Update" && Page.IsValid)
                {
                    // Reached only when the page validators pass. Otherwise the row stays in edit
                    // mode and shows the validation messages.
                    Tag tag = TagFactory.GetTag(new Guid(Convert.ToString(e.CommandArgument)));
                    if (tag == null)
                    {
                        throw new TagNotFoundException(Translate("/Commerce/Edit/Plugin/TagCloud/Messages/TagNotFoundToUpdate"));
                    }

                    GridViewRow selectedRow = tagCloudDataGridView.Rows[tagCloudDataGridView.EditIndex];
                    TextBox tagNameTextBox = (TextBox)selectedRow.FindControl("tagNameTextBox");

                    tag.Name = tagNameTextBox.Text.Trim();

                    // int.Parse throws on empty or non-numeric text, and the catch below reports
                    // it.
                    tag.TagItemsCount = int.Parse(((TextBox)selectedRow.FindControl("hitCountTextBox")).Text.Trim());

                    TagFactory.Instance.Update(tag);

                    // Clears EditMode so paging and sorting work again; the rebind below recreates
                    // the rows with their default buttons.
                    TurnOffEditMode(tagCloudDataGridView.EditIndex);

                    tagCloudDataGridView.EditIndex = -1;
                    this.EditingTagId = Guid.Empty;
                    tags = TagFactory.Instance.ListTags().ToList();
                    BindTagCloudData();
                }
            }
            catch (System.Exception ex)
            {
                ShowError(ex.Message);
            }
        }

        private void TurnOnEditMode(int editingIndex)
        {
            this.EditMode = true;
            //only allow update this item
            foreach (GridViewRow row in tagCloudDataGridView.Rows)
            {
                //Disable delete button at all rows when edit.
                ((ImageButton)row.FindControl("deleteImageButton")).Enabled = false;
                ((ImageButton)row.FindControl("deleteImageButton")).ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/DeleteOff.gif");
                
                //Disable edit button at all rows except editing row.
                if (row.RowIndex != editingIndex)
                {
                    ((ImageButton)row.FindControl("editImageButton")).Enabled = false;
                    ((ImageButton)row.FindControl("editImageButton")).ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/EditOff.gif");
                }
            }
        }

        private void TurnOffEditMode(int editingIndex)
        {
            this.EditMode = false;
            foreach (GridViewRow row in tagCloudDataGridView.Rows)
            {
                //Enable delete button at all rows.
                ((ImageButton)row.FindControl("deleteImageButton")).Enabled = true;
                ((ImageButton)row.FindControl("deleteImageButton")).ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Delete.gif");

                //Enable edit button at rows other than editing row.
                if (row.RowIndex != editingIndex)
                {
                    ((ImageButton)row.FindControl("editImageButton")).Enabled = true;
                    ((ImageButton)row.FindControl("editImageButton")).ImageUrl = EPiServer.Web.PageExtensions.ThemeUtility.GetImageThemeUrl(Page, "Tools/Edit.gif");
                }
            }
        }

        private void ShowError(string message)
        {
            // The message is HTML-encoded because exception text is written into markup.
            ErrorSummary.InnerHtml = string.Format("<ul><li>{0}</li></ul>", HttpUtility.HtmlEncode(message));
            ErrorSummary.Visible = true;
        }

        /// <summary>
        /// Handles the Validate event of the UniqueTagNameValidator control.
        /// This method change the behaviour of default unique tag name validator.
        /// In default validator, the duplicate name of all tags will be return
        /// invalid include edit tag's name. Thus edit tag name to blank the 
        /// validator will be return valid due to blank name is valid name.
        /// This method do not allow this case.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Web.UI.WebControls.ServerValidateEventArgs"/> instance containing the event data.</param>
        protected void UniqueTagNameValidator_Validate(object sender, ServerValidateEventArgs e)
        {
            // Runs only while a row is open for editing. Otherwise IsValid keeps its default and
            // the validator passes.
            if (tagCloudDataGridView.EditIndex >= 0 && this.EditingTagId != Guid.Empty)
            {
                TagCollection tags = TagFactory.Instance.ListTags();
                Tag editingTag = tags.Where(t => t.Id == this.EditingTagId).FirstOrDefault();

                // If the tag no longer exists, the check is skipped and the value counts as valid.
                if (editingTag == null)
                {
                    return;
                }

                //if edit tag does not changed its name, return true
                if (string.Equals(editingTag.Name.Trim(), e.Value.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    // Names are compared trimmed and case-insensitively, so " Shoes " against
                    // "shoes" counts as unchanged and is accepted. Any other name is rejected if
                    // any tag already has it.
                    e.IsValid = true;
                    return;
                }

                //check if new tag name is exist or not.
                e.IsValid = !tags.Any(t => string.Equals(t.Name.Trim(), e.Value.Trim(), StringComparison.OrdinalIgnoreCase));
            }
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Binds the tag cloud data.
        /// </summary>
        private void BindTagCloudData()
        {
            // The phrase is read from view state so the filter survives paging, sorting and edits.
            FilterTags(ViewState["SearchPhrase"] == null ? string.Empty : ViewState["SearchPhrase"].ToString());
            if (SortExpression == "Name")
            {
                tags = (SortDirection == SortDirection.Ascending) ? tags.OrderBy(tag => tag.Name).ToList() : tags.OrderByDescending(tag => tag.Name).ToList();
            }
            else
            {
                tags = (SortDirection == SortDirection.Ascending) ? tags.OrderBy(tag => tag.TagItemsCount).ToList() : tags.OrderByDescending(tag => tag.TagItemsCount).ToList();
            }

            // The warning shows when no tag matches the filter, or when there are no tags at all.
            warningMessageSpan.Visible = tags.Count == 0;
            tagCloudDataGridView.DataSource = tags;

            // Binds the whole control, not only the grid, so other data-bound expressions in the
            // markup are refreshed too.
            DataBind();
        }

        /// <summary>
        /// Both search inputs store the phrase in view state, where BindTagCloudData reads it.
        /// </summary>
        protected void asyncSearchButton_Click(object sender, EventArgs e)
        {
            ViewState["SearchPhrase"] = asyncSearchText.Text;
            BindTagCloudData();
        }


        /// <summary>
        /// Filters the tags.
        /// </summary>
        /// <param name="searchPhrase">The search phrase.</param>
        private void FilterTags(string searchPhrase)
        {
            // Case-insensitive substring match, so "sh" keeps "Shoes" and "Fresh". A null or empty
            // phrase shows all tags and is stored as an empty string.
            if (!string.IsNullOrEmpty(searchPhrase))
            {
                //The tags collection will be filterd by given searchphrase
                tags = tags.Where(t => t.Name.ToLower().Contains(searchPhrase.ToLower())).ToList();
                ViewState["SearchPhrase"] = searchPhrase;
            }
            else
            {
                ViewState["SearchPhrase"] = string.Empty;
            }
        }

        protected void searchBox_TextChanged(object sender, EventArgs e)
        {
            ViewState["SearchPhrase"] = searchBox.Text;
            BindTagCloudData();
        }
        #endregion
    }
}
