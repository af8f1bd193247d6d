/*
 * Static helpers that convert Unix millisecond timestamps to DateTime, round decimals to two
 * places, and convert between text or bytes and Base64 using UTF-8.
 */
using ClosedXML.Excel;
using LorveTix.AppClasses;
using LorveTix.Functions;

using System;
using System.Diagnostics.Eventing.Reader;
using System.Security.Policy;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace LorveTix.AppClasses
{
    public static class AppTools
    {
        /// <summary>
        /// Adds the milliseconds to midnight 1 January 1970; the result has Kind Unspecified, so
        /// callers treat it as UTC by convention. Example: 86400000 gives 2 January 1970 00:00.
        /// </summary>
        public static DateTime ConvertTimestampToDateGMTFromMilli(Int64 _millis)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, 0).AddMilliseconds(_millis);
        }

        /// <summary>
        /// Rounds through a string using the current culture for both formatting and parsing, so
        /// the result carries scale 2. Example: 12.346 becomes "12.35" and then 12.35, and 5
        /// becomes 5.00.
        /// </summary>
        public static decimal CleanCurrency(decimal Number)
        {
            // Convert decimal to 2 decimal places
            string cleanedCurrency = String.Format("{0:0.00}", Number);
            return Convert.ToDecimal(cleanedCurrency);
        }

        /// <summary>
        /// Throws FormatException when the input is not valid Base64.
        /// </summary>
        public static string StringDecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = System.Text.Encoding.UTF8.GetString(encodedDataAsBytes);
            return returnValue;
        }

        public static string StringEncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        public static string StringEncodeTo64(byte[] toEncode)
        {
            string returnValue = System.Convert.ToBase64String(toEncode);
            return returnValue;
        }
    }
}
