/*
 * Serializable pair of start and end hours for one day, set only by the constructor, with two
 * derived checks: full access when the range is exactly 0 to 24, and no access when start equals
 * end.
 */
using System;
namespace Onboard.UI.Scheduler
{
    [Serializable]
    public class DayAccessInfo
    {
        #region Private Fields
        private short _startHour;
        private short _endHour;
        #endregion

        #region Public properties

        public short StartHour
        {
            get
            {
                return _startHour;
            }
        }

        public short EndHour
        {
            get
            {
                return _endHour;
            }
        }
        public bool IsFullDayAccess
        {
            get
            {
                return _startHour == 0 && _endHour == 24;
            }
        }

        public bool IsNoAccess
        {
            get
            {
                // Any equal pair counts, such as 9 to 9 or 0 to 0; the constructor checks neither
                // order nor range, so 10 to 8 is neither full nor no access.
                return _startHour == _endHour;
            }
        }
        #endregion

        #region Constructor
        public DayAccessInfo(short startHour, short endHour)
        {
            _startHour = startHour;
            _endHour = endHour;
        }
        #endregion

    }
}
