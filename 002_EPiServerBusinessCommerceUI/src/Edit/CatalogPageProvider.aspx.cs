/*
 * Declares an edit-area page class that adds no members, so all its behavior is inherited from
 * SystemPageBase.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using EPiServer.Core;
using EPiServer.UI;

using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Objects;
using Mediachase.Commerce;

namespace EPiServer.Business.Commerce.UI.Edit
{
	public class CatalogPageProvider : SystemPageBase
	{
	}
}
