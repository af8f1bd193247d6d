/*
 * Timestamped message entry that pages append to AppController.debug_data.
 */
using System;

namespace LorveTix.AppClasses
{
    public class DebugData
    {
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
