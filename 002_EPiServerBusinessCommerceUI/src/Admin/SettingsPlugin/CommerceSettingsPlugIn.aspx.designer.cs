namespace EPiServer.Business.Commerce.UI.Admin.SettingsPlugin
{
    public partial class CommerceSettingsPlugIn
    {
        protected global::EPiServer.UI.WebControls.TabStrip actionTab;
        protected global::EPiServer.UI.WebControls.Tab Tab1;
        protected global::EPiServer.UI.WebControls.Tab Tab2;
        protected global::System.Web.UI.WebControls.Panel tabView;
        protected global::System.Web.UI.WebControls.Panel SiteSettings;
        protected global::System.Web.UI.WebControls.TextBox SiteId;
        protected global::System.Web.UI.WebControls.TextBox CommerceManagerUrl;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator CommerceManagerUrlValidator;
        protected global::System.Web.UI.WebControls.Panel LicenseSettings;
        protected global::System.Web.UI.WebControls.Label licenseSavedInformation;
        protected global::System.Web.UI.WebControls.Literal Literal1;
        protected global::System.Web.UI.WebControls.Label LicenseNumber;
        protected global::System.Web.UI.WebControls.Literal Literal2;
        protected global::System.Web.UI.WebControls.Label LicenseFilePath;
        protected global::System.Web.UI.WebControls.Literal Literal9;
        protected global::System.Web.UI.WebControls.Label Owner;
        protected global::System.Web.UI.WebControls.Literal Literal10;
        protected global::System.Web.UI.WebControls.Label Company;
        protected global::System.Web.UI.WebControls.Literal Literal11;
        protected global::System.Web.UI.WebControls.Label LicenseType;
        protected global::System.Web.UI.WebControls.Literal Literal3;
        protected global::System.Web.UI.WebControls.Label ExpirationDate;
        protected global::System.Web.UI.WebControls.Literal Literal4;
        protected global::System.Web.UI.WebControls.Repeater featuresRepeater;
        protected global::System.Web.UI.WebControls.Literal Literal12;
        protected global::System.Web.UI.WebControls.Repeater Restrictions;
        protected global::EPiServer.Web.WebControls.Translate Translate7;
        protected global::System.Web.UI.WebControls.Literal Literal6;
        protected global::System.Web.UI.WebControls.RadioButtonList LicenseManagementOptions;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.TextBox EmailAddress;
        protected global::System.Web.UI.WebControls.CustomValidator CustomValidator1;
        protected global::System.Web.UI.WebControls.Panel ActivateLicensePanel;
        protected global::EPiServer.Web.WebControls.Translate Translate2;
        protected global::System.Web.UI.WebControls.RadioButtonList DownloadRadioList;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.TextBox ActivationKey;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator RegularExpressionValidator2;
        protected global::EPiServer.UI.WebControls.ToolButton ActivateLicense;
        protected global::System.Web.UI.WebControls.Panel UploadLicensePanel;
        protected global::System.Web.UI.WebControls.Label Label5;
        protected global::System.Web.UI.WebControls.FileUpload fileUploadLicenseFile;
        protected global::EPiServer.UI.WebControls.ToolButton UploadLicense;
        protected global::EPiServer.UI.WebControls.ToolButton saveChanges;
        protected global::EPiServer.UI.WebControls.ToolButton cancelChanges;
        protected global::System.Web.UI.WebControls.DropDownList ProductListPageType;
        protected global::System.Web.UI.WebControls.DropDownList ProductDetailPageType;
        protected global::EPiServer.Shell.Web.UI.WebControls.ShellMenu CommerceManagerMainMenu;
        protected global::EPiServer.Shell.Web.UI.WebControls.ShellMenu CommerceManagerLeftMenu;
    }
}
