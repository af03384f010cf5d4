// Stand-in for Stardew Valley 1.6 (the game): only the members that src/ uses, written from its calls.
// Drawing is plain: items are squares, tooltips are boxes of text (see Screen.cs for the device and fonts).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using StardewValley.GameData.Objects;
using StardewValley.Menus;
using StardewValley.Network;
using StardewValley.TokenizableStrings;

namespace StardewValley
{
    public static class Game1
    {
        public static Farmer player;
        public static IClickableMenu activeClickableMenu;
        public static Dictionary<string, ObjectData> objectData = new Dictionary<string, ObjectData>();

        public static GraphicsDeviceManager graphics;
        public static Texture2D mouseCursors;
        public static Texture2D fadeToBlackRect;
        public static Texture2D staminaRect;
        public static SpriteFont dialogueFont;
        public static SpriteFont smallFont;
        public static Color textColor = new Color(86, 22, 12);
        public static Color textShadowColor = new Color(221, 148, 84);

        /// <summary>Where the host reports HUD messages and sounds.</summary>
        internal static Action<string> Report = _ => { };
        internal static int MouseX;
        internal static int MouseY;

        public static int getMouseX() => MouseX;

        public static int getMouseY() => MouseY;

        public static void addHUDMessage(HUDMessage message) => Report($"HUD [{message.TypeName}] {message.message}");

        public static void playSound(string cueName) => Report($"sound: {cueName}");
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class Farmer
    {
        [JsonProperty] public int health = 100;
        [JsonProperty] public int maxHealth = 100;
        [JsonProperty] public ModDataDictionary modData = new ModDataDictionary();
        public bool isEating;
        public Item itemToEat;

        public Item CurrentItem { get; set; }
    }

    public abstract class Item
    {
        public string ItemId { get; protected set; }
        /// <summary>
        /// This stub always uses the object prefix; the game takes the prefix from the item's type,
        /// so tools, furniture and other kinds get their own.
        /// </summary>
        public string QualifiedItemId => "(O)" + ItemId;
        public string Name { get; set; }
        public string DisplayName { get; set; }

        public abstract int staminaRecoveredOnConsumption();

        /// <summary>A plain square in place of the item's sprite.</summary>
        public void drawInMenu(SpriteBatch spriteBatch, Vector2 location, float scaleSize)
        {
            int size = (int)(48 * scaleSize);
            spriteBatch.Draw(Game1.staminaRect, new Rectangle((int)location.X + 4, (int)location.Y + 4, size, size), Color.SaddleBrown);
        }
    }

    public class Object : Item
    {
        public int Edibility;
        public string Description;
        /// <summary>The unqualified id of the item this one was made from, if any.</summary>
        public readonly NetString preservedParentSheetIndex = new NetString();

        public Object(string itemId, ObjectData data)
        {
            ItemId = itemId;
            Name = data.Name;
            DisplayName = TokenParser.ParseText(data.DisplayName);
            Description = TokenParser.ParseText(data.Description);
            Edibility = data.Edibility;
        }

        public string getDescription() => Description;

        // Inedible items (-300) restore nothing; others restore more than their edibility.
        public override int staminaRecoveredOnConsumption() => Edibility == -300 ? 0 : (int)Math.Ceiling(Edibility * 2.5);
    }

    public static class ItemRegistry
    {
        /// <summary>An item made from Game1.objectData; an unknown id gives null if allowed, else an "Error Item".</summary>
        public static Item Create(string itemId, int amount = 1, int quality = 0, bool allowNullResult = false)
        {
            // This stub ignores the amount and quality arguments, while the game's registry gives
            // the new item that stack size and quality.
            string id = itemId.StartsWith("(O)") ? itemId.Substring(3) : itemId;
            if (Game1.objectData.TryGetValue(id, out ObjectData data))
                return new Object(id, data);
            if (allowNullResult)
                return null;
            return new Object(id, new ObjectData { Name = "Error Item", DisplayName = "Error Item", Description = "" });
        }
    }

    public class HUDMessage
    {
        public const int achievement_type = 1;
        public const int newQuest_type = 2;
        public const int error_type = 3;

        public string message;
        public int whatType;

        public HUDMessage(string message, int whatType)
        {
            this.message = message;
            this.whatType = whatType;
        }

        internal string TypeName => whatType switch
        {
            achievement_type => "achievement",
            newQuest_type => "quest",
            error_type => "error",
            _ => whatType.ToString()
        };
    }

    public static class Utility
    {
        public static Vector2 getTopLeftPositionForCenteringOnScreen(int width, int height, int xOffset, int yOffset)
        {
            Viewport viewport = Game1.graphics.GraphicsDevice.Viewport;
            return new Vector2((viewport.Width - width) / 2 + xOffset, (viewport.Height - height) / 2 + yOffset);
        }

