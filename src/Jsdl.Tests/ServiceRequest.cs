using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Xunit;

// System.Web reads its configuration once a process, and WebClient reads the same configuration: tests run one at a time, so neither meets the other half done
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jsdl.Tests
{
	// a request to "/services/<service>?operation=<operation>" as the ASP.NET host hands it to a handler
	public class ServiceRequest : SimpleWorkerRequest
	{
		private readonly byte[] _body;
		private readonly string _authorization;

		private ServiceRequest(string service, string operation, string body, string authorization, TextWriter output)
			: base("/", Directory.GetCurrentDirectory(), "services/" + service, operation == null ? "" : "operation=" + operation, output)
		{
			_body = body == null ? null : Encoding.UTF8.GetBytes(body);
			_authorization = authorization;
		}

		/// <summary>
		/// A body makes the request POST; null means a GET without a body.
		/// </summary>
		public override string GetHttpVerbName() { return _body == null ? "GET" : "POST"; }
		public override byte[] GetPreloadedEntityBody() { return _body; }

		public override string GetKnownRequestHeader(int index)
		{
			// Without Content-Length the handler would not see the preloaded body's size.
			if (index == HeaderContentLength && _body != null)
				return _body.Length.ToString();
			// The Authorization header carries the Basic credentials under test.
			return index == HeaderAuthorization ? _authorization : base.GetKnownRequestHeader(index);
		}

		public static int Send(IHttpHandler handler, string operation, string body, out string response, string authorization = null, string service = "ExampleService")
		{
			StringWriter output = new StringWriter();
			HttpContext context = new HttpContext(new ServiceRequest(service, operation, body, authorization, output));
			// Set before the handler runs, since the request is otherwise not current on this
			// thread.
			HttpContext.Current = context;
			Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(""), null); // no user yet, as the host starts each request

			handler.ProcessRequest(context);

			context.Response.Flush();
			response = output.ToString();
			// Read after Flush, once the handler has set the status.
			return context.Response.StatusCode;
		}
	}
}
