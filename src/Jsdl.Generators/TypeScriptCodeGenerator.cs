/*
 * Emits TypeScript client text that calls the service through jQuery's $.ajax. Flags set before
 * generation choose the shape: a class with instance methods or exported module functions, a
 * baseUrl prefix or bare targets, interfaces or classes for data types, and ko.toJSON or
 * JSON.stringify for request bodies. Each template is a string of bracketed markers filled by
 * string replacement, so marker spelling and replacement order must match the templates. Schema
 * primitives map to string, number and boolean, and objects, arrays and dictionaries go through
 * the base class.
 */
using System;
using System.Linq;
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Intermediate;
using Jsdl.Domain.Type;

namespace Jsdl.Generators
{
	public class TypeScriptCodeGenerator : CodeGenerator
	{
		/// <summary>
		/// Defaults: exported module functions, a baseUrl prefix, interfaces for data types,
		/// JSON.stringify for bodies and reference paths under "libs".
		/// </summary>
		public TypeScriptCodeGenerator()
		{
			GenerateServiceClass = false;
			GenerateBaseUrl = true;
			GenerateInterfaces = true;
			UseKnockoutJs = false;
			LibraryPath = "libs";
		}

		public bool GenerateServiceClass { get; set; }
		public bool GenerateBaseUrl { get; set; }
		public bool GenerateInterfaces { get; set; }
		public bool UseKnockoutJs { get; set; }
		public string LibraryPath { get; set; }
		
		/// <summary>
		/// Emits jQuery (and optionally knockout) reference comments under LibraryPath, plus the
		/// JsdlException interface that failed calls receive; the trailing "[classes]" marker is
		/// where all generated types and the client go.
		/// </summary>
		public override string GenerateJsonServiceCode()
		{ 
			string code = "/// <reference path=\"[libs]/jquery.d.ts\" />\n";

			if (UseKnockoutJs)
				code += "/// <reference path=\"[libs]/knockout.d.ts\" />\n";

			code += @"

	export interface JsdlException {
		code: string;
		message?: string;
		stackTrace?: string;
		data?: any; 
	}

";

			return code.Replace("[libs]", LibraryPath) + "[classes]";
		}

		public override string GenerateJsonServiceClassCode()
		{
			string serviceClassCode = @"export class [name]
{
	beforeSend = undefined;
	baseUrl: string;

	constructor(baseUrl?: string)
	{
		this.baseUrl = baseUrl; 
	}

[body]	
}

";

			string serviceClassCodeStatic = @"export class [name]
{
	beforeSend = undefined; 
[body]	
}

";

			// Without a service class, operations become exported functions that share a
			// module-level beforeSend and, when GenerateBaseUrl is set, a baseUrl defaulting to
			// "."; these early returns need no "[name]" replacement.
			string code = GenerateBaseUrl ? serviceClassCode : serviceClassCodeStatic;

			if (!GenerateServiceClass)
				if (!GenerateBaseUrl)
					return "export var beforeSend: any = undefined;\n[body]";
				else
					return @"export var baseUrl = "".""; 
export var beforeSend: any = undefined;
[body]";

			return code.Replace("[name]", ClientClassName);
		}

