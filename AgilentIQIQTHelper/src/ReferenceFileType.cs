namespace Agilent.IQ.IQTHelper
{
	/// <summary>
	/// Kinds of reference files.
	/// </summary>
	public enum ReferenceFileType
	{
		/// <summary>
		/// Base file.
		/// </summary>
		Base = 0,

		/// <summary>
		/// Mandatory patch.
		/// </summary>
		MandatoryPatch = 1,

		/// <summary>
		/// Add-on.
		/// </summary>
		AddOn = 2,
	}
}
