/*
 * Turns an hour-of-day float into a TimeSpan within one day.
 */
using System;

namespace Eltador.Renderer
{
    public static class RendererTimeConverter
    {
        public static TimeSpan ConvertFromHour(float hour)
        {
            // Normalize value and make it 24 modulo clock.
            hour %= 24f;
            // In C#, % keeps the sign of the dividend, so -3 stays -3 and becomes 21 here, while
            // 27 becomes 3.
            if (hour < 0)
            {
                hour = 24 + hour;
            }

            return TimeSpan.FromHours(hour);
        }
    }
}
