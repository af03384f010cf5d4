// The example: plays the host's part (the game and SMAPI, through the stand-in in stubs/) for the
// mod in Mods/SpicesOfLife, one command a line from standard input. See README.md.
using System.Collections;
using Microsoft.Xna.Framework.Graphics;
using StardewModdingAPI;
using StardewValley;

var usage = new Dictionary<string, string>
{
    ["load"] = "load [FILE]          new player, or the one in FILE",
    ["save"] = "save FILE            write the player to FILE",
    ["day"] = "day                  a new day starts",
    ["hold"] = "hold ID [FROM]       hold an item, e.g. hold (O)348 (O)613 (apple wine)",
    ["eat"] = "eat                  eat the held item",
    ["press"] = "press BUTTON         e.g. press J, press MouseRight",
    ["mouse"] = "mouse X Y            move the mouse",
    ["click"] = "click X Y            left click",
    ["rclick"] = "rclick X Y           right click",
    ["config"] = "config [NAME VALUE | save | reset]",
    ["shop"] = "shop ID              a shop's stock",
    ["asset"] = "asset NAME           load an asset through the mods",
    ["screen"] = "screen FILE.png      draw the screen into a PNG",
    ["status"] = "status               health, max health and the player's modData",
};

string modFolder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Mods", "SpicesOfLife");
Host host = null;
Host.Run(() =>
{
    host = new Host(Console.WriteLine);
    host.LoadMod(modFolder);
    host.Launch();
});
Console.WriteLine("Type a command (an unknown one lists them all).");

void Status()
{
    Console.WriteLine($"health {Game1.player.health}/{Game1.player.maxHealth}");
    foreach (var entry in Game1.player.modData)
        Console.WriteLine($"modData {entry.Key} = {entry.Value}");
}

void Execute(string[] words)
{
    int Number(int index) => int.Parse(words[index]);
    switch (words[0])
    {
        case "load":
            host.LoadSave(words.Length > 1 ? words[1] : null);
            Status();
            break;
        case "save":
            host.Save(words[1]);
            Console.WriteLine($"saved to {words[1]}");
            break;
        case "day":
            host.NewDay();
            Status();
            break;
        case "hold":
            Item item = host.Hold(words[1], words.Length > 2 ? words[2] : null);
            Console.WriteLine($"holding {item.DisplayName} ({item.QualifiedItemId})");
            break;
        case "eat":
            Console.WriteLine($"eating {(Game1.player.CurrentItem ?? throw new InvalidOperationException("hold an item first")).DisplayName}");
            host.Eat();
            Console.WriteLine($"health {Game1.player.health}/{Game1.player.maxHealth}");
            break;
        case "press":
            if (!host.Press(Enum.Parse<SButton>(words[1], true)))
                Console.WriteLine("(suppressed)");
            break;
        case "mouse":
            host.MoveMouse(Number(1), Number(2));
            break;
        case "click":
            host.Click(Number(1), Number(2));
            break;
        case "rclick":
            host.RightClick(Number(1), Number(2));
            break;
        case "config" when words.Length == 1:
            foreach (string option in host.ConfigMenu.List())
                Console.WriteLine(option);
            break;
        case "config" when words.Length == 2 && words[1] == "save":
            host.ConfigMenu.Save();
            Console.WriteLine("config saved");
            break;
        case "config" when words.Length == 2 && words[1] == "reset":
            host.ConfigMenu.Reset();
            Console.WriteLine("config reset to defaults");
            break;
        case "config" when words.Length > 2:
            host.ConfigMenu.Set(string.Join(' ', words[1..^1]), words[^1]);
            Console.WriteLine("set");
            break;
        case "shop":
            foreach (var stock in host.Shops[words[1]].Items)
                Console.WriteLine($"{stock.ItemId} {ItemRegistry.Create(stock.ItemId).DisplayName} {stock.Price}g");
            break;
        case "asset":
            object asset = host.LoadAsset(words[1]);
            Console.WriteLine(asset is Texture2D texture ? $"Texture2D {texture.Width}x{texture.Height}"
                : asset is ICollection entries ? $"{entries.Count} entries" : asset.GetType().Name);
            break;
        case "screen":
            Screen.Save(words[1]);
            Console.WriteLine($"wrote {words[1]}");
            break;
        case "status":
            Status();
            break;
        default:
            throw new KeyNotFoundException();
    }
}

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    if (Console.IsInputRedirected)
        Console.WriteLine("> " + line);
    Host.Run(() =>
    {
        var menu = Game1.activeClickableMenu;
        try
        {
            Execute(words);
        }
        catch (Exception e)
        {
            Console.WriteLine(usage.TryGetValue(words[0], out string text)
                ? $"usage: {text}  ({(Game1.player == null ? "load a save first" : e.Message)})"
                : "usage: one of\n  " + string.Join("\n  ", usage.Values));
        }
        if (menu != Game1.activeClickableMenu)
            Console.WriteLine(Game1.activeClickableMenu == null ? "menu closed" : $"menu opened: {Game1.activeClickableMenu.GetType().Name}");
    });
}
