/*
 * Settings object; the book menu uses FoodsPerMilestone, clamped to at least 1, as its
 * progress-bar length.
 */
using StardewModdingAPI;

namespace SpicesOfLifeStardew
{
    public class ModConfig
    {
        public int FoodsPerMilestone { get; set; } = 10;
        public int HealthPerMilestone { get; set; } = 5;
        public int MinUsefulEdibility { get; set; } = -299;
        public int MaxMilestones { get; set; } = 50;
        public SButton CheckStatusKey { get; set; } = SButton.J;
    }
}
