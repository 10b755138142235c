/*
 * Tests the TypeScript client generator on the Service.jsdl file read from the working directory.
 * Generate creates the generator by output name, optionally sets one property by reflection, and
 * returns client code for the PeopleClient name. The tests check substrings of that code, so the
 * text around them may change.
 */
using Jsdl.Generators;
using System;
using System.IO;
using Xunit;

namespace Jsdl.Tests
{
	public class TemplateCodeGenerator : TypeScriptCodeGenerator
	{
	}

	public class CodeGeneratorTests
	{
		/// <summary>
		/// Read once for the class; a test that needs a variant edits this text with Replace.
		/// </summary>
		private static readonly string Document = File.ReadAllText("Service.jsdl");

		private static string Generate(string option = null, object value = null)
		{
			CodeGenerator generator = CodeGenerator.Create("TypeScript");
			// option must name a public settable property; an unknown name makes GetProperty
			// return null and the call throw.
			if (option != null)
				generator.GetType().GetProperty(option).SetValue(generator, value);
			return generator.GenerateServiceClientCodeFromJson(Document, "PeopleClient");
		}

		[Fact]
		public void Create_finds_the_generator_of_an_output_type()
		{
			Assert.IsType<TypeScriptCodeGenerator>(CodeGenerator.Create("TypeScript"));
			// Assert.Throws wants exactly Exception, so a subclass thrown here fails the test.
			Assert.Contains("could not be found", Assert.Throws<Exception>(() => CodeGenerator.Create("Cobol")).Message);
		}

		[Fact]
		public void Generates_types_and_a_function_per_operation()
		{
			string code = Generate();

			Assert.Contains("/// <reference path=\"libs/jquery.d.ts\" />", code);
			Assert.Contains("export interface Person", code);
			Assert.Contains("/** The full name */", code);
			Assert.Contains("tags: string[];", code);
			Assert.Contains("scores: { [index: string]: number; };", code);
			Assert.Contains("export var baseUrl = \".\";", code);
			Assert.Contains("/** Saves a person */", code);
			// Parameters get a leading underscore, and the optional completed callback receives
			// data typed by the operation's returns.
			Assert.Contains("export var save = function(_person: Person, _force: boolean, completed?: (data: number, exception: JsdlException", code);
			Assert.Contains("var url = baseUrl + \"/people/save?\";", code);
			Assert.Contains("var data = JSON.stringify(Array.prototype.slice.call(arguments", code);
			Assert.Contains("type: \"post\"", code);
			// A query-envelope parameter is appended to the URL with a trailing &.
			Assert.Contains("url += \"name=\" + encodeURIComponent(_name.toString()) + \"&\";", code);
			Assert.Contains("d = <Person[]>jQuery.parseJSON(data);", code);
			Assert.Contains("var url = baseUrl + \"/people?all=1&\";", code);
			Assert.Contains("var data = url;", code);
			Assert.Contains("type: \"get\"", code);
			Assert.Contains("export interface CreateRequest", code);
			// A single 'parameter' becomes an interface and is posted whole, not as an array.
			Assert.Contains("export var create = function(_parameter: CreateRequest, completed?: (data: Person", code);
			Assert.Contains("var data = JSON.stringify(_parameter);", code);
		}

		[Fact]
		public void A_parameter_needs_post()
		{
			CodeGenerator generator = CodeGenerator.Create("TypeScript");
			// Adds a get transport to the create operation, which has a single parameter.
			string document = Document.Replace("\"people/create\",", "\"people/create\", \"transport\": \"get\",");

			Assert.Contains("'parameter' only available with POST", Assert.Throws<Exception>(() => generator.GenerateServiceClientCodeFromJson(document)).Message);
		}

		/// <summary>
		/// Each row sets one option and expects a fragment of its effect, such as class methods
		/// using this.baseUrl, or classes with fromJson instead of interfaces.
		/// </summary>
		[Theory]
		[InlineData("GenerateServiceClass", true, "export class PeopleClient")]
		[InlineData("GenerateServiceClass", true, "\tsave(_person: Person, _force: boolean, completed?")]
		[InlineData("GenerateServiceClass", true, "var url = this.baseUrl + \"/people/save?\";")]
		[InlineData("GenerateBaseUrl", false, "var url = \"people/save?\";")]
		[InlineData("GenerateInterfaces", false, "export class Person")]
		[InlineData("GenerateInterfaces", false, "d = <Person>Person.fromJson(data);")]
		[InlineData("GenerateInterfaces", false, "d = <{ [index: string]: number; }>jQuery.parseJSON(data);")]
		[InlineData("UseKnockoutJs", true, "/// <reference path=\"libs/knockout.d.ts\" />")]
		[InlineData("UseKnockoutJs", true, "var data = ko.toJSON(_parameter);")]
		[InlineData("LibraryPath", "scripts", "/// <reference path=\"scripts/jquery.d.ts\" />")]
		[InlineData("AddGetOperationPrefix", true, "export var getList = function(")]
		public void Options_change_the_code(string option, object value, string expected)
		{
			Assert.Contains(expected, Generate(option, value));
		}

		[Fact]
		public void DisableCodeGeneration_generates_nothing()
		{
			// The option suppresses all output, reference lines included.
			Assert.Equal("", Generate("DisableCodeGeneration", true));
		}

		[Fact]
		public void Generates_from_a_url()
		{
			string url = new Uri(Path.GetFullPath("Service.jsdl")).AbsoluteUri;

			// Loading through a file URL must give exactly the code built from the same text.
			Assert.Equal(Generate(), CodeGenerator.Create("TypeScript").GenerateServiceClientCodeFromUrl(url, "PeopleClient"));
		}

		[Fact]
		public void LoadTemplate_reads_the_template_of_the_generator()
		{
			// Expects the exact Client template text of this subclass, trailing newline included.
			Assert.Equal("Hello [name]\n", new TemplateCodeGenerator().LoadTemplate("Client"));
		}
	}
}
