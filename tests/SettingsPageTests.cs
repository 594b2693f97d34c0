/*
 * Drives the commerce settings admin page through a running WebHost. Each test fetches the page,
 * posts its form back with chosen values and one named button, then checks the rendered text and
 * the files the page writes under the site folder. Fields builds a complete form, so only the
 * button key decides which handler runs.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Xunit;

namespace Tests
{
	public class SettingsPageTests
	{
		const string Url = "/Admin/SettingsPlugin/CommerceSettingsPlugIn.aspx";
		/// <summary>
		/// Naming-container prefix that the page puts before each control's form name; posted
		/// values reach a control only if their key carries this prefix.
		/// </summary>
		const string P = "ctl00$ctl00$MainContent$ShellMainContent$";

		/// <summary>
		/// The button's key gets the value "x" because a submit button counts as clicked just by
		/// being present in the form.
		/// </summary>
		static NameValueCollection Fields(string button, string link = "http://manager.local/default.aspx", string option = "None", string email = "", string pageTypes = "0")
		{
			return new NameValueCollection
			{
				{ P + "CommerceManagerUrl", link },
				{ P + "ProductListPageType", pageTypes },
				{ P + "ProductDetailPageType", pageTypes },
				{ P + "LicenseManagementOptions", option },
				{ P + "EmailAddress", email },
				{ P + "DownloadRadioList", "0" },
				{ P + "ActivationKey", "ABC-123" },
				{ P + button, "x" }
			};
		}

		[Fact]
		public void SaveReloadAndCancel()
		{
			using (WebHost host = new WebHost().Start())
			{
				Assert.Contains("The settings were saved.", host.PostBack(Url, host.Get(Url), Fields("saveChanges", pageTypes: "2")));

				// A fresh GET, not the post response, shows that the saved values are read back
				// from storage.
				string page = host.Get(Url);
				Assert.Contains("value=\"http://manager.local/default.aspx\"", page);
				Assert.Contains("<option selected=\"selected\" value=\"2\">Product list</option>", page);

				// Cancel posts a different link, yet the stored link must show again and the
				// posted one must vanish.
				page = host.PostBack(Url, page, Fields("cancelChanges", "http://other.local/default.aspx", pageTypes: "2"));
				Assert.Contains("value=\"http://manager.local/default.aspx\"", page);
				Assert.DoesNotContain("other.local", page);
			}
			// A site with no site id gets its placeholder site information again after the save.
			using (WebHost host = new WebHost())
			{
				// The file is edited before Start, so the host boots without the site id entry.
				string config = Path.Combine(host.Site, "web.config");
				File.WriteAllText(config, File.ReadAllText(config).Replace("<add key=\"episerver:SiteId\" value=\"CommerceSite\" />", ""));
				Assert.Contains("The settings were saved.", host.Start().PostBack(Url, host.Get(Url), Fields("saveChanges")));
			}
		}

		[Fact]
		public void EmailAlertNeedsAValidAddress()
		{
			using (WebHost host = new WebHost().Start())
			{
				string options = Path.Combine(host.Site, "App_Data", "SiteInformation.xml");
				// An empty address and a malformed one are both refused, and no options file may
				// appear after either.
				Assert.DoesNotContain("saved", host.PostBack(Url, host.Get(Url), Fields("saveChanges", option: "EmailAlert")));
				Assert.DoesNotContain("saved", host.PostBack(Url, host.Get(Url), Fields("saveChanges", option: "EmailAlert", email: "not-an-address")));
				Assert.False(File.Exists(options));

				string page = host.PostBack(Url, host.Get(Url), Fields("saveChanges", option: "EmailAlert", email: "ann@example.com"));
				Assert.Contains("The settings were saved.", page);
				Assert.Contains("value=\"ann@example.com\"", page);
				Assert.Contains("Action=\"EmailAlert\" MailAddressTo=\"ann@example.com\"", File.ReadAllText(options));
			}
		}

		[Fact]
		public void LicenceUploadAndActivationAreRefused()
		{
			using (WebHost host = new WebHost().Start())
			{
				Assert.Contains("The licence service refused the request.", host.PostBack(Url, host.Get(Url), Fields("ActivateLicense")));
				Assert.Contains("The uploaded licence file has no content.", host.PostBack(Url, host.Get(Url), Fields("UploadLicense")));

				// The upload is built by hand because PostBack sends only url-encoded bodies and a
				// file needs multipart/form-data. Hidden fields are copied from a fresh page so
				// the postback is accepted, and "b" is the part boundary.
				string page = host.Get(Url);
				var body = new StringBuilder();
				foreach (System.Text.RegularExpressions.Match hidden in System.Text.RegularExpressions.Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
					body.Append("--b\r\nContent-Disposition: form-data; name=\"" + hidden.Groups[1].Value + "\"\r\n\r\n" + System.Net.WebUtility.HtmlDecode(hidden.Groups[2].Value) + "\r\n");
				body.Append("--b\r\nContent-Disposition: form-data; name=\"" + P + "UploadLicense\"\r\n\r\nx\r\n");
				body.Append("--b\r\nContent-Disposition: form-data; name=\"" + P + "fileUploadLicenseFile\"; filename=\"l.config\"\r\nContent-Type: text/xml\r\n\r\n<License><MetaData><add key=\"LicenseNumber\" value=\"7\" /></MetaData></License>\r\n--b--\r\n");
				Assert.Contains("The uploaded licence file is not a valid licence.", host.Send(Url, Encoding.UTF8.GetBytes(body.ToString()), "multipart/form-data; boundary=b"));
				string licence = Path.Combine(host.Site, "EPiServerCommerceLicense.config");
				Assert.False(File.Exists(licence));

				// A licence file the page cannot read gives a load message on the next plain GET.
				File.WriteAllText(licence, "<License />");
				Assert.Contains("The licence file could not be loaded.", host.Get(Url));
			}
		}
	}
}
