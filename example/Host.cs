/*
 * Main creates the ASP.NET application domain for the folder through Create, then serves
 * HttpListener requests one at a time on the calling thread. Serve copies each request body into
 * memory and calls Process through the Host proxy, which runs in the application's domain. Process
 * runs a Request worker through HttpRuntime.ProcessRequest and waits on its Done event. The filled
 * Response is serializable, so it comes back by value, and Serve copies its status, headers and
 * body onto the listener's response.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Evnono.Example
{
	/// <summary>
	/// Hosts an ASP.NET application folder in process and serves it on 127.0.0.1:&lt;port&gt;, handing each GET
	/// and POST to HttpRuntime.ProcessRequest. Usage: Evnono.Example.exe &lt;port&gt; [folder].
	/// </summary>
	public class Host : MarshalByRefObject
	{
		public static void Main(string[] args)
		{
			int port = int.Parse(args[0]);
			// With no folder argument, the parent of the executable's folder is served, which fits
			// Create when the executable sits in that folder's bin.
			string folder = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
			Host host = Create(folder);
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Console.WriteLine("Serving " + folder + " at http://127.0.0.1:" + port + "/Default.aspx");
			while (true)
			{
				// GetContext blocks until a request arrives, and Serve finishes before the next
				// call, so one slow page holds up every later request.
				HttpListenerContext context = listener.GetContext();
				try
				{
					Serve(host, context);
				}
				catch (Exception e)
				{
					// A failed request is only logged and the loop goes on; the response below is
					// still closed with whatever status and output were set before the failure.
					Console.Error.WriteLine(e);
				}
				context.Response.Close();
			}
		}

		/// <summary>Creates the application host for a folder whose bin/ holds this assembly.</summary>
		public static Host Create(string folder)
		{
			return (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", folder);
		}

		private static void Serve(Host host, HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			var body = new MemoryStream();
			request.InputStream.CopyTo(body);
			// Url.Query keeps its leading '?', which the worker's query string must not have; an
			// empty query stays empty.
			Response response = host.Process(request.HttpMethod, request.Url.AbsolutePath, request.Url.Query.TrimStart('?'), body.ToArray(), request.ContentType);
			context.Response.StatusCode = response.Status;
			// Restricted response headers, such as Content-Length, are left for HttpListener to
			// set itself.
			foreach (string[] header in response.Headers)
				if (!WebHeaderCollection.IsRestricted(header[0], true))
					context.Response.AddHeader(header[0], header[1]);
			context.Response.ContentType = response.ContentType;
			context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
		}

		/// <summary>Runs one request through ASP.NET, in the application's domain.</summary>
		public Response Process(string verb, string path, string query, byte[] body, string contentType)
		{
			var request = new Request(verb, path.TrimStart('/'), query, body, contentType);
			HttpRuntime.ProcessRequest(request);
			// ProcessRequest can return before the page finishes, so this waits for EndOfRequest
			// to fill the Response and set Done.
			request.Done.WaitOne();
			return request.Response;
		}

		/// <summary>
		/// A null lifetime service keeps this object's remoting lease from expiring, so the proxy
		/// that Main holds stays usable however long the listener idles.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	[Serializable]
	public class Response
	{
		public int Status = 200;
		public string ContentType;
		public System.Collections.Generic.List<string[]> Headers = new System.Collections.Generic.List<string[]>();
		public byte[] Body;

		public string Text
		{
			get { return System.Text.Encoding.UTF8.GetString(Body); }
		}

		public string Header(string name)
		{
			// Gives the first header whose name matches regardless of case, or null. Content-Type
			// sent as a known header is not found here, since SendKnownResponseHeader stores it in
			// ContentType.
			string[] header = Headers.Find(h => string.Equals(h[0], name, StringComparison.OrdinalIgnoreCase));
			return header == null ? null : header[1];
		}
	}

	/// <summary>A worker request that takes a verb and a body and keeps the whole response, bytes and headers.</summary>
	internal class Request : SimpleWorkerRequest
	{
		private readonly string _verb;
		private readonly byte[] _body;
		private readonly string _contentType;
		private readonly MemoryStream _output = new MemoryStream();
		private bool _closed;
		public readonly ManualResetEvent Done = new ManualResetEvent(false);
		public readonly Response Response = new Response();

		public Request(string verb, string page, string query, byte[] body, string contentType)
			: base(page, query, TextWriter.Null)
		{
			_verb = verb;
			_body = body ?? new byte[0];
			_contentType = contentType;
		}

		public override string GetHttpVerbName() { return _verb; }

		public override byte[] GetPreloadedEntityBody() { return _body; }

		public override bool IsEntireEntityBodyIsPreloaded() { return true; }

		public override string GetKnownRequestHeader(int index)
		{
			if (index == HeaderContentLength) return _body.Length.ToString();
			if (index == HeaderContentType) return _contentType;
			return base.GetKnownRequestHeader(index);
		}

		public override void SendStatus(int statusCode, string statusDescription) { Response.Status = statusCode; }

		public override void SendKnownResponseHeader(int index, string value)
		{
			if (index == HeaderContentType)
				Response.ContentType = value;
			else
				Response.Headers.Add(new[] { GetKnownResponseHeaderName(index), value });
		}

		public override void SendUnknownResponseHeader(string name, string value)
		{
			Response.Headers.Add(new[] { name, value });
		}

		/// <summary>After Response.Close() nothing more reaches the client, as under IIS.</summary>
		public override void CloseConnection() { _closed = true; }

		public override void SendResponseFromMemory(byte[] data, int length)
		{
			if (!_closed)
				_output.Write(data, 0, length);
		}

		public override void EndOfRequest()
		{
			// Body is set before Done, so the thread waiting in Process never reads it as null.
			Response.Body = _output.ToArray();
			Done.Set();
		}
	}
}
