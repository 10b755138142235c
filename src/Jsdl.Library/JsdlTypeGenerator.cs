/*
 * Builds JSDL type schemas from .NET types by reflection. Strings, value types, DateTime and
 * byte[] become primitive schemas, collections and arrays become "array" schemas over their
 * element type, and other classes become a reference by name. The first time a class name is seen,
 * its full object schema is added to the shared Types list. Types therefore accumulates every
 * object type reached across calls on one instance, and the name check also ends recursion on
 * classes that refer to themselves.
 */
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Intermediate;
using Jsdl.Domain.Type;
using Jsdl.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.ServiceModel;

namespace Jsdl
{
	public class JsdlTypeGenerator
	{
		public JsdlTypeGenerator()
		{
			Types = new List<JsdlType>(); 
		}

		public List<JsdlType> Types { get; set; }

		public T GenerateType<T>(Type type) where T : JsdlType, new()
		{
			return (T)CreateType<T>(type);
		}

		/// <summary>
		/// T sets the schema class at the top level; items are built as JsdlType and properties as
		/// JsdlProperty so they can carry format and required. Nullable&lt;X&gt; is unwrapped to X:
		/// for a JsdlProperty, int becomes "integer" with required true and int? becomes "integer"
		/// with required false.
		/// </summary>
		object CreateType<T>(Type type) where T : JsdlType, new()
		{
			bool nullable = type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(Nullable<>));

			// byte[] is described as a string, matching Json.NET's Base64 form, and is checked
			// before the general array case.
			if (type == typeof(byte[]))
			{
				T typeResult = new T();
				typeResult.TypeRaw = ConvertName("string");
				return typeResult;
			}

			// DateTime and DateTime? become string with format date-time. A JsdlProperty is
			// returned even when T is JsdlType, and the caller's cast still holds because
			// JsdlProperty derives from JsdlType.
			if ((type == typeof(DateTime?)) || (type == typeof(DateTime)))
			{
				var property = new T() as JsdlProperty ?? new JsdlProperty();
				property.TypeRaw = ConvertName("string");
				property.Format = "date-time";
				property.RequiredRaw = !nullable;
				return property;
			}

			if (nullable)
				type = type.GenericTypeArguments[0];

			string name = type.Name;

			// Other value types keep their CLR name with a lowercased first letter: bool becomes
			// "boolean", Guid "guid" and short "int16". Strings are never marked required.
			if (type.IsValueType || (type == typeof(string)))
			{ 
				if ((type == typeof(Int32)) || (type == typeof(Int64)))
					name = "integer";

				if ((type == typeof(Decimal)) || (type == typeof(double)) || (type == typeof(Single)))
					name = "number"; 

				T property = new T();
				property.TypeRaw = ConvertName(name);

				if ((type != typeof(string)) && (typeof(T) == typeof(JsdlProperty)))
					((JsdlProperty)(object)property).RequiredRaw = !nullable;
				
				return property;
			}
			else
			{
				// Only the first visit of a class name builds its full schema; names are CLR short
				// names, and generic types keep names such as List`1.
				if (Types.All(t => (t.Name != name)))
				{
					if (type.IsGenericType)
					{
						if ((type.GetGenericTypeDefinition() == typeof(IEnumerable<>)) ||
							(type.GetGenericTypeDefinition() == typeof(List<>)) ||
							(type.GetGenericTypeDefinition() == typeof(ICollection<>)))
						{
							T typeArray = new T();
							typeArray.TypeRaw = "array";
							typeArray.Items = (JsdlType)CreateType<JsdlType>(type.GetGenericArguments()[0]);
							return typeArray;
						}
					}

					// T[] becomes an array over its element type. Other generic types fall through
					// to an object schema of their public properties, named by their CLR name such
					// as Dictionary`2.
					if (type.BaseType == typeof(Array))
					{
						T typeArray = new T();
						typeArray.TypeRaw = "array";
						typeArray.Items = (JsdlType)CreateType<JsdlType>(type.GetElementType());
						return typeArray;
					}

					// The schema is registered before its properties are walked, so a property
					// that refers back to this type finds the name and gets only a reference.
					JsdlType jsdlType = new JsdlType();
					jsdlType.Name = name;
					Types.Add(jsdlType);

					jsdlType.TypeRaw = "object";
					jsdlType.Properties = new Dictionary<string, JsdlProperty>();

					foreach (PropertyInfo pi in type.GetProperties())
					{
						// [JsonIgnore] properties are skipped and a non-empty [JsonProperty] name
						// replaces the CLR name, so keys match Json.NET's serialized names;
						// Dictionary.Add throws ArgumentException if two properties end up with
						// the same key.
						var attributeJsonIgnore = pi.GetCustomAttribute<JsonIgnoreAttribute>();

						if (attributeJsonIgnore == null)
						{
							string propertyName = pi.Name;

							var attributeJsonProperty = pi.GetCustomAttribute<JsonPropertyAttribute>();

							if ((attributeJsonProperty != null) && (!string.IsNullOrEmpty(attributeJsonProperty.PropertyName)))
								propertyName = attributeJsonProperty.PropertyName;

							jsdlType.Properties.Add(propertyName, (JsdlProperty)CreateType<JsdlProperty>(pi.PropertyType));
						}
					}
				}
				
				// First and later visits both return only a reference whose type is the class
				// name, e.g. "Person".
				T typeReference = new T();
				typeReference.TypeRaw = name; 
				return typeReference; 
			} 
		}

		/// <summary>
		/// Changes only the first character; name must be non-empty.
		/// </summary>
		public string ConvertName(string name, bool upper = false)
		{
			if (upper)
				return name.Substring(0, 1).ToUpper() + name.Substring(1);

			return name.Substring(0, 1).ToLower() + name.Substring(1);
		}
	}
}
