using System;

namespace GARREVEL
{
    public static class SOLVEREXTools
    {
        public static DateTime ConvertTimestampToDateGMTFromMilli(Int64 _millis)
        {
            DateTime _date_time = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            _date_time = _date_time.AddMilliseconds(_millis);
            return _date_time;
        }
    }
}

namespace GARREVEL.Serialise
{
}
