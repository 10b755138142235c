/*
 * Checks how JsdlTypeGenerator describes a .NET class and how EnumConverter writes enum values.
 * Sample gathers Json.NET attributes, a self reference, collections, nullable values, a byte array
 * and a date.
 */
using Jsdl.Converters;
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Type;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Jsdl.Tests
{
	public class JsdlTypeGeneratorTests
	{
		public class Sample
		{
			[JsonIgnore]
			public int Hidden { get; set; }
			[JsonProperty("renamed")]
			public string Name { get; set; }
			public List<Sample> Children { get; set; }
			public long[] Counts { get; set; }
			public decimal Price { get; set; }
			public double? Ratio { get; set; }
			public byte[] Data { get; set; }
			public DateTime? When { get; set; }
		}

		[Fact]
		public void Describes_a_class_with_its_properties()
		{
			JsdlTypeGenerator generator = new JsdlTypeGenerator();

			// Generating returns only a reference by name; the definition goes to Types once, even
			// though Children refers back to Sample.
			Assert.Equal("Sample", generator.GenerateType<JsdlType>(typeof(Sample)).TypeRaw);
			// JsonIgnore drops Hidden and the JsonProperty name replaces Name. Arrays and lists
			// both become array, byte[] becomes string, and only value types carry required.
			Assert.Equal("{\"name\":\"Sample\",\"type\":\"object\",\"properties\":{" +
				"\"renamed\":{\"type\":\"string\"}," +
				"\"Children\":{\"type\":\"array\",\"items\":{\"type\":\"Sample\"}}," +
				"\"Counts\":{\"type\":\"array\",\"items\":{\"type\":\"integer\"}}," +
				"\"Price\":{\"required\":true,\"type\":\"number\"}," +
				"\"Ratio\":{\"required\":false,\"type\":\"number\"}," +
				"\"Data\":{\"type\":\"string\"}," +
				"\"When\":{\"format\":\"date-time\",\"required\":false,\"type\":\"string\"}}}",
				JsonConvert.SerializeObject(generator.Types.Single(), new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }));
		}

		[Fact]
		public void EnumConverter_writes_the_name()
		{
			Assert.Equal("\"get\"", JsonConvert.SerializeObject(JsdlOperationTransport.get, new EnumConverter()));
		}
	}
}
