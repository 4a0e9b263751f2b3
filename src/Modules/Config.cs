/*
 * Binds the mod's BepInEx settings through the plugin instance's config file and exposes the
 * entries as static properties. ReadConfig has to run after TF2SoldierPlugin.instance is set;
 * until then the entries are null.
 */
using BepInEx.Configuration;
using TF2SoldierMod;
using RoR2;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    public static class Config
    {
        public static ConfigEntry<bool> autoJumpEnabled { get; set; }

        public static ConfigEntry<float> killGracePeriod { get; set; }

        public static ConfigEntry<float> mantreadsStompRadius { get; set; }

        /// <summary>
        /// Falls back to StaticValues.manntreadsRadius when the entry is not bound yet, and
        /// otherwise clamps the value into 0.5–30; for example a stored 45 becomes 30 and 0.1
        /// becomes 0.5.
        /// </summary>
        public static float MantreadsStompRadius => mantreadsStompRadius?.Value is float radius ? Mathf.Clamp(radius, 0.5f, 30) : StaticValues.manntreadsRadius;

        internal static ConfigEntry<bool> CharacterEnableConfig(string characterName)
        {
            // Binds the key "Enabled" in a section named after the character, defaulting to true.
            return TF2SoldierPlugin.instance.Config.Bind<bool>(new ConfigDefinition(characterName, "Enabled"), true, new ConfigDescription("Set to false to disable this character"));
        }

        public static void ReadConfig()
        {
            autoJumpEnabled = TF2SoldierPlugin.instance.Config.Bind<bool>("Hold to Auto Jump",
                                                                      "Enabled",
                                                                      false,
                                                                      "Set to true to enable automatically jumping when holding the key down. Default: false");

            killGracePeriod = TF2SoldierPlugin.instance.Config.Bind<float>("Air Strike Grace Period",
                                                                      "Duration",
                                                                      1,
                                                                      "Set the grace time for gaining a stack after doing damage with the Air Strike. Default: 1");

            var description = $"Radius (in world units) of the damage dealt when landing with the Mantreads. The host's value is used in multiplayer. Default: {StaticValues.manntreadsRadius}";
            // The AcceptableValueRange limits the value to the same 0.5–30 bounds that
            // MantreadsStompRadius clamps to.
            mantreadsStompRadius = TF2SoldierPlugin.instance.Config.Bind<float>("Mantreads", "Stomp Radius", StaticValues.manntreadsRadius, new ConfigDescription(description, new AcceptableValueRange<float>(0.5f, 30)));
        }
    }
}
