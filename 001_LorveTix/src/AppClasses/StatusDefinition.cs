/*
 * Provides fixed lookup tables and two linear-search helpers for turning integer codes into text
 * or brushes. getDisplay takes any StatusCodes table, such as permissions, offline types,
 * GBGStatus values or time pickers, and finds the entry whose value matches. GetBrush searches the
 * one ColourKeys table. Both fall back to a default instead of throwing when the code is not
 * found. The tables are public static arrays shared by every caller, so a change to an entry is
 * seen by all later lookups.
 */
using System.Windows.Media;

namespace LorveTix.AppClasses
{
    public class StatusDefinition
    {
        /// <summary>
        /// Scans codes in order and returns the display of the first entry whose value equals id,
        /// or "Unknown" when none does. For example, getDisplay(GBGStatus, 2) gives "Granted", and
        /// getDisplay(IntervalMins, 20) gives "Unknown" because that table holds only 0, 15, 30 and
        /// 45. Passing a null array throws NullReferenceException when foreach starts.
        /// </summary>
        public static string getDisplay(StatusCodes[] codes, int id)
        {
            foreach (StatusCodes c in codes)
            {
                if (c.value == id)
                    return c.display;
            }
            return "Unknown";
        }

        /// <summary>
        /// Maps a colour key to its brush by linear search. With the keys 1 to 3 this gives red,
        /// orange or green, and any other ID, such as 0 or 4, falls through to white.
        /// </summary>
        public static SolidColorBrush GetBrush(int ID)
        {
            foreach (ColourKey c in ColourKeys)
            {
                if (c.value == ID)
                    return c.brush;
            }
            return Brushes.White;
        }

        #region Static Definitions

        /// <summary>
        /// Three-step colour scale keyed 1 to 3. GetBrush is the only reader shown, and it treats
        /// any other key as white.
        /// </summary>
        public static ColourKey[] ColourKeys = new[]
        {
            new ColourKey () {value = 1,brush = Brushes.Red},
            new ColourKey () {value = 2,brush = Brushes.Orange},
            new ColourKey () {value = 3,brush = Brushes.Green}
        };

        /// <summary>
        /// Entry 0, "Select", is the placeholder prompt. Only values 1 to 4 name actual roles.
        /// </summary>
        public static StatusCodes[] UserPermission = new[]
        {
            new StatusCodes () {value = 0, display = "Select"},
            new StatusCodes () {value = 1, display = "Account Manager"},
            new StatusCodes () {value = 2, display = "Data Processor"},
            new StatusCodes () {value = 3, display = "System Admin"},
            new StatusCodes () {value = 4, display = "External Account Manager"},
        };

        /// <summary>
        /// Two offline data kinds, keyed 0 and 1.
        /// </summary>
        public static StatusCodes[] OfflineTypes = new[] {
            new StatusCodes () {value = 0, display = "Settlement File"},
            new StatusCodes () {value = 1, display = "Performance Data"}
        };

        /// <summary>
        /// Six ordered states keyed 0 to 5. A code outside that range shows "Unknown" through
        /// getDisplay.
        /// </summary>
        public static StatusCodes[] GBGStatus = new[]
        {
            new StatusCodes () {value = 0, display = "Not Authorised"},
            new StatusCodes () {value = 1, display = "Requested"},
            new StatusCodes () {value = 2, display = "Granted"},
            new StatusCodes () {value = 3, display = "Accepted"},
            new StatusCodes () {value = 4, display = "Ready"},
            new StatusCodes () {value = 5, display = "N/A"}
        };

        /// <summary>
        /// Hours 0 to 23 with zero-padded two-digit text, so getDisplay(StandardHours, 7) gives
        /// "07".
        /// </summary>
        public static StatusCodes[] StandardHours = new[]
        {
          new StatusCodes () {value = 0, display = "00"},
            new StatusCodes () {value = 1, display = "01"},
            new StatusCodes () {value = 2, display = "02"},
            new StatusCodes () {value = 3, display = "03"},
            new StatusCodes () {value = 4, display = "04"},
            new StatusCodes () {value = 5, display = "05"},
            new StatusCodes () {value = 6, display = "06"},
            new StatusCodes () {value = 7, display = "07"},
            new StatusCodes () {value = 8, display = "08"},
            new StatusCodes () {value = 9, display = "09"},
            new StatusCodes () {value = 10, display = "10"},
            new StatusCodes () {value = 11, display = "11"},
            new StatusCodes () {value = 12, display = "12"},
            new StatusCodes () {value = 13, display = "13"},
            new StatusCodes () {value = 14, display = "14"},
            new StatusCodes () {value = 15, display = "15"},
            new StatusCodes () {value = 16, display = "16"},
            new StatusCodes () {value = 17, display = "17"},
            new StatusCodes () {value = 18, display = "18"},
            new StatusCodes () {value = 19, display = "19"},
            new StatusCodes () {value = 20, display = "20"},
            new StatusCodes () {value = 21, display = "21"},
            new StatusCodes () {value = 22, display = "22"},
            new StatusCodes () {value = 23, display = "23"}
        };

