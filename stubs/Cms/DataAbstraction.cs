// Stand-in for the CMS page types: read from the host site's data file App_Data/PageTypes.xml,
// <PageTypes><PageType ID="1" Name="..." /></PageTypes>.
using System.Collections.Generic;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;

namespace EPiServer.DataAbstraction
{
	public class PageType
	{
		public int ID { get; set; }
		public string Name { get; set; }

		public static PageTypeCollection List()
		{
			var list = new PageTypeCollection();
			list.AddRange(XDocument.Load(HostingEnvironment.MapPath("~/App_Data/PageTypes.xml")).Root.Elements("PageType")
				.Select(e => new PageType { ID = (int)e.Attribute("ID"), Name = (string)e.Attribute("Name") }));
			return list;
		}

		/// <summary>Returns the page type with the id, or null.</summary>
		public static PageType Load(int id)
		{
			return List().FirstOrDefault(p => p.ID == id);
		}
	}

	public class PageTypeCollection : List<PageType>
	{
	}
}
