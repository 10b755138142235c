/*
 * Runs ExampleHandler on fake ASP.NET requests from ServiceRequest.Send and checks status codes
 * and raw response text. The tests cover the jsdl description and the client code built from it,
 * calls with a JSON array of arguments, exceptions mapped to a status and a fault, and Basic
 * authentication with roles.
 */
using Example;
using Jsdl.Generators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using Xunit;

namespace Jsdl.Tests
{
	public class ServicesHandlerTests
	{
		private class VerboseHandler : ExampleHandler
		{
			/// <summary>
			/// Only changes faults so that they carry the stack trace.
			/// </summary>
			public override bool ShowStackTrackInFaults { get { return true; } }
		}

		[Fact]
		public void Jsdl_describes_the_service_for_the_client_generator()
		{
			string document;
			Assert.Equal(200, ServiceRequest.Send(new ExampleHandler(), "jsdl", null, out document));

			JObject service = JObject.Parse(document);
			JToken book = service["operations"]["Book"];
			Assert.Equal("ExampleService?operation=Book", (string)book["target"]);
			Assert.Equal("post", (string)book["transport"]);
			Assert.Equal("json", (string)book["envelope"]);
			// Parameters keep method order; only the DateTime carries format and required.
			Assert.Equal("[{\"name\":\"title\",\"type\":\"string\"},{\"format\":\"date-time\",\"required\":true,\"name\":\"start\",\"type\":\"string\"},{\"name\":\"minutes\",\"type\":\"integer\"},{\"name\":\"remind\",\"type\":\"boolean\"}]",
				book["parameters"].ToString(Formatting.None));
			Assert.Equal("{\"type\":\"Appointment\"}", book["returns"].ToString(Formatting.None));
			// Reset returns void, so returns is absent; Single shows Appointment is the only class
			// collected.
			Assert.Null(service["operations"]["Reset"]["returns"]);
			Assert.Equal("Appointment", (string)service["types"].Single()["name"]);

			string code = CodeGenerator.Create("TypeScript").GenerateServiceClientCodeFromJson(document);
			Assert.Contains("export interface Appointment", code);
			// DateTime maps to string and int to number in TypeScript.
			Assert.Contains("export var book = function(_title: string, _start: string, _minutes: number, _remind: boolean, completed?: (data: Appointment", code);
			Assert.Contains("var url = baseUrl + \"/ExampleService?operation=Book&\";", code);
		}

		[Fact]
		public void Post_calls_the_operation_with_its_arguments()
		{
			string response;
			Assert.Equal(200, ServiceRequest.Send(new ExampleHandler(), "Book", "[\"Review\", \"2026-12-10T10:00:00\", 30, true]", out response));
			// Arguments are positional; 30 minutes after a 10:00 start gives an end of 10:30, and
			// names come back camel-cased.
			Assert.Equal("{\"title\":\"Review\",\"start\":\"2026-12-10T10:00:00\",\"end\":\"2026-12-10T10:30:00\",\"remind\":true}", response);
		}

		/// <summary>
		/// An unknown operation or a JsdlException gives 500 with its code, and SecurityException
		/// gives 403. An exception inside the operation gives 500 with its type name, and too few
		/// arguments give 400. Reset accepts an empty body.
		/// </summary>
		[Theory]
		[InlineData("Nope", "[]", 500, "{\"code\":\"operation_not_found\",\"message\":\"The operation 'Nope' could not be found. \"")]
		[InlineData("Book", "[\"Review\", \"2026-12-10T10:00:00\", 0, true]", 500, "{\"code\":\"invalid_duration\",\"message\":\"An appointment lasts at least one minute.\"")]
		[InlineData("Reset", "", 403, "{\"code\":\"security\",\"message\":\"admin_only\"")]
		[InlineData("Sum", "[null]", 500, "{\"code\":\"ArgumentNullException\"")]
		[InlineData("Book", "[\"Review\", \"2026-12-10T10:00:00\"]", 400, "{\"code\":\"ArgumentOutOfRangeException\"")]
		public void Faults_answer_a_code(string operation, string body, int status, string fault)
		{
			string response;
			Assert.Equal(status, ServiceRequest.Send(new ExampleHandler(), operation, body, out response));
			Assert.StartsWith(fault, response);
			// Without ShowStackTrackInFaults the stackTrace field reads disabled.
			Assert.EndsWith("\"stackTrace\":\"disabled\"}", response);
		}

		/// <summary>
		/// An unknown service answers service_not_found even for jsdl; a missing operation is
		/// reported with an empty name.
		/// </summary>
		[Theory]
		[InlineData("Nope", "jsdl", "{\"code\":\"service_not_found\",\"message\":\"The service 'Nope' could not be found. \"")]
		[InlineData("ExampleService", null, "{\"code\":\"operation_not_found\",\"message\":\"The operation '' could not be found. \"")]
		public void A_request_without_its_service_or_operation_answers_a_fault(string service, string operation, string fault)
		{
			string response;
			Assert.Equal(500, ServiceRequest.Send(new ExampleHandler(), operation, "[]", out response, null, service));
			Assert.StartsWith(fault, response);
		}

		[Fact]
		public void Faults_show_the_stack_trace_when_asked()
		{
			string response;
			ServiceRequest.Send(new VerboseHandler(), "Sum", "[null]", out response);
			// The trace holds the ExampleService.Sum frame, so it is the one thrown inside the
			// operation.
			Assert.Contains("ExampleService.Sum", (string)JObject.Parse(response)["stackTrace"]);
		}

		/// <summary>
		/// The header's credentials set the principal that WhoAmI and Reset read. A user without
		/// the admin role gets 403 from Reset, wrong credentials get 401, and an unreadable header
		/// gets 401 naming FormatException. No header leaves the empty identity, so WhoAmI returns
		/// an empty string.
		/// </summary>
		[Theory]
		[InlineData("Basic YWxpY2U6c2VjcmV0", "WhoAmI", 200, "\"alice\"")] // alice:secret
		[InlineData("Basic YWxpY2U6c2VjcmV0", "Reset", 200, "null")]
		[InlineData("Basic Ym9iOnNlY3JldA==", "Reset", 403, "{\"code\":\"security\",\"message\":\"admin_only\",\"stackTrace\":\"disabled\"}")] // bob:secret
		[InlineData("Basic Ym9iOndyb25n", "WhoAmI", 401, "{\"code\":\"security\",\"message\":\"wrong_username_or_password\",\"stackTrace\":\"disabled\"}")] // bob:wrong
		[InlineData("Basic !!!", "WhoAmI", 401, "{\"code\":\"security\",\"message\":\"FormatException\",\"stackTrace\":\"disabled\"}")]
		[InlineData(null, "WhoAmI", 200, "\"\"")]
		public void Basic_authentication_signs_the_user_in(string authorization, string operation, int status, string expected)
		{
			string response;
			Assert.Equal(status, ServiceRequest.Send(new ExampleHandler(), operation, "[]", out response, authorization));
			Assert.Equal(expected, response);
		}
	}
}
