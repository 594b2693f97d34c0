/*
 * Each WebHost owns a new store folder holding a copy of the site. The constructor copies the
 * files and picks a port, Start launches CmsHost.exe under mono and waits for its first output
 * line, and Get, PostBack and Send share one cookie container so session cookies carry across
 * requests. Site files can be edited between construction and Start, and Dispose kills the process
 * and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
	/// <summary>
	/// Starts the CMS host on a free loopback port over a copy of the laid-out site, with a store folder
	/// as its working folder, and reads and posts its pages as a browser would.
	/// </summary>
	sealed class WebHost : IDisposable
	{
		public readonly string Site;
		public readonly string Store = Tools.NewFolder();
		readonly string _baseUrl;
		Process _process;
		readonly CookieContainer _cookies = new CookieContainer();

		public WebHost()
		{
			Site = Path.Combine(Store, "site");
			Copy(Path.Combine(Tools.BinOf("stubs/Cms/Host"), "site"), Site);
			// Port 0 lets the system pick a free port, and the listener is stopped at once so the
			// host can bind it.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			_baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		public WebHost Start()
		{
			var info = new ProcessStartInfo("mono", "\"" + Path.Combine(Tools.BinOf("stubs/Cms/Host"), "CmsHost.exe") + "\" " + _baseUrl.Substring(_baseUrl.LastIndexOf(':') + 1) + " \"" + Site + "\"")
			{
				WorkingDirectory = Store,
				UseShellExecute = false,
				RedirectStandardOutput = true
			};
			// MONO_IOMAP=all makes mono match file paths regardless of case and slash direction.
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			_process = Process.Start(info);
			// Start blocks until the host prints its first line.
			_process.StandardOutput.ReadLine();
			return this;
		}

		public string Get(string path)
		{
			return Send(path, null);
		}

		/// <summary>Posts the page's form back with its hidden fields, the given fields and the event target.</summary>
		public string PostBack(string path, string page, NameValueCollection fields, string eventTarget = "", string eventArgument = "")
		{
			var form = new NameValueCollection();
			// Only hidden inputs with attributes in the order type, name, id, value are copied.
			// Their values are HTML-decoded because the page escapes them.
			foreach (Match hidden in Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				form[hidden.Groups[1].Value] = WebUtility.HtmlDecode(hidden.Groups[2].Value);
			form["__EVENTTARGET"] = eventTarget;
			form["__EVENTARGUMENT"] = eventArgument;
			// Add appends rather than replaces, so a key present in both the page and fields
			// yields one comma-joined value when read back.
			form.Add(fields);
			var body = new StringBuilder();
			foreach (string key in form.AllKeys)
				body.Append(body.Length > 0 ? "&" : "").Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(form[key] ?? ""));
			return Send(path, Encoding.UTF8.GetBytes(body.ToString()), "application/x-www-form-urlencoded");
		}

		public string Send(string path, byte[] body, string contentType = null)
		{
			// A failure with no response is retried every 200 ms up to 50 times, about ten seconds
			// in all, after which the exception propagates. An error status that has a body
			// returns that body, so tests can check error pages.
			for (int attempt = 0; ; attempt++)
			{
				var request = (HttpWebRequest)WebRequest.Create(_baseUrl + path);
				request.CookieContainer = _cookies;
				request.Timeout = 120000;
				if (body != null)
				{
					request.Method = "POST";
					request.ContentType = contentType;
					using (Stream stream = request.GetRequestStream())
						stream.Write(body, 0, body.Length);
				}
				try
				{
					using (var response = (HttpWebResponse)request.GetResponse())
					using (var reader = new StreamReader(response.GetResponseStream()))
						return reader.ReadToEnd();
				}
				catch (WebException e) when (e.Response == null && attempt < 50)
				{
					Thread.Sleep(200);
				}
				catch (WebException e) when (e.Response != null)
				{
					using (var reader = new StreamReader(e.Response.GetResponseStream()))
						return reader.ReadToEnd();
				}
			}
		}

		public void Dispose()
		{
			if (_process != null && !_process.HasExited)
			{
				_process.Kill();
				_process.WaitForExit();
			}
			// Site lies inside Store, so this removes it too.
			Directory.Delete(Store, true);
		}
	}
}
