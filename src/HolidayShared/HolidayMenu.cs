/*
 * The holiday switch on a mod's menu tab: one button that steps Auto, On, Off.
 */
using ModMenu;

namespace HolidayShared
{
    internal static class HolidayMenu
    {
        internal static void Register(string tab, Holiday holiday)
        {
            MenuApi.Button(tab, "Christmas mode", () =>
            {
                holiday.Mode = holiday.Mode == ChristmasMode.Auto ? ChristmasMode.On
                    : holiday.Mode == ChristmasMode.On ? ChristmasMode.Off : ChristmasMode.Auto;
                return "Christmas mode: " + holiday.Mode + (holiday.On ? " (on)" : " (off)");
            }, tip: "Auto is on in December; steps Auto, On, Off");
        }
    }
}