		/// <summary>
		/// The generated function takes each declared parameter prefixed with "_", then an optional
		/// _parameter object, then the completed callback. It builds the URL, sends a body for POST
		/// and passes the parsed result to completed. On HTTP status 400 or above it turns the
		/// response text into a JsdlException-shaped object; lower failure statuses show an alert
		/// instead.
		/// </summary>
		public override string GenerateJsonServiceOperationCode(string operationName, JsdlOperation operation)
		{
			operationName = ConvertName(operationName);    //force first letter to uppercase

			string operationCode =
@"[signature]([parameters]completed?: ([returnCode]) => void)
{
	var url = [baseUrl]""[target][delim]"";
[parametersBody]
[postVariable]
	$.ajax({
		url: url, 
		[dataAssignment]
		beforeSend: [beforeSend], 
		type: ""[type]"", 
		dataType: ""html""
	}).done(function(data, textStatus, result) { 
		if (completed !== undefined) {
			var d = null; 
			try { 
				d = [returnConvert];
			} catch(e) { 
				[alertException]
			}
			completed(d, null, result, textStatus);
		}
	}).fail(function (result, textStatus) {
		var exception = null; 
		if (result.status >= 400) {
			if (result.responseText != """")
				try { exception = jQuery.parseJSON(result.responseText); } catch (e) { exception = { code: ""error_"" + result.status }; }
			else
				exception = { code: ""error_"" + result.status };
			console.log(""JSDL server exception (operation: [name]): "" + result.responseText);
		}
		else 
			[alertException]
		
		if (completed !== undefined)
			completed(null, exception, result, textStatus);
	});
}

";

			// For GET, data only copies url and is never sent. For POST, data is the JSON array of
			// all call arguments except a trailing completed callback, which is the positional
			// array the server handler reads by index.
			string variablePrefix = "var data = url; ";

			string arguments = "";
			string parametersBody = "";

			if (operation.Transport == JsdlOperationTransport.post)
			{
				if (UseKnockoutJs)
					variablePrefix = "var data = ko.toJSON(Array.prototype.slice.call(arguments, 0, completed !== undefined ? arguments.length - 1 : arguments.length));";
				else
					variablePrefix = "var data = JSON.stringify(Array.prototype.slice.call(arguments, 0, completed !== undefined ? arguments.length - 1 : arguments.length));";
			}

			if (operation.Parameters != null)
				foreach (JsdlServiceParameter parameter in operation.Parameters)
				{
					string parameterName = ConvertName(parameter.Name, true); 

					arguments += "_" + parameterName + ": " + GenerateType(parameter) + ", ";

					// GET always puts parameters in the query string, whatever its envelope. Each
					// parameter appends name=value& after the "?" or "&" chosen by [delim], so
					// "UserId" becomes url += "userId=" + encodeURIComponent(_userId.toString()) +
					// "&".
					if ((operation.Envelope == JsdlOperationEnvelope.query) || //fall back to 'query' if operation.Transport == JsdlOperationTransport.get
						(operation.Transport == JsdlOperationTransport.get))
						parametersBody += "url += \"" + parameterName + "=\" + encodeURIComponent(_" + parameterName + ".toString()) + \"&\";\n"; //encodeURIComponent
					else
						if (operation.Envelope == JsdlOperationEnvelope.url)
							throw new NotImplementedException("envelope == url not implemented in TS");
				}

			if (operation.Parameter != null)
			{
				// The single _parameter object replaces the argument array as the body when there
				// are no positional parameters or when they travel in the query string.
				if ((operation.Parameters == null) || (operation.Envelope == JsdlOperationEnvelope.query))
				{
					if (UseKnockoutJs)
						variablePrefix = "var data = ko.toJSON(_parameter);";
					else
						variablePrefix = "var data = JSON.stringify(_parameter);";
				}

				arguments += "_parameter: " + GenerateType(operation.Parameter, operationName + "Request") + ", ";
			}

			string returnCode = "data: string, exception: JsdlException, result: JQueryXHR, textStatus: string";
			
			string convertMethod = "data";
			
			if (operation.Returns != null)
			{
				bool isPrimitiveType = false;
				string returnType = GenerateType(operation.Returns, operationName + "Response", out isPrimitiveType);
				// When GenerateInterfaces is off, non-primitive class results are built with the
				// class's fromJson, e.g. <UserResponse>UserResponse.fromJson(data). Primitives,
				// any, arrays, dictionaries and interfaces are only cast from jQuery.parseJSON.
				if ((!isPrimitiveType) && //string, number, boolean don't have fromJson() method
					(returnType != "any") && 
					(!returnType.EndsWith("[]")) &&
					(!returnType.StartsWith("Array")) &&
					(!returnType.StartsWith("{")) &&
					(!GenerateInterfaces)
					)
					convertMethod = "<" + returnType + ">" + returnType + ".fromJson(data)";
				else
					convertMethod = "<" + returnType + ">jQuery.parseJSON(data)";

				returnCode = "data: " + returnType + ", exception: JsdlException, result: JQueryXHR, textStatus: string";
			}

			// Trimming the outer LFs keeps IntendCode, which appends its own LF, from adding a
			// blank indented line after the parameter statements.
			parametersBody = parametersBody.Trim('\n');

			string dataAssignment = "";

			if (operation.Transport == JsdlOperationTransport.post)
				dataAssignment = "data: data,";
		
			string signature = ""; 
			string baseUrl = "this.baseUrl + "; 
			string beforeSend = "this.beforeSend"; 

			// Module mode emits "export var name = function" and refers to the module-level
			// baseUrl and beforeSend instead of members of this.
			if (!GenerateServiceClass)
			{
				signature = "export var [name] = function"; 
				baseUrl = "baseUrl + "; 
				beforeSend = "beforeSend";
			}
			else
				signature = "[name]"; 

			// Without GenerateBaseUrl the URL is the bare target. With it the target gains a
			// leading "/", so target "users" becomes url = baseUrl + "/users?", i.e. "./users?"
			// with the default baseUrl.
			if (!GenerateBaseUrl)
				baseUrl = "";

			string exceptionAlert = "alert(\"Operation '[name]' failed: \\n\\n\" + result.responseText);"; 

			if (!string.IsNullOrEmpty(operation.Description))
				operationCode = "/** " + operation.Description + " */\n" + operationCode;

			// [alertException] and [signature] both insert "[name]" markers, so they are replaced
			// before [name]. [name] then becomes the operation name with a lowercase first letter,
			// e.g. "GetUsers" becomes "getUsers". [type] is the transport enum text ("get" or
			// "post"), and [delim] is "&" when the target already contains "?".
			return operationCode.Replace("[alertException]", exceptionAlert).Replace("[signature]", signature)
				.Replace("[baseUrl]", baseUrl)
				.Replace("[beforeSend]", beforeSend) 
				.Replace("[type]", operation.Transport.ToString()) 
				.Replace("[dataAssignment]", dataAssignment) 
				.Replace("[delim]", operation.Target.Contains("?") ? "&" : "?") 
				.Replace("[returnCode]", returnCode) 
				.Replace("[returnConvert]", convertMethod) 
				.Replace("[name]", ConvertName(operationName, true)) 
				.Replace("[target]", GenerateBaseUrl ? "/" + operation.Target : operation.Target)
				.Replace("[postVariable]", variablePrefix) 
				.Replace("[parameters]", arguments)
				.Replace("[parametersBody]", IntendCode(parametersBody)); 
		}

		/// <summary>
		/// Objects without properties become TypeScript any. Any type name starting with "array" or
		/// "dictionary" is reported as non-primitive, so the return conversion casts it instead of
		/// calling fromJson.
		/// </summary>
		protected override string GenerateType(JsdlType type, string suggestedClassName, out bool isPrimitiveType)
		{ 
			//generate 'any' types TS-like instead of 'object'
			if ((type.Type == "object") && (type.Properties == null))
			{
				isPrimitiveType = false;
				return "any";
			}

			string result = base.GenerateType(type, suggestedClassName, out isPrimitiveType);

			if (type.Type.StartsWith("array") || type.Type.StartsWith("dictionary"))
				isPrimitiveType = false;

			return result;
		} 

		public override string GeneratePropertyCode(string propertyName, string targetPropertyType, JsdlProperty property)
		{ 
			var code = @"
[comment][propertyName]: [type];
";
			return code.Replace("[comment]", !string.IsNullOrEmpty(property.Description) ? "/** " + property.Description + " */\n" : "").Replace("[type]", targetPropertyType).Replace("[propertyName]", ConvertName(propertyName, true));
		}

		/// <summary>
		/// With GenerateInterfaces the type is a plain interface. Otherwise it is a class with
		/// toJson and fromJson stubs that return an empty string and a new instance.
		/// </summary>
		public override string GenerateClassCode(string outputTypeName, string outputTypeBody)
		{ 
			string classCode = @"export class [name]
{[body]
	toJson() 
	{
		return """";
	}

	fromJson(json: string)
	{
		return new [name]();
	}
}
";

			string interfaceCode = @"export interface [name]
{[body]}
";

			string code = GenerateInterfaces ? interfaceCode : classCode;
			return code.Replace("[name]", outputTypeName).Replace("[body]", outputTypeBody);
		}

		/// <summary>
		/// "number" and "integer" both map to number, and any other type name is treated as a class
		/// name and capitalized, e.g. "user" becomes "User".
		/// </summary>
		public override string GetTypeName(JsdlType type)
		{
			if (type.Type == "string")
				return "string";
			if (type.Type == "boolean")
				return "boolean";
			if (type.Type == "number")
				return "number";
			if (type.Type == "integer")
				return "number";

			return GetTypeName(type.Type);
		}

		/// <summary>
		/// An array of User becomes User[]. Any other list type, which the base class passes only
		/// for "dictionary", becomes { [index: string]: User; }.
		/// </summary>
		public override string GetArrayTypeName(string listType, string itemType)
		{
			if (listType == "array")
				return itemType +"[]";
			else
				return "{ [index: string]: " + itemType + "; }";
		}

		public override string GetTypeName(string className)
		{
			return ConvertName(className);
		}
	}
}
