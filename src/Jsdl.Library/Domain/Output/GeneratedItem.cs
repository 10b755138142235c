/*
 * Holds one generated result: a name and its code text.
 */
namespace Jsdl.Domain.Output
{
	public class GeneratedItem
	{
		public string Name { get; set; }

		public string Code { get; set; }
	}
}
