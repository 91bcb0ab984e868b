/*
 * Reports the current UTC time from DateTime.UtcNow through IClock.
 */
using System;

namespace AppCore
{
    public class Clock : IClock
    {
        public DateTime UtcTimeNow
        {
            get
            {
                return DateTime.UtcNow;
            }
        }
    }
}
