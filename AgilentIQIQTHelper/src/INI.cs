using System;
using System.Text;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using System.Security;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.IQ.IQTHelper
{
	/// <summary>
	/// Class to handle INI files
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
	public static class INI
	{
		#region Private Methods
		[DllImport("kernel32.dll", CharSet=CharSet.Unicode)]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        static extern uint GetPrivateProfileString(string lpAppName,
		  string lpKeyName,string lpDefault, StringBuilder lpReturnedString,
		  uint nSize, string lpFileName);
		#endregion

		#region Public Methods

		/// <summary>
		/// Read the value for paricular section, name and data from provided INI file path
		/// Returns "NotInstalled" if data does not exist in the INI file
		/// </summary>
		/// <param name="sectionName">[in] The section name whose data needs to be read</param>
		/// <param name="name">[in] The subsection whose data needs to be read</param>
		/// <param name="iniFilePath">[in] The INI file path</param>
		/// <returns>The data value as a string</returns>
        [SuppressMessage("Microsoft.Usage", "CA2200:RethrowToPreserveStackDetails")]
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
        public static string ReadINISection(string sectionName, string name, string iniFilePath)
        {
            try
            {
                StringBuilder sb = new StringBuilder(512);
                // The API is told the whole 512 character buffer. A missing key or section yields
                // the default "NotInstalled".
                GetPrivateProfileString(sectionName, name, "NotInstalled", sb, (uint)sb.Capacity, iniFilePath);
                return sb.ToString();
            }
            catch (Exception ex)
            {
                // Rethrowing with "throw ex" restarts the stack trace at this method.
                throw ex;
            }
        }
		#endregion
	}
}
