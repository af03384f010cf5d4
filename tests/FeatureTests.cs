/*
 * Feature tests that each start the mod through Play.Run in a fresh copy of its folder, optionally
 * with a config JSON and a save, then drive it through the host by holding and eating items,
 * pressing buttons, clicking, and rendering the open menu to pixels. Assertions read the messages
 * and sounds the host gathers, the player's fields and modData, and files in the returned folder.
 * Game state is static, so a test spanning several Run calls passes state between them only
 * through the save file it writes and reloads.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json.Linq;
using StardewModdingAPI;
using StardewValley;
using Xunit;

namespace SpicesOfLifeStardew.Tests
{
    /// <summary>One test a feature, through the mod as the host loads it.</summary>
    public class FeatureTests
    {
        private const string Book = "(O)SpicesOfLife.Food_Book";

        internal static void OpenBook(Host host)
        {
            host.Hold(Book);
            host.Press(SButton.MouseRight);
            // Drops the sounds and messages of opening, so the caller's next Said sees only what
            // follows.
            host.Said();
        }

        [Fact]
        public void LoadWritesTheDefaultConfigWhenMissing()
        {
            string folder = Play.Run(host => { });
            // Play.Run never copies a config.json from the built folder and none is given here, so
            // this file can only be one the mod wrote on load; 10 is the default that the other
            // tests' 1/10 messages rest on.
            Assert.Equal(10, (int)JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")))["FoodsPerMilestone"]);
        }

        [Fact]
        public void BookIsAnItemSoldInTheAnimalShopWithItsTextures()
        {
            Play.Run(host =>
            {
                var book = (StardewValley.Object)ItemRegistry.Create(Book);
                Assert.Equal("Food Book", book.DisplayName);
                Assert.Equal("A book that records every food you have tasted.", book.getDescription());
                Assert.Equal(5000, host.Shops["AnimalShop"].Items.Single(i => i.ItemId == "SpicesOfLife.Food_Book").Price);
                var texture = (Texture2D)host.LoadAsset(Game1.objectData["SpicesOfLife.Food_Book"].Texture);
                Assert.Equal(16, texture.Width);
                Assert.Equal(320, ((Texture2D)host.LoadAsset("Mods/SpicesOfLife/Book_UI_Background")).Width);
                Assert.Equal(40, ((Texture2D)host.LoadAsset("Mods/SpicesOfLife/Book_Components")).Width);
            });
        }

        [Fact]
        public void EatingAFoodRecordsItsFirstTaste()
        {
            Play.Run(host =>
            {
                host.Eat("(O)24");
                Assert.Equal(new[] { "HUD [quest] First taste of Parsnip! 1/10 to the next milestone." }, host.Said());
                // Progress is one JSON string under this modData key, so the check is a substring
                // match on the parsnip's record: its qualified id, then its name.
                Assert.Contains("(O)24:name:Parsnip", Game1.player.modData["SpicesOfLife_Progress"]);
            });
        }

        [Fact]
        public void LoadingASaveAppliesTheBonusOnceAsADelta()
        {
            string save = Path.GetTempFileName();
            // The double-dollar raw string makes {{...}} the interpolation and leaves single
            // braces literal, so Per(2) gives {"FoodsPerMilestone": 2}.
            string Per(int foods) => $$"""{"FoodsPerMilestone": {{foods}}}""";
            Play.Run(host =>
            {
                host.Eat("(O)24");
                host.Eat("(O)194");
                host.Save(save);
            }, Per(2));
            // The same save and config again: nothing more is added.
            Play.Run(host => Assert.Equal(105, Game1.player.maxHealth), Per(2), save);
            // A gain also heals; a loss clamps health to the new maximum.
            Play.Run(host =>
            {
                // This run reads the first run's save, because the second saved nothing: two foods
                // at one per milestone give two milestones, 100 + 2 * 5 = 110, and the +5 gain
                // lifts health with it.
                Assert.Equal((110, 110), (Game1.player.maxHealth, Game1.player.health));
                host.Save(save);
            }, Per(1), save);
            // At ten per milestone two foods reach no milestone, so the maximum falls back to 100
            // and health, saved at 110, is clamped to it.
            Play.Run(host => Assert.Equal((100, 100), (Game1.player.maxHealth, Game1.player.health)), Per(10), save);
        }

        [Fact]
        public void StatusKeyTellsWhetherTheHeldFoodWasEaten()
        {
            Play.Run(host =>
            {
                host.Eat("(O)24");
                host.Said();
                foreach (string item in new[] { "(O)24", "(O)196", "(O)420", "(O)178", Book })
                {
                    host.Hold(item);
                    host.Press(SButton.J);
                }
                // Five presses give three lines: (O)178 and the book produce no message, while
                // (O)420 is reported by its edibility because -50 is below the configured minimum
                // of 0.
                Assert.Equal(new[]
                {
                    "HUD [achievement] Parsnip: already eaten.",
                    "HUD [quest] Salad: not yet eaten.",
                    "HUD [error] Edibility too low to count (-50)."
                }, host.Said());
            }, """{"MinUsefulEdibility": 0}""");
        }

        [Fact]
        public void ActionButtonOpensTheHeldBook()
        {
            Play.Run(host =>
            {
                host.Hold("(O)24");
                Assert.True(host.Press(SButton.MouseRight));
                // The test expects Press to give true when the right button opens nothing with a
                // food in hand, and false when X opens the held book, so X opens it as the right
                // button does.
                Assert.Null(Game1.activeClickableMenu);
                host.Hold(Book);
                Assert.False(host.Press(SButton.X));
                Assert.Equal("FoodBookMenu", Game1.activeClickableMenu.GetType().Name);
            });
        }

        [Fact]
        public void CoverShowsProgressWithinTheMilestone()
        {
            Play.Run(host =>
            {
                foreach (string food in new[] { "(O)24", "(O)194", "(O)196" })
                    host.Eat(food);
                OpenBook(host);
                Color[] screen = Play.Render(Game1.activeClickableMenu.draw);
                // 3 of 10 fills 120 of the bar's 400 pixels, which start at x 500.
                Assert.Equal(Color.ForestGreen, screen.At(610, 440));
                // The fill covers x 500 to 619, so x 610 lies just inside it and x 630 just
                // beyond.
                Assert.Equal(Color.LightGray, screen.At(630, 440));
            });
        }

        [Fact]
        public void GridGroupsArtisanGoodsAndListsTheirFlavours()
        {
            Play.Run(host =>
            {
                host.Eat("(O)24");
                // The three wines, two with a source fruit and one plain, make one grid entry
                // after the parsnip in slot 0, so slot 1 holds the wine and slot 2 stays empty.
                host.Eat("(O)348", "(O)613");
                host.Eat("(O)348", "(O)400");
                host.Eat("(O)348");
                OpenBook(host);
                host.Click(Play.Next);
                host.MoveMouse(Play.Slot(1).X, Play.Slot(1).Y);
                Color[] screen = Play.Render(Game1.activeClickableMenu.draw);
                Assert.Equal(Color.SaddleBrown, screen.At(Play.Slot(1).X - 20, Play.Slot(1).Y));
                Assert.NotEqual(Color.SaddleBrown, screen.At(Play.Slot(2).X, Play.Slot(2).Y));
                // Zero means every opaque pixel of the tooltip drawn alone matches the screen, so
                // the wine's tooltip shows exactly this title and list, with the plain wine listed
                // under its own name.
                Assert.Equal(0, Play.MissingFromToolTip(screen, "Flavors tasted:\n- Apple\n- Strawberry\n- Wine\n", "Wine (3 tasted)"));
            });
        }

        [Fact]
        public void PageButtonsStopAtTheFirstAndLastPage()
        {
            Play.Run(host =>
            {
                OpenBook(host);
                host.Click(Play.Previous);
                host.Click(Play.Next);
                host.Click(Play.Next);
                host.Click(Play.Previous);
                // Previous on the cover and the second Next on the last page do nothing and play
                // no sound; only the two real page turns play shwip.
                Assert.Equal(new[] { "sound: shwip", "sound: shwip" }, host.Said());
            });
        }

        [Fact]
        public void MarkedGroupIsDeletedWithAllItsFlavours()
        {
            // An unflavoured wine kept without the "(O)" prefix, which the book groups the same.
            string save = Path.GetTempFileName();
            File.WriteAllText(save, """{"modData": {"SpicesOfLife_Progress": "{\"EatenFoods\": [\"(O)24:name:Parsnip\", \"348\"]}"}}""");
            Play.Run(host =>
            {
                host.Eat("(O)348", "(O)613");
                host.Eat("(O)348", "(O)400");
                OpenBook(host);
                host.Click(Play.Next);
                Point wine = Play.Slot(1);
                // The expected sounds show a right-click toggling the mark (shwip on, bigDeSelect
                // off) and a left click on the empty slot 5 clearing it with smallSelect, since
                // the fourth right-click marks again; the click 18 right and 28 above the slot's
                // middle hits the delete control.
                host.RightClick(wine.X, wine.Y);
                host.RightClick(wine.X, wine.Y);
                host.RightClick(wine.X, wine.Y);
                host.Click(Play.Slot(5));
                host.RightClick(wine.X, wine.Y);
                host.Click(wine.X + 18, wine.Y - 28);
                Assert.Equal(new[] { "shwip", "shwip", "bigDeSelect", "shwip", "smallSelect", "shwip", "trashcan" },
                    host.Said().Select(s => s.Replace("sound: ", "")));
                Assert.NotEqual(Color.SaddleBrown, Play.Render(Game1.activeClickableMenu.draw).At(wine.X, wine.Y));
                host.Click(Play.Close);
                host.Hold("(O)348", "(O)613");
                host.Press(SButton.J);
                // Apple wine reads as not eaten, so the delete removed the flavoured record along
                // with the unprefixed one; Contains is used because the close sound is also in the
                // list.
                Assert.Contains("HUD [quest] Apple Wine: not yet eaten.", host.Said());
            }, save: save);
        }

        [Fact]
        public void CloseButtonClosesTheBook()
        {
            Play.Run(host =>
            {
                OpenBook(host);
                host.Click(Play.Close);
                Assert.Null(Game1.activeClickableMenu);
                Assert.Equal(new[] { "sound: bigDeSelect" }, host.Said());
            });
        }

        [Fact]
        public void ConfigMenuSavesAndResetsTheOptions()
        {
            string folder = Play.Run(host =>
            {
                host.Eat("(O)24");
                host.Eat("(O)194");
                Assert.Contains(host.ConfigMenu.List(), line => line.StartsWith("  Foods per milestone = 10 (1-50)"));
                host.ConfigMenu.Set("Foods per milestone", "2");
                host.ConfigMenu.Save();
                Assert.Equal(105, Game1.player.maxHealth);
                host.ConfigMenu.Reset();
                Assert.Equal(100, Game1.player.maxHealth);
                Assert.Contains(host.ConfigMenu.List(), line => line.StartsWith("  Foods per milestone = 10 (1-50)"));
            });
            // The file still holds 2 after the run, so the test expects Reset to restore the
            // values in the game without writing them to disk.
            Assert.Equal(2, (int)JObject.Parse(File.ReadAllText(Path.Combine(folder, "config.json")))["FoodsPerMilestone"]);
        }
    }
}
