using System;
using StardewModdingAPI;

namespace SpicesOfLifeStardew
{
    /// <summary>
    /// The part of Generic Mod Config Menu's API that this mod calls; SMAPI maps it onto that mod's
    /// own API by method name and parameter types.
    /// </summary>
    public interface IGenericModConfigMenuApi
    {
        void Register(IManifest mod, Action reset, Action save);

        void AddSectionTitle(IManifest mod, Func<string> text);

        void AddNumberOption(IManifest mod, Func<int> getValue, Action<int> setValue, Func<string> name, Func<string> tooltip, int? min, int? max);

        void AddKeybind(IManifest mod, Func<SButton> getValue, Action<SButton> setValue, Func<string> name, Func<string> tooltip);
    }
}
