namespace Jsdl.Domain.Input.JsonService
{
	// the first value is taken when "envelope" is absent: the parameters as a JSON array in the body
	public enum JsdlOperationEnvelope
	{
		/// <summary>
		/// The names are written as-is into the document, so renaming changes the format.
		/// </summary>
		json,
		query,
		url
	}
}
