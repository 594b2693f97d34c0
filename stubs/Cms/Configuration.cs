// Stand-in for the CMS site configuration: the site id comes from the appSetting episerver:SiteId.
using System;
using System.Configuration;

namespace EPiServer.Configuration
{
	public class SiteMappingConfiguration
	{
		public static SiteMappingConfiguration Instance
		{
			get { return new SiteMappingConfiguration(); }
		}

		public string SiteId
		{
			get { return ConfigurationManager.AppSettings["episerver:SiteId"]; }
		}
	}

	public class SiteSettings
	{
		public int PageStartId { get; set; }
	}

	public class SiteElement
	{
		readonly SiteSettings _siteSettings = new SiteSettings();

		public string SiteId { get; set; }
		public string LicenseFilePath { get; set; }

		public SiteSettings SiteSettings
		{
			get { return _siteSettings; }
		}
	}

	[Serializable]
	public class HostSetting
	{
	}
}
