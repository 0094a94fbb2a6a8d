/*
 * Picks a splash image path from the local date: December and January are checked first, then 9–15
 * August, then 30 August to 5 September; any other date gets the plain splash.
 */
using System;

namespace Welletec.Pilot.Common
{
    public class AppearenceManager
    {
        public static string GetSplashPath()
        {
            var now = DateTime.Now;
            var month = now.Month;
            var day = now.Day;

            if (month == 12 || month == 1)
            {
                return @"Images/SplashScreen_HappyNewYear.png";
            }
            if (month == 8 && day >= 9 && day <= 15)
            {
                return @"Images/SplashScreen_BuildersDay.png";
            }
            // The window spans a month change, so it needs two ranges.
            if ((month == 8 && day >= 30 && day <= 31) || (month == 9 && day >= 1 && day <= 5))
            {
                return @"Images/SplashScreen_KnowledgeDay.png";
            }

            return @"Images/SplashScreen.png";
        }
    }
}
