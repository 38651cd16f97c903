namespace Agilent.IQ.IQTHelper
{
   using System;
   using System.Collections.Generic;
   using System.Text;
   using System.Diagnostics.CodeAnalysis;

   /// <summary>
   /// Wrapper for Msi API functions.
   /// </summary>
   public static class MsiMethods
   {
      /// <summary>
      /// A braced GUID is 38 characters long; the extra slot is for the terminator.
      /// </summary>
      private const int MAX_GUID_LENGTH = 38 + 1; // 38 characters plus termination character

      /// <summary>
      /// Retrieves an enumeration of products that are installed based on the specified upgrade code.
      /// </summary>
      /// <param name="upgradeCode">The upgrade code.</param>
      /// <returns>The enumerated collection of products.</returns>
      public static IEnumerable<string> GetRelatedProducts(string upgradeCode)
      {
         var productStringBuilder = new StringBuilder(MAX_GUID_LENGTH);
         
         var productList = new List<string>();

         uint productIndex = 0;
         int result;
         do
         {
            // The same buffer is reused for every index. The index is incremented after each call,
            // so enumeration runs 0, 1, 2 and so on until a call fails.
            result = NativeMethods.MsiEnumRelatedProducts(upgradeCode, 0, productIndex++, productStringBuilder);

            if (NativeMethods.ERROR_SUCCESS == result)
            {
               productList.Add(productStringBuilder.ToString());
            }
         }
         while (NativeMethods.ERROR_SUCCESS == result);

         // Reaching the end of the list is the normal way out. An unlisted error code falls
         // through and returns whatever was collected so far.
         switch (result)
         {
            case NativeMethods.ERROR_SUCCESS:
            case NativeMethods.ERROR_NO_MORE_ITEMS:
               return productList;

            case NativeMethods.ERROR_NOT_ENOUGH_MEMORY:
               throw new InvalidOperationException("ERROR_NOT_ENOUGH_MEMORY returned");

            case NativeMethods.ERROR_INVALID_PARAMETER:
               throw new ArgumentException("upgradeCode");

            case NativeMethods.ERROR_BAD_CONFIGURATION:
               throw new InvalidOperationException("MsiEnumRelatedProducts returned ERROR_BAD_CONFIGURATION: The configuration data is corrupt");
         }

         return productList;
      }

      /// <summary>
      /// Retrieves the specified product property.
      /// </summary>
      /// <param name="product">The string that specifies the product for which to get information.</param>
      /// <param name="property">The string that specifies the property name of the information.</param>
      /// <returns>The information for the specified product.</returns>
      public static string GetProductProperty(string product, string property)
      {
         // The Length of a new builder is 0, so the first call reports a zero-size buffer and
         // relies on ERROR_MORE_DATA to trigger the growth loop.
         var stringBuilder = new StringBuilder(256);
         var buffLen = stringBuilder.Length;
         int err = NativeMethods.MsiGetProductInfo(product, property, stringBuilder, ref buffLen);
         while (err == NativeMethods.ERROR_MORE_DATA)
         {
            // Capacity is doubled and passed as the length, and the call is repeated until the
            // value fits.
            stringBuilder.EnsureCapacity(stringBuilder.Capacity * 2);
            buffLen = stringBuilder.Capacity;
            err = NativeMethods.MsiGetProductInfo(product, property, stringBuilder, ref buffLen);
         }

         switch (err)
         {
            case NativeMethods.ERROR_INVALID_PARAMETER:
               throw new ArgumentException("product or property is invalid");
            case NativeMethods.ERROR_BAD_CONFIGURATION:
               throw new InvalidOperationException("MsiEnumRelatedProducts returned ERROR_BAD_CONFIGURATION: The configuration data is corrupt");
            case NativeMethods.ERROR_UNKNOWN_PRODUCT:
               throw new ArgumentException("Unknown Product ID", "product");
            case NativeMethods.ERROR_UNKNOWN_PROPERTY:
               throw new ArgumentException("Unknown property", "property");
         }

         return stringBuilder.ToString();
      }
   }
}
