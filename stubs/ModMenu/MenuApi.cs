// Stand-in for the mod menu's MenuApi: Button, Toggle, Setting and Tuning keep the controls per tab in order (a
// label registered again replaces its control). Press, Flip, Set and List (stand-in only) use a control as a player
// would: a guard's refusal comes back as the answer, else the control's own answer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;

namespace ModMenu;

public static class MenuApi
{
    private class Control
    {
        public string Label;
        public Func<string> Action;
        public Func<bool> Get;
        public Func<bool, string> Set;
        public ConfigEntry<float> Entry;
        public Func<string> Guard;
        public bool Refresh;
        public bool LeftOrEither;
        public string Tip;
    }

    private static readonly Dictionary<string, List<Control>> Tabs = new();

    private static void Add(string tab, Control c)
    {
        if (!Tabs.TryGetValue(tab, out var list)) Tabs[tab] = list = new List<Control>();
        int i = list.FindIndex(x => x.Label == c.Label);
        if (i >= 0) list[i] = c; else list.Add(c);
    }

    public static void Button(string tab, string label, Func<string> action, bool refresh = false, bool leftOrEither = false, Func<string> guard = null, string tip = null)
        => Add(tab, new Control { Label = label, Action = action, Refresh = refresh, LeftOrEither = leftOrEither, Guard = guard, Tip = tip });

    public static void Toggle(string tab, string label, Func<bool> get, Func<bool, string> set, bool refresh = false, bool leftOrEither = false, Func<string> guard = null, string tip = null)
        => Add(tab, new Control { Label = label, Get = get, Set = set, Refresh = refresh, LeftOrEither = leftOrEither, Guard = guard, Tip = tip });

    public static void Setting(string tab, ConfigEntry<float> entry, string label, bool refresh = false, string tip = null)
        => Add(tab, new Control { Label = label, Entry = entry, Refresh = refresh, Tip = tip });

    public static void Tuning(Action register) => register();

    private static List<Control> Controls(string tab) => Tabs.TryGetValue(tab, out var list) ? list : new List<Control>();

    // Stand-in only: the labels of a tab, in order.
    public static List<string> List(string tab) => Controls(tab).Select(c => c.Label).ToList();

    private static Control Find(string tab, string label)
        => Controls(tab).FirstOrDefault(c => c.Label == label) ?? throw new KeyNotFoundException($"no control \"{label}\" on tab \"{tab}\"");

    // Stand-in only: press a button.
    public static string Press(string tab, string label)
    {
        var c = Find(tab, label);
        return c.Guard?.Invoke() ?? c.Action();
    }

    // Stand-in only: flip a toggle.
    public static string Flip(string tab, string label)
    {
        var c = Find(tab, label);
        return c.Guard?.Invoke() ?? c.Set(!c.Get());
    }

    // Stand-in only: set a setting; the entry clamps the value itself.
    public static string Set(string tab, string label, float value)
    {
        var c = Find(tab, label);
        c.Entry.Value = value;
        return label + ": " + c.Entry.Value.ToString(CultureInfo.InvariantCulture);
    }
}
