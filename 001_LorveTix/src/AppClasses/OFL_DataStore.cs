/*
 * A serializable record holding a date, a name, two untyped data values, an integer type code and
 * a from/to date range.
 */
using System;

namespace LorveTix.AppClasses
{
    [Serializable()]
    public class OFL_DataStore
    {
        public DateTime Date { get; set; }
        public String Name { get; set; }
        public object Data { get; set; }
        public object Data2 { get; set; }
        public int Type { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }

    }
}
