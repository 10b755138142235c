using Jsdl.Service;
using System;

namespace Example
{
	// registered in web.config for "services/*": /services/ExampleService?operation=jsdl
	public class ExampleHandler : AuthenticatedJsdlServicesHandlerBase
	{
		public override Type GetServiceType(string serviceName)
		{
			// Exact, case-sensitive match on the type name. Any other name gives null, which the
			// base answers as service_not_found.
			return serviceName == typeof(ExampleService).Name ? typeof(ExampleService) : null;
		}

		// the example users: alice, in the role "admin", and bob, both with the password "secret"
		public override bool CheckUser(string username, string password)
		{
			return (username == "alice" || username == "bob") && password == "secret";
		}

		public override bool IsUserInRole(string username, string role)
		{
			// This is the only role any user holds. Every other user and role is refused.
			return username == "alice" && role == "admin";
		}
	}
}
