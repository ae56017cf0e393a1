namespace Onboard.UI.Models
{
    /// <summary>
    /// Simple struct to handle time input for hour, minute and second.
    /// Created as an interface to Scheduler component.
    /// </summary>
    public struct Time
    {
        /// <summary>
        /// No constructor checks ranges; values outside the documented ranges reach DateTime in
        /// ScheduleWeeklyTask, which throws on them.
        /// </summary>
        private readonly int hour;
        private readonly int minute;
        private readonly int second;

        /// <summary>
        /// Hour should be between 0..23.
        /// </summary>
        public int Hour
        {
            get { return this.hour; }
        }

        /// <summary>
        /// Minute shuold be between 0..59.
        /// </summary>
        public int Minute
        {
            get { return this.minute; }
        }

        /// <summary>
        /// Second should be between 0..59.
        /// </summary>
        public int Second
        {
            get { return this.second; }
        }

        /// <summary>
        /// Constructor sets hours. Minutes and seconds are default.
        /// </summary>
        /// <param name="hour">Hour as int value.</param>
        public Time(int hour)
        {
            this.hour = hour;
            this.minute = 0;
            this.second = 0;
        }

        /// <summary>
        /// Constructor with hour and minute parameters.
        /// Seconds are default unless specified in another constructor.
        /// </summary>
        /// <param name="hour">Hour as int value.</param>
        /// <param name="minute">Minute as int value.</param>
        public Time(int hour, int minute)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = 0;
        }

        /// <summary>
        /// Constructor initilizes all three values.
        /// </summary>
        /// <param name="hour">Hour as int value.</param>
        /// <param name="minute">Minute as int value.</param>
        /// <param name="second">Second as int value.</param>
        public Time(int hour, int minute, int second)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = second;
        }
    }
}
