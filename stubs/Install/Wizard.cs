// Stand-in of the installer's module wizard: a WinForms form that shows its pages one at a time with Back,
// Next and Install; its first pages choose the module's features (read from the module's script) and the
// web application's folder.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using EPiServer.Install.MetaData;
using EPiServer.Install.UI.Controls;

namespace EPiServer.Install
{
	/// <summary>A web application the module is installed into.</summary>
	public class WebApplication
	{
		public string PhysicalPath { get; set; }
	}
}

namespace EPiServer.Install.MetaData
{
	public class InstallationFeature
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public bool Selected { get; set; }

		public override string ToString()
		{
			return Name;
		}
	}

	public class InstallationAction
	{
		public List<InstallationFeature> Features { get; } = new List<InstallationFeature>();
	}
}

namespace EPiServer.Install.UI.Controls
{
	/// <summary>The user picks the web application's folder.</summary>
	public class SelectSiteControl : UserControl
	{
		public readonly TextBox PathBox = new TextBox { Dock = DockStyle.Top };

		public SelectSiteControl()
		{
			var browse = new Button { Text = "Browse...", Dock = DockStyle.Top };
			browse.Click += (sender, e) =>
			{
				using (var dialog = new FolderBrowserDialog())
					if (dialog.ShowDialog() == DialogResult.OK)
						PathBox.Text = dialog.SelectedPath;
			};
			Controls.Add(browse);
			Controls.Add(PathBox);
			Controls.Add(new Label { Text = "Folder of the web application:", Dock = DockStyle.Top });
		}
	}

	/// <summary>The user ticks the module's features.</summary>
	public class ModuleFeatureSelectionControl : UserControl
	{
		protected CheckedListBox FeatureSelectorListBox = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };

		public ModuleFeatureSelectionControl(InstallationAction action)
		{
			Action = action;
			foreach (InstallationFeature feature in action.Features)
				FeatureSelectorListBox.Items.Add(feature, feature.Selected);
			Controls.Add(FeatureSelectorListBox);
		}

		public InstallationAction Action { get; private set; }

		/// <summary>Takes the ticks of the list into the features.</summary>
		public void UpdateSelectedFeatures()
		{
			for (int i = 0; i < FeatureSelectorListBox.Items.Count; i++)
				((InstallationFeature)FeatureSelectorListBox.Items[i]).Selected = FeatureSelectorListBox.GetItemChecked(i);
		}
	}
}

namespace EPiServer.Install.CMS.UI.Wizards
{
	public class InstallModuleWizard : Form
	{
		readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill };
		readonly Button _back = new Button { Text = "< Back" };
		readonly Button _next = new Button { Text = "Next >" };
		readonly SelectSiteControl _selectSite = new SelectSiteControl { Dock = DockStyle.Fill };
		int _step = -1;

		/// <summary>Reads the module's features from its script: &lt;module&gt;&lt;feature id name selected /&gt;&lt;/module&gt;.</summary>
		public InstallModuleWizard(string scriptPath)
		{
			var action = new InstallationAction();
			action.Features.AddRange(XDocument.Load(scriptPath).Root.Elements("feature").Select(f => new InstallationFeature
			{
				ID = (string)f.Attribute("id"),
				Name = (string)f.Attribute("name"),
				Selected = (bool?)f.Attribute("selected") ?? true
			}));
			Features = action.Features.ToDictionary(f => f.ID, f => (object)f.Selected);
			Pages = new List<Control> { new ModuleFeatureSelectionControl(action) { Dock = DockStyle.Fill }, _selectSite };
			Text = "Install module";
			Size = new Size(620, 320);
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
			buttons.Controls.Add(_next);
			buttons.Controls.Add(_back);
			Controls.Add(_pagePanel);
			Controls.Add(buttons);
			_back.Click += (sender, e) => Back();
			_next.Click += (sender, e) => Next();
		}

		public List<Control> Pages { get; private set; }

		/// <summary>The features by id, with whether each is selected; the installer may set them.</summary>
		public Dictionary<string, object> Features { get; private set; }

		public int CurrentStep
		{
			get { return _step; }
		}

		/// <summary>The web application picked on the site page, or null.</summary>
		public WebApplication SelectedApplication
		{
			get { return string.IsNullOrEmpty(_selectSite.PathBox.Text) ? null : new WebApplication { PhysicalPath = _selectSite.PathBox.Text }; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			PreShow();
			ShowStep(0);
		}

		/// <summary>Called once before the first page shows.</summary>
		protected virtual void PreShow()
		{
		}

		/// <summary>Called after another page has been shown.</summary>
		public virtual void OnStepChanged(int previousStepIndex, int currentStepIndex)
		{
		}

		public void Back()
		{
			ShowStep(_step - 1);
		}

		/// <summary>Goes on to the next page, or installs and closes on the last.</summary>
		public void Next()
		{
			if (_step == Pages.Count - 1)
			{
				DialogResult = DialogResult.OK;
				Close();
			}
			else
				ShowStep(_step + 1);
		}

		void ShowStep(int step)
		{
			int previous = _step;
			_step = step;
			_pagePanel.Controls.Clear();
			_pagePanel.Controls.Add(Pages[step]);
			_back.Enabled = step > 0;
			_next.Text = step == Pages.Count - 1 ? "Install" : "Next >";
			if (previous >= 0)
				OnStepChanged(previous, step);
		}
	}
}
