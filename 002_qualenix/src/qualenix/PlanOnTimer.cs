/*
 * Holds one timer schedule entry made up of a month, a day, an hour and a minute, where 0 for
 * month and day, and -1 for hour and minute, mean "every". Value renders the entry as a date-like
 * pattern, and the string constructor reads the same fixed positions back. ToString gives a
 * readable Russian description for the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace qualenix
{
    /// <summary>
    /// Описывает события, выполняемые по таймеру
    /// </summary>
    [DisplayName("Планирование")]
    public sealed class PlanOnTimer
    {
        /// <summary>
        /// Month and day use 0 for "every", while hour and minute start at -1 for "every", because
        /// 0 is a valid hour or minute.
        /// </summary>
        private int m;
        private int d;
        private int h = -1;
        private int n = -1;

        /// <summary>
        /// Значение в формате даты
        /// </summary>
        [Browsable(false)]
        public string Value
        {
            get
            {
                // For example, m=3, d=0, h=14 and n=-1 give "yyyy-03-ddT14:mm:ss", with the
                // placeholder letters kept for the "every" parts.
                string month = 0 == m ? "MM" : m.ToString("00");
                string day = 0 == d ? "dd" : d.ToString("00");
                string hour = -1 == h ? "HH" : h.ToString("00");
                string min = -1 == n ? "mm" : n.ToString("00");
                return string.Format("yyyy-{0}-{1}T{2}:{3}:ss", month, day, hour, min);
            }
        }

        /// <summary>
        /// Месяц
        /// </summary>
        [DisplayName("1.Месяц")]
        [DefaultValue(Месяцы.Каждый)]
        public Месяцы Month
        {
            get
            {
                // Direct cast between the enum and the stored int, with no range check in either
                // direction.
                return (Месяцы) m;
            }
            set
            {
                m = (int) value;
            }
        }

        /// <summary>
        /// День
        /// </summary>
        [DisplayName("2.Число")]
        [DefaultValue(0)]
        public int Day
        {
            get
            {
                return d;
            }
            set
            {
                // 0 is accepted and means every day; values outside 0..31 throw.
                if (value < 0 || value > 31)
                    throw new Exception("Значение должно быть от 0 до 31");
                d = value;
            }
        }

        /// <summary>
        /// Час
        /// </summary>
        [DisplayName("3.Час")]
        [DefaultValue(-1)]
        public int Hour
        {
            get
            {
                return h;
            }
            set
            {
                // -1 is accepted and means every hour; the setter rejects values outside -1..60.
                if (value < -1 || value > 60)
                    throw new Exception("Значение должно быть от -1 до 60");
                h = value;
            }
        }

        /// <summary>
        /// Минута
        /// </summary>
        [DisplayName("4.Минута")]
        [DefaultValue(-1)]
        public int Minute
        {
            get
            {
                return n;
            }
            set
            {
                if (value < -1 || value > 60)
                    throw new Exception("Значение должно быть от -1 до 60");
                n = value;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        public PlanOnTimer()
        {
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="month">Месяц</param>
        /// <param name="day">День</param>
        /// <param name="hour">Час</param>
        /// <param name="min">Минута</param>
        public PlanOnTimer(int month, int day, int hour, int min) : this()
        {
            // Values are stored without the range checks the property setters apply.
            m = month;
            d = day;
            h = hour;
            n = min;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="s">Объект типа DateTime в виде строки</param>
        public PlanOnTimer(string s) : this()
        {
            try
            {
                // Reads fixed offsets that match the layout of Value: month at index 5, day at 8,
                // hour at 11 and minute at 14, each two characters long.
                m = Utils.ExtractInt(s, 5, 2);
                // A negative month or day is clamped to 0 ("every"), while hour and minute keep
                // whatever ExtractInt returned.
                if (m < 0) m = 0;
                d = Utils.ExtractInt(s, 8, 2);
                if (d < 0) d = 0;
                h = Utils.ExtractInt(s, 11, 2);
                // If parsing throws, the exception is swallowed; fields set before the failure
                // keep their parsed values and the rest keep their defaults.
                n = Utils.ExtractInt(s, 14, 2);
            }
            catch { }
        }

        /// <summary>
        /// Представление объекта в виде строки
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // For example, Hour -1, Minute 30 and Day 15 give "каждый час 30 мин. 15 числа "
            // followed by the month name and " мес.".
            string hour = Hour == -1 ? "каждый" : "в " + Hour.ToString();
            string min = Minute == -1 ? "каждую" : Minute.ToString("00");
            string day = Day == 0 ? " каждый день " : Day.ToString() + " числа ";
            return string.Format("{0} час {1} мин. {2}{3} мес.", hour, min, day, (Месяцы) m);
        }
    }
}
