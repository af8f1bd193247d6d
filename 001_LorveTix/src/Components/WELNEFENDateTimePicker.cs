using System;
using System.Windows.Controls;

namespace LorveTix.Components
{
    /// <summary>
    /// Date picker of the dashboard and income views.
    /// </summary>
    public class WELNEFENDateTimePicker : DatePicker
    {
        public DateTime? Selected_Date
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }

        /// <summary>
        /// The earliest date the calendar offers.
        /// </summary>
        public DateTime CalendarStartDate
        {
            get { return DisplayDateStart.GetValueOrDefault(); }
            set { DisplayDateStart = value; }
        }
    }
}
