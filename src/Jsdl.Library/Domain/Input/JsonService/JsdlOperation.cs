/*
 * One operation of a JSDL document, written under the lowercase JSON names below.
 * JsdlServiceFileGenerator fills Target, Transport, Envelope, Parameters and Returns, and Returns
 * stays null for void methods.
 */
using Jsdl.Domain.Type;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Jsdl.Domain.Input.JsonService
{
	public class JsdlOperation
	{
		[JsonProperty(PropertyName = "target")]
		public string Target { get; set; }

		[JsonProperty(PropertyName = "transport")]
		public JsdlOperationTransport Transport { get; set; }

		[JsonProperty(PropertyName = "envelope")]
		public JsdlOperationEnvelope Envelope { get; set; }

		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }

		[JsonProperty(PropertyName = "parameters")]
		public List<JsdlServiceParameter> Parameters { get; set; }

		/// <summary>
		/// A single body parameter; the tests show the client generator refuses it with get.
		/// </summary>
		[JsonProperty(PropertyName = "parameter")]
		public JsdlType Parameter { get; set; }

		[JsonProperty(PropertyName = "returns")]
		public JsdlType Returns { get; set; }
	}
}
