
namespace Onboard.UI.Models
{
    /// <summary>
    /// Represents an hour and provides utility info
    /// about it in various representation without with
    /// leading zeroes.
    /// </summary>
    public class HourInfo
    {
        public short Hour { get; set; }
        public short HourInTwelveHourFormat
        {
            get
            {
                // Hours 0 to 12 are returned unchanged, so hour 0 gives 0, not 12.
                if (Hour <= 12)
                    return Hour;

                return (short)(Hour - 12);
            }
        }
        public HourInfo(short hour)
        {
            Hour = hour;
        }
        public override string ToString()
        {
            if (Hour == 12)
                return "12 PM";

            // Hour 24 stands for midnight, and 13 to 23 become 1 PM to 11 PM.
            if (Hour == 24)
                return "12 AM";

            if (Hour <= 12)
                return Hour + " AM";

            return (Hour - 12) + " PM";
        }
    }
}
