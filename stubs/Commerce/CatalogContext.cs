// Stand-in for the commerce framework's catalog reads: catalogs, nodes, entries and their relations
// of the current application, read from the store that the catalog import fills.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mediachase.Commerce.Catalog.Dto;
using Mediachase.Commerce.Catalog.Managers;
using Mediachase.Commerce.Catalog.Objects;
using Mediachase.Commerce.Core;

namespace Mediachase.Commerce
{
	public class FrameworkContext
	{
		public static FrameworkContext Current
		{
			get { return new FrameworkContext(); }
		}

		public DateTime CurrentDateTime
		{
			get { return DateTime.Now; }
		}
	}
}

namespace Mediachase.Commerce.Website
{
	/// <summary>The current site: the current application's default site, else its first.</summary>
	public class SiteContext
	{
		public static SiteContext Current
		{
			get { return new SiteContext(); }
		}

		public Guid SiteId
		{
			get
			{
				Store store = Store.Open();
				DataRow site = store.Rows("Site", store.CurrentApplicationId()).OrderByDescending(r => (bool)r["IsDefault"]).FirstOrDefault();
				return site == null ? Guid.Empty : (Guid)site["SiteId"];
			}
		}
	}
}

namespace Mediachase.Commerce.Catalog.Objects
{
	public class Entry
	{
		public int CatalogEntryId { get; set; }
		public string ID { get; set; }
		public string Name { get; set; }
	}

	public class CatalogNode
	{
		public int CatalogNodeId { get; set; }
		public int CatalogId { get; set; }
		public int ParentNodeId { get; set; }
		public string ID { get; set; }
		public string Name { get; set; }
		public bool IsActive { get; set; }
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
	}

	public class CatalogNodes
	{
		public CatalogNode[] CatalogNode { get; set; }
	}
}

namespace Mediachase.Commerce.Catalog.Dto
{
	public class CatalogDto
	{
		public List<CatalogRow> Catalog { get; } = new List<CatalogRow>();

		public class CatalogRow
		{
			public int CatalogId { get; set; }
			public string Name { get; set; }
			public bool IsActive { get; set; }
			public DateTime StartDate { get; set; }
			public DateTime EndDate { get; set; }
		}
	}

	public class CatalogRelationDto
	{
		public List<NodeEntryRelationRow> NodeEntryRelation { get; } = new List<NodeEntryRelationRow>();

		public class NodeEntryRelationRow
		{
			public int CatalogId { get; set; }
			public int CatalogNodeId { get; set; }
			public int CatalogEntryId { get; set; }
		}
	}
}

namespace Mediachase.Commerce.Catalog.Managers
{
	public class CatalogRelationResponseGroup
	{
		public enum ResponseGroup
		{
			NodeEntry
		}

		public CatalogRelationResponseGroup(ResponseGroup responseGroup)
		{
			Group = responseGroup;
		}

		public ResponseGroup Group { get; private set; }
	}
}

namespace Mediachase.Commerce.Catalog
{
	public class CatalogContext
	{
		readonly Store _store = Store.Open();
		readonly Guid _applicationId;

		CatalogContext()
		{
			_applicationId = _store.CurrentApplicationId();
		}

		public static CatalogContext Current
		{
			get { return new CatalogContext(); }
		}

		/// <summary>Returns the entry with the code, or null.</summary>
		public Entry GetCatalogEntry(string code)
		{
			return _store.Rows("CatalogEntry", _applicationId).Where(r => (string)r["Code"] == code)
				.Select(r => new Entry { CatalogEntryId = (int)r["CatalogEntryId"], ID = code, Name = (string)r["Name"] }).FirstOrDefault();
		}

		/// <summary>Returns the node-entry relations that match every non-zero id.</summary>
		public CatalogRelationDto GetCatalogRelationDto(int catalogId, int catalogNodeId, int catalogEntryId, string groupName, CatalogRelationResponseGroup responseGroup)
		{
			var dto = new CatalogRelationDto();
			// This stub ignores groupName and responseGroup and always fills only
			// NodeEntryRelation, whereas the framework uses the response group to choose which
			// relation tables it loads.
			dto.NodeEntryRelation.AddRange(_store.Data.Tables["NodeEntryRelation"].Rows.Cast<DataRow>()
				.Select(r => new CatalogRelationDto.NodeEntryRelationRow { CatalogId = (int)r["CatalogId"], CatalogNodeId = (int)r["CatalogNodeId"], CatalogEntryId = (int)r["CatalogEntryId"] })
				.Where(r => (catalogId == 0 || r.CatalogId == catalogId) && (catalogNodeId == 0 || r.CatalogNodeId == catalogNodeId) && (catalogEntryId == 0 || r.CatalogEntryId == catalogEntryId)));
			return dto;
		}

		public CatalogNode GetCatalogNode(int catalogNodeId)
		{
			return Nodes().FirstOrDefault(n => n.CatalogNodeId == catalogNodeId);
		}

		public CatalogNode GetCatalogNode(string code)
		{
			return Nodes().FirstOrDefault(n => n.ID == code);
		}

		/// <summary>Every node of the catalog.</summary>
		public CatalogNodes GetCatalogNodes(int catalogId)
		{
			return new CatalogNodes { CatalogNode = Nodes().Where(n => n.CatalogId == catalogId).ToArray() };
		}

		/// <summary>The children of the node in the catalog.</summary>
		public CatalogNodes GetCatalogNodes(int catalogId, int parentNodeId)
		{
			return new CatalogNodes { CatalogNode = Nodes().Where(n => n.CatalogId == catalogId && n.ParentNodeId == parentNodeId).ToArray() };
		}

		/// <summary>The catalogs of the site's application.</summary>
		public CatalogDto GetCatalogDto(Guid siteId)
		{
			var dto = new CatalogDto();
			foreach (DataRow site in _store.Data.Tables["Site"].Rows.Cast<DataRow>().Where(r => (Guid)r["SiteId"] == siteId))
				dto.Catalog.AddRange(_store.Rows("Catalog", (Guid)site["ApplicationId"]).Select(r => new CatalogDto.CatalogRow
				{
					CatalogId = (int)r["CatalogId"],
					Name = (string)r["Name"],
					IsActive = (bool)r["IsActive"],
					StartDate = (DateTime)r["StartDate"],
					EndDate = (DateTime)r["EndDate"]
				}));
			return dto;
		}

		IEnumerable<CatalogNode> Nodes()
		{
			return _store.Rows("CatalogNode", _applicationId).Select(r => new CatalogNode
			{
				CatalogNodeId = (int)r["CatalogNodeId"],
				CatalogId = (int)r["CatalogId"],
				ParentNodeId = (int)r["ParentNodeId"],
				ID = (string)r["Code"],
				Name = (string)r["Name"],
				IsActive = (bool)r["IsActive"],
				StartDate = (DateTime)r["StartDate"],
				EndDate = (DateTime)r["EndDate"]
			});
		}
	}
}
