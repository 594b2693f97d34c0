/*
 * Sets up a wizard that inserts an InstallCommerceSample page right after the site-selection page.
 * When the product-catalog feature is chosen, it passes that page the import tool path and starts
 * its installer. The feature choice is read from the feature-selection page, or from the Features
 * dictionary when application selection is skipped. In that case the site and feature pages are
 * removed and the installer starts as soon as the wizard is shown. It also keeps the
 * "applicationFiles" feature checked through a list box it reaches by reflection, and can delete
 * its temporary installer directory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EPiServer.Install.CMS.UI.Wizards;
using EPiServer.Install.MetaData;
using EPiServer.Install.UI.Controls;

namespace EPiServer.Business.Commerce.Wizard
{
	public class InstallCommerceSampleWizard : InstallModuleWizard
	{
		private InstallCommerceSample _installCommerceSample;
		private string _mediachaseImportTool;

		public InstallCommerceSampleWizard(string scriptPath)
			: base(scriptPath)
		{
		}

		public bool SkipApplicationSelection { private get; set; }

		public string WebApplicationPath { get; set; }

	    public string MediachaseImportTool
	    {
	        get
	        {
	            if (SelectedApplication != null)
	            {
                    // While a site is selected, the path is rebuilt on every read and replaces any
                    // value set earlier; for example, PhysicalPath C:\Sites\Shop gives
                    // C:\Sites\Shop\MediachaseECF\Tools.zip.
                    _mediachaseImportTool = Path.Combine(SelectedApplication.PhysicalPath, @"MediachaseECF\Tools.zip");
	            }
	            return _mediachaseImportTool;
	        }
	        set { _mediachaseImportTool = value; }
	    }

        public string TemporaryInstallerDirectory { get; internal set; }

		private bool ImportProduct
		{
			get
			{
				return FeatureSelected("importProductCatalog");
			}
		}

		public void DeleteTemporaryInstallerFiles()
		{
			if (!string.IsNullOrEmpty(TemporaryInstallerDirectory) && Directory.Exists(TemporaryInstallerDirectory))
			{
				// The stack walk clears the attributes on each directory and file and deletes the
				// files first, so that read-only or hidden entries do not block the recursive
				// delete of the root below.
				var directoriesToClear = new Stack<DirectoryInfo>();
				var rootDirectory = new DirectoryInfo(TemporaryInstallerDirectory);
				directoriesToClear.Push(rootDirectory);
				while (directoriesToClear.Count > 0)
				{
					var dir = directoriesToClear.Pop();
					dir.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);

					foreach (var subDir in dir.GetDirectories())
					{
						directoriesToClear.Push(subDir);
					}

					foreach (var file in dir.GetFiles())
					{
						file.Attributes &= ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
						file.Delete();
					}
				}

				rootDirectory.Delete(true);
			}
		}

		protected override void PreShow()
		{
			base.PreShow();

			ListenCheckBoxesEvent();

			// Skipping removes both selection pages, so the feature choice then comes from the
			// Features dictionary instead.
			if (SkipApplicationSelection)
			{
				Pages.Remove(SelectSiteControl);
				Pages.Remove(ModuleFeatureSelectionControl);
			}

			_installCommerceSample = new InstallCommerceSample(this);
			// If the site page was removed, IndexOf returns -1, so the installer page is inserted
			// at index 0 and becomes the first page.
			Pages.Insert(Pages.IndexOf(SelectSiteControl)+1, _installCommerceSample);

			// Without the selection pages, no step change leads onto the installer page, so the
			// installer is started here.
			if (SkipApplicationSelection)
			{
				if (ImportProduct)
				{
					_installCommerceSample.MediachaseImportTool = MediachaseImportTool;
					_installCommerceSample.InvokeInstaller();
				}
				else
				{
					_installCommerceSample.UpdateStatusLabel("Please click on \"Install\" button to continue.");
				}
			}
		}

		private void ListenCheckBoxesEvent()
		{
			var ctl = ModuleFeatureSelectionControl;
			var t = ctl.GetType();
			// The list box is a field of the feature-selection control that is read by name
			// through reflection.
			var fInfo = t.GetField("FeatureSelectorListBox",
					System.Reflection.BindingFlags.NonPublic |
					System.Reflection.BindingFlags.Instance |
					System.Reflection.BindingFlags.Public);
			var featureListBox = fInfo.GetValue(ctl) as CheckedListBox;
			if (featureListBox == null)
			{
				return;
			}

			// Every check change on the list now passes through the handler below.
			featureListBox.ItemCheck += FeatureListBoxOnCheckFeature;
		}

		private static void FeatureListBoxOnCheckFeature(object sender, ItemCheckEventArgs e)
		{
			var owner = sender as CheckedListBox;
			if (owner == null)
			{
				return;
			}

			var item = owner.Items[e.Index] as InstallationFeature;
			if (item != null && item.ID.Equals("applicationFiles"))
			{
				// Any attempt to uncheck the "applicationFiles" item is overridden, so it stays
				// checked.
				e.NewValue = CheckState.Checked;
			}
		}

		private ModuleFeatureSelectionControl ModuleFeatureSelectionControl
		{
			get
			{
				return Pages.OfType<ModuleFeatureSelectionControl>().FirstOrDefault();
			}
		}

		private SelectSiteControl SelectSiteControl
		{
			get
			{
				return Pages.OfType<SelectSiteControl>().FirstOrDefault();
			}
		}

		public override void OnStepChanged(int previousStepIndex, int currentStepIndex)
		{
			base.OnStepChanged(previousStepIndex, currentStepIndex);
			// This runs only when moving forward onto the installer page; going back to it does
			// not start the installer again.
			if (previousStepIndex < currentStepIndex && currentStepIndex == Pages.IndexOf(_installCommerceSample))
			{
				if (ImportProduct)
				{
					_installCommerceSample.MediachaseImportTool = MediachaseImportTool;
					_installCommerceSample.InvokeInstaller();
				}
				else
				{
					_installCommerceSample.UpdateStatusLabel("Please click on \"Install\" button to continue.");
				}
			}
		}

		private bool FeatureSelected(string name)
		{
			if (!SkipApplicationSelection)
			{
				var selectFeatureControl = ModuleFeatureSelectionControl;
				if (selectFeatureControl == null)
				{
					return false;
				}
				// Refreshes Action.Features from the page's current checkboxes before they are
				// queried.
				selectFeatureControl.UpdateSelectedFeatures();
				return selectFeatureControl.Action.Features.Any(item => item.ID == name && item.Selected);
			}
			// The dictionary value is unboxed, so the entry must hold a bool.
			return (bool)Features[name];
		}
	}
}
