namespace Jsdl.Domain.Input.JsonService
{
	// the first value is taken when "transport" is absent
	public enum JsdlOperationTransport
	{
		post,
		/// <summary>
		/// EnumConverter writes the member name, so this reads "get".
		/// </summary>
		get
	}
}
