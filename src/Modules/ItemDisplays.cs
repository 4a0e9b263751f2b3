using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    /// <summary>
    /// A lookup of the game's item display prefabs by lowercase name, taken from the display rules of
    /// the game's own CommandoBody.
    /// </summary>
    internal static class ItemDisplays
    {
        internal static Dictionary<string, GameObject> itemDisplayPrefabs = new Dictionary<string, GameObject>();

        internal static void PopulateDisplays()
        {
            ItemDisplayRuleSet itemDisplayRuleSet = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet;

            foreach (ItemDisplayRuleSet.KeyAssetRuleGroup group in itemDisplayRuleSet.keyAssetRuleGroups)
            {
                if (group.displayRuleGroup.rules == null) continue;

                foreach (ItemDisplayRule rule in group.displayRuleGroup.rules)
                {
                    if (rule.followerPrefab)
                    {
                        itemDisplayPrefabs[rule.followerPrefab.name.ToLowerInvariant()] = rule.followerPrefab;
                    }
                }
            }
        }
    }
}
