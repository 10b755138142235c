/*
 * Adds HTTP Basic authentication ahead of the service dispatch. An "Authorization: Basic" header
 * is decoded from Base64 as UTF-8 user:password and checked with the subclass's CheckUser. On
 * success a JsdlPrincipal is set on both HttpContext.Current and the current thread. Requests
 * without the header, or whose decoded value lacks ':', continue unauthenticated.
 */
using System;
using System.Security;
using System.Web;
using System.Text;
using Newtonsoft.Json;
using Jsdl.Exceptions;
using System.Threading;
using System.Security.Principal;

namespace Jsdl.Service
{
	public abstract class AuthenticatedJsdlServicesHandlerBase : JsdlServicesHandlerBase
	{
		public abstract bool CheckUser(string username, string password);
		public abstract bool IsUserInRole(string username, string role);

		public override void ProcessRequest(HttpContext context)
		{
			try
			{
				string authorizationHeader = context.Request.Headers["Authorization"];

				if (authorizationHeader != null && authorizationHeader.StartsWith("Basic "))
				{
					authorizationHeader = authorizationHeader.Substring(6);
					authorizationHeader = Encoding.UTF8.GetString(Convert.FromBase64String(authorizationHeader));

					// Splitting at the first ':' lets the password itself contain colons.
					int separator = authorizationHeader.IndexOf(':');

					if (separator != -1)
					{
						string username = authorizationHeader.Substring(0, separator);
						string password = authorizationHeader.Substring(separator + 1);

						if (CheckUser(username, password))
						{
							JsdlPrincipal user = new JsdlPrincipal(this, username);
							HttpContext.Current.User = user;
							Thread.CurrentPrincipal = user;
						}
						else 
							throw new SecurityException("wrong_username_or_password");
					}
				}
			}
			catch (SecurityException ex)
			{ 
				WriteException(context, 401, "security", ex.Message, "");
				return;
			}
			catch (System.Exception ex)
			{
				if (System.Diagnostics.Debugger.IsAttached)
					System.Diagnostics.Debugger.Break();

				WriteException(context, 401, "security", ex.GetType().Name, "");
				return; 
			}

			base.ProcessRequest(context);
		}
	}
} 
