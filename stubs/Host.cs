// Stand-in for the host: SMAPI's loader and the game's loop, as one object used by the example and
// the tests. It loads a mod from its folder, raises its events, loads assets through it, keeps the
// player in a save file, and passes the player's actions on. All of it runs on one game thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Newtonsoft.Json;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.GameData.Objects;
using StardewValley.GameData.Shops;
using StardewValley.Menus;

namespace StardewModdingAPI
{
    public class Host
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();
        private static Thread GameThread;

        /// <summary>Runs the action on the game thread, which made the graphics device.</summary>
        public static void Run(Action action)
        {
            lock (Work)
            {
                if (GameThread == null)
                {
                    GameThread = new Thread(() =>
                    {
                        foreach (Action next in Work.GetConsumingEnumerable())
                            next();
                    }) { IsBackground = true };
                    GameThread.Start();
                    Run(Screen.Create);
                }
            }
            if (Thread.CurrentThread == GameThread)
            {
                action();
                return;
            }
            ExceptionDispatchInfo error = null;
            using var done = new ManualResetEventSlim();
            Work.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }

        private class GameData
        {
            public Dictionary<string, ObjectData> Objects { get; set; }
            public Dictionary<string, ShopData> Shops { get; set; }
        }

        /// <summary>The HUD messages and sounds, in order.</summary>
        public readonly List<string> Messages = new List<string>();
        public readonly GenericModConfigMenu ConfigMenu = new GenericModConfigMenu();
        public Dictionary<string, ShopData> Shops;

        private readonly List<Mod> Mods = new List<Mod>();
        private readonly ModRegistry Registry = new ModRegistry();
        private readonly Action<string> Print;

        /// <summary>A new game: no save loaded, no menu open.</summary>
        public Host(Action<string> print = null)
        {
            Print = print ?? (_ => { });
            Game1.Report = line =>
            {
                Messages.Add(line);
                Print(line);
            };
            Game1.player = null;
            Game1.activeClickableMenu = null;
            Game1.objectData = new Dictionary<string, ObjectData>();
            Context.IsWorldReady = false;
            Registry.Register(GenericModConfigMenu.UniqueID, ConfigMenu);
        }

        private IEnumerable<ModEvents> Events => Mods.Select(m => m.Helper.Events);

