using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Security;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;

namespace Agilent.IQ.IQTHelper
{
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces")]
	[SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased")]
	public static class IQTHelper
	{
		#region Private Variables
		private static TraceSwitch traceSwitch = new TraceSwitch("IQTHelper", "IQT Helper functions");
		#endregion

		#region Private Method to get the Assembly folder in GAC
        /// <summary>
        /// Maps an assembly's processor architecture to the GAC root folder name; IA64 and Amd64
        /// share the 64-bit folder. None or any other value throws, which the caller's catch turns
        /// into a false result.
        /// </summary>
        private static string GetProcessorTypeGacFolder(ProcessorArchitecture target)
        {
            switch (target)
            {
                case ProcessorArchitecture.MSIL:
                    return "GAC_MSIL";
                case ProcessorArchitecture.X86:
                    return "GAC_32";
                case ProcessorArchitecture.IA64:
                case ProcessorArchitecture.Amd64:
                    return "GAC_64";
                default:
                    throw new ArgumentException("unexpected processor architecture", "target");
            }
        }
		#endregion

		#region Public Methods
		/// <summary> 
		/// Returns the Assembly Path in the GAC for the specified file. The caller must have required security permissions demanded by this method.
		/// </summary>
		/// <param name="sSrcFilePath">[in] String containing the path to file</param>
		/// <param name="filePathInGac">[out] String containing the Assembly Path in GAC</param>
		/// <returns>True if successfully found the Assembly Path in GAC for the specified file, else false. If the SrcFilePath is invalid or some unknown exception occurs or if the file is not a
		/// managed .NET assembly then the function returns false</returns>
		/// <example>This function can be called as follows:
		/// <code>
		/// string sAssemblyGacPath = string.Empty;
		/// if (IQTHelper.IQTHelper.GetAssemblyPathInGAC(sSrcFilePath, out sAssemblyGacPath))
		///		Trace.WriteLine(sAssemblyGacPath);
		///	else
		///		Trace.WriteLine("Unable to Get Assembly GAC Path");
		/// </code>
		/// </example>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Naming", "CA1705:LongAcronymsShouldBePascalCased", MessageId = "Member")]
        [SuppressMessage("Microsoft.Design", "CA1021:AvoidOutParameters", MessageId = "1#")]
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods")]
        [SuppressMessage("Microsoft.Security", "CA2106:SecureAsserts")]
		public static bool GetAssemblyPathInGAC(string sSrcFilePath, out string filePathInGac)
		{
			filePathInGac = string.Empty;
			try
			{
                // The file is read into memory and loaded from bytes so the assembly identity can
                // be read without loading it from its own path.
                Byte[] fileContent = System.IO.File.ReadAllBytes(sSrcFilePath);
                Assembly assembly = Assembly.Load(fileContent);
                
                AssemblyName an = assembly.GetName();
                string cultureInfo = string.Empty;
                if (an.CultureInfo != null)
                {
                    cultureInfo = an.CultureInfo.Name;
                }

                // Builds "<GAC folder>\<name>\<version>_<culture>_<token>" relative to the GAC
                // root. The token bytes are joined as lowercase hex without dashes, so bytes 0xB7
                // 0x7A become "b77a".
                filePathInGac = String.Format("{0}\\{1}\\{2}_{3}_{4}",
                    GetProcessorTypeGacFolder(an.ProcessorArchitecture),
                    an.Name,
                    an.Version.ToString(),
                    cultureInfo,
                    BitConverter.ToString(an.GetPublicKeyToken()).Replace("-", "").ToLowerInvariant());

				return true;
			}
			catch (Exception exp)
			{
				// Any failure, including a non-managed file or an unexpected architecture, is
				// traced and reported only as false.
				Trace.WriteLine(traceSwitch.TraceError, "Exception occured: " + exp.Message);
				return false;
			}

		}


		/// <summary>
		/// Checks if the file can be registered with respect to COM model. The caller must have full trust privilege.
		/// </summary>
		/// <param name="sFilePath">The path to the assembly to check</param>
		/// <returns>true if the file can be registered, false otherwise</returns>
        [SuppressMessage("Microsoft.Performance", "CA1807:AvoidUnnecessaryStringCreation", MessageId = "Extn")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        [SuppressMessage("Microsoft.Security", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods")]
        [SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes")]
        public static bool IsRegisterableFile(string sFilePath)
          {
                const string sExe = ".exe";
                const string sOcx = ".ocx";
                const string sDll = ".dll";
                TLI.TypeLibInfo typeLibInfo = null;
                TLI.CoClasses coclasses = null;
                string tlbFile = string.Empty;
		
                // initial check on the file path which cannot be null or empty
                if (string.IsNullOrEmpty(sFilePath))
                {
                        return false;
                }

                try
                {
                        // Only .exe, .ocx and .dll files are examined; the extension is lowercased
                        // first so ".DLL" also matches.
                        string sExtn = Path.GetExtension(sFilePath);
                        if (string.IsNullOrEmpty(sExtn))
                        {
                                // A path without an extension is routed through the catch block
                                // and ends as false like any other failure.
                                throw new Exception("Invalid file path");
                        }
                        sExtn = sExtn.ToLower();
                        if (! (sExtn.Equals(sExe) || sExtn.Equals(sOcx) || sExtn.Equals(sDll)))
                        {
                                return false;
                        }

                        TLI._TLIApplication tliApplication = new TLI.TLIApplicationClass();
                        // Type library information is first read from the file itself.
                        typeLibInfo = tliApplication.TypeLibInfoFromFile(sFilePath);
                        if (typeLibInfo == null)
                        {
                                // alternate way to find type library in dll or ocx
                                tlbFile = sFilePath.Substring(0, sFilePath.Length - 3) + "tlb";                         
                                // The fallback replaces the last three characters of the path with
                                // "tlb", so "ctl.ocx" becomes "ctl.tlb"; this assumes a
                                // three-letter extension, which the check above guarantees.
                                typeLibInfo = tliApplication.TypeLibInfoFromFile(tlbFile);
                        }

                        if (typeLibInfo != null)
                        {
                                coclasses = typeLibInfo.CoClasses;
                                // The file counts as registerable only when its type library
                                // declares at least one coclass.
                                if (coclasses.Count > 0)
                                {
                                        //return true since typelib info found in file
                                        return true;
                                }
                                else
                                {
                                        return false;
                                }
                        }
                        else
                        {
                                return false;
                        }

                }
                catch (Exception exp)
                {
                        Debug.WriteLine("Exception in IsRegisterableFile(): " + exp.Message);
                        return false;
                }
          }

        /// <summary>
        /// Calculates a checksum using the CRC algorithm for a file
        /// </summary>
        /// <param name="filePath">full path and file name of the file to calculate a checksum for</param>
        /// <returns>String value containing a checksum string of 4 hex digits
        /// will return an empty string if unable to calculate checksum
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string CalculateFileChecksum(string filePath)
        {
            try
            {
                Trace.WriteLine("In GetFileChecksum() File Path: \t" + filePath);
                // The stream is disposed by the using block even when the checksum step fails; an
                // unreadable file gives an empty string.
                using (FileStream fsInput = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    // File checksums always include carriage returns.
                    return CalculateChecksum(fsInput, false);
                }
            }
            catch (Exception exp)
            {
                Trace.WriteLine("Error in GetFileChecksum(): " + exp.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Calculates a checksum using the CRC algorithm for a file
        /// </summary>
        /// <param name="inputStream">the input stream</param>
        /// <param name="ignoreCarriageReturn">boolean value stating to ignore carriage return when calculating cehcksum</param>
        /// <returns>String value containing a checksum string of 4 hex digits
        /// will return an empty string if unable to calculate checksum
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static string CalculateChecksum(Stream inputStream, bool ignoreCarriageReturn)
        {
            try
            {
                Trace.WriteLine("In CalculateChecksum()");
                // The CRC starts at 0 and each byte is folded in by CalcCRC, so an empty stream
                // yields "0000".
                UInt32 crcValue = 0; // init start value to 0
                byte[] buffer = new byte[256];
                long index = 0;
                int bytesRead = 0;
               while ((bytesRead = inputStream.Read(buffer, 0, buffer.Length)) != 0)
               {
                  for (index = 0; index < bytesRead; index ++)
                  {
                     //if we are asked to do so remove any carriage return line feeds from the calculation
                     if (!ignoreCarriageReturn || 0x0d != buffer[index])
                     {
                        crcValue = CalcCRC(crcValue, buffer[index]);
                     }
                  }
               }
               // now turn the checksum into a string
               string checksum = System.Convert.ToString(crcValue, 16);

               // Hex output is padded to four digits, e.g. 0x2F gives "002F".
               if (checksum.Length < 4)
               {
                  checksum = checksum.PadLeft(4, '0');
               }

               return checksum.ToUpper();
            }
            catch (Exception exp)
            {
                Trace.WriteLine("Error in GetFileChecksum(): " + exp.Message);
                return string.Empty;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private static UInt32 CalcCRC(UInt32 crc, byte data)
        {
            // Applies the reflected CRC-16 polynomial 0xA001 bit by bit, least significant bit
            // first. Only the low 16 bits of the incoming value are used, so the result always
            // fits in 16 bits.
            try
            {
                var byteData = data;
                var shortCRC = (ushort)crc;
                for (byte bitCount = 8; bitCount != 0; bitCount --)
                {
                    UInt32 polynomial = 0;
                    byte workingValue = byteData;
                    // The low bit of the data XOR the low bit of the CRC decides whether the
                    // polynomial is applied after the shift.
                    workingValue ^= System.Convert.ToByte(shortCRC & 0xff);
                    workingValue &= 0x01;
                    if (workingValue != 0)
                    {
                        polynomial = 0xA001;
                    }

                    shortCRC = (ushort)(shortCRC >> 1);
                    shortCRC = (ushort)(shortCRC ^ System.Convert.ToUInt16(polynomial));
                    byteData = (byte)(byteData >> 1);
                }

                return shortCRC;
            }
            catch (Exception exp)
            {
                Trace.WriteLine("Error in CalcCRC(): " + exp.Message);
                return 0;
            }
        }
		#endregion
	}
}
