/*
 * Property schema that adds a string format and a nullable required flag; Required reads an absent
 * "required" value as false.
 */
using Jsdl.Domain.Type;
using Newtonsoft.Json;

namespace Jsdl.Domain.Intermediate
{
	public class JsdlProperty : JsdlType
	{
		[JsonProperty(PropertyName = "format")]
		public string Format { get; set; }

		[JsonIgnore]
		public virtual bool Required
		{
			get
			{
				return RequiredRaw == null ? false : (bool)RequiredRaw;
			}
		}

		[JsonProperty(PropertyName = "required")]
		public bool? RequiredRaw { get; set; }
	}
}