        /// <summary>Loads a mod as the loader does: manifest.json, its EntryDll, the Mod subclass in it, then Entry.</summary>
        public Mod LoadMod(string folder)
        {
            var manifest = JsonConvert.DeserializeObject<Manifest>(File.ReadAllText(Path.Combine(folder, "manifest.json")));
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, manifest.EntryDll));
            Type type = assembly.GetTypes().Single(t => t.IsSubclassOf(typeof(Mod)) && !t.IsAbstract);
            var mod = (Mod)Activator.CreateInstance(type);
            mod.Helper = new ModHelper(folder, Registry);
            mod.ModManifest = manifest;
            mod.Entry(mod.Helper);
            Mods.Add(mod);
            Print($"Loaded {manifest.Name} {manifest.Version} by {manifest.Author}");
            return mod;
        }

        /// <summary>The game has launched: GameLaunched, then the game data loaded through the mods.</summary>
        public void Launch()
        {
            foreach (ModEvents events in Events)
                events.GameLoop.GameLaunched?.Invoke(null, new GameLaunchedEventArgs());
            Game1.objectData = (Dictionary<string, ObjectData>)LoadAsset("Data/Objects");
            Shops = (Dictionary<string, ShopData>)LoadAsset("Data/Shops");
        }

        /// <summary>Loads an asset by name: the base game data or a mod's file, then every mod's edits.</summary>
        public object LoadAsset(string name)
        {
            object asset = null;
            // A fresh copy of the base data each time, since the mods' edits change it.
            if (name == "Data/Objects" || name == "Data/Shops")
            {
                var data = JsonConvert.DeserializeObject<GameData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
                asset = name == "Data/Objects" ? data.Objects : data.Shops;
            }
            var requests = new List<AssetRequestedEventArgs>();
            foreach (Mod mod in Mods)
            {
                var request = new AssetRequestedEventArgs(name, ((ModHelper)mod.Helper).Folder);
                mod.Helper.Events.Content.AssetRequested?.Invoke(null, request);
                requests.Add(request);
            }
            Func<object> loader = requests.LastOrDefault(r => r.Loader != null)?.Loader;
            asset = loader != null ? loader() : asset ?? throw new FileNotFoundException($"No asset named '{name}'.");
            foreach (Action<IAssetData> edit in requests.SelectMany(r => r.Edits))
                edit(new AssetData { Data = asset });
            return asset;
        }

        /// <summary>Loads the player from a save file, or starts a new one, then SaveLoaded.</summary>
        public void LoadSave(string file = null)
        {
            Game1.player = file == null ? new Farmer() : JsonConvert.DeserializeObject<Farmer>(File.ReadAllText(file));
            Context.IsWorldReady = true;
            foreach (ModEvents events in Events)
                events.GameLoop.SaveLoaded?.Invoke(null, new SaveLoadedEventArgs());
        }

        public void Save(string file) => File.WriteAllText(file, JsonConvert.SerializeObject(Game1.player, Formatting.Indented));

        public void NewDay()
        {
            foreach (ModEvents events in Events)
                events.GameLoop.DayStarted?.Invoke(null, new DayStartedEventArgs());
        }

        /// <summary>Puts an item in the player's hands; with a source, it is preserved from that item (e.g. apple wine).</summary>
        public Item Hold(string itemId, string fromId = null)
        {
            Item item = ItemRegistry.Create(itemId);
            if (fromId != null && item is StardewValley.Object preserved)
            {
                Item source = ItemRegistry.Create(fromId);
                preserved.preservedParentSheetIndex.Value = source.ItemId;
                preserved.Name = source.Name + " " + preserved.Name;
                preserved.DisplayName = source.DisplayName + " " + preserved.DisplayName;
            }
            Game1.player.CurrentItem = item;
            return item;
        }

        /// <summary>Eats the held item: isEating rises on one tick and falls on the next.</summary>
        public void Eat()
        {
            Game1.player.itemToEat = Game1.player.CurrentItem;
            Game1.player.isEating = true;
            Tick();
            Game1.player.isEating = false;
            Game1.player.itemToEat = null;
            Tick();
        }

        public void Tick()
        {
            foreach (ModEvents events in Events)
                events.GameLoop.UpdateTicked?.Invoke(null, new UpdateTickedEventArgs());
        }

        /// <summary>Presses a button; unless a mod suppresses it, a mouse button clicks the menu that was open. False when suppressed.</summary>
        public bool Press(SButton button)
        {
            IClickableMenu menu = Game1.activeClickableMenu;
            foreach (Mod mod in Mods)
                mod.Helper.Input.Suppressed.Clear();
            foreach (ModEvents events in Events)
                events.Input.ButtonPressed?.Invoke(null, new ButtonPressedEventArgs(button));
            if (Mods.Any(m => m.Helper.Input.Suppressed.Contains(button)))
                return false;
            int x = Game1.MouseX, y = Game1.MouseY;
            if (menu != null && button == SButton.MouseLeft)
            {
                menu.receiveLeftClick(x, y);
                menu.leftClickHeld(x, y);
                menu.releaseLeftClick(x, y);
            }
            else if (menu != null && button == SButton.MouseRight)
            {
                menu.receiveRightClick(x, y);
            }
            return true;
        }

        public void MoveMouse(int x, int y)
        {
            Game1.MouseX = x;
            Game1.MouseY = y;
            Game1.activeClickableMenu?.performHoverAction(x, y);
        }

        public void Click(int x, int y)
        {
            MoveMouse(x, y);
            Press(SButton.MouseLeft);
        }

        public void RightClick(int x, int y)
        {
            MoveMouse(x, y);
            Press(SButton.MouseRight);
        }
    }
}
