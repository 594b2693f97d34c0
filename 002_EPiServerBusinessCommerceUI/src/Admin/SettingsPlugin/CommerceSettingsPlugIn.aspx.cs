/*
 * Backs an admin page that edits commerce settings and manages the site's commerce license. On the
 * first request OnLoad calls BindControls, which reads the license file at the site root into
 * labels and repeaters and fills the page type lists, then LoadSettings, which selects the stored
 * values. Later, only RefreshControls reruns them, after a save or a license action. Activate,
 * update, demo download and upload all run through GetLicenseHandler, which reports exceptions
 * through AddError. CurrentSiteInformation is cached per request, and its SiteHosts round-trip
 * through view state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using EPiServer.Configuration;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Licensing;
using EPiServer.UI;
using Mediachase.Licensing;
using EPiServer.Web;
using EPiServer.Web.WebControls;
using EPiServer;

namespace EPiServer.Business.Commerce.UI.Admin.SettingsPlugin
{
    public partial class CommerceSettingsPlugIn : SystemPageBase
    {
        /// <summary>
        /// Picks which translated prefix AddError puts in front of a message; the value changes
        /// only that heading, not how the error is shown.
        /// </summary>
        private enum ErrorType
        {
            ValidationError,
            ServiceError
        }

        /// <summary>
        /// Delegate to a license action
        /// </summary>
        private delegate bool LicenseServerAction();

        /// <summary>
        /// Backing field for CurrentSiteInformation; RefreshControls sets it to null to force a
        /// fresh load after the license changes.
        /// </summary>
        private SiteInformation _currentSiteInformation;

        private SiteInformation CurrentSiteInformation
        {
            // Loads lazily on first read and caches the result for the rest of the request. The
            // handler can return null (for example for a new site), which is why OnInit and
            // RefreshControls fill in a placeholder.
            get { return this._currentSiteInformation ?? (this._currentSiteInformation = SiteInformationHandler.GetSiteInformation(SiteMappingConfiguration.Instance.SiteId, true)); }
            set { this._currentSiteInformation = value;}
        }

        protected bool IsActivated
        {
            // A new site (no SiteId configured) counts as not activated even if a license file
            // exists, and the SiteId check runs first.
            get { return !this.IsNew && this.CurrentSiteInformation.License.LicenseFileExists; }
        }

        protected bool IsNew
        {
            // True when the site mapping has no SiteId; IsActivated uses this.
            get { return string.IsNullOrEmpty(SiteMappingConfiguration.Instance.SiteId); }
        }

        /// <summary>
        /// Built once in the constructor, case-insensitive and compiled; ValidateEmailAddress is
        /// its only user.
        /// </summary>
        private readonly Regex _emailRegex;

        private LicenseAction SelectedAction
        {
            get
            {
                // Index 0 maps to EmailAlert, 1 to AutoRenewMonthly and anything else (including
                // no selection, -1) to None. BindControls applies the reverse mapping, so the two
                // switches must stay in step with the order of the radio items.
                switch (LicenseManagementOptions.SelectedIndex)
                {
                    case 0:
                        return LicenseAction.EmailAlert;
                    case 1:
                        return LicenseAction.AutoRenewMonthly;
                    default:
                        return LicenseAction.None;
                }
            }
        }

        public CommerceSettingsPlugIn()
            : base(0, PageExtensions.LoadCurrentPage.OptionFlag)
        {
            this._emailRegex = new Regex("^[A-Z0-9._%+-]+@[A-Z0-9.-]+\\.[A-Z]{2,6}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        }

        protected override void OnInit(EventArgs e)
        {
            // The base call runs first so the page's own initialization is done before the site
            // information is looked at.
            base.OnInit(e);
            // OnInit runs before LoadViewState, which writes SiteHosts into
            // CurrentSiteInformation, so it must be non-null by then.
            if(this.CurrentSiteInformation == null)
            {
                this.CreateDummyCurrentSiteInformation();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Controls are filled only on the first request; on postback their values come back
            // from view state, so a user's edits reach SaveSettings instead of being overwritten
            // by stored values.
            if (!IsPostBack)
            {
                BindControls();
                LoadSettings();
            }

            // The heading, description and validator texts are set on every request, postback
            // included.
            SystemMessageContainer.Heading = Translate("/Commerce/Admin/Settings/Heading");
            SystemMessageContainer.Description = Translate("/Commerce/Admin/Settings/description");
            SystemMessageContainer.Name = string.Empty;

            CommerceManagerUrlValidator.ErrorMessage = Translate("/Commerce/Admin/Settings/UrlError");
            Tab1.Text = Translate("/Commerce/Admin/CommerceManager/Setting");
            Page.Title = SystemPageBase.CreatePageTitle(null);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Data-binds the whole page late, so the repeaters whose DataSource BindControls set
            // are rendered.
            this.DataBind();
        }

        private void LoadSettings()
        {
            // The selections below pick values from lists that BindControls fills, so this method
            // runs after it in OnLoad and in RefreshControls.
            this.CommerceManagerUrl.Text = SettingFactory.Instance.Setting.CommerceManagerLink;

            var listPage = PageType.Load(SettingFactory.Instance.Setting.ProductListPageType);
            // A page type that no longer loads selects "0", the blank entry that
            // BindPageTypeDropDownList inserts at the top.
            this.ProductListPageType.SelectedValue = listPage != null ? listPage.ID.ToString() : "0";
            
            var productPage = PageType.Load(SettingFactory.Instance.Setting.ProductDetailPageType);
            this.ProductDetailPageType.SelectedValue = productPage != null ? productPage.ID.ToString() : "0";
            
        }

        protected void SaveSettings(object sender, EventArgs e)
        {
            SettingFactory.Instance.Setting.CommerceManagerLink = CommerceManagerUrl.Text;
            // An empty selection is stored as 0; the blank entry's value "0" gives the same result
            // through Convert.ToInt32.
            SettingFactory.Instance.Setting.ProductListPageType = !string.IsNullOrEmpty(ProductListPageType.SelectedValue) ? Convert.ToInt32(ProductListPageType.SelectedValue) : 0;
            SettingFactory.Instance.Setting.ProductDetailPageType = !string.IsNullOrEmpty(ProductDetailPageType.SelectedValue) ? Convert.ToInt32(ProductDetailPageType.SelectedValue) : 0;

            try
            {
                // Values are assigned to the shared setting object first and written in one Save;
                // if Save throws, the remaining steps are skipped and the catch shows the error.
                SettingFactory.Instance.Save();
                SystemMessageContainer.Message = Translate("/Commerce/Admin/Settings/SaveSuccessful");
                SystemMessageContainer.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Success;
                // The license management option is stored for the SiteId in the text box, using
                // the radio selection mapped by SelectedAction and the e-mail text.
                SiteInformationHandler.UpdateManagmentOption(this.SiteId.Text, this.SelectedAction, this.EmailAddress.Text);
                // Rebinds the page so the saved settings and current license data are shown.
                this.RefreshControls();

                //Clear permanent link and catalog providered pages from cache
                var pageProvider = DataFactory.Instance.ProviderMap.GetPageProvider("CatalogPageProvider");
                if (pageProvider != null)
                {
                    // Cached pages of the catalog provider and the permanent link map are cleared
                    // so that changes in the page type settings take effect; when no provider is
                    // registered under that name, only the link map is cleared.
                    pageProvider.ClearProviderPagesFromCache();
                }
                PermanentLinkMapStore.Clear();
            }
            catch (System.Exception ex)
            {
                // Any failure here, including from the steps after Save, replaces the success
                // message with a warning and also adds a page validation error with the same text.
                AddError(ErrorType.ValidationError, ex.Message);
                SystemMessageContainer.Message = ex.Message;
                SystemMessageContainer.MessageStyle = EPiServer.UI.WebControls.SystemPrefix.MessageType.Warning;
            }
        }

        protected void CancelSettings(object sender, EventArgs e)
        {
            // Discards unsaved edits by selecting the stored values again; license fields are not
            // touched.
            LoadSettings();
        }

        /// <summary>
        /// Handler for the ActivateButton.Click event - performs a license service call
        /// according to the current user selection.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event argument</param>
        protected void ActivateButton_Click(object sender, EventArgs e)
        {
            // The values "0", "1" and "2" must match the items of DownloadRadioList. Each call is
            // wrapped in a lambda so GetLicenseHandler can run it inside its error handling.
            switch (DownloadRadioList.SelectedValue)
            {
                case "0": // Activate
                    LicenseServerAction activateLicense = () => SiteInformationHandler.ActivateLicense(this.SiteId.Text, this.ActivationKey.Text, true);
                    this.GetLicenseHandler(activateLicense);
                    break;
                case "1": // Update
                    LicenseServerAction updateLicense = () => SiteInformationHandler.Updatelicense(this.SiteId.Text, true);
                    this.GetLicenseHandler(updateLicense);
                    break;
                case "2": // Demo
                    LicenseServerAction downloadDemoLicense = () => SiteInformationHandler.GetDemoLicenseInfo(this.SiteId.Text, true);
                    this.GetLicenseHandler(downloadDemoLicense);
                    break;
                default:
                    // Thrown outside GetLicenseHandler, so an unknown value is not turned into a
                    // page error.
                    throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, "The selected value is not supported: {0}", this.DownloadRadioList.SelectedValue));
            }
        }

        /// <summary>
        /// Creates a error (validation) message that's added in a validatorcollection on the page.
        /// </summary>
        /// <param name="errorType">Type of error</param>
        /// <param name="message">The message</param>
        private void AddError(ErrorType errorType, string message)
        {
            // An ErrorType without a case leaves the prefix empty, giving "<b>:</b>" before the
            // message.
            string prefix = string.Empty;

            switch (errorType)
            {
                case ErrorType.ValidationError:
                    prefix = this.Translate("/Commerce/Admin/License/validationerror");
                    break;
                case ErrorType.ServiceError:
                    prefix = this.Translate("/Commerce/Admin/License/serviceerror");
                    break;
            }

            // The result is HTML: the prefix in bold, a line break, then the message.
            string errorResult = string.Format(CultureInfo.InvariantCulture, "<b>{0}:</b><br/>{1}", prefix, message);
            this.Page.Validators.Add(new StaticValidator(errorResult));
            // Validate runs after the Add so the new validator takes part in this request's
            // validation pass.
            this.Page.Validate();
        }

        /// <summary>
        /// Loads a license file based on the commerce license certificate
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <returns>LicenseData instance</returns>
        private static LicenseData LoadLicenseData(string fileName)
        {
            // The license is read with the public key resource named here from the assembly that
            // holds CommerceFrameworkLicense. Callers pass a file name, not a mapped path, and
            // must handle the LicenseException it can throw.
            Assembly frameworkAssembly = Assembly.GetAssembly(typeof(CommerceFrameworkLicense));
            return LicenseRuntime.LoadLicense(frameworkAssembly, fileName, "EPiServer Commerce", "Mediachase.MetaDataPlus.EpiServerLicensePublicKey.xml");
        }

        /// <summary>
        /// Binds the license file information to the user interface.
        /// </summary>
        private void BindControls()
        {
            // Hidden on every bind; GetLicenseHandler shows it again after RefreshControls when a
            // license was saved.
            this.licenseSavedInformation.Visible = false;
            // The license file is expected at the site root; the mapped path is only used for the
            // existence check and the labels.
            string fileName = Server.MapPath(string.Format("/{0}", "EPiServerCommerceLicense.config"));
            if (File.Exists(fileName))
            {
                LicenseData license = null;
                try
                {
                    license = LoadLicenseData("EPiServerCommerceLicense.config");
                }
                catch (LicenseException)
                {
                    // On a load failure license stays null, so no license fields are filled, but
                    // the page type lists below are still bound.
                    this.AddError(ErrorType.ValidationError, this.Translate("/Commerce/Admin/License/loadlicenseerror"));
                }

                if (license != null)
                {
                    IList<string> features = new List<string>();

                    // Four known keys go to their labels, revision and creation keys are dropped,
                    // and every other key becomes a "key=value" line in the features repeater.
                    foreach (string key in license.MetaData.Keys)
                    {
                        string value = license.MetaData[key];
                        switch (key)
                        {
                            case "LicensedTo": 
                                this.Owner.Text = value; 
                                break;
                            case "LicensedCompany":
                                this.Company.Text = value;
                                break;
                            case "LicenseNumber":
                                this.LicenseNumber.Text = value;
                                break;
                            case "LicenseType":
                                this.LicenseType.Text = value;
                                break;
                            case "LicenseRevision":
                            case "LicenseCreated":
                                break;
                            default:
                                features.Add(string.Format(CultureInfo.InvariantCulture, "{0}={1}", key, value));
                                break;
                        }
                    }

                    this.LicenseFilePath.Text = fileName;

                    // Every ValidTo entry in every restriction writes the label, so the last one
                    // found is shown, formatted day/month/year.
                    foreach (Restriction restriction in license.Restrictions)
                    {
                        foreach (object entry in restriction.Entries)
                        {
                            RestrictionTypes.ValidToRestriction valid = entry as RestrictionTypes.ValidToRestriction;
                            if (valid != null)
                            {
                                this.ExpirationDate.Text = valid.Date.ToString("dd/MM/yyyy");
                            }
                        }
                    }

                    if (this.CurrentSiteInformation != null)
                    {
                        this.SiteId.Text = this.CurrentSiteInformation.SiteId;
                        this.EmailAddress.Text = this.CurrentSiteInformation.SiteLicenseData.MailAddressTo;
                        // Reverse of SelectedAction: AutoRenewMonthly selects index 1, EmailAlert
                        // index 0 and anything else index 2.
                        switch (this.CurrentSiteInformation.SiteLicenseData.LicenseAction)
                        {
                            case LicenseAction.AutoRenewMonthly:
                                this.LicenseManagementOptions.SelectedIndex = 1;
                                break;
                            case LicenseAction.EmailAlert:
                                this.LicenseManagementOptions.SelectedIndex = 0;
                                break;
                            default:
                                this.LicenseManagementOptions.SelectedIndex = 2;
                                break;
                        }
                    }

                    // Only the data sources are set here; the repeaters render after DataBind,
                    // which OnPreRender and RefreshControls call.
                    this.Restrictions.DataSource = license.Restrictions;
                    this.featuresRepeater.DataSource = features;
                }
            }
            else
            {
                // The translated text gets the mapped file path as its {0} argument.
                this.LicenseFilePath.Text = string.Format(this.Translate("/Commerce/Admin/License/nolicensefile"), fileName);
            }

            BindPageTypeDropDownList(ProductListPageType);
            BindPageTypeDropDownList(ProductDetailPageType);
        }

        private void BindPageTypeDropDownList(System.Web.UI.WebControls.DropDownList dropDown)
        {
            PageTypeCollection allPageTypes = PageType.List();
            // The blank entry with ID 0 lets "no page type" be selected and stored as 0.
            allPageTypes.Insert(0, new PageType() { Name = string.Empty, ID = 0 });

            dropDown.DataTextField = "Name";
            dropDown.DataValueField = "ID";
            dropDown.DataSource = allPageTypes;
            dropDown.DataBind();
        }

        private void CreateDummyCurrentSiteInformation()
        {
            // Placeholder with start page 0 and no license path, so code that reads
            // CurrentSiteInformation, such as view state handling, has an object to work with.
            var dummySiteInformation = new SiteInformation(new SiteElement { SiteSettings = { PageStartId = 0 }, LicenseFilePath = null });
            this.CurrentSiteInformation = dummySiteInformation;
        }

        /// <summary>
        /// Runs a license action and reports any error on the page. The controls are refreshed afterwards,
        /// and the saved license message is shown when the action succeeded or the saved license failed validation.
        /// </summary>
        /// <param name="action">A Handler to the license action</param>
        private void GetLicenseHandler(LicenseServerAction action)
        {
            bool licenseSaved = false;
            try
            {
                // The action's return value decides whether the saved-license message is shown;
                // when it throws, the matching catch below reports it.
                licenseSaved = action();
            }
            catch (InvalidOperationException)
            {
                // Service failures surface as InvalidOperationException and get a fixed translated
                // text instead of the exception message.
                this.AddError(ErrorType.ServiceError, this.Translate("/Commerce/Admin/License/servicefailure"));
            }
            catch (LicenseValidationException lexv)
            {
                this.AddError(ErrorType.ValidationError, lexv.Message);

                // The license file has already been saved when its validation fails,
                // so the user is informed that the license was updated.
                licenseSaved = true;
            }
            catch (LicenseException lex)
            {
                this.AddError(ErrorType.ValidationError, lex.Message);
            }
            catch (System.Exception ex)
            {
                this.AddError(ErrorType.ServiceError, ex.Message);
            }
            finally
            {
                // Runs on success and failure alike. It must come before ShowUpdatedLicenseMessage
                // because BindControls, called inside, hides that message.
                this.RefreshControls();
                if (licenseSaved)
                {
                    this.ShowUpdatedLicenseMessage();
                }
            }
        }

        protected override void LoadViewState(object savedState)
        {
            // The array layout is [SiteHosts, base state], the order written by SaveViewState;
            // changing one requires changing the other.
            object[] state = savedState as object[];
            if (state != null)
            {
                // Relies on OnInit having made CurrentSiteInformation non-null before view state
                // is loaded.
                this.CurrentSiteInformation.SiteHosts = (IList<HostSetting>)state[0];
                base.LoadViewState(state[1]);
            }
        }

        /// <summary>
        /// Refreshes controls on the page
        /// </summary>
        private void RefreshControls()
        {
            // Setting the field to null makes CurrentSiteInformation load again, so a newly
            // written license is seen. A site with no site information gets the placeholder again.
            this._currentSiteInformation = null;
            // Order matters: BindControls fills the lists, DataBind renders the repeaters, and
            // LoadSettings then selects stored values in the freshly bound lists.
            if (this.CurrentSiteInformation == null)
            {
                this.CreateDummyCurrentSiteInformation();
            }
            this.BindControls();
            this.DataBind();
            this.LoadSettings();
        }

        protected override object SaveViewState()
        {
            // SiteHosts is kept across postbacks this way, so the list and its HostSetting items
            // must be serializable into view state.
            var state = new object[] { this.CurrentSiteInformation.SiteHosts, base.SaveViewState() };
            return state;
        }

        private void ShowUpdatedLicenseMessage()
        {
            // Uses the LicenseNumber label, which RefreshControls has just filled from the new
            // license file.
            this.licenseSavedInformation.Text = string.Format(CultureInfo.InvariantCulture, this.Translate("/Commerce/Admin/License/licensesavedinformation"), this.LicenseNumber.Text);
            this.licenseSavedInformation.Visible = true;
            return;
        }

        /// <summary>
        /// Click event for the file upload
        /// </summary>
        protected void UploadButton_Click(object sender, EventArgs e)
        {
            // The file bytes and name are read only when GetLicenseHandler runs the lambda, so its
            // error handling covers the whole upload.
            this.GetLicenseHandler(() => this.UploadLicenseFile(this.fileUploadLicenseFile.FileBytes, this.fileUploadLicenseFile.FileName));
        }

        /// <summary>
        /// Checks the uploaded license file, saves it and validates it.
        /// </summary>
        /// <param name="licenseContent">The license file uploaded</param>
        /// <param name="fileName">Uploaded file name</param>
        /// <returns>Boolean</returns>
        private bool UploadLicenseFile(byte[] licenseContent, string fileName)
        {
            // An empty or missing upload is rejected before anything is written to disk.
            if (licenseContent == null || licenseContent.Length == 0)
            {
                throw new LicenseException(this.Translate("/Commerce/Admin/License/licensenocontent"));
            }

            int licenseNumber;
            LicenseData license;

            // LoadLicenseData loads by file name, so the upload is first written to a uniquely
            // named .config file at the site root; the GUID in "N" format keeps concurrent uploads
            // from clashing.
            string tempLicenseFileName = string.Format(CultureInfo.InvariantCulture, "{0}.config", Guid.NewGuid().ToString("N"));
            string tempLicenseFilePath = Server.MapPath("/" + tempLicenseFileName);
            try
            {
                File.WriteAllBytes(tempLicenseFilePath, licenseContent);
                license = LoadLicenseData(tempLicenseFileName);
            }
            catch (System.Exception)
            {
                // Any failure while writing or parsing becomes one translated "not valid"
                // LicenseException.
                throw new LicenseException(this.Translate("/Commerce/Admin/License/notvalidlicense"));
            }
            finally
            {
                if (File.Exists(tempLicenseFilePath))
                {
                    // The temporary file is removed whether parsing worked or not.
                    File.Delete(tempLicenseFilePath);
                }
            }

            // The license must carry a LicenseNumber that parses as an int; otherwise nothing is
            // saved.
            if (!int.TryParse(license.MetaData.Get("LicenseNumber"), out licenseNumber))
            {
                throw new LicenseException(this.Translate("/Commerce/Admin/License/invalidnumber"));
            }

            // Save file
            LicenseFileHandler.SaveFile(licenseContent, Server.MapPath(string.Format("/{0}", "EPiServerCommerceLicense.config")));

            // Check if license has expired
            try
            {
                // Validate the uploaded collection
                license.Validate();
            }
            catch (LicenseException lexv)
            {
                // The file is already saved at this point, so a validation failure is wrapped as
                // LicenseValidationException; GetLicenseHandler treats that as saved and shows the
                // updated-license message along with the error.
                throw new LicenseValidationException(lexv.Message, lexv);
            }

            // Determine if we should update the external license file as well
            string configFileName = Server.MapPath(string.Format("/{0}", "Commerce.config"));
            if (File.Exists(configFileName))
            {
                XmlDocument configDoc = new XmlDocument();
                // With no resolver, loading the config file does not fetch any external resources
                // it references.
                configDoc.XmlResolver = null;
                configDoc.Load(configFileName);

                // If the EcfBinPath setting is missing or its directory does not exist, the copy
                // to that directory's parent is skipped without error.
                XmlNode binPathNode = configDoc.SelectSingleNode("//Settings/add[@name='EcfBinPath']");
                if (binPathNode != null)
                {
                    string licenseBinPath = binPathNode.Attributes["value"].Value;

                    if (Directory.Exists(licenseBinPath))
                    {
                        DirectoryInfo rootdir = Directory.GetParent(licenseBinPath);

                        if (rootdir != null)
                        {
                            LicenseFileHandler.SaveFile(licenseContent, Path.Combine(rootdir.FullName, "EPiServerCommerceLicense.config"));
                        }
                    }
                }
            }

            // Reached only when the upload parsed, was saved and validated; the second copy is
            // optional.
            return true;
        }

        /// <summary>
        /// Validates the mail address if the customer requires such action
        /// </summary>
        /// <param name="source">The source of the server side validator</param>
        /// <param name="args">The event args of the server side validator</param>
        protected void ValidateEmailAddress(object source, System.Web.UI.WebControls.ServerValidateEventArgs args)
        {
            // Valid by default; only index 0 of LicenseManagementOptions (EmailAlert in
            // SelectedAction) requires an address, and then an empty value or one the regex
            // rejects fails.
            args.IsValid = true;
            // If the license management option demands a valid e-mail
            if (this.LicenseManagementOptions.Items[0].Selected)
            {
                if (string.IsNullOrEmpty(args.Value) || !this._emailRegex.IsMatch(args.Value))
                {
                    args.IsValid = false;
                }
            }
        }
    }
}
