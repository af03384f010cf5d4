/*
 * Serialized progress: distinct eaten food keys and the max-health bonus already applied.
 */
using System.Collections.Generic;
namespace SpicesOfLifeStardew
{
    public class PlayerFoodData
    {
        public HashSet<string> EatenFoods { get; set; } = new HashSet<string>();
        public int BonusHealth { get; set; } = 0;
    }
}
