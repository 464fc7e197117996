using System;
using System.Drawing;
using System.Windows.Forms;

namespace qualenix
{
    /// <summary>
    /// From-to date picker shown in the period dialog of the pack panels.
    /// </summary>
    public class PeriodControl : UserControl
    {
        private readonly DateTimePicker dtFrom;
        private readonly DateTimePicker dtTo;

        public PeriodControl()
        {
            Label lbFrom = new Label { Text = "с", AutoSize = true, Location = new Point(4, 8) };
            Label lbTo = new Label { Text = "по", AutoSize = true, Location = new Point(4, 36) };
            dtFrom = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(32, 4), Width = 150 };
            dtTo = new DateTimePicker { Format = DateTimePickerFormat.Short, Location = new Point(32, 32), Width = 150 };
            Controls.AddRange(new Control[] { lbFrom, dtFrom, lbTo, dtTo });
            Size = new Size(190, 60);
            Text = "Период";
        }

        /// <summary>
        /// A date the picker cannot show (e.g. an unset DateTime.MinValue) becomes today.
        /// </summary>
        private static DateTime InRange(DateTime value)
        {
            return value < DateTimePicker.MinimumDateTime || value > DateTimePicker.MaximumDateTime ? DateTime.Today : value.Date;
        }

        /// <summary>
        /// First day of the period (the date part only).
        /// </summary>
        public DateTime FromDate
        {
            get { return dtFrom.Value.Date; }
            set { dtFrom.Value = InRange(value); }
        }

        /// <summary>
        /// Last day of the period (the date part only).
        /// </summary>
        public DateTime ToDate
        {
            get { return dtTo.Value.Date; }
            set { dtTo.Value = InRange(value); }
        }
    }
}
