// Stand-in for the CMS user interface: the system page base, the admin master page base, the web
// controls that the plug-ins use, plug-in attributes and property controls.
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using EPiServer.Core;
using EPiServer.UI.WebControls;

namespace EPiServer.UI
{
	public class SystemPageBase : Page
	{
		readonly SystemMessageContainer _systemMessageContainer = new SystemMessageContainer();

		public SystemPageBase() { }

		public SystemPageBase(int options, int optionFlag) { }

		public SystemMessageContainer SystemMessageContainer
		{
			get { return _systemMessageContainer; }
		}

		public string Translate(string key)
		{
			return LanguageManager.Instance.Translate(key);
		}

		public static string CreatePageTitle(string title)
		{
			return string.IsNullOrEmpty(title) ? "CMS" : title + " - CMS";
		}

		/// <summary>Shows the system message at the top of the form, in the same place on every request.</summary>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			if (Form != null)
				Form.Controls.AddAt(0, _systemMessageContainer);
		}
	}
}

namespace EPiServer.UI.Admin.MasterPages
{
	public class EPiServerUI : MasterPage
	{
	}
}

namespace EPiServer.UI.WebControls
{
	public static class SystemPrefix
	{
		public enum MessageType
		{
			None,
			Success,
			Warning,
			Error
		}
	}

	public class SystemMessageContainer : Control
	{
		public string Heading { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string Message { get; set; }
		public SystemPrefix.MessageType MessageStyle { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.Write("<div class=\"systemmessage\"><h1>{0}</h1><p>{1}</p>", HttpUtility.HtmlEncode(Heading), HttpUtility.HtmlEncode(Description));
			if (!string.IsNullOrEmpty(Message))
				writer.Write("<p class=\"{0}\">{1}</p>", MessageStyle, HttpUtility.HtmlEncode(Message));
			writer.Write("</div>");
		}
	}

	[ParseChildren(false)]
	public class TabStrip : WebControl
	{
		public TabStrip() : base(HtmlTextWriterTag.Div) { }
	}

	public class Tab : WebControl
	{
		public Tab() : base(HtmlTextWriterTag.Span) { }

		public string Text { get; set; }

		protected override void RenderContents(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(Text);
		}
	}

	/// <summary>A button that raises its click only on a valid page when it causes validation.</summary>
	public class ToolButton : Button
	{
		protected override void OnClick(EventArgs e)
		{
			if (!CausesValidation || Page.IsValid)
				base.OnClick(e);
		}
	}
}

namespace EPiServer.Web.WebControls
{
	/// <summary>Writes the text of a language key.</summary>
	public class Translate : Control
	{
		public string Text { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			writer.WriteEncodedText(LanguageManager.Instance.Translate(Text));
		}
	}

	/// <summary>A validator that always fails with its message, for errors found outside validation.</summary>
	public class StaticValidator : IValidator
	{
		public StaticValidator(string errorMessage)
		{
			ErrorMessage = errorMessage;
		}

		public string ErrorMessage { get; set; }
		public bool IsValid { get { return false; } set { } }
		public void Validate() { }
	}
}

namespace EPiServer.PageExtensions
{
	public static class LoadCurrentPage
	{
		public const int OptionFlag = 1;
	}
}

namespace EPiServer.Web.PageExtensions
{
	public static class ThemeUtility
	{
		public static string GetImageThemeUrl(Page page, string path)
		{
			return page.ResolveUrl("~/App_Themes/Default/Images/" + path);
		}
	}
}

namespace EPiServer.Web
{
	/// <summary>The cache of permanent links; this host keeps none.</summary>
	public static class PermanentLinkMapStore
	{
		public static void Clear() { }
	}
}

namespace EPiServer.Web.PropertyControls
{
	/// <summary>Edits a string property: a text box in edit mode, the value otherwise.</summary>
	public class PropertyStringControl : WebControl, IPropertyControl
	{
		TextBox _textBox;

		public PropertyData PropertyData { get; set; }
		public RenderType RenderType { get; set; }

		protected override void CreateChildControls()
		{
			if (RenderType == RenderType.Edit)
				CreateEditControls();
			else
				Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(PropertyData.Value)));
		}

		public virtual void CreateEditControls()
		{
			_textBox = new TextBox { ID = "value", Text = (string)PropertyData.Value };
			Controls.Add(_textBox);
		}

		public virtual void ApplyChanges()
		{
			SetValue(_textBox.Text);
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);
			EnsureChildControls();
		}

		public void SetValue(object value)
		{
			PropertyData.Value = value;
		}
	}
}

namespace EPiServer.PlugIn
{
	public enum PlugInArea
	{
		None,
		EditPanel,
		ActionWindow,
		AdminMenu
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class GuiPlugInAttribute : Attribute
	{
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public PlugInArea Area { get; set; }
		public string LanguagePath { get; set; }
		public string Url { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class PageDefinitionTypePlugInAttribute : Attribute
	{
		public string DisplayName { get; set; }
		public string Description { get; set; }
		public string LanguagePath { get; set; }
	}
}
