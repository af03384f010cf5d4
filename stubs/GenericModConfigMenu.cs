// Stand-in for the Generic Mod Config Menu mod: the API it hands to other mods. It keeps what they
// register, lists the options, sets a value through the registered setter, and runs the
// registered save and reset, as its menu's fields and buttons would.
using System;
using System.Collections.Generic;
using System.Linq;

namespace StardewModdingAPI
{
    public class GenericModConfigMenu
    {
        public const string UniqueID = "spacechase0.GenericModConfigMenu";

        private class Option
        {
            public Func<string> Name;
            public Func<string> Tooltip;
            public Func<string> GetValue;
            public Action<string> SetValue;
        }

        private readonly List<(Action Reset, Action Save)> Registered = new List<(Action, Action)>();
        private readonly List<Option> Options = new List<Option>();

        public void Register(IManifest mod, Action reset, Action save) => Registered.Add((reset, save));

        public void AddSectionTitle(IManifest mod, Func<string> text) => Options.Add(new Option { Name = text });

        public void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string> tooltip, int? min, int? max)
        {
            Options.Add(new Option
            {
                Name = name,
                Tooltip = tooltip,
                GetValue = () => $"{getValue()} ({min}-{max})",
                SetValue = text =>
                {
                    int value = int.Parse(text);
                    // The menu's slider cannot go past its bounds.
                    if (value < (min ?? int.MinValue) || value > (max ?? int.MaxValue))
                        throw new ArgumentOutOfRangeException(null, $"{value} is outside {min}-{max}.");
                    setValue(value);
                }
            });
        }

        public void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip)
        {
            Options.Add(new Option
            {
                Name = name,
                Tooltip = tooltip,
                GetValue = () => getValue().ToString(),
                SetValue = text => setValue(Enum.Parse<SButton>(text, true))
            });
        }

        /// <summary>A line per option: section titles, then each option's name, value and tooltip.</summary>
        public IEnumerable<string> List() => Options.Select(o => o.GetValue == null
            ? $"[{o.Name()}]"
            : $"  {o.Name()} = {o.GetValue()}" + (o.Tooltip == null ? "" : $"  ({o.Tooltip()})"));

        public void Set(string name, string value)
        {
            Option option = Options.FirstOrDefault(o => o.SetValue != null && string.Equals(o.Name(), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new KeyNotFoundException($"No option named '{name}'.");
            option.SetValue(value);
        }

        public void Save() => Registered.ForEach(r => r.Save());

        public void Reset() => Registered.ForEach(r => r.Reset());
    }
}
