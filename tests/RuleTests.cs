/*
 * Tests of the rules that the features rest on, run through Play.Run as the feature tests are.
 * They cover how eaten foods are keyed in the progress record, when milestone and cap messages
 * appear, which items are never recorded, what a plain entry's tooltip shows, and how a new day
 * recomputes the bonus after a deletion.
 */
using Microsoft.Xna.Framework;
using Newtonsoft.Json.Linq;
using StardewModdingAPI;
using StardewValley;
using Xunit;

namespace SpicesOfLifeStardew.Tests
{
    /// <summary>The rules that the features rest on.</summary>
    public class RuleTests
    {
        /// <summary>
        /// Reads the record back from modData; the dictionary indexer throws if the mod never
        /// stored the key.
        /// </summary>
        private static string[] Eaten() =>
            JObject.Parse(Game1.player.modData["SpicesOfLife_Progress"])["EatenFoods"].Select(t => (string)t).ToArray();

        [Fact]
        public void PreservedGoodsCountApartByTheirSourceElseByName()
        {
            Play.Run(host =>
            {
                host.Eat("(O)348", "(O)613");
                host.Eat("(O)348", "(O)400");
                host.Eat("(O)348", "(O)613");
                host.Eat("(O)DriedFruit", "(O)Carrot");
                // Preserved goods are keyed by their own id and their source's id, so the second
                // apple wine adds nothing and only three of the four eats give a message; the
                // dried fruit is keyed by its name instead.
                Assert.Equal(new[] { "(O)348:613", "(O)348:400", "(O)DriedFruit:name:Carrot Dried Fruit" }, Eaten());
                Assert.Equal(3, host.Said().Count);
            });
        }

        [Fact]
        public void MilestoneAndCapMessages()
        {
            string save = Path.GetTempFileName();
            const string config = """{"FoodsPerMilestone": 2, "MaxMilestones": 2}""";
            Play.Run(host =>
            {
                foreach (string food in new[] { "(O)24", "(O)194", "(O)196", "(O)400", "(O)613" })
                    host.Eat(food);
                // With two foods per milestone and a cap of two, the second and fourth new foods
                // each reach a milestone (+5 each, ending at 110). The fourth also announces the
                // cap, and after that a new food is reported only as a new flavor.
                Assert.Equal(new[]
                {
                    "HUD [quest] First taste of Parsnip! 1/2 to the next milestone.",
                    "HUD [quest] Milestone reached! Max health +5.",
                    "sound: reward",
                    "HUD [quest] First taste of Salad! 1/2 to the next milestone.",
                    "HUD [quest] Milestone reached! Max health +5.",
                    "HUD [achievement] You have reached the highest milestone.",
                    "sound: reward",
                    "HUD [quest] New flavor: Apple."
                }, host.Said());
                Assert.Equal(110, Game1.player.maxHealth);
                host.Save(save);
            }, config);
            // A new session tells of the cap once more, then only of new flavours.
            Play.Run(host =>
            {
                host.Eat("(O)Carrot");
                host.Eat("(O)342");
                // The cap is announced again on this session's first new food, then only flavors
                // are reported, and the maximum stays at 110.
                Assert.Equal(new[] { "HUD [achievement] You have reached the highest milestone.", "HUD [quest] New flavor: Pickles." }, host.Said());
                Assert.Equal(110, Game1.player.maxHealth);
            }, config, save);
        }

        [Fact]
        public void BookInedibleAndLowEdibilityItemsAreNotRecorded()
        {
            Play.Run(host =>
            {
                host.Eat("(O)SpicesOfLife.Food_Book");
                host.Eat("(O)178");
                host.Eat("(O)420");
                // (O)420 falls below the configured minimum of 0, and none of the three eats
                // creates the progress key.
                Assert.Empty(host.Said());
                Assert.False(Game1.player.modData.ContainsKey("SpicesOfLife_Progress"));
            }, """{"MinUsefulEdibility": 0}""");
        }

        [Fact]
        public void PlainEntryTooltipShowsItsDescription()
        {
            Play.Run(host =>
            {
                host.Eat("(O)24");
                FeatureTests.OpenBook(host);
                host.Click(Play.Next);
                host.MoveMouse(Play.Slot(0).X, Play.Slot(0).Y);
                Color[] screen = Play.Render(Game1.activeClickableMenu.draw);
                Assert.Equal(0, Play.MissingFromToolTip(screen, "A spring tuber.", "Parsnip"));
            });
        }

        [Fact]
        public void NewDayTakesBackTheBonusOfDeletedFoods()
        {
            Play.Run(host =>
            {
                host.Eat("(O)24");
                Assert.Equal(105, Game1.player.maxHealth);
                FeatureTests.OpenBook(host);
                host.Click(Play.Next);
                host.RightClick(Play.Slot(0).X, Play.Slot(0).Y);
                host.Click(Play.Slot(0).X + 18, Play.Slot(0).Y - 28);
                host.Click(Play.Close);
                host.NewDay();
                // At one food per milestone the parsnip alone gives 105; after it is deleted, the
                // new day recomputes zero milestones and clamps health to 100.
                Assert.Equal((100, 100), (Game1.player.maxHealth, Game1.player.health));
            }, """{"FoodsPerMilestone": 1}""");
        }
    }
}
