/*
 * Tracks which distinct foods the player has eaten and raises maximum health by a fixed amount for
 * each full block of new foods, up to a configured number of milestones. A per-tick watcher spots
 * the moment eating ends and passes the eaten item to HandleFoodEaten. That method records the
 * item's canonical id, shows HUD feedback, saves, and calls RecalculateBuffs, which applies only
 * the difference between the bonus owed and the bonus already granted. Progress is stored as JSON
 * in the player's modData, so it loads and saves with the game file. Asset hooks add the book
 * item, list it in a shop and load its textures; the book opens FoodBookMenu, and a hotkey reports
 * whether the held food was eaten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using StardewValley.Menus;
using StardewValley.GameData.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using System.Reflection;
using StardewValley.GameData.Shops;
using StardewValley.Network;

namespace SpicesOfLifeStardew
{
    public class ModEntry : Mod
    {
        // The ID of the item we are adding
        private const string ItemId = "SpicesOfLife.Food_Book";
        /// <summary>
        /// Key in Game1.player.modData under which the serialized PlayerFoodData is kept, so
        /// progress belongs to the farmer in the save file.
        /// </summary>
        private const string ModDataKey = "SpicesOfLife_Progress";

        private ModConfig Config;
        /// <summary>
        /// Replaced wholesale by LoadMyData on every save load; FoodBookMenu receives whichever
        /// instance is current when the menu is opened.
        /// </summary>
        private PlayerFoodData MyData = new PlayerFoodData();
        private readonly Dictionary<string, string> OriginalDescriptions = new Dictionary<string, string>();
        private readonly Dictionary<string, string> OriginalObjectInfoDescriptions = new Dictionary<string, string>();

        /// <summary>
        /// Eating state from the previous tick, compared against the current one to find where
        /// eating starts and stops.
        /// </summary>
        private bool WasEating = false;
        /// <summary>
        /// Captured when eating starts so the item is still known on the tick where eating ends.
        /// </summary>
        private Item LastFoodEaten = null;
        /// <summary>
        /// Kept only in memory, so it starts false again each game session rather than being saved
        /// with progress.
        /// </summary>
        private bool HasShownMaxCapMessage = false;

        public static ModEntry Instance;

        public override void Entry(IModHelper helper)
        {
            Config = helper.ReadConfig<ModConfig>();

            // Standard Events
            helper.Events.Content.AssetRequested += OnAssetRequested;
            helper.Events.Input.ButtonPressed += OnButtonPressed;
            helper.Events.GameLoop.SaveLoaded += OnSaveLoaded;
            helper.Events.GameLoop.UpdateTicked += OnUpdateTicked;
            helper.Events.GameLoop.DayStarted += OnDayStarted;

            // Config Menu Events - Using GameLaunched to ensure ModRegistry is ready
            helper.Events.GameLoop.GameLaunched += OnGameLaunched;
        }

        private void OnGameLaunched(object sender, GameLaunchedEventArgs e)
        {
            // Generic Mod Config Menu is optional; without it the settings can only be changed in
            // the config file.
            var configMenu = Helper.ModRegistry.GetApi<IGenericModConfigMenuApi>("spacechase0.GenericModConfigMenu");
            if (configMenu is null)
                return;

            // Register the mod
            configMenu.Register(
                mod: ModManifest,
                reset: () => {
                    // The getValue/setValue lambdas read the Config field rather than a captured
                    // object, so they see this new instance; RecalculateBuffs then applies any
                    // change in the bonus.
                    Config = new ModConfig();
                    RecalculateBuffs();
                },
                save: () => {
                    Helper.WriteConfig(Config);
                    RecalculateBuffs(); // Re-apply if rates changed
                }
            );

            // Core Settings
            configMenu.AddSectionTitle(
                mod: ModManifest,
                text: () => Helper.Translation.Get("config.section.core")
            );

            // The menu limits this to 1–50, but a hand-edited config can still hold other values;
            // RecalculateBuffs guards against values below 1 with Math.Max.
            configMenu.AddNumberOption(
                mod: ModManifest,
                name: () => Helper.Translation.Get("config.threshold.name"),
                tooltip: () => Helper.Translation.Get("config.threshold.tooltip"),
                getValue: () => Config.FoodsPerMilestone,
                setValue: (value) => Config.FoodsPerMilestone = value,
                min: 1,
                max: 50
            );

            configMenu.AddNumberOption(
                mod: ModManifest,
                name: () => Helper.Translation.Get("config.health_bonus.name"),
                tooltip: null,
                getValue: () => Config.HealthPerMilestone,
                setValue: (value) => Config.HealthPerMilestone = value,
                min: 1,
                max: 100
            );

            configMenu.AddNumberOption(
                mod: ModManifest,
                name: () => Helper.Translation.Get("config.max_milestones.name"),
                tooltip: () => Helper.Translation.Get("config.max_milestones.tooltip"),
                getValue: () => Config.MaxMilestones,
                setValue: (value) => Config.MaxMilestones = value,
                min: 1,
                max: 100
            );

            // Hotkeys Section
            configMenu.AddSectionTitle(
                mod: ModManifest,
                text: () => Helper.Translation.Get("config.section.controls")
            );

            configMenu.AddKeybind(
                mod: ModManifest,
                name: () => Helper.Translation.Get("config.hotkey.name"),
                tooltip: () => Helper.Translation.Get("config.hotkey.tooltip"),
                getValue: () => Config.CheckStatusKey,
                setValue: (value) => Config.CheckStatusKey = value
            );
        }

        /// <summary>
        /// A missing key, malformed JSON (exception) or JSON that deserializes to null all give a
        /// fresh empty record. RecalculateBuffs then compares the loaded BonusHealth with what the
        /// food count earns and adjusts max health only by the gap.
        /// </summary>
        private void LoadMyData()
        {
            if (Game1.player.modData.TryGetValue(ModDataKey, out string rawJson))
            {
                try {
                    MyData = JsonConvert.DeserializeObject<PlayerFoodData>(rawJson) ?? new PlayerFoodData();
                }
                catch {
                    MyData = new PlayerFoodData();
                }
            }
            else
            {
                MyData = new PlayerFoodData();
            }
            RecalculateBuffs();
        }

        /// <summary>
        /// Writes to modData only; the data reaches disk when the game itself saves.
        /// </summary>
        private void SaveMyData()
        {
            string json = JsonConvert.SerializeObject(MyData);
            Game1.player.modData[ModDataKey] = json;
        }

        private void OnSaveLoaded(object sender, SaveLoadedEventArgs e)
        {
            LoadMyData();
        }

        /// <summary>
        /// Example: isEating goes false→true on tick N, so itemToEat is captured; it goes
        /// true→false on tick N+k, so the captured item is handled once and cleared.
        /// </summary>
        private void OnUpdateTicked(object sender, UpdateTickedEventArgs e)
        {
            if (!Context.IsWorldReady)
                return;

            // Check if player just finished eating
            bool isEatingNow = Game1.player.isEating;

            if (isEatingNow && !WasEating)
            {
                LastFoodEaten = Game1.player.itemToEat;
            }

            if (!isEatingNow && WasEating && LastFoodEaten != null)
            {
                HandleFoodEaten(LastFoodEaten);
                LastFoodEaten = null;
            }

            // Updated last so the two edge checks above compare against the previous tick's state.
            WasEating = isEatingNow;
        }

        /// <summary>
        /// Try to unwrap a SDV NetBool/NetInt-like object to its runtime value.
        /// Returns the unwrapped object or null if it cannot be unwrapped.
        /// </summary>
        private static object TryGetNetValue(object net)
        {
            // Probes, in order, a Value property, a value field, a targetValue field and a
            // TargetValue property, public or not. The first member that exists and reads without
            // throwing wins. Failed reads are swallowed and the next member is tried.
            if (net == null)
                return null;
            var t = net.GetType();
            // Common property names on Net* wrappers
            var prop = t.GetProperty("Value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (prop != null)
            {
                try { return prop.GetValue(net); } catch { }
            }
            var field = t.GetField("value", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (field != null)
            {
                try { return field.GetValue(net); } catch { }
            }
            var target = t.GetField("targetValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (target != null)
            {
                try { return target.GetValue(net); } catch { }
            }
            var tprop = t.GetProperty("TargetValue", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            if (tprop != null)
            {
                try { return tprop.GetValue(net); } catch { }
            }
            return null;
        }

        /// <summary>
        /// Builds the key that decides whether a food counts as new: the qualified id plus a
        /// suffix. A preserved-item id or a positive preserved sheet index comes first, so artisan
        /// goods made from different inputs count separately. Failing those, the object's name is
        /// used. Example: base "(O)100" with preserved id "(O)200" gives "(O)100:(O)200". Only
        /// non-Object items or objects with an empty name get the bare qualified id.
        /// </summary>
        private string GetCanonicalFoodId(Item food)
        {
            var baseId = food.QualifiedItemId;
            if (!(food is StardewValley.Object obj))
                return baseId;
            // Attempt to read preservedItemId or preservedParentSheetIndex using reflection
            try
            {
                // Passing false makes a missing field return null instead of throwing, so the
                // lookup simply falls through.
                var preservedIdField = Helper.Reflection.GetField<object>(obj, "preservedItemId", false);
                if (preservedIdField != null)
                {
                    var raw = preservedIdField.GetValue();
                    var inner = TryGetNetValue(raw);
                    if (inner is string s && !string.IsNullOrEmpty(s))
                        return baseId + ":" + s;
                    if (inner is int i && i > 0)
                        return baseId + ":" + i;
                }
            }
            catch { }

            try
            {
                var preservedIndexField = Helper.Reflection.GetField<object>(obj, "preservedParentSheetIndex", false);
                if (preservedIndexField != null)
                {
                    var raw = preservedIndexField.GetValue();
                    var inner = TryGetNetValue(raw);
                    if (inner != null)
                    {
                        if (inner is int i && i > 0)
                            return baseId + ":" + i;
                        if (inner is string s && int.TryParse(s, out int pv) && pv > 0)
                            return baseId + ":" + pv;
                    }
                }
            }
            catch { }

            // Fallback to Name-based suffix
            try
            {
                var name = obj.Name ?? string.Empty;
                if (!string.IsNullOrEmpty(name))
                {
                    // Colons are replaced so the name cannot add extra separators to the key.
                    var safe = name.Replace(":", "_");
                    return baseId + ":name:" + safe;
                }
            }
            catch { }

            return baseId;
        }

        private void HandleFoodEaten(Item food)
        {
            // The book item is excluded explicitly, in addition to being marked non-edible in its
            // data.
            if (food == null || food.QualifiedItemId == "(O)" + ItemId)
                return;

            // Edibility
            // Try to get stamina first, fallback to 'Edibility' for objects like Leek
            int edibility = food.staminaRecoveredOnConsumption();
            // Some edible objects report 0 stamina recovery, so the raw Edibility value is used in
            // that case.
            if (edibility == 0 && food is StardewValley.Object obj)
            {
                edibility = obj.Edibility;
            }

            // -300 is the game's inedible marker; the book item is registered with it as well.
            if (edibility == -300) // Non-edible
                return;

            if (edibility < Config.MinUsefulEdibility)
                return;

            // Register flavor (use canonical id which includes preserved info like pickles/artisan products)
            string canonicalId = GetCanonicalFoodId(food);

            // HashSet.Add returns false for an id already recorded, so repeat meals change nothing
            // and nothing is saved.
            if (MyData.EatenFoods.Add(canonicalId))
            {
                // Example with per = 5: the 12th distinct food gives rem = 2 and milestone = 2;
                // the 15th gives rem = 0 and milestone = 3.
                int count = MyData.EatenFoods.Count;
                int per = Config.FoodsPerMilestone;
                int rem = count % per;
                int milestone = count / per;

                // Example with MaxMilestones = 3 and per = 5: only the 15th distinct food lands
                // here. It gets both the milestone and cap messages.
                if (milestone == Config.MaxMilestones && rem == 0)
                {
                    // This is the exact food that reached the cap
                    Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.milestone_reached", new { amount = Config.HealthPerMilestone }), HUDMessage.newQuest_type));
                    Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.max_capped"), HUDMessage.achievement_type));
                    Game1.playSound("reward");
                    HasShownMaxCapMessage = true;
                }
                else if (milestone >= Config.MaxMilestones)
                {
                    // Because the flag is not saved, the first new food past the cap in each
                    // session shows the cap notice again instead of the flavor message.
                    if (!HasShownMaxCapMessage)
                    {
                        // Fallback if cap was hit on a previous save or config change
                        Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.max_capped"), HUDMessage.achievement_type));
                        HasShownMaxCapMessage = true;
                    }
                    else
                    {
                        // Standard flavor message when capped and already notified
                        Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.new_flavor", new { name = food.DisplayName }), HUDMessage.newQuest_type));
                    }
                }
                else if (rem == 0)
                {
                    // The message only announces the milestone; the health itself is added by
                    // RecalculateBuffs below.
                    Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.milestone_reached", new { amount = Config.HealthPerMilestone }), HUDMessage.newQuest_type));
                    Game1.playSound("reward");
                }
                else
                {
                    // Progress within the current block, e.g. remainder 2 of perMilestone 5.
                    Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.first_tasted", new { name = food.DisplayName, remainder = rem, perMilestone = per }), HUDMessage.newQuest_type));
                }

                // Saved before the buffs are recalculated, which saves again when the bonus
                // changes.
                SaveMyData();
                RecalculateBuffs();
            }
        }

        private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
        {
            // Ignores input while a menu, event or other blocking state has control of the player.
            if (!Context.IsPlayerFree)
                return;

            // Open Menu
            if (e.Button.IsActionButton())
            {
                Item currentItem = Game1.player.CurrentItem;
                if (currentItem != null && currentItem.QualifiedItemId == "(O)" + ItemId)
                {
                    Game1.activeClickableMenu = new FoodBookMenu(Helper, Config, MyData);
                    // Suppressed so the game does not also handle the action press for the held
                    // book.
                    Helper.Input.Suppress(e.Button);
                    return;
                }
            }

            // Individual status check
            if (e.Button == Config.CheckStatusKey)
            {
                Item heldItem = Game1.player.CurrentItem;
                if (heldItem != null && heldItem is StardewValley.Object obj)
                {
                    // SKIP the Food Book item itself
                    if (heldItem.QualifiedItemId == "(O)" + ItemId)
                        return;

                    // Get edibility same way as HandleFoodEaten for consistency
                    int edibility = heldItem.staminaRecoveredOnConsumption();
                    if (edibility == 0)
                        edibility = obj.Edibility;

                    if (edibility == -300) // Non-edible
                        return;

                    // Skip items with low or no edibility (e.g. fuel, non-edible objects)
                    if (edibility < Config.MinUsefulEdibility)
                    {
                        // Tells the player why the item is ignored, including the edibility value
                        // that fell short.
                        Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.edibility_low", new { amount = edibility }), HUDMessage.error_type));
                        return;
                    }

                    // Use the same canonical id for status checks so preserved variants are respected
                    string canonical = GetCanonicalFoodId(heldItem);
                    bool isDiscovered = MyData.EatenFoods.Contains(canonical);

                    // Show status in HUD
                    if (isDiscovered)
                        Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.status.eaten", new { name = heldItem.DisplayName }), HUDMessage.achievement_type));
                    else
                        Game1.addHUDMessage(new HUDMessage(Helper.Translation.Get("hud.status.not_eaten", new { name = heldItem.DisplayName }), HUDMessage.newQuest_type));
                }
            }
        }

        /// <summary>
        /// Also recovers from anything that changed max health or the config while the mod was not
        /// watching.
        /// </summary>
        private void OnDayStarted(object sender, DayStartedEventArgs e)
        {
            // Re-apply bonuses at start of day to ensure consistency
            RecalculateBuffs();
        }

        /// <summary>
        /// Turns the count of distinct foods into a target bonus and moves max health by the
        /// difference from the stored bonus. Example: 12 foods, per 5, cap 10, 5 HP per milestone
        /// gives 2 × 5 = 10; with 5 already stored, diff = +5, so maxHealth and health each rise by
        /// 5. Lowering the rate later gives a negative diff, which shrinks maxHealth and clamps
        /// health down to it.
        /// </summary>
        private void RecalculateBuffs()
        {
            if (!Context.IsWorldReady || Game1.player == null)
                return;

            int totalEaten = MyData.EatenFoods.Count;
            // Prevents division by zero if the config holds 0.
            int per = Math.Max(1, Config.FoodsPerMilestone);
            int rawMil = totalEaten / per;
            int capMil = Math.Min(rawMil, Config.MaxMilestones);
            int desiredBonus = capMil * Config.HealthPerMilestone;
            int currentBonus = MyData.BonusHealth;

            // Returning early avoids a needless save when nothing changed, e.g. on each day start.
            if (desiredBonus == currentBonus)
                return;

            int diff = desiredBonus - currentBonus;

            // Apply only the delta
            Game1.player.maxHealth += diff;
            if (diff > 0)
            {
                // A gain also heals by the same amount, so the new capacity is not left empty.
                Game1.player.health += diff;
            }
            else if (Game1.player.health > Game1.player.maxHealth)
            {
                Game1.player.health = Game1.player.maxHealth;
            }

            // Persisted with max health, so a reloaded save does not add the same bonus again.
            MyData.BonusHealth = desiredBonus;
            SaveMyData();
        }

        private void OnAssetRequested(object sender, AssetRequestedEventArgs e)
        {
            // Add the Food Book Item
            if (e.NameWithoutLocale.IsEquivalentTo("Data/Objects"))
            {
                e.Edit(asset =>
                {
                    var data = asset.AsDictionary<string, ObjectData>().Data;
                    // Registers the book under ItemId in object data; the Texture path points at
                    // the asset loaded further down in this handler.
                    data[ItemId] = new ObjectData
                    {
                        Name = "Food_Book", // Internal name for searching
                        DisplayName = Helper.Translation.Get("item.book.name"),
                        Description = Helper.Translation.Get("item.book.desc"),
                        Type = "Crafting",
                        Category = 0,
                        Price = 500,
                        Texture = "Mods/SpicesOfLife/Food_Book_Texture",
                        Edibility = -300, // Non-edible
                        ContextTags = new List<string> { "not_giftable", "not_placeable", "color_brown" }
                    };
                });
            }

            // Add to Shops
            if (e.NameWithoutLocale.IsEquivalentTo("Data/Shops"))
            {
                e.Edit(asset =>
                {
                    var data = asset.AsDictionary<string, ShopData>().Data;
                    // The book is only sold if an AnimalShop entry exists in the shop data.
                    if (data.TryGetValue("AnimalShop", out ShopData animalShop))
                    {
                        // This entry's Price sets the shop cost (5000); the 500 on the object data
                        // is its base price. AvailableStock -1 means unlimited stock.
                        animalShop.Items.Add(new ShopItemData
                        {
                            Id = "SpicesOfLife_BuyBook",
                            ItemId = ItemId,
                            Price = 5000,
                            AvailableStock = -1
                        });
                    }
                });
            }

            if (e.Name.IsEquivalentTo("Mods/SpicesOfLife/Book_UI_Background"))
            {
                // Medium priority lets a higher-priority load from another mod replace these
                // textures.
                e.LoadFromModFile<Texture2D>("assets/book_ui_bg.png", AssetLoadPriority.Medium);
            }

            if (e.Name.IsEquivalentTo("Mods/SpicesOfLife/Book_Components"))
            {
                e.LoadFromModFile<Texture2D>("assets/book_components.png", AssetLoadPriority.Medium);
            }

            if (e.Name.IsEquivalentTo("Mods/SpicesOfLife/Food_Book_Texture"))
            {
                e.LoadFromModFile<Texture2D>("assets/food_book.png", AssetLoadPriority.Medium);
            }
        }
    }
}
