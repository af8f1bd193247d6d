/*
 * Pairs an integer code with the text shown for it.
 */
using System.Runtime.CompilerServices;

namespace LorveTix.AppClasses
{
    public class StatusCodes
    {
        public int value { get; set; }
        public string display { get; set; }
    }
}
