// Stand-in for the CMS shell: menu items, the menu providers' interface and the ShellMenu control,
// which finds the IMenuProvider exports through MEF over the site's assemblies.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Web;
using System.Web.Routing;
using System.Web.UI;
using EPiServer.Shell.Navigation;

namespace EPiServer.Shell.Navigation
{
	public interface IMenuProvider
	{
		IEnumerable<MenuItem> GetMenuItems();
	}

	public abstract class MenuItem
	{
		protected MenuItem(string text, string path, string url)
		{
			Text = text;
			Path = path;
			Url = url;
			IsAvailable = request => true;
		}

		public string Text { get; set; }
		public string Path { get; set; }
		public string Url { get; set; }
		public int SortIndex { get; set; }
		public bool IsStyled { get; set; }
		public Func<RequestContext, bool> IsAvailable { get; set; }
	}

	public class SectionMenuItem : MenuItem
	{
		public SectionMenuItem(string text, string path) : base(text, path, null) { }
	}

	public class UrlMenuItem : MenuItem
	{
		public UrlMenuItem(string text, string path, string url) : base(text, path, url) { }
	}

	public class PopupMenuItem : MenuItem
	{
		public PopupMenuItem(string text, string path, string url) : base(text, path, url) { }
	}
}

namespace EPiServer.Shell.Web
{
	public static class HttpContextExtensions
	{
		public static RequestContext GetRequestContext(this HttpContext context)
		{
			return context.Request.RequestContext;
		}
	}
}

namespace EPiServer.Shell.Web.UI.WebControls
{
	/// <summary>Renders the available items of every menu provider, marking those on the selection path.</summary>
	public class ShellMenu : Control
	{
		public string SelectionPath { get; set; }

		protected override void Render(HtmlTextWriter writer)
		{
			RequestContext request = Context.Request.RequestContext;
			IEnumerable<MenuItem> items;
			using (var catalog = new DirectoryCatalog(HttpRuntime.BinDirectory))
			using (var container = new CompositionContainer(catalog))
				items = container.GetExportedValues<IMenuProvider>().SelectMany(p => p.GetMenuItems()).ToList();
			writer.Write("<ul class=\"shellmenu\">");
			foreach (MenuItem item in items.Where(i => i.IsAvailable(request)).OrderBy(i => i.Path.Count(c => c == '/')).ThenBy(i => i.SortIndex))
			{
				bool selected = !string.IsNullOrEmpty(SelectionPath) && (SelectionPath + "/").StartsWith(item.Path + "/", StringComparison.OrdinalIgnoreCase);
				writer.Write("<li data-path=\"{0}\"{1}>", HttpUtility.HtmlAttributeEncode(item.Path), selected ? " class=\"selected\"" : "");
				if (item.Url == null)
					writer.Write(HttpUtility.HtmlEncode(item.Text));
				else
					writer.Write("<a href=\"{0}\"{1}>{2}</a>", HttpUtility.HtmlAttributeEncode(item.Url), item is PopupMenuItem ? " target=\"_blank\"" : "", HttpUtility.HtmlEncode(item.Text));
				writer.Write("</li>");
			}
			writer.Write("</ul>");
		}
	}
}
