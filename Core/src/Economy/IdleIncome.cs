using System;

namespace Core.Economy
{
    /// <summary>Пассивный доход от «дровосеков», считается по времени вне сессии.</summary>
    public static class IdleIncome
    {
        /// <summary>
        /// Сколько углей набежало за прошедшее время и какой момент считать новым «прошлым».
        /// Остаток времени не обнуляется, а переносится — иначе мелкие бонусы терялись бы на каждом запуске.
        /// </summary>
        public static int Collect(DateTime lastTickUtc, DateTime nowUtc, float embersPerMinute, out DateTime newLastTickUtc)
        {
            // A zero rate or a clock that went backwards earns nothing. The later of the two times
            // is kept, so time already paid for is not counted again.
            if (embersPerMinute <= 0f || nowUtc <= lastTickUtc)
            {
                newLastTickUtc = nowUtc > lastTickUtc ? nowUtc : lastTickUtc;
                return 0;
            }

            var minutes = (nowUtc - lastTickUtc).TotalMinutes;
            var earned = (int)Math.Floor(minutes * embersPerMinute);

            // Advance only by the time actually paid for: 2.5 minutes at 1 per minute pays 2 and
            // moves the tick 2 minutes, carrying 0.5 forward.
            newLastTickUtc = lastTickUtc.AddMinutes(earned / (double)embersPerMinute);
            return earned;
        }
    }
}
