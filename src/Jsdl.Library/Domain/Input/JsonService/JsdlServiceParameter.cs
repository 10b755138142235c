/*
 * Operation parameter; the generator sets its Name from the method parameter.
 */
using Jsdl.Domain.Intermediate;

namespace Jsdl.Domain.Input.JsonService
{
	public class JsdlServiceParameter : JsdlProperty
	{
	}
}
