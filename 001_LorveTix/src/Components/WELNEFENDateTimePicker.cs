using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace LorveTix.Components
{
    /// <summary>
    /// Date and time picker of the dashboard and income views: the field shows and takes a date with
    /// its time of day; a day picked in the calendar keeps the time of day the field held.
    /// </summary>
    public class WELNEFENDateTimePicker : DockPanel
    {
        readonly TextBox tbx_date = new TextBox() { VerticalContentAlignment = VerticalAlignment.Center };
        readonly Calendar cal_date = new Calendar();
        readonly Popup pop_calendar;

        public WELNEFENDateTimePicker()
        {
            Button btn_calendar = new Button() { Content = "...", Padding = new Thickness(4, 0, 4, 0) };
            pop_calendar = new Popup() { Child = cal_date, PlacementTarget = this, StaysOpen = false };
            btn_calendar.Click += Btn_calendar_Click;
            cal_date.SelectedDatesChanged += Cal_date_SelectedDatesChanged;
            SetDock(btn_calendar, Dock.Right);
            Children.Add(btn_calendar);
            Children.Add(pop_calendar);
            Children.Add(tbx_date);
        }

        /// <summary>
        /// The date and time in the field, null when the field holds none.
        /// </summary>
        public DateTime? Selected_Date
        {
            get
            {
                DateTime value;
                if (DateTime.TryParse(tbx_date.Text, out value)) return value;
                return null;
            }
            set { tbx_date.Text = value.HasValue ? value.Value.ToString("g") : ""; }
        }

        /// <summary>
        /// The earliest date the calendar offers.
        /// </summary>
        public DateTime CalendarStartDate
        {
            get { return cal_date.DisplayDateStart.GetValueOrDefault(); }
            set { cal_date.DisplayDateStart = value; }
        }

        private void Btn_calendar_Click(object sender, RoutedEventArgs e)
        {
            cal_date.SelectedDate = null;
            cal_date.DisplayDate = Selected_Date ?? DateTime.Today;
            pop_calendar.IsOpen = true;
        }

        private void Cal_date_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!cal_date.SelectedDate.HasValue) return;

            DateTime? current = Selected_Date;
            Selected_Date = cal_date.SelectedDate.Value.Date + (current.HasValue ? current.Value.TimeOfDay : TimeSpan.Zero);
            pop_calendar.IsOpen = false;
        }
    }
}
