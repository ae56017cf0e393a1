using System;
using System.ComponentModel;
using System.Reflection;

namespace Onboard.UI.Extensions
{
    public static class EnumExtension
    {
        /// <summary>
        /// The text of the value's [Description], or its name when it has none.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            DescriptionAttribute description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description?.Description ?? value.ToString();
        }

        /// <summary>
        /// The day after, Saturday being followed by Sunday.
        /// </summary>
        public static DayOfWeek NextDay(this DayOfWeek day)
        {
            return (DayOfWeek)(((int)day + 1) % 7);
        }
    }
}
