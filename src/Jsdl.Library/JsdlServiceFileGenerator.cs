/*
 * Describes a service type as a JSDL JSON document by reflection. Every public method marked
 * OperationContract becomes a POST operation with a JSON-array body. Its parameters and return
 * type are described by one shared JsdlTypeGenerator, whose collected class definitions appear
 * under types. Null values are left out and enums are written by name.
 */
using Jsdl.Converters;
using Jsdl.Domain.Input.JsonService;
using Jsdl.Domain.Type;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;

namespace Jsdl
{
	public class JsdlServiceFileGenerator
	{
		private readonly Type _serviceType;

		public JsdlServiceFileGenerator(Type serviceType)
		{
			_serviceType = serviceType;
		}

		public string Generate()
		{
			JsdlTypeGenerator typeGenerator = new JsdlTypeGenerator();
			JsdlService service = new JsdlService { Types = typeGenerator.Types, Operations = new Dictionary<string, JsdlOperation>() };

			// GetMethods returns only public methods, inherited ones included, and the attribute
			// also counts when it is inherited.
			foreach (MethodInfo method in _serviceType.GetMethods().Where(m => m.IsDefined(typeof(OperationContractAttribute), true)))
			{
				JsdlOperation operation = new JsdlOperation();
				operation.Target = _serviceType.Name + "?operation=" + method.Name; //relative to the folder of the handler
				operation.Transport = JsdlOperationTransport.post;
				operation.Envelope = JsdlOperationEnvelope.json;
				operation.Parameters = new List<JsdlServiceParameter>();

				foreach (ParameterInfo parameterInfo in method.GetParameters())
				{
					JsdlServiceParameter parameter = typeGenerator.GenerateType<JsdlServiceParameter>(parameterInfo.ParameterType);
					parameter.Name = parameterInfo.Name;
					operation.Parameters.Add(parameter);
				}

				if (method.ReturnType != typeof(void))
					operation.Returns = typeGenerator.GenerateType<JsdlType>(method.ReturnType);

				// Overloads share a name, so the last one reflected replaces the others.
				service.Operations[method.Name] = operation;
			}

			return JsonConvert.SerializeObject(service, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Converters = { new EnumConverter() } });
		}
	}
}
