/*
 * Serves JSON service operations over HTTP: the last path segment names the service and the
 * "operation" query value names a public method on it. The special operation "jsdl" returns the
 * service description instead of invoking a method. Otherwise each request gets a new service
 * instance, the body is read as a JSON array of positional arguments, and the method is invoked by
 * reflection. Its result is written as camel-cased JSON. Failures are written as a JSON object
 * with code, message and stackTrace and a matching HTTP status.
 */
using Jsdl.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;
using System.Text;
using System.Web; 

namespace Jsdl.Service
{
	public abstract class JsdlServicesHandlerBase : IHttpHandler
	{
		public abstract Type GetServiceType(string serviceName);
		public virtual bool ShowStackTrackInFaults { get { return false; } }
		/// <summary>
		/// The handler holds no fields, so one instance may serve many requests.
		/// </summary>
		public bool IsReusable { get { return true; } }

		public virtual void ProcessRequest(HttpContext context)
		{
			// For path "/api/UserService" the service name is "UserService"; a missing operation
			// query value becomes an empty string.
			string serviceName = context.Request.Path.Substring(context.Request.Path.LastIndexOf("/") + 1);
			string operationName = context.Request.QueryString.Get("operation") ?? "";
			context.Response.ContentType = "application/json";

			Type serviceType = GetServiceType(serviceName);

			if (serviceType == null)
			{
				WriteException(context, 500, "service_not_found", "The service '" + serviceName + "' could not be found. ", "");
				return;
			}
				
			// The comparison ignores case, so "JSDL" also returns the description.
			if (operationName.ToLower() == "jsdl")
			{
				JsdlServiceFileGenerator jsdlGenerator = new JsdlServiceFileGenerator(serviceType);
				context.Response.Write(jsdlGenerator.Generate());
				return;
			}

			Object serviceInstance = Activator.CreateInstance(serviceType);
			// GetMethod matches the exact, case-sensitive method name and throws
			// AmbiguousMatchException when the method is overloaded.
			MethodInfo operation = serviceType.GetMethod(operationName);

			if (operation == null)
			{
				WriteException(context, 500, "operation_not_found", "The operation '" + operationName + "' could not be found. ", "");
				return;
			}

			// Only methods marked with OperationContractAttribute are invoked; any other method
			// leaves an empty response with status 200.
			if (operation.GetCustomAttributes(true).Any(a => a.GetType() == typeof(OperationContractAttribute)))
			{
				string body = context.Request.ContentEncoding.GetString(context.Request.BinaryRead(context.Request.TotalBytes));
				int parameterIndex = 0;

				List<Object> parameters = new List<Object>();

				try
				{
					// Arguments are taken by position, matching the array the generated TypeScript
					// client builds from its call arguments: body ["abc", 5] fills (string name,
					// int count). DateTime, string and bool are parsed from the token text, and
					// other types are deserialized by Json.NET into the parameter type.
					JArray jArray = JArray.Parse(body); 
					foreach (ParameterInfo parameter in operation.GetParameters())
					{
						if (parameter.ParameterType == typeof(DateTime))
						{
							parameters.Add(DateTime.Parse(jArray[parameterIndex++].ToString()));
							continue;
						}

						if (parameter.ParameterType == typeof(string))
						{
							parameters.Add(jArray[parameterIndex++].ToString());
							continue;
						}

						if (parameter.ParameterType == typeof(bool))
						{
							parameters.Add(bool.Parse(jArray[parameterIndex++].ToString()));
							continue;
						}

						parameters.Add(JsonConvert.DeserializeObject(jArray[parameterIndex++].ToString(), parameter.ParameterType));
					}
				}
				catch (Exception ex)
				{
					if (operation.GetParameters().Length > 0)
					{
						WriteException(context, 400, ex.GetType().Name, ex.Message, ex.StackTrace);
						return;
					}
				}

				try
				{
					object result = operation.Invoke(serviceInstance, parameters.ToArray());
					// Reference loops are skipped rather than raising an error, and property names
					// are camel-cased, e.g. UserName becomes userName.
					JsonSerializerSettings serializeSettings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ContractResolver = new CamelCasePropertyNamesContractResolver() };
					context.Response.Write(JsonConvert.SerializeObject(result, serializeSettings));
				}
				catch (TargetInvocationException ex)
				{
					if (ex.InnerException is JsdlException)
						WriteException(context, 500, (JsdlException)ex.InnerException);
					else
						WriteException(context, (ex.InnerException is SecurityException) ? 403 : 500, (ex.InnerException is SecurityException) ? "security" : ex.InnerException.GetType().Name, ex.InnerException.Message, ex.InnerException.StackTrace);
				}
			}
		}

		protected void WriteException(HttpContext context, int httpStatusCode, JsdlException exception)
		{
			WriteException(context, httpStatusCode, exception.Code, exception.Message, exception.StackTrace);
		}

		/// <summary>
		/// The stack trace is replaced by "disabled" unless a subclass overrides
		/// ShowStackTrackInFaults to return true.
		/// </summary>
		protected void WriteException(HttpContext context, int httpStatusCode, string code, string message, string stackTrace)
		{ 
			context.Response.StatusCode = httpStatusCode;
			context.Response.Write(JsonConvert.SerializeObject(new { code = code, message = message, stackTrace = ShowStackTrackInFaults ? stackTrace : "disabled" })); 
		}
	}
}
