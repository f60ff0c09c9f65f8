/*
 * The holiday switch a mod binds in its own config file: ChristmasMode Auto (December), On or Off.
 * Changed is raised with the new On whenever a change of the setting flips it.
 */
using System;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace HolidayShared
{
    internal sealed class Holiday
    {
        private readonly ConfigEntry<ChristmasMode> _mode;
        private bool _on;

        internal event Action<bool> Changed;

        internal Holiday(ConfigFile config, ManualLogSource log, string mod)
        {
            _mode = config.Bind("Holiday", "ChristmasMode", ChristmasMode.Auto,
                "Christmas mode for " + mod + ": Auto (on in December), On or Off.");
            _on = On;
            _mode.SettingChanged += (_, _) =>
            {
                bool was = _on;
                _on = On;
                log.LogInfo("Christmas mode " + Mode + " (" + (_on ? "on" : "off") + ")");
                if (_on != was) Changed?.Invoke(_on);
            };
        }

        internal ChristmasMode Mode
        {
            get => _mode.Value;
            set => _mode.Value = value;
        }

        internal bool On => OnAt(DateTime.Now);

        internal bool OnAt(DateTime date) => Mode == ChristmasMode.On || (Mode == ChristmasMode.Auto && date.Month == 12);
    }
}
