using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;
using StardewValley.Menus;

// The game's state is static, as in the game, so the tests take turns.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpicesOfLifeStardew.Tests
{
    /// <summary>Runs a test as the game would: the mod loaded from a fresh copy of its built folder, then a save loaded.</summary>
    public static class Play
    {
        // The book's layout on the stand-in's 1400x1040 screen: the menu's corner is at (60, 60).
        public static readonly Point Next = new Point(1200, 890), Previous = new Point(200, 890), Close = new Point(1296, 120);

        /// <summary>The middle of a grid slot on the current page.</summary>
        public static Point Slot(int index) => new Point(300 + index % 14 * 64 + 28, 140 + index / 14 * 64 + 28);

        public static string Run(Action<Host> test, string config = null, string save = null)
        {
            string folder = Path.Combine(Path.GetTempPath(), "SpicesOfLife-" + Guid.NewGuid().ToString("N"));
            string built = Path.Combine(AppContext.BaseDirectory, "Mods", "SpicesOfLife");
            foreach (string file in Directory.GetFiles(built, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith("config.json")))
            {
                string copy = Path.Combine(folder, Path.GetRelativePath(built, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
            if (config != null)
                File.WriteAllText(Path.Combine(folder, "config.json"), config);
            Host.Run(() =>
            {
                var host = new Host();
                host.LoadMod(folder);
                host.Launch();
                host.LoadSave(save);
                test(host);
            });
            return folder;
        }

        public static void Eat(this Host host, string itemId, string fromId = null)
        {
            host.Hold(itemId, fromId);
            host.Eat();
        }

        public static void Click(this Host host, Point point) => host.Click(point.X, point.Y);

        /// <summary>The messages since the last call.</summary>
        public static List<string> Said(this Host host)
        {
            var said = host.Messages.ToList();
            host.Messages.Clear();
            return said;
        }

        /// <summary>What the draw calls put on a clear screen, as pixels.</summary>
        public static Color[] Render(Action<SpriteBatch> draw)
        {
            using RenderTarget2D target = Screen.Draw(draw, Color.Transparent);
            var pixels = new Color[Screen.Width * Screen.Height];
            target.GetData(pixels);
            return pixels;
        }

        /// <summary>How many pixels of the tooltip, drawn alone, the screen lacks.</summary>
        public static int MissingFromToolTip(Color[] screen, string text, string title)
        {
            Color[] tooltip = Render(b => IClickableMenu.drawToolTip(b, text, title, null));
            return Enumerable.Range(0, tooltip.Length).Count(i => tooltip[i].A == 255 && tooltip[i] != screen[i]);
        }

        public static Color At(this Color[] pixels, int x, int y) => pixels[y * Screen.Width + x];
    }
}
