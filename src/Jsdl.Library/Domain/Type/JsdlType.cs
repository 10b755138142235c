/*
 * JSON-mapped type schema with an optional name, description, property map and array item type.
 * Type reports an absent "type" as "object", while TypeRaw keeps exactly what was read or written.
 */
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Intermediate;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Jsdl.Domain.Type
{
	public class JsdlType
	{
		[JsonProperty(PropertyName = "name")]
		public string Name { get; set; }

		[JsonIgnore]
		public string Type { get { return TypeRaw ?? "object"; } }

		[JsonProperty(PropertyName = "type")]
		public string TypeRaw { get; set; }

		[JsonProperty(PropertyName = "description")]
		public string Description { get; set; }

		[JsonProperty(PropertyName = "properties")]
		public Dictionary<string, JsdlProperty> Properties { get; set; }

		[JsonProperty(PropertyName = "items")]
		public JsdlType Items { get; set; }
	}
}