        public static void drawTextWithShadow(SpriteBatch b, string text, SpriteFont font, Vector2 position, Color color)
        {
            // This stub draws no shadow, unlike the game, which draws a darker copy of the text
            // behind it first.
            b.DrawString(font, text, position, color);
        }
    }
}

namespace StardewValley.Network
{
    /// <summary>Custom data kept with the player in the save.</summary>
    public class ModDataDictionary : Dictionary<string, string> { }

    /// <summary>A synced string field.</summary>
    public class NetString
    {
        public string Value { get; set; }
    }
}

namespace StardewValley.TokenizableStrings
{
    public static class TokenParser
    {
        // The stand-in data holds plain text, which has no tokens to fill.
        public static string ParseText(string text) => text ?? "";
    }
}

namespace StardewValley.GameData.Objects
{
    public class ObjectData
    {
        public string Name;
        public string DisplayName;
        public string Description;
        public string Type;
        public int Category;
        public int Price;
        public string Texture;
        public int Edibility = -300;
        public List<string> ContextTags = new List<string>();
    }
}

namespace StardewValley.GameData.Shops
{
    public class ShopData
    {
        public List<ShopItemData> Items = new List<ShopItemData>();
    }

    public class ShopItemData
    {
        public string Id;
        public string ItemId;
        public int Price = -1;
        public int AvailableStock = -1;
    }
}

namespace StardewValley.Menus
{
    public abstract class IClickableMenu
    {
        public int xPositionOnScreen;
        public int yPositionOnScreen;
        public int width;
        public int height;
        public ClickableTextureComponent upperRightCloseButton;

        public virtual void receiveLeftClick(int x, int y, bool playSound = true) { }

        public virtual void leftClickHeld(int x, int y) { }

        public virtual void releaseLeftClick(int x, int y) { }

        public virtual void receiveRightClick(int x, int y, bool playSound = true) { }

        public virtual void performHoverAction(int x, int y) { }

        public virtual void draw(SpriteBatch b) { }

        public void exitThisMenu(bool playSound = true)
        {
            if (playSound)
                Game1.playSound("bigDeSelect");
            if (Game1.activeClickableMenu == this)
                Game1.activeClickableMenu = null;
        }

        /// <summary>The cursor as a small dark square.</summary>
        public void drawMouse(SpriteBatch b)
        {
            b.Draw(Game1.mouseCursors, new Rectangle(Game1.getMouseX(), Game1.getMouseY(), 8, 8), Color.Black);
        }

        /// <summary>A plain box beside the mouse holding the title and the text.</summary>
        public static void drawToolTip(SpriteBatch b, string hoverText, string hoverTitle, Item hoveredItem)
        {
            // This stub ignores the hovered item; the game uses it to add item details to the box,
            // such as what an edible item restores.
            SpriteFont font = Game1.smallFont;
            Vector2 titleSize = font.MeasureString(hoverTitle ?? "");
            Vector2 textSize = font.MeasureString(hoverText ?? "");
            int x = Game1.getMouseX() + 32;
            int y = Game1.getMouseY() + 32;
            var box = new Rectangle(x, y, (int)Math.Max(titleSize.X, textSize.X) + 32, (int)(titleSize.Y + textSize.Y) + 40);
            b.Draw(Game1.staminaRect, box, Color.Wheat);
            b.Draw(Game1.staminaRect, new Rectangle(x, y + (int)titleSize.Y + 20, box.Width, 2), Game1.textColor);
            b.DrawString(font, hoverTitle ?? "", new Vector2(x + 16, y + 12), Game1.textColor);
            b.DrawString(font, hoverText ?? "", new Vector2(x + 16, y + titleSize.Y + 28), Game1.textColor);
        }
    }

    public class ClickableTextureComponent
    {
        public Rectangle bounds;
        public Texture2D texture;
        public Rectangle sourceRect;
        public float scale;
        public int myID;
        public int leftNeighborID;
        public int rightNeighborID;

        public ClickableTextureComponent(Rectangle bounds, Texture2D texture, Rectangle sourceRect, float scale)
        {
            this.bounds = bounds;
            this.texture = texture;
            this.sourceRect = sourceRect;
            this.scale = scale;
        }

        public bool containsPoint(int x, int y) => bounds.Contains(x, y);

        // The game grows a hovered button a little; this stand-in draws it at one size.
        public void tryHover(int x, int y, float maxScaleIncrease) { }

        public void draw(SpriteBatch b) => b.Draw(texture, bounds, sourceRect, Color.White);
    }
}