        /// <summary>
        /// Minutes 0 to 59 with zero-padded two-digit text. As in the hours table, each value
        /// equals its position.
        /// </summary>
        public static StatusCodes[] StandardMins = new[]
        {
              new StatusCodes () {value = 0, display = "00"},
            new StatusCodes () {value = 1, display = "01"},
            new StatusCodes () {value = 2, display = "02"},
            new StatusCodes () {value = 3, display = "03"},
            new StatusCodes () {value = 4, display = "04"},
            new StatusCodes () {value = 5, display = "05"},
            new StatusCodes () {value = 6, display = "06"},
            new StatusCodes () {value = 7, display = "07"},
            new StatusCodes () {value = 8, display = "08"},
            new StatusCodes () {value = 9, display = "09"},
            new StatusCodes () {value = 10, display = "10"},
            new StatusCodes () {value = 11, display = "11"},
            new StatusCodes () {value = 12, display = "12"},
            new StatusCodes () {value = 13, display = "13"},
            new StatusCodes () {value = 14, display = "14"},
            new StatusCodes () {value = 15, display = "15"},
            new StatusCodes () {value = 16, display = "16"},
            new StatusCodes () {value = 17, display = "17"},
            new StatusCodes () {value = 18, display = "18"},
            new StatusCodes () {value = 19, display = "19"},
            new StatusCodes () {value = 20, display = "20"},
            new StatusCodes () {value = 21, display = "21"},
            new StatusCodes () {value = 22, display = "22"},
            new StatusCodes () {value = 23, display = "23"},
            new StatusCodes () {value = 24, display = "24"},
            new StatusCodes () {value = 25, display = "25"},
            new StatusCodes () {value = 26, display = "26"},
            new StatusCodes () {value = 27, display = "27"},
            new StatusCodes () {value = 28, display = "28"},
            new StatusCodes () {value = 29, display = "29"},
            new StatusCodes () {value = 30, display = "30"},
            new StatusCodes () {value = 31, display = "31"},
            new StatusCodes () {value = 32, display = "32"},
            new StatusCodes () {value = 33, display = "33"},
            new StatusCodes () {value = 34, display = "34"},
            new StatusCodes () {value = 35, display = "35"},
            new StatusCodes () {value = 36, display = "36"},
            new StatusCodes () {value = 37, display = "37"},
            new StatusCodes () {value = 38, display = "38"},
            new StatusCodes () {value = 39, display = "39"},
            new StatusCodes () {value = 40, display = "40"},
            new StatusCodes () {value = 41, display = "41"},
            new StatusCodes () {value = 42, display = "42"},
            new StatusCodes () {value = 43, display = "43"},
            new StatusCodes () {value = 44, display = "44"},
            new StatusCodes () {value = 45, display = "45"},
            new StatusCodes () {value = 46, display = "46"},
            new StatusCodes () {value = 47, display = "47"},
            new StatusCodes () {value = 48, display = "48"},
            new StatusCodes () {value = 49, display = "49"},
            new StatusCodes () {value = 50, display = "50"},
            new StatusCodes () {value = 51, display = "51"},
            new StatusCodes () {value = 52, display = "52"},
            new StatusCodes () {value = 53, display = "53"},
            new StatusCodes () {value = 54, display = "54"},
            new StatusCodes () {value = 55, display = "55"},
            new StatusCodes () {value = 56, display = "56"},
            new StatusCodes () {value = 57, display = "57"},
            new StatusCodes () {value = 58, display = "58"},
            new StatusCodes () {value = 59, display = "59"}
        };

        /// <summary>
        /// Quarter-hour minute steps. Here the value is not the position: the entry at position 1
        /// has value 15, so lookups must go through getDisplay rather than by index.
        /// </summary>
        public static StatusCodes[] IntervalMins = new[]
        {
           new StatusCodes () {value = 0, display = "00"},
            new StatusCodes () {value = 15, display = "15"},
            new StatusCodes () {value = 30, display = "30"},
            new StatusCodes () {value = 45, display = "45"}
        };

        #endregion
    }
}
