/*
 * A WPF text box that turns free-typed phrases such as "next 3 days", "June 5th - 8th" or "5pm to
 * 7pm" into a start and end DateTime. Parse splits the Text into words and hands each to
 * ParseString, which classifies it as a part with a type code and numbers. A second pass
 * reclassifies bare numbers by their neighbours, and a third pass writes each part into year,
 * month, day, hour and minute slots for the start or the end, switching side at each "-" or "to".
 * The results land in date_from and date_to, with from_result and to_result flags. Fields left
 * unset fall back to the current time for the start and to date_from for the end.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Callers set Text, call Parse, then read date_from, date_to and the two result flags. Both
    /// month and weekday tables must be filled by the constructor before Parse runs.
    /// </summary>
    public class NLPDateTime : TextBox
    {
        /// <summary>
        /// Classification of one space-separated word. Depending on type, only some of the numeric
        /// fields carry meaning.
        /// </summary>
        public class part
        {
            /// <summary>
            /// Type codes are compared as plain ints. Parse treats 30 to 35 as one contiguous range
            /// of unit words (minute through year), so any new unit code must stay inside that
            /// range or the range test in Parse must change with it.
            /// </summary>
            public const int TYPE_UNKNOWN = 0;
            public const int TYPE_TIMEVALUE = 1;
            public const int TYPE_TIMEDESCRIPTOR = 11;
            public const int TYPE_DATEDESCRIPTOR = 22;
            public const int TYPE_DATEDAY = 2;
            public const int TYPE_DATEMONTH = 3;
            public const int TYPE_DATEYEAR = 4;
            public const int TYPE_DATEVALUE = 5;
            public const int TYPE_FUNCTION = 6;
            public const int TYPE_FLOWCHANGE = 7;
            public const int TYPE_NUMBER = 8;
            public const int TYPE_CALC_DECREASE = 9;
            public const int TYPE_CALC_INCREASE = 10;
            public const int TYPE_BY_MIN = 30;
            public const int TYPE_BY_HOUR = 31;
            public const int TYPE_BY_DAY = 32;
            public const int TYPE_BY_WEEK = 33;
            public const int TYPE_BY_MONTH = 34;
            public const int TYPE_BY_YEAR = 35;

            /// <summary>
            /// Raw word as typed, stored before any "am"/"pm" suffix is stripped.
            /// </summary>
            public string data { get; set; }
            public int type { get; set; }
            /// <summary>
            /// Day of month, month number or full year, depending on whether type is DATEDAY,
            /// DATEMONTH or DATEYEAR.
            /// </summary>
            public int date_number { get; set; }
            /// <summary>
            /// Plain integer value of a number word. After Parse's second pass, a number that
            /// precedes a unit word holds a signed count of that unit, negative after "past",
            /// "last" or "previous".
            /// </summary>
            public int var_number { get; set; }
            /// <summary>
            /// Hour on a 24-hour clock once the am/pm rules are applied: 12am becomes 0, and 1pm to
            /// 11pm become 13 to 23.
            /// </summary>
            public int hour_number { get; set; }
            public int minute_number { get; set; }
            public DateTime date_value { get; set; }
        }

        /// <summary>
        /// Start of the parsed range. It is rebuilt on each successful Parse and keeps its old
        /// value if building it throws.
        /// </summary>
        public DateTime date_from;
        public DateTime date_to;
        /// <summary>
        /// Set only when the start gained a year, month or day. Time-only input leaves it false
        /// even though date_from is still rebuilt.
        /// </summary>
        public bool from_result = false;
        public bool to_result = false;
        /// <summary>
        /// Keys are upper-case because ParseString looks them up with data.ToUpper(), which makes
        /// matching case-insensitive.
        /// </summary>
        readonly Dictionary<string, int> months = new Dictionary<string, int>();
        /// <summary>
        /// Includes the four-letter forms TUES and THUR alongside the three-letter ones.
        /// </summary>
        readonly Dictionary<string, DayOfWeek> days = new Dictionary<string, DayOfWeek>();

        public NLPDateTime()
        {
            date_from = DateTime.Now;
            date_to = DateTime.Now;

            // September's short key is "SEPT", so a three-letter "Sep" does not match here and
            // ends up as an unknown word.
            months.Add("JAN", 1);
            months.Add("FEB", 2);
            months.Add("MAR", 3);
            months.Add("APR", 4);
            months.Add("MAY", 5);
            months.Add("JUN", 6);
            months.Add("JUL", 7);
            months.Add("AUG", 8);
            months.Add("SEPT", 9);
            months.Add("OCT", 10);
            months.Add("NOV", 11);
            months.Add("DEC", 12);

            // "MAY" is left out of the long list because it is already a key. Dictionary.Add
            // throws on a duplicate key, and that would fail the constructor.
            months.Add("JANUARY", 1);
            months.Add("FEBRUARY", 2);
            months.Add("MARCH", 3);
            months.Add("APRIL", 4);
            months.Add("JUNE", 6);
            months.Add("JULY", 7);
            months.Add("AUGUST", 8);
            months.Add("SEPTEMBER", 9);
            months.Add("OCTOBER", 10);
            months.Add("NOVEMBER", 11);
            months.Add("DECEMBER", 12);

            days.Add("MON", DayOfWeek.Monday);
            days.Add("TUE", DayOfWeek.Tuesday);
            days.Add("TUES", DayOfWeek.Tuesday);
            days.Add("WED", DayOfWeek.Wednesday);
            days.Add("THU", DayOfWeek.Thursday);
            days.Add("THUR", DayOfWeek.Thursday);
            days.Add("FRI", DayOfWeek.Friday);
            days.Add("SAT", DayOfWeek.Saturday);
            days.Add("SUN", DayOfWeek.Sunday);
            days.Add("MONDAY", DayOfWeek.Monday);
            days.Add("TUESDAY", DayOfWeek.Tuesday);
            days.Add("WEDNESDAY", DayOfWeek.Wednesday);
            days.Add("THURSDAY", DayOfWeek.Thursday);
            days.Add("FRIDAY", DayOfWeek.Friday);
            days.Add("SATURDAY", DayOfWeek.Saturday);
            days.Add("SUNDAY", DayOfWeek.Sunday);
        }

        public void Process()
        {
        }

        /// <summary>
        /// Branches are tested in order and the first match wins. For example, "August" ends in
        /// "st" but skips the ordinal branch because its first character is not a digit, and then
        /// matches the month table.
        /// </summary>
        part ParseString(string data)
        {
            part the_part = new part();

            the_part.data = data;

            // A trailing am/pm is stripped and the type is preset to TIMEVALUE, so a bare number
            // left behind, as in "5pm", is read as an hour by the numeric fallback. The length
            // check lets "am" or "pm" on its own pass through to the TIMEDESCRIPTOR branch.
            bool am = false;
            bool pm = false;
            if (data.ToLower().EndsWith("am") && data.Length > 2)
            {
                am = true;
                data = data.Substring(0, data.Length - 2);
                the_part.type = part.TYPE_TIMEVALUE;
            }
            else if (data.ToLower().EndsWith("pm") && data.Length > 2)
            {
                pm = true;
                data = data.Substring(0, data.Length - 2);
                the_part.type = part.TYPE_TIMEVALUE;
            }

            // Accepts exactly one colon with an integer on each side. For example, "7:30pm" is
            // split into hour 7 and minute 30, and pm turns it into 19:30. "1:2:3" and non-numeric
            // pieces become UNKNOWN.
            if (data.Contains(":"))
            {
                string[] split = data.Split(':');
                if (split.Length == 2)
                {
                    try
                    {
                        the_part.hour_number = int.Parse(split[0]);
                        the_part.minute_number = int.Parse(split[1]);
                        // Only hours 1 to 11 get 12 added, so "12:15pm" stays 12:15 while
                        // "12:15am" becomes 0:15.
                        if (pm == true && the_part.hour_number < 12 && the_part.hour_number > 0) the_part.hour_number += 12;
                        if (am == true && the_part.hour_number == 12) the_part.hour_number = 0;
                        the_part.type = part.TYPE_TIMEVALUE;
                    }
                    catch
                    {
                        the_part.type = part.TYPE_UNKNOWN;
                    }
                }
                else the_part.type = part.TYPE_UNKNOWN;
            }
            else if (data.Contains("."))
            {
                // A dot works the same as a colon, so "7.30" is read as 07:30.
                string[] split = data.Split('.');
                if (split.Length == 2)
                {
                    try
                    {
                        the_part.hour_number = int.Parse(split[0]);
                        the_part.minute_number = int.Parse(split[1]);
                        if (pm == true && the_part.hour_number < 12 && the_part.hour_number > 0) the_part.hour_number += 12;
                        if (am == true && the_part.hour_number == 12) the_part.hour_number = 0;
                        the_part.type = part.TYPE_TIMEVALUE;
                    }
                    catch
                    {
                        the_part.type = part.TYPE_UNKNOWN;
                    }
                }
                else the_part.type = part.TYPE_UNKNOWN;
            }
            else if (data.Contains("/"))
            {
                // Anything with a slash goes to DateTime.Parse, which follows the current
                // culture's date order. A parse failure turns the word into UNKNOWN.
                try
                {
                    the_part.date_value = DateTime.Parse(data);
                    the_part.type = part.TYPE_DATEVALUE;
                }
                catch
                {
                    the_part.type = part.TYPE_UNKNOWN;
                }
            }
            else if (data.ToLower() == "-" || data.ToLower() == "to")
            {
                // Parse toggles between filling the start and the end each time it meets one of
                // these words.
                the_part.type = part.TYPE_FLOWCHANGE;
            }
            else if (data.ToLower() == "past" || data.ToLower() == "last" || data.ToLower() == "next" || data.ToLower() == "previous" || data.ToLower() == "in")
            {
                // These words only set a direction. Parse's second pass uses a preceding DECREASE
                // to negate the count in front of a unit word.
                switch (data.ToLower())
                {
                    case "past": case "last": case "previous": the_part.type = part.TYPE_CALC_DECREASE; break;
                    case "next": case "in": the_part.type = part.TYPE_CALC_INCREASE; break;
                }
            }
            else if ((data.ToLower().EndsWith("st") || data.ToLower().EndsWith("nd") || data.ToLower().EndsWith("rd") || data.ToLower().EndsWith("th")) && data.Length > 2 && char.IsDigit(data[0]))
            {
                // Drops the two-letter ordinal suffix. For example, "21st" gives day 21, and
                // "2xth" fails int.Parse and becomes UNKNOWN.
                string day_text = data.Substring(0, data.Length - 2);
                try
                {
                    the_part.date_number = int.Parse(day_text);
                    the_part.type = part.TYPE_DATEDAY;
                }
                catch
                {
                    the_part.type = part.TYPE_UNKNOWN;
                }
            }
            else if (months.ContainsKey(data.ToUpper()))
            {
                // Month number comes from the table, e.g. "mar" gives 3.
                the_part.type = part.TYPE_DATEMONTH;
                int month = 0;
                months.TryGetValue(data.ToUpper(), out month);
                the_part.date_number = month;
            }
            else if (days.ContainsKey(data.ToUpper()))
            {
                // A weekday name resolves to its next occurrence, counting today, and keeps the
                // current time of day. For example, if today is Wednesday, "Fri" steps forward two
                // days and "Wed" gives today.
                the_part.type = part.TYPE_DATEVALUE;

                DayOfWeek dayOfWeek = DayOfWeek.Sunday;
                days.TryGetValue(data.ToUpper(), out dayOfWeek);
                var date = DateTime.Now;
                if (DateTime.Now.DayOfWeek != dayOfWeek)
                {
                    while (date.DayOfWeek != dayOfWeek)
                    {
                        date = date.AddDays(1);
                    }
                }

                the_part.date_value = date;
            }
            else if (data.ToLower() == "am" || data.ToLower() == "pm" || data.ToLower() == "at")
            {
                // These standalone words mark the number after them as an hour, which Parse
                // applies in its second pass. They write no value themselves.
                the_part.type = part.TYPE_TIMEDESCRIPTOR;

            }
            else if (data.ToLower() == "min" || data.ToLower() == "minute" || data.ToLower() == "mins" || data.ToLower() == "minutes" ||
                     data.ToLower() == "hour" || data.ToLower() == "hours" || data.ToLower() == "hr" || data.ToLower() == "hrs" ||
                     data.ToLower() == "day" || data.ToLower() == "days" ||
                     data.ToLower() == "week" || data.ToLower() == "weeks" || data.ToLower() == "wk" || data.ToLower() == "wks" ||
                     data.ToLower() == "month" || data.ToLower() == "months" || data.ToLower() == "mnth" || data.ToLower() == "mnths" ||
                     data.ToLower() == "year" || data.ToLower() == "years" || data.ToLower() == "yr" || data.ToLower() == "yrs")
            {
                // Unit words carry no count of their own, and their var_number stays 0. Parse
                // copies the unit type onto a preceding number.
                switch (data.ToLower())
                {
                    case "min": case "minute": case "mins": case "minutes": the_part.type = part.TYPE_BY_MIN; break;
                    case "hour": case "hours": case "hr": case "hrs": the_part.type = part.TYPE_BY_HOUR; break;
                    case "day": case "days": the_part.type = part.TYPE_BY_DAY; break;
                    case "week": case "weeks": case "wk": case "wks": the_part.type = part.TYPE_BY_WEEK; break;
                    case "month": case "months": case "mnth": case "mnths": the_part.type = part.TYPE_BY_MONTH; break;
                    case "year": case "years": case "yr": case "yrs": the_part.type = part.TYPE_BY_YEAR; break;
                }
            }
            else if (data.ToLower() == "today" || data.ToLower() == "tomorrow" ||
                     data.ToLower() == "noon" || data.ToLower() == "midday" || data.ToLower() == "lunch" ||
                     data.ToLower() == "eod" ||
                     data.ToLower() == "morning")
            {
                switch (data.ToLower())
                {
                    // "today" and "tomorrow" keep the current time of day. The time words set
                    // fixed clock times: noon, midday and lunch give 12:00, eod gives 17:00, and
                    // morning gives 10:00.
                    case "today": the_part.date_value = DateTime.Now; the_part.type = part.TYPE_DATEVALUE; break;
                    case "tomorrow": the_part.date_value = DateTime.Now.AddDays(1); the_part.type = part.TYPE_DATEVALUE; break;
                    case "noon": case "midday": case "lunch": the_part.hour_number = 12; the_part.minute_number = 0; the_part.type = part.TYPE_TIMEVALUE; break;
                    case "eod": the_part.hour_number = 17; the_part.minute_number = 0; the_part.type = part.TYPE_TIMEVALUE; break;
                    case "morning": the_part.hour_number = 10; the_part.minute_number = 0; the_part.type = part.TYPE_TIMEVALUE; break;
                }
            }
            else if (data.ToLower() == "st" || data.ToLower() == "nd" || data.ToLower() == "rd" || data.ToLower() == "th")
            {
                // Covers an ordinal suffix typed as a separate word, as in "21 st". Parse then
                // turns the number before it into a day.
                the_part.type = part.TYPE_DATEDESCRIPTOR;
            }
            else
            {
                // Words that are not integers end here as UNKNOWN, and Parse's passes skip them.
                try
                {
                    int number = int.Parse(data);

                    // Reached only after an am/pm suffix was stripped, e.g. "5pm" gives hour 17,
                    // "12am" gives hour 0, and the minute stays 0.
                    if (the_part.type == part.TYPE_TIMEVALUE)
                    {
                        the_part.hour_number = number;
                        if (pm == true && number < 12 && number > 0)
                        {
                            the_part.hour_number = number + 12;
                        }
                        else if (am == true && number == 12)
                        {
                            the_part.hour_number = 0;
                        }
                    }
                    else if (data.Length == 4)
                    {
                        // Any four-character integer counts as a year, e.g. "2026". Shorter years
                        // are recognized only after a month word, in Parse.
                        the_part.type = part.TYPE_DATEYEAR;
                        the_part.date_number = number;
                    }
                    else
                    {
                        the_part.type = part.TYPE_NUMBER;
                        the_part.var_number = number;
                    }
                }
                catch
                {
                    the_part.type = part.TYPE_UNKNOWN;
                }
            }
            return the_part;
        }
        /// <summary>
        /// Three passes over the words: classify each one, reclassify numbers by their neighbours,
        /// then fold every part into start and end fields. Later parts overwrite earlier ones for
        /// the same field and side.
        /// </summary>
        public void Parse()
        {
            // The flags are cleared first, so any exception or empty result leaves both false.
            from_result = false;
            to_result = false;
            // Splits on single spaces only, so extra spaces produce empty words, and those fall
            // through to UNKNOWN.
            string[] parts = this.Text.Split(new string[] { " " }, StringSplitOptions.None);
            // Tracks whether the current words fill the start or the end. It starts on the start
            // side.
            bool requested_from = true;

            // -1 marks a field as not given. The final DateTime construction swaps those for the
            // current time or for date_from's values.
            int vl_year_from = -1, vl_month_from = -1, vl_day_from = -1, vl_hour_from = -1, vl_minute_from = -1, vl_year_to = -1, vl_month_to = -1, vl_day_to = -1, vl_hour_to = -1, vl_minute_to = -1;
            bool has_end_date = false;

            try
            {
                List<part> parts_list = new List<part>();

                foreach (string vl in parts)
                    parts_list.Add(ParseString(vl));

                // IndexOf finds each part by reference, because part does not override Equals, so
                // duplicate words still resolve to their own positions.
                foreach (part vl in parts_list)
                {
                    switch (vl.type)
                    {
                        case part.TYPE_NUMBER:
                            // The last word has no next word to inspect. It only gets the
                            // previous-word checks further down.
                            if (parts_list.IndexOf(vl) != parts_list.Count - 1)
                            {
                                part vl_type_next_lookup = parts_list[parts_list.IndexOf(vl) + 1];

                                // A number before a unit word takes that unit's type and keeps its
                                // count in var_number. For example, in "last 2 weeks" the "2"
                                // becomes TYPE_BY_WEEK with var_number -2. The unit word keeps
                                // var_number 0, so the third pass ignores it.
                                if (vl_type_next_lookup.type >= part.TYPE_BY_MIN && vl_type_next_lookup.type <= part.TYPE_BY_YEAR)
                                {
                                    vl.type = vl_type_next_lookup.type;

                                    if (parts_list.IndexOf(vl) != 0)
                                    {
                                        part vl_type_prev_lookup = parts_list[parts_list.IndexOf(vl) - 1];
                                        if (vl_type_prev_lookup.type == part.TYPE_CALC_DECREASE)
                                        {
                                            vl.var_number = vl.var_number * -1;
                                        }
                                    }
                                }

                                // A number before a separate ordinal suffix or before a month name
                                // becomes the day, as in "21 st" or "21 March".
                                if (vl_type_next_lookup.type == part.TYPE_DATEDESCRIPTOR)
                                {
                                    vl.type = part.TYPE_DATEDAY;
                                    vl.date_number = vl.var_number;
                                }
                                else if (vl_type_next_lookup.type == part.TYPE_DATEMONTH)
                                {
                                    vl.type = part.TYPE_DATEDAY;
                                    vl.date_number = vl.var_number;
                                }
                            }

                            // Only numbers still unclassified get checked against the previous
                            // word.
                            if (vl.type == part.TYPE_NUMBER)
                            {
                                if (parts_list.IndexOf(vl) != 0)
                                {
                                    part vl_type_prev_lookup = parts_list[parts_list.IndexOf(vl) - 1];
                                    if (vl_type_prev_lookup.type == part.TYPE_DATEMONTH)
                                    {
                                        // A number after a month name is read as a year, and
                                        // two-digit values get 2000 added. For example, "March 25"
                                        // gives month 3 and year 2025, not day 25.
                                        vl.type = part.TYPE_DATEYEAR;
                                        vl.date_number = vl.var_number;
                                        if (vl.var_number < 100)
                                        {
                                            vl.date_number = 2000 + vl.var_number;
                                        }
                                    }
                                    else if (vl_type_prev_lookup.type == part.TYPE_TIMEDESCRIPTOR)
                                    {
                                        // A number after "at", "am" or "pm" becomes an hour with
                                        // minute 0. For example, "at 5" gives 05:00, because no
                                        // am/pm adjustment is applied on this path.
                                        vl.type = part.TYPE_TIMEVALUE;
                                        vl.hour_number = vl.var_number;
                                    }

                                }
                            }
                            break;
                    }
                }

                // Third pass. Every value goes to the side selected by requested_from at that
                // point in the word order.
                foreach (part vl in parts_list)
                {
                    switch (vl.type)
                    {
                        case part.TYPE_FLOWCHANGE:
                            // Each toggle flips sides, so a second "-" or "to" sends later words
                            // back to the start.
                            requested_from = !requested_from;
                            break;
                        case part.TYPE_BY_MIN:
                            // A zero count means a bare unit word or a literal "0 minutes", and it
                            // changes nothing.
                            if (vl.var_number != 0)
                            {
                                // Minute and hour offsets fill all five fields. Day, week, month
                                // and year offsets below fill only the date, so the hour and
                                // minute come from other words or from the current time.
                                vl.date_value = DateTime.Now.AddMinutes(vl.var_number);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                    vl_hour_from = vl.date_value.Hour;
                                    vl_minute_from = vl.date_value.Minute;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    vl_hour_to = vl.date_value.Hour;
                                    vl_minute_to = vl.date_value.Minute;
                                    has_end_date = true;
                                }
                            }
                            break;
                        case part.TYPE_BY_HOUR:
                            if (vl.var_number != 0)
                            {
                                vl.date_value = DateTime.Now.AddHours(vl.var_number);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                    vl_hour_from = vl.date_value.Hour;
                                    vl_minute_from = vl.date_value.Minute;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    vl_hour_to = vl.date_value.Hour;
                                    vl_minute_to = vl.date_value.Minute;
                                    has_end_date = true;
                                }
                            }
                            break;
                        case part.TYPE_BY_DAY:
                            if (vl.var_number != 0)
                            {
                                // "next 3 days" sets the start date three days from now. The time
                                // of day is not set here.
                                vl.date_value = DateTime.Now.AddDays(vl.var_number);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    has_end_date = true;
                                }
                            }
                            break;
                        case part.TYPE_BY_MONTH:
                            if (vl.var_number != 0)
                            {
                                vl.date_value = DateTime.Now.AddMonths(vl.var_number);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    has_end_date = true;
                                }
                            }
                            break;
                        case part.TYPE_BY_WEEK:
                            if (vl.var_number != 0)
                            {
                                // A week is counted as seven days, e.g. "in 2 weeks" adds 14 days.
                                vl.date_value = DateTime.Now.AddDays(vl.var_number * 7);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    has_end_date = true;
                                }
                            }
                            break;
                        case part.TYPE_BY_YEAR:
                            if (vl.var_number != 0)
                            {
                                vl.date_value = DateTime.Now.AddYears(vl.var_number);
                                if (requested_from)
                                {
                                    vl_year_from = vl.date_value.Year;
                                    vl_month_from = vl.date_value.Month;
                                    vl_day_from = vl.date_value.Day;
                                }
                                else
                                {
                                    vl_year_to = vl.date_value.Year;
                                    vl_month_to = vl.date_value.Month;
                                    vl_day_to = vl.date_value.Day;
                                    has_end_date = true;
                                }
                            }
                            break;
                        // Only the date part of date_value is used. Times come from separate
                        // TIMEVALUE parts.
                        case part.TYPE_DATEVALUE:
                            if (requested_from)
                            {
                                vl_year_from = vl.date_value.Year;
                                vl_month_from = vl.date_value.Month;
                                vl_day_from = vl.date_value.Day;
                            }
                            else
                            {
                                vl_year_to = vl.date_value.Year;
                                vl_month_to = vl.date_value.Month;
                                vl_day_to = vl.date_value.Day;
                                has_end_date = true;
                            }
                            break;
                        // Sets only the day. For example, "5th" alone keeps the current month and
                        // year once the fallbacks apply.
                        case part.TYPE_DATEDAY:
                            if (requested_from)
                                vl_day_from = vl.date_number;
                            else
                            {
                                vl_day_to = vl.date_number;
                                has_end_date = true;
                            }
                            break;
                        case part.TYPE_DATEMONTH:
                            if (requested_from)
                                vl_month_from = vl.date_number;
                            else
                            {
                                vl_month_to = vl.date_number;
                                has_end_date = true;
                            }
                            break;
                        case part.TYPE_DATEYEAR:
                            if (requested_from)
                                vl_year_from = vl.date_number;
                            else
                            {
                                vl_year_to = vl.date_number;
                                has_end_date = true;
                            }
                            break;
                        // Hour and minute always come as a pair, so a TIMEVALUE with minute 0
                        // overrides any earlier minute on the same side.
                        case part.TYPE_TIMEVALUE:
                            if (requested_from)
                            {
                                vl_hour_from = vl.hour_number;
                                vl_minute_from = vl.minute_number;
                            }
                            else
                            {
                                vl_hour_to = vl.hour_number;
                                vl_minute_to = vl.minute_number;
                                has_end_date = true;
                            }
                            break;
                    }
                }

                // Only date fields count toward the flags. "5pm" alone leaves from_result false.
                if (vl_year_from > 0 || vl_month_from > 0 || vl_day_from > 0)
                {
                    from_result = true;
                }
                if (vl_year_to > 0 || vl_month_to > 0 || vl_day_to > 0)
                {
                    to_result = true;
                }

                // Missing start fields take the current date and time, and seconds are always 0.
                // An impossible combination, such as day 31 in April or hour 25, makes the
                // DateTime constructor throw, and the catch below clears both flags.
                this.date_from = new DateTime(vl_year_from < 0 ? DateTime.Now.Date.Year : vl_year_from,
                                              vl_month_from < 0 ? DateTime.Now.Date.Month : vl_month_from,
                                              vl_day_from < 0 ? DateTime.Now.Date.Day : vl_day_from,
                                              vl_hour_from < 0 ? DateTime.Now.Hour : vl_hour_from,
                                              vl_minute_from < 0 ? DateTime.Now.Minute : vl_minute_from,
                                              0);

                if (to_result)
                {
                    // Missing end fields copy date_from's. For example, "June 5th - 8th" yields an
                    // end of June 8 in the same year and at the same time as the start.
                    this.date_to = new DateTime(vl_year_to < 0 ? this.date_from.Date.Year : vl_year_to,
                                                vl_month_to < 0 ? this.date_from.Date.Month : vl_month_to,
                                                vl_day_to < 0 ? this.date_from.Date.Day : vl_day_to,
                                                vl_hour_to < 0 ? this.date_from.Hour : vl_hour_to,
                                                vl_minute_to < 0 ? this.date_from.Minute : vl_minute_to,
                                                0);
                    to_result = true;
                }
                else
                {
                    // With no end date given, an end time still produces a same-day end if it is
                    // later than the start. For example, "5pm - 7pm" gives an end at 19:00 today.
                    // When no end hour was given, both hours are -1 or the end is -1, so no end is
                    // produced. "9pm - 1am" produces no end either, because 1 is earlier than 21.
                    if (vl_hour_to > vl_hour_from)
                    {
                        this.date_to = new DateTime(this.date_from.Date.Year, this.date_from.Date.Month, this.date_from.Date.Day, vl_hour_to, vl_minute_to > -1 ? vl_minute_to : 0, 0);
                        to_result = true;
                    }
                    else if (vl_hour_to == vl_hour_from)
                    {
                        // Equal hours need a later minute, as in "5:00pm - 5:30pm". Otherwise
                        // date_to keeps its previous value.
                        if (vl_minute_to > vl_minute_from)
                        {
                            this.date_to = new DateTime(this.date_from.Date.Year, this.date_from.Date.Month, this.date_from.Date.Day, vl_hour_to, vl_minute_to, 0);
                            to_result = true;
                        }
                    }
                }
            }
            catch
            {
                // Any exception, such as an out-of-range DateTime, reports failure. date_from and
                // date_to keep whatever was last assigned to them.
                from_result = false;
                to_result = false;
            }
        }
    }
}
