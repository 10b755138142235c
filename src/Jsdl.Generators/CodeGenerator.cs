/*
 * Turns a JSON service description into client source text for a target language chosen by name. A
 * caller gets a subclass through Create and then calls one of the GenerateServiceClientCode entry
 * points. These reset the shared Classes list, emit one output class per declared type and then a
 * client class with one generated method per operation. The indented class texts are spliced into
 * the subclass's outer template at the "[classes]" marker. Subclasses supply the language-specific
 * templates and type names, while this class drives the recursion over nested types and registers
 * each object type in Classes, where later type lookups search for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Jsdl.Domain.Output;
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Type;
using Jsdl.Domain.Intermediate;
using System.IO;
using System.Net;

namespace Jsdl.Generators
{
	public abstract class CodeGenerator
	{
		public bool AddGetOperationPrefix { get; set; }
		public bool DisableCodeGeneration { get; set; }
		public string ClientClassName { get; set; }
		public string NamespaceName { get; set; }
		public List<GeneratedItem> Classes { get; set; }
		/// <summary>
		/// Counter that names unnamed object types Anonymous1, Anonymous2 and so on; only
		/// GenerateType(JsdlType) increments it, so numbering continues across runs on the same
		/// instance.
		/// </summary>
		private int _anonymousTypesCount; 

		/// <summary>
		/// Resolves the generator by convention: "TypeScript" becomes
		/// Jsdl.Generators.TypeScriptCodeGenerator. Because the name has no assembly part,
		/// Type.GetType searches only the executing assembly and mscorlib, and Activator needs a
		/// public parameterless constructor.
		/// </summary>
		public static CodeGenerator Create(string outputType)
		{ 
			var typeName = "Jsdl.Generators." + outputType + "CodeGenerator";
			var type = Type.GetType(typeName);

			if (type != null)
				return Activator.CreateInstance(type) as CodeGenerator;
			else
				throw new Exception("Output type '" + outputType + "' could not be found!");
		}

		/// <summary>
		/// The outer template must contain the "[classes]" marker, and the client class template
		/// must contain "[body]"; the base class fills both with generated text.
		/// </summary>
		public abstract string GenerateJsonServiceCode();
		public abstract string GenerateJsonServiceClassCode();
		public abstract string GenerateJsonServiceOperationCode(string operationName, JsdlOperation operation);
		public abstract string GenerateClassCode(string outputTypeName, string outputTypeBody);
		public abstract string GeneratePropertyCode(string propertyName, string targetPropertyType, JsdlProperty property);

		public abstract string GetTypeName(JsdlType type);
		public abstract string GetTypeName(string className);
		public abstract string GetArrayTypeName(string listType, string itemType);

		/// <summary>
		/// Downloads the description as a string with WebClient and passes it to
		/// GenerateServiceClientCodeFromJson; network failures surface as WebException.
		/// </summary>
		public string GenerateServiceClientCodeFromUrl(string url, string clientClassName = "UnknownServiceClient", string namespaceName = "UnknownNamespace")
		{
			using (WebClient client = new WebClient())
			{
				return GenerateServiceClientCodeFromJson(client.DownloadString(url), clientClassName, namespaceName);
			}
		}

		/// <summary>
		/// Reads the embedded resource Jsdl.Templates.&lt;generator class name&gt;.&lt;name&gt;.tpl
		/// from the generator's own assembly, e.g.
		/// Jsdl.Templates.TypeScriptCodeGenerator.Service.tpl for name "Service"; a missing
		/// resource gives a null stream, which the StreamReader constructor rejects with
		/// ArgumentNullException.
		/// </summary>
		public string LoadTemplate(string name)
		{
			var assembly = this.GetType().Assembly;
			var fileName = "Jsdl.Templates." + this.GetType().Name + "." + name + ".tpl";

			using (Stream stream = assembly.GetManifestResourceStream(fileName))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public string GenerateServiceClientCodeFromJson(string json, string clientClassName = "UnknownServiceClient", string namespaceName = "UnknownNamespace")
		{
			JsdlService service = JsonConvert.DeserializeObject<JsdlService>(json);

			return GenerateServiceClientCode(service, clientClassName, namespaceName);
		}

		/// <summary>
		/// Classes is reset on every call so types from an earlier run do not carry over, and
		/// DisableCodeGeneration yields an empty string. Line endings are normalized by dropping CR
		/// and turning each LF into Environment.NewLine, so templates may use either style.
		/// </summary>
		public string GenerateServiceClientCode(JsdlService service, string clientClassName = "UnknownServiceClient", string namespaceName = "UnknownNamespace")
		{
			ClientClassName = clientClassName;
			NamespaceName = namespaceName;
			
			Classes = new List<GeneratedItem>();

			if (DisableCodeGeneration)
				return "";
			
			return GenerateJsonServiceCode().Replace("[classes]", GenerateClasses(service)).Replace("\r", "").Replace("\n", Environment.NewLine);
		}

		/// <summary>
		/// Declared types are generated first so that operation signatures find them in Classes and
		/// reuse their names; the client class is added last, so it follows the types in the
		/// output, and each class is indented by one tab.
		/// </summary>
		string GenerateClasses(JsdlService service)
		{ 
			if (service.Types != null)
				foreach (JsdlType type in service.Types)
					CreateOutputType(type, "unknown");

			GenerateServiceClientClass(service);
				 
			string result = "";

			foreach (GeneratedItem outputClass in Classes)
				result += IntendCode(outputClass.Code);

			return result;
		}

		/// <summary>
		/// Builds one method per operation and wraps them in the client class at "[body]"; with no
		/// Operations no client class is added. With AddGetOperationPrefix, a GET operation "users"
		/// is renamed "GetUsers", and a GET operation that has a single 'parameter' object throws,
		/// because that object is only allowed with POST.
		/// </summary>
		void GenerateServiceClientClass(JsdlService service)
		{
			if (service.Operations != null)
			{
				string operations = "";

				foreach (KeyValuePair<string, JsdlOperation> operationPair in service.Operations)
				{
					JsdlOperation operation = operationPair.Value;

					string operationName = operationPair.Key;
					if (AddGetOperationPrefix && (operation.Transport == JsdlOperationTransport.get))
						operationName = "Get" + ConvertName(operationName);

					if ((operation.Parameter != null) && (operation.Transport == JsdlOperationTransport.get))
						throw new Exception("'parameter' only available with POST. Operation: " + operationName);

					operations += GenerateJsonServiceOperationCode(operationName, operation);
				}

				Classes.Add(new GeneratedItem() { Name = "_", Code = GenerateJsonServiceClassCode().Replace("[body]", IntendCode(operations)) });
			}
		}

		/// <summary>
		/// The counter advances before naming, so the third call names an object type Anonymous3
		/// unless the type carries its own Name.
		/// </summary>
		public string GenerateType(JsdlType type)
		{
			_anonymousTypesCount++;
			bool isPrimitiveType; 
			
			return GenerateType(type, "Anonymous" + _anonymousTypesCount, out isPrimitiveType);
		}
		
		public string GenerateType(JsdlType type, string suggestedClassName)
		{
			bool isPrimitiveType;
			return GenerateType(type, suggestedClassName, out isPrimitiveType);
		}
		
		/// <summary>
		/// Dispatches on the type kind. An object becomes a new output class, and array or
		/// dictionary recurses into Items and wraps the item name. Any other type is primitive
		/// unless its converted name already exists in Classes, in which case it is a reference to
		/// that class; isPrimitiveType reports which case applied.
		/// </summary>
		protected virtual string GenerateType(JsdlType type, string suggestedClassName, out bool isPrimitiveType)
		{ 
			if ((type.Type == "object") || (type.Type == null))
			{
				isPrimitiveType = false; 
				var outputType = CreateOutputType(type, suggestedClassName);
				return outputType.Name;
			}
			else
				if ((type.Type == "array") || (type.Type == "dictionary"))
				{
					isPrimitiveType = false;
					// Items must be set for array and dictionary types. Items reuse the caller's
					// suggested name, so object items of property "users" in class "Group" become
					// class "GroupUser".
					string itemType = GenerateType(type.Items, suggestedClassName);
					return GetArrayTypeName(type.Type, itemType);
				}
					else
					{ 
						string className = GetTypeName(type.Type); 

						// The name match is exact and case-sensitive, so a reference is recognized
						// only when GetTypeName yields the same casing that was used when the
						// class was created.
						if (Classes.Any(c => c.Name == className))
						{
							isPrimitiveType = false; 
							return className;
						}
						else
						{
							isPrimitiveType = true; 
							return GetTypeName(type);
						}
					}
		}

		/// <summary>
		/// The type's own Name wins over the suggestion, and both pass through GetTypeName.
		/// Properties are generated before this class is added, so nested classes appear in Classes
		/// ahead of their parent.
		/// </summary>
		public GeneratedItem CreateOutputType(JsdlType inputType, string suggestedOutputTypeName)
		{
			string outputTypeName = GetTypeName(inputType.Name != null ? inputType.Name : suggestedOutputTypeName);
			string propertiesCodes = GeneratePropertiesCode(outputTypeName, inputType);
			
			GeneratedItem outputClass = new GeneratedItem() { Name = outputTypeName, Code = GenerateClassCode(outputTypeName, IntendCode(propertiesCodes)) };

			Classes.Add(outputClass);

			return outputClass;
		}

		/// <summary>
		/// Each property's type is offered a class name made of the owner name plus the capitalized
		/// property name with one trailing 's' dropped: property "addresses" in "Person" suggests
		/// "PersonAddresse".
		/// </summary>
		public string GeneratePropertiesCode(string className, JsdlType type)
		{
			string propertiesCodes = "";

			if (type.Properties != null)
			{
				foreach (KeyValuePair<string, JsdlProperty> jp in type.Properties)
				{
					string propertyName = jp.Key;
					JsdlProperty property = jp.Value;
					
					string targetPropertyType = GenerateType(property, className + ConvertName(propertyName, false, true));

					propertiesCodes += GeneratePropertyCode(propertyName, targetPropertyType, property);
				}
			}

			return propertiesCodes;
		}

		/// <summary>
		/// Changes only the first character, optionally drops one trailing 's', then prefixes
		/// numeric names so they stay identifiers: "42" becomes "Num42", "num42" with lowerStart,
		/// and "007" becomes "Num7". name must be non-empty because name[0] is read first.
		/// </summary>
		public string ConvertName(string name, bool lowerStart = false, bool convertToSingular = false)
		{ 
			if (!lowerStart)
				name = name[0].ToString(System.Globalization.CultureInfo.InvariantCulture).ToUpper() + name.Substring(1);
			else
				name = name[0].ToString(System.Globalization.CultureInfo.InvariantCulture).ToLower() + name.Substring(1);

			if ((convertToSingular) && (name.Last() =='s'))
				name = name.Substring(0, name.Length - 1);

			int testNumber = 0;

			if (Int32.TryParse(name, out testNumber))
				name = (lowerStart ? "num" : "Num") + testNumber;

			return name;
		}

		/// <summary>
		/// Prefixes the text and the start of every line after an LF with tabCount tabs, then
		/// appends an LF: "a\nb" becomes "\ta\n\tb\n". A trailing LF in the input also receives
		/// tabs, which leaves an indented empty line.
		/// </summary>
		public string IntendCode(string text, int tabCount = 1)
		{
			string indention = "";

			for (int i = 0; i < tabCount; i++)
				indention += "\t";

			return indention + text.Replace("\n", "\n" + indention) + "\n";
		}
	}
}
