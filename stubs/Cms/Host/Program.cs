// The web host of the CMS stand-in: serves the laid-out site through ASP.NET's application host and an
// HttpListener on 127.0.0.1. Usage: CmsHost.exe <port> [site folder, default: the site/ laid out beside it]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace CmsHost
{
	public class Program : MarshalByRefObject
	{
		readonly ManualResetEvent _unloaded = new ManualResetEvent(false);

		static void Main(string[] args)
		{
			string site = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site"));
			// ASP.NET unloads the application's domain when the site changes; the application starts again as a web server's would.
			while (true)
			{
				var main = new Program();
				var host = (Program)ApplicationHost.CreateApplicationHost(typeof(Program), "/", site);
				host.Listen(int.Parse(args[0]), main);
				Console.WriteLine("Serving {0} on http://127.0.0.1:{1}/", site, args[0]);
				main._unloaded.WaitOne();
			}
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		/// <summary>Tells the main program that the web application's domain has unloaded.</summary>
		public void Unloaded()
		{
			_unloaded.Set();
		}

		/// <summary>Starts listening inside the web application's domain; tells <paramref name="main"/> when the domain unloads.</summary>
		public void Listen(int port, Program main)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			AppDomain.CurrentDomain.DomainUnload += (sender, e) => main.Unloaded();
			new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext context = listener.GetContext();
					ThreadPool.QueueUserWorkItem(_ => HttpRuntime.ProcessRequest(new WorkerRequest(context)));
				}
			}) { IsBackground = true }.Start();
		}
	}

	/// <summary>Passes one listener request to ASP.NET: verb, headers and body in, status, headers and body out.</summary>
	class WorkerRequest : SimpleWorkerRequest
	{
		readonly HttpListenerContext _context;
		readonly byte[] _body;

		public WorkerRequest(HttpListenerContext context)
			: base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
		{
			_context = context;
			var body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			_body = body.ToArray();
		}

		public override string GetHttpVerbName() { return _context.Request.HttpMethod; }
		public override string GetRawUrl() { return _context.Request.RawUrl; }
		public override string GetUriPath() { return _context.Request.Url.AbsolutePath; }
		public override string GetFilePath() { return GetUriPath(); }
		public override string GetPathInfo() { return ""; }
		public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, Uri.UnescapeDataString(GetUriPath()).TrimStart('/')); }
		public override string GetRemoteAddress() { return _context.Request.RemoteEndPoint.Address.ToString(); }
		public override byte[] GetPreloadedEntityBody() { return _body; }
		public override bool IsEntireEntityBodyIsPreloaded() { return true; }

		public override string GetKnownRequestHeader(int index)
		{
			return _context.Request.Headers[GetKnownRequestHeaderName(index)];
		}

		public override string GetUnknownRequestHeader(string name)
		{
			return _context.Request.Headers[name];
		}

		public override string[][] GetUnknownRequestHeaders()
		{
			return _context.Request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0)
				.Select(k => new[] { k, _context.Request.Headers[k] }).ToArray();
		}

		public override void SendStatus(int statusCode, string statusDescription)
		{
			_context.Response.StatusCode = statusCode;
		}

		public override void SendKnownResponseHeader(int index, string value)
		{
			SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			if (name == "Content-Length" || name == "Transfer-Encoding")
				return;
			if (name == "Set-Cookie" || name == "Location" || name == "Content-Type")
				_context.Response.AddHeader(name, value);
			else
				_context.Response.Headers[name] = value;
		}

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			_context.Response.OutputStream.Write(data, 0, length);
		}

		public override void SendResponseFromFile(string filename, long offset, long length)
		{
			byte[] data = File.ReadAllBytes(filename);
			_context.Response.OutputStream.Write(data, (int)offset, (int)(length < 0 ? data.Length - offset : length));
		}

		public override void EndOfRequest()
		{
			_context.Response.Close();
		}
	}
}
