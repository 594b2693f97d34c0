/*
 * Checks the tag cloud edit plugin. HostWithTags seeds Tags.xml with twelve tags before the host
 * starts, Rows scrapes each grid row's name and count cells, and Click posts one row's image
 * button with its text boxes. The tests compare the grid rows and the stored XML.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
	public class TagCloudTests
	{
		const string Url = "/UI/Edit/Default.aspx?plugin=Cloud";
		const string Grid = "PlugIn$tagCloudDataGridView";
		static readonly string[] Names = { "Shoes", "Shirts", "Fresh", "Hats", "Socks", "Boots", "Bags", "Belts", "Coats", "Gloves", "Scarves", "Ties" };

		static WebHost HostWithTags()
		{
			var host = new WebHost();
			// Counts are the index times three, so Shoes=0 and Shirts=3 up to Ties=33; the
			// expected rows below follow from this.
			File.WriteAllText(Path.Combine(host.Site, "App_Data", "Tags.xml"), "<Tags>" + string.Concat(Names.Select((n, i) =>
				"<Tag Id=\"" + Guid.NewGuid() + "\" Name=\"" + n + "\" TagItemsCount=\"" + i * 3 + "\" />")) + "</Tags>");
			return host.Start();
		}

		static string[] Rows(string page)
		{
			return Regex.Matches(page, "<td>([^<]+)</td><td>(\\d+)</td>").Cast<Match>().Select(m => m.Groups[1].Value + "=" + m.Groups[2].Value).ToArray();
		}

		static NameValueCollection Click(int row, string button, params string[] fields)
		{
			var form = new NameValueCollection();
			// Row 0 maps to ctl02, since ctl01 is the header row; "00" keeps the two-digit form,
			// as in ctl10.
			string prefix = Grid + "$ctl" + (row + 2).ToString("00") + "$";
			// An image button is posted as its click coordinates, name.x and name.y, rather than
			// as one value.
			form[prefix + button + ".x"] = "1";
			form[prefix + button + ".y"] = "1";
			// fields is read as name and value pairs, each name placed under the same row prefix.
			for (int i = 0; i < fields.Length; i += 2)
				form[prefix + fields[i]] = fields[i + 1];
			return form;
		}

		[Fact]
		public void ListsSearchesSortsAndPages()
		{
			using (WebHost host = HostWithTags())
			{
				string page = host.Get(Url);
				Assert.Equal(new[] { "Bags=18", "Belts=21", "Boots=15", "Coats=24", "Fresh=6", "Gloves=27", "Hats=9", "Scarves=30", "Shirts=3", "Shoes=0" }, Rows(page));
				// The first page shows ten rows sorted by name, so Page$2 holds only the remaining
				// two.
				Assert.Equal(new[] { "Socks=12", "Ties=33" }, Rows(host.PostBack(Url, page, new NameValueCollection(), Grid, "Page$2")));

				// "sh" returns Fresh as well as Shirts and Shoes, so the search matches anywhere
				// in the name and ignores case.
				string found = host.PostBack(Url, page, new NameValueCollection { { "PlugIn$searchBox", "sh" }, { "PlugIn$SearchButton", "Search" } });
				Assert.Equal(new[] { "Fresh=6", "Shirts=3", "Shoes=0" }, Rows(found));

				// Sorting by Name while already sorted by name puts Ties first, so a repeated sort
				// on a column reverses it.
				page = host.PostBack(Url, page, new NameValueCollection(), Grid, "Sort$Name");
				Assert.Equal("Ties=33", Rows(page)[0]);
				page = host.PostBack(Url, page, new NameValueCollection(), Grid, "Sort$TagItemsCount");
				Assert.Equal(new[] { "Shoes=0", "Shirts=3", "Fresh=6" }, Rows(page).Take(3).ToArray());
			}
		}

		[Fact]
		public void EditsUpdatesAndDeletesTags()
		{
			using (WebHost host = HostWithTags())
			{
				string store = Path.Combine(host.Site, "App_Data", "Tags.xml");
				string page = host.PostBack(Url, host.Get(Url), Click(0, "editImageButton"));
				Assert.Contains("value=\"Bags\"", page);

				// "belts" differs from Belts only in case yet is refused, and the store keeps Bags
				// at 18.
				string refused = host.PostBack(Url, page, Click(0, "updateImageButton", "tagNameTextBox", "belts", "hitCountTextBox", "5"));
				Assert.Contains("Another tag has this name.", refused);
				Assert.Contains("Name=\"Bags\" TagItemsCount=\"18\"", File.ReadAllText(store));

				Assert.Contains("Input string was not in a correct format.", host.PostBack(Url, page, Click(0, "updateImageButton", "tagNameTextBox", "Bag", "hitCountTextBox", "many")));

				// " Bag " is stored as "Bag", so the name is trimmed before saving.
				page = host.PostBack(Url, page, Click(0, "updateImageButton", "tagNameTextBox", " Bag ", "hitCountTextBox", "5"));
				Assert.Equal("Bag=5", Rows(page)[0]);
				Assert.Contains("Name=\"Bag\" TagItemsCount=\"5\"", File.ReadAllText(store));

				page = host.PostBack(Url, page, Click(1, "deleteImageButton"));
				Assert.DoesNotContain("Belts", page);
				Assert.DoesNotContain("Belts", File.ReadAllText(store));

				// Boots is deleted by someone else before it is edited here.
				File.WriteAllText(store, Regex.Replace(File.ReadAllText(store), "<Tag [^>]*Name=\"Boots\"[^>]*/>", ""));
				// The page still lists Boots as row 1, but the store no longer holds it, so the
				// edit reports it gone and drops it from the grid.
				page = host.PostBack(Url, page, Click(1, "editImageButton"));
				Assert.Contains("The tag no longer exists.", page);
				Assert.DoesNotContain("Boots", page);
			}
		}
	}
}
