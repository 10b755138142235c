/*
 * Principal for a signed-in user: the identity holds only the name, and each role check asks the
 * handler's IsUserInRole.
 */
using System.Security.Principal;

namespace Jsdl.Service
{
	public class JsdlPrincipal : IPrincipal
	{
		private readonly AuthenticatedJsdlServicesHandlerBase _handler;

		public JsdlPrincipal(AuthenticatedJsdlServicesHandlerBase handler, string username)
		{
			_handler = handler;
			Identity = new GenericIdentity(username);
		}

		public IIdentity Identity { get; private set; }

		public bool IsInRole(string role)
		{
			return _handler.IsUserInRole(Identity.Name, role);
		}
	}
}
