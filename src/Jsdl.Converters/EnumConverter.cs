/*
 * Writes enum values as their member-name strings via ToString and leaves all other values to
 * StringEnumConverter's normal handling.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Jsdl.Converters
{
	public class EnumConverter : StringEnumConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if(value.GetType().IsEnum)
				writer.WriteValue(value.ToString());
			else
				base.WriteJson(writer, value, serializer);
		}  
	}
}
