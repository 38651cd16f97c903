namespace Agilent.IQ.IQTHelper
{
	/// <summary>
	/// Kinds of registry values.
	/// </summary>
	public enum RegValueType
	{
		/// <summary>
		/// String value.
		/// </summary>
		String = 0,

		/// <summary>
		/// DWORD value.
		/// </summary>
		Dword = 1,

		/// <summary>
		/// No value.
		/// </summary>
		None = 2,
	}
}
