/*
 * Keeps only the model part of the chosen skill visible. Each *ChildName method reads the equipped
 * SkillDef's name token through SkillToken and maps it to a ChildLocator child name, or to null
 * for a missing or unknown skill. ShowOnly first hides every name in the four slot arrays and then
 * shows the names it was given. Each SwapTo* call passes one slot's name and null for the others,
 * so after it runs at most one of those children is active.
 */
using RoR2;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    internal static class Helpers
    {
        /// <summary>
        /// Rich-text prefix using the game's cIsUtility style; the trailing space separates it from
        /// the text that follows.
        /// </summary>
        internal const string agilePrefix = "<style=cIsUtility>Agile.</style> ";

        /// <summary>
        /// Returns null if the body, its model locator or its model transform is missing; Unity's
        /// bool check also treats destroyed objects as missing.
        /// </summary>
        private static ChildLocator GetChildLocator(CharacterBody body)
        {
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return null;
            }

            return body.modelLocator.modelTransform.GetComponent<ChildLocator>();
        }

        /// <summary>
        /// A null result here falls through every switch below to the default case.
        /// </summary>
        private static string SkillToken(GenericSkill slot)
        {
            if (!slot || !slot.skillDef)
            {
                return null;
            }

            return slot.skillDef.skillNameToken;
        }

        /// <summary>
        /// body itself must not be null, because body.skillLocator is read before any check; only a
        /// missing locator or skill is handled.
        /// </summary>
        internal static string PrimaryChildName(CharacterBody body)
        {
            var token = SkillToken(body.skillLocator ? body.skillLocator.primary : null);

            // For example, the token SYTAVIO_SOLDIERTF2_BODY_PRIMARY_AIRSTRIKE_NAME gives
            // "AirStrike", and any other token gives null.
            switch (token)
            {
                case "SYTAVIO_SOLDIERTF2_BODY_PRIMARY_ROCKET_NAME":
                    return "RocketLauncher";
                case "SYTAVIO_SOLDIERTF2_BODY_PRIMARY_BAZOOKA_NAME":
                    return "BeggarsBazooka";
                case "SYTAVIO_SOLDIERTF2_BODY_PRIMARY_JUMPER_NAME":
                    return "RocketJumper";
                case "SYTAVIO_SOLDIERTF2_BODY_PRIMARY_AIRSTRIKE_NAME":
                    return "AirStrike";
                default:
                    return null;
            }
        }

        internal static string SecondaryChildName(CharacterBody body)
        {
            var token = SkillToken(body.skillLocator ? body.skillLocator.secondary : null);

            switch (token)
            {
                case "SYTAVIO_SOLDIERTF2_BODY_SECONDARY_SHOTGUN_NAME":
                    return "Shotgun";
                case "SYTAVIO_SOLDIERTF2_BODY_SECONDARY_RESERVE_SHOOTER_NAME":
                    return "ReserveShooter";
                default:
                    return null;
            }
        }

        internal static string UtilityChildName(CharacterBody body)
        {
            var token = SkillToken(body.skillLocator ? body.skillLocator.utility : null);

            switch (token)
            {
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_CONCH_NAME":
                    return "ConcherorHorn";
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_BUFFBANNER_NAME":
                    return "BuffHorn";
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_BATTALION_NAME":
                    return "BattalionHorn";
                default:
                    return null;
            }
        }

        /// <summary>
        /// ShowOnly never touches these names, so a pack child keeps whatever state it had when a
        /// SwapTo* call runs.
        /// </summary>
        internal static readonly string[] packChildren = { "BaseJumper", "ConcherorPack", "BattalionPack", "BuffPack" };

        /// <summary>
        /// Reads the same utility slot as UtilityChildName but returns pack names. The chute-toggle
        /// token has a pack here but no horn in UtilityChildName.
        /// </summary>
        internal static string PackChildName(CharacterBody body)
        {
            var token = SkillToken(body.skillLocator ? body.skillLocator.utility : null);

            switch (token)
            {
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_CHUTE_TOGGLE_NAME":
                    return "BaseJumper";
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_CONCH_NAME":
                    return "ConcherorPack";
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_BATTALION_NAME":
                    return "BattalionPack";
                case "SYTAVIO_SOLDIERTF2_BODY_UTILITY_BUFFBANNER_NAME":
                    return "BuffPack";
                default:
                    return null;
            }
        }

        internal static string SpecialChildName(CharacterBody body)
        {
            var token = SkillToken(body.skillLocator ? body.skillLocator.special : null);

            switch (token)
            {
                case "SYTAVIO_SOLDIERTF2_BODY_SPECIAL_SHOVEL_NAME":
                    return "MarketGardener";
                case "SYTAVIO_SOLDIERTF2_BODY_SPECIAL_WHIP_NAME":
                    return "Whip";
                case "SYTAVIO_SOLDIERTF2_BODY_SPECIAL_KATANA_NAME":
                    return "Zatoichi";
                default:
                    return null;
            }
        }

        /// <summary>Turn a single named child GameObject on or off.</summary>
        internal static void SetChildActive(ChildLocator childLocator, string childName, bool active)
        {
            // A null or empty name is ignored, which is how a null from a *ChildName method means
            // "show nothing for this slot".
            if (!childLocator || string.IsNullOrEmpty(childName))
            {
                return;
            }

            // If no child has this name, FindChild finds nothing and no object changes.
            var child = childLocator.FindChild(childName);
            if (child)
            {
                child.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Hiding covers only the names listed in these arrays, so each value a *ChildName method
        /// can return must also appear in its slot's array.
        /// </summary>
        internal static readonly string[] primaryChildren = { "RocketLauncher", "BeggarsBazooka", "RocketJumper", "AirStrike" };

        /// <summary>Hide every skill child of every slot, then show the named
        /// child of each slot.</summary>
        private static void ShowOnly(CharacterBody body, string primary, string secondary, string utility, string special)
        {
            // Without a ChildLocator, visibility stays as it was.
            var childLocator = GetChildLocator(body);
            if (!childLocator)
            {
                return;
            }

            // Hide every child on every slot.
            foreach (var childName in primaryChildren)
            {
                SetChildActive(childLocator, childName, false);
            }
            foreach (var childName in secondaryChildren)
            {
                SetChildActive(childLocator, childName, false);
            }
            foreach (var childName in utilityChildren)
            {
                SetChildActive(childLocator, childName, false);
            }
            foreach (var childName in specialChildren)
            {
                SetChildActive(childLocator, childName, false);
            }

            // Show the requested child per slot.
            SetChildActive(childLocator, primary, true);
            // Showing runs after all hiding, so a requested name ends up active even though the
            // loops above just deactivated it.
            SetChildActive(childLocator, secondary, true);
            SetChildActive(childLocator, utility, true);
            SetChildActive(childLocator, special, true);
        }

        /// <summary>Show exactly the child of the equipped primary skill.</summary>
        public static void SwapToPrimary(CharacterBody body)
        {
            // For example, with Beggar's Bazooka equipped, all twelve names are hidden first and
            // then only BeggarsBazooka is shown. Shotgun, horn and melee children stay hidden.
            ShowOnly(body, PrimaryChildName(body), null, null, null);
        }

        /// <summary>Show exactly the child of the equipped secondary skill.</summary>
        public static void SwapToSecondary(CharacterBody body)
        {
            // The primary weapon is hidden here too, because ShowOnly hides every slot's children.
            ShowOnly(body, null, SecondaryChildName(body), null, null);
        }

        /// <summary>Show exactly the child of the equipped utility skill.</summary>
        public static void SwapToUtility(CharacterBody body)
        {
            ShowOnly(body, null, null, UtilityChildName(body), null);
        }

        /// <summary>Show exactly the child of the equipped special skill.</summary>
        public static void SwapToSpecial(CharacterBody body)
        {
            ShowOnly(body, null, null, null, SpecialChildName(body));
        }

        /// <summary>
        /// These arrays are declared after ShowOnly reads them, but static initializers run before
        /// any method of the class is used, so they are filled in time.
        /// </summary>
        internal static readonly string[] secondaryChildren = { "Shotgun", "ReserveShooter" };
        internal static readonly string[] utilityChildren = { "ConcherorHorn", "BuffHorn", "BattalionHorn" };
        internal static readonly string[] specialChildren = { "MarketGardener", "Whip", "Zatoichi" };
    }
}
