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
    // The JSON (de)serialisation of the SOLVEREX wire format: property names as written in the classes.
    public static class SOLVEREXJson
    {
        public static string Write(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }

        public static T Read<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
