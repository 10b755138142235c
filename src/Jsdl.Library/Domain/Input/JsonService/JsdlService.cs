/*
 * Root of a JSDL document: shared type definitions, and operations keyed by their name.
 */
using Jsdl.Domain.Type;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Jsdl.Domain.Input.JsonService
{
	public class JsdlService
	{
		[JsonProperty(PropertyName = "types")]
		public List<JsdlType> Types { get; set; }

		[JsonProperty(PropertyName = "operations")]
		public Dictionary<string, JsdlOperation> Operations { get; set; }
	}
}
