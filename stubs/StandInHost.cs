// The host's part, a stand-in only class used by example/ and the tests, never by src/: what BepInEx's
// chainloader and the game do to load a plugin, spawn bodies and let time pass (../shared/STANDIN.md).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Object = UnityEngine.Object;

namespace StandIn
{
    public static class Host
    {
        public static bool loaded;

        /// <summary>
        /// BepInEx's part (config folder under the working folder, a kept manager object, each plugin
        /// added as a component so its Awake runs), then the game's content load. Once a process.
        /// </summary>
        public static void Load(Assembly pluginAssembly, string workingFolder)
        {
            if (loaded) return;
            loaded = true;
            Paths.ConfigPath = Path.Combine(workingFolder, "BepInEx", "config");
            Directory.CreateDirectory(Paths.ConfigPath);
            Engine.afterStep += () =>
            {
                foreach (InputBankTest inputBank in Engine.LiveObjects.Select(o => o.GetComponent<InputBankTest>()).Where(i => i)) inputBank.Latch();
            };
            var manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            foreach (Type type in pluginAssembly.GetTypes().Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.GetCustomAttribute<BepInPlugin>() != null))
                manager.AddComponent(type);
            ContentManager.LoadContent();
        }

        /// <summary>The survivor's body with a loadout: a variant index per skill slot, and a skin index.</summary>
        public static CharacterBody SpawnSurvivor(SurvivorDef survivorDef, int[] variants, int skin, Vector3 position, string name = "Soldier")
        {
            CharacterBody body = Spawn(survivorDef.bodyPrefab, TeamIndex.Player, position, name, true);
            GenericSkill[] slots = { body.skillLocator.primary, body.skillLocator.secondary, body.skillLocator.utility, body.skillLocator.special };
            for (int i = 0; i < slots.Length && i < variants.Length; i++) slots[i].SetBaseSkill(slots[i].skillFamily.variants[variants[i]].skillDef);
            ModelSkinController skins = body.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            if (skins) skins.ApplySkin(skin);
            return body;
        }

        /// <summary>A game body (CommandoBody) on a team, with its base health unless one is given.</summary>
        public static CharacterBody SpawnBody(TeamIndex team, Vector3 position, string name, float health = 0f)
        {
            GameObject prefab = BodyCatalog.FindBodyPrefab("CommandoBody");
            CharacterBody body = Spawn(prefab, team, position, name, false);
            if (health > 0f)
            {
                body.baseMaxHealth = health;
                body.levelMaxHealth = 0f;
                body.RecalculateStats();
                body.healthComponent.health = body.healthComponent.fullHealth;
            }
            return body;
        }

        private static CharacterBody Spawn(GameObject prefab, TeamIndex team, Vector3 position, string name, bool player)
        {
            GameObject bodyObject = Object.Instantiate(prefab, position, Quaternion.identity);
            bodyObject.name = name;
            CharacterBody body = bodyObject.GetComponent<CharacterBody>();
            body.teamComponent.teamIndex = team;
            body.isPlayerControlled = player;
            var masterObject = new GameObject(name + "Master");
            masterObject.AddComponent<Inventory>();
            body.master = masterObject.AddComponent<CharacterMaster>();
            body.characterMotor.isGrounded = position.y <= 0f;
            body.RecalculateStats();
            body.healthComponent.health = body.healthComponent.fullHealth;
            EventLog.Write($"spawned {name} ({team}) at {position}");
            return body;
        }

        /// <summary>A player's key by name: primary, secondary, utility, special, jump or sprint.</summary>
        public static ref bool Button(CharacterBody body, string key)
        {
            InputBankTest input = body.inputBank;
            switch (key)
            {
                case "primary": return ref input.skill1.down;
                case "secondary": return ref input.skill2.down;
                case "utility": return ref input.skill3.down;
                case "special": return ref input.skill4.down;
                case "jump": return ref input.jump.down;
                case "sprint": return ref input.sprint.down;
                default: throw new ArgumentException($"no key {key}");
            }
        }

        public static void Step(float seconds)
        {
            for (int steps = Mathf.RoundToInt(seconds / Time.fixedDeltaTime); steps > 0; steps--) Engine.Step();
        }

        /// <summary>Empties the world (the loaded plugin stays), the event lines and the clock; seeds Random again.</summary>
        public static void Clear()
        {
            Engine.Clear();
            EventLog.lines.Clear();
            UnityEngine.Random.InitState(0);
        }
    }
}
