// Stand-in for the CMS core: language texts, the page model and its data factory (this host has no
// pages and registers no page provider), URL support, and the property model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Web.UI;
using System.Xml;
using EPiServer.Core;

namespace EPiServer.Core
{
	/// <summary>Translates keys such as /Commerce/Admin/Settings/Heading from the language files in the site's lang folder.</summary>
	public class LanguageManager
	{
		static LanguageManager _instance;
		readonly List<XmlDocument> _files = new List<XmlDocument>();

		public static LanguageManager Instance
		{
			get { return _instance ?? (_instance = new LanguageManager(HostingEnvironment.MapPath("~/lang"))); }
		}

		LanguageManager(string folder)
		{
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder, "*.xml"))
				{
					var doc = new XmlDocument();
					doc.Load(file);
					_files.Add(doc);
				}
		}

		/// <summary>Returns the text of the key, or the key itself where no file has it.</summary>
		public string Translate(string key)
		{
			foreach (XmlDocument doc in _files)
			{
				XmlNode node = doc.SelectSingleNode("/languages/language" + key);
				if (node != null)
					return node.InnerText;
			}
			return key;
		}
	}

	public enum RenderType
	{
		Default,
		Edit
	}

	public class PageReference
	{
		public int ID { get; set; }

		public static PageReference Parse(string value)
		{
			return new PageReference { ID = int.Parse(value) };
		}

		public override string ToString()
		{
			return ID.ToString();
		}
	}

	public class PageData
	{
		readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

		public PageReference PageLink { get; set; }

		public object this[string name]
		{
			get { object value; return _properties.TryGetValue(name, out value) ? value : null; }
			set { _properties[name] = value; }
		}
	}

	public class PageDataCollection : List<PageData>
	{
	}

	public abstract class PageProviderBase
	{
		public PageReference EntryPoint { get; set; }

		public abstract void ClearProviderPagesFromCache();
	}

	public class PageProviderMap
	{
		readonly Dictionary<string, PageProviderBase> _providers = new Dictionary<string, PageProviderBase>();

		/// <summary>Returns the registered provider of that name; this host registers none.</summary>
		public PageProviderBase GetPageProvider(string name)
		{
			PageProviderBase provider;
			return _providers.TryGetValue(name, out provider) ? provider : null;
		}
	}

	/// <summary>The control that edits a property in edit mode.</summary>
	public interface IPropertyControl
	{
		PropertyData PropertyData { get; set; }
		RenderType RenderType { get; set; }
		void ApplyChanges();
	}

	[Serializable]
	public abstract class PropertyData
	{
		public object Value { get; set; }

		public abstract IPropertyControl CreatePropertyControl();
	}

	[Serializable]
	public class PropertyString : PropertyData
	{
		public override IPropertyControl CreatePropertyControl()
		{
			return new EPiServer.Web.PropertyControls.PropertyStringControl { PropertyData = this };
		}
	}
}

namespace EPiServer
{
	public class DataFactory
	{
		static readonly DataFactory _instance = new DataFactory();
		readonly PageProviderMap _providerMap = new PageProviderMap();

		public static DataFactory Instance
		{
			get { return _instance; }
		}

		public PageProviderMap ProviderMap
		{
			get { return _providerMap; }
		}

		public PageDataCollection GetChildren(PageReference pageLink)
		{
			return new PageDataCollection();
		}

		/// <summary>This host has no pages.</summary>
		public PageData GetPage(PageReference pageLink)
		{
			throw new ArgumentException("There is no page " + pageLink + ".");
		}
	}

	public static class UriSupport
	{
		/// <summary>The folder of the CMS's own user interface in the site.</summary>
		public static string InternalUIUrl
		{
			get { return "~/UI"; }
		}

		public static string ResolveUrlFromUIBySettings(string path)
		{
			return InternalUIUrl + "/" + path;
		}
	}

	public class UserControlBase : UserControl
	{
		public string Translate(string key)
		{
			return LanguageManager.Instance.Translate(key);
		}
	}
}
