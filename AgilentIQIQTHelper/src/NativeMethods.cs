namespace Agilent.IQ.IQTHelper
{
   using System.Runtime.InteropServices;
   using System.Text;

   /// <summary>
   /// P/Invoke methods.
   /// </summary>
   internal static class NativeMethods
   {
      /// <summary>
      /// Success.
      /// </summary>
      public const int ERROR_SUCCESS = 0;

      /// <summary>
      /// Not enough memory.
      /// </summary>
      public const int ERROR_NOT_ENOUGH_MEMORY = 8;

      /// <summary>
      /// No more items to enumerate.
      /// </summary>
      public const int ERROR_NO_MORE_ITEMS = 259;

      /// <summary>
      /// Invalid arguments.
      /// </summary>
      public const int ERROR_INVALID_PARAMETER = 87;

      /// <summary>
      /// Bad configuration data.
      /// </summary>
      public const int ERROR_BAD_CONFIGURATION = 1610;

      /// <summary>
      /// Unknown product.
      /// </summary>
      public const int ERROR_UNKNOWN_PRODUCT = 1605;

      /// <summary>
      /// Unknown property.
      /// </summary>
      public const int ERROR_UNKNOWN_PROPERTY = 1608;
      
      /// <summary>
      /// More data available.
      /// </summary>
      public const int ERROR_MORE_DATA = 234;

      /// <summary>
      /// -1
      /// </summary>
      public const int INVALID_HANDLE_VALUE = -1;

      /// <summary>
      /// Enumerates the products that are currently installed based on the given upgrade code.
      /// </summary>
      /// <param name="lpUpgradeCode">The upgrade code to use.</param>
      /// <param name="dwReserved">Reserved.</param>
      /// <param name="lProductIndex">The product index.</param>
      /// <param name="lpProductBuf">Passes back the product code, in the form of a string, of a related product.</param>
      /// <returns><see cref="ERROR_SUCCESS"/> on success, <see cref="ERROR_NO_MORE_ITEMS"/> when we have reached the end of the enum, <see cref="ERROR_NOT_ENOUGH_MEMORY"/>
      /// on out of memory error, <see cref="ERROR_INVALID_PARAMETER"/> on invalid arguments, and <see cref="ERROR_BAD_CONFIGURATION"/> if the configuration data is corrupt.</returns>
      [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
      public static extern int MsiEnumRelatedProducts(
         string lpUpgradeCode,     // uses upper-case GUIDs
         uint dwReserved,	         // reserved, must be 0
         uint lProductIndex,       // the product index
         StringBuilder lpProductBuf // put GUID here (38 characters + terminator)
         );

      /// <summary>
      /// Returns the specified product property. This function cannot be used to retrieve private properties.
      /// </summary>
      /// <param name="product">The string that specifies the product for which to get information.</param>
      /// <param name="property">The string that specifies the property name of the information.</param>
      /// <param name="buff">The buffer with which to retrieve the requested string.</param>
      /// <param name="buffLen">The length of the buffer.</param>
      /// <returns>ERROR_SUCCESS on success, <see cref="ERROR_INVALID_PARAMETER"/> on invalid arguments, and <see cref="ERROR_BAD_CONFIGURATION"/> if the configuration data is corrupt, 
      /// if the property name is bad then <see cref="ERROR_UNKNOWN_PROPERTY"/>, if the product is bad then <see cref="ERROR_UNKNOWN_PRODUCT"/>.</returns>
      [DllImport("msi.dll", CharSet=CharSet.Unicode)]
      public static extern int MsiGetProductInfo(
         string product,
         string property,
         StringBuilder buff,
         ref int buffLen);
   }
}
