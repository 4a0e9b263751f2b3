// The start: loads the plugin as BepInEx would and content as the game would, prints the registered
// survivor, then runs commands (see README.md) from the file named on the command line or from standard
// input, one a line, printing every event.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using StandIn;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// All commands share the static fields below, so the survivor, the Soldier and the spawned
    /// bodies carry over from one input line to the next.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The first SurvivorDef in the catalog. Every command that builds or reads the character
        /// starts from it.
        /// </summary>
        private static SurvivorDef survivor;
        /// <summary>
        /// The body made by the latest loadout command. A new loadout destroys this one first, and
        /// the Soldier property throws until it is set.
        /// </summary>
        private static CharacterBody soldier;
        /// <summary>
        /// The body made most recently by either loadout or spawn. It is the body that "buff last"
        /// targets.
        /// </summary>
        private static CharacterBody last;
        /// <summary>
        /// Set only by spawn, so a later loadout does not change which body "hit" uses as the
        /// attacker.
        /// </summary>
        private static CharacterBody spawned;
        /// <summary>
        /// These counters only go up, so body names stay unique: the first enemy is enemy1 and the
        /// second is enemy2, even if the first has died.
        /// </summary>
        private static int enemies, allies;

        /// <summary>
        /// Main returns 0 on every path, including when no survivor is registered.
        /// </summary>
        public static int Main(string[] args)
        {
            EventLog.echo = true;
            // The survivor catalog is read only after this call, which loads the plugin assembly
            // with the working folder as its root.
            Host.Load(Assembly.Load("TF2SoldierMod"), Directory.GetCurrentDirectory());
            // The file name is the plugin GUID followed by .cfg. This is the same path
            // BaseUnityPlugin builds for its ConfigFile under Paths.ConfigPath.
            Console.WriteLine($"Config: {Path.Combine(BepInEx.Paths.ConfigPath, "com.Rentavo.TF2SoldierMod.cfg")}");
            survivor = SurvivorCatalog.allSurvivorDefs.FirstOrDefault();
            // FirstOrDefault gives null for an empty catalog, and Unity's bool conversion of an
            // Object treats null as false.
            if (!survivor)
            {
                Console.WriteLine("No survivor registered: the config has [SoldierTF2] Enabled = false.");
                return 0;
            }
            PrintSurvivor();
            // The first command-line argument names a script file. Without one, commands are read
            // from standard input until it ends.
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                // Everything from the first '#' onward is dropped, so "wait 1.5 # land" runs as
                // "wait 1.5". A line left empty, including a line that is only a comment, is
                // skipped.
                string command = line.Split('#')[0].Trim();
                if (command.Length == 0) continue;
                Console.WriteLine($"> {command}");
                // Repeated spaces give no empty words. The filter catches only the listed
                // exception types, so one bad line, such as "wait" with no number
                // (IndexOutOfRangeException), is reported and the loop goes on. Any other
                // exception ends the program.
                try { Run(command.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)); }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException || e is InvalidOperationException)
                {
                    Console.WriteLine($"  cannot read \"{command}\": {e.Message}");
                }
            }
            return 0;
        }

        private static string Text(string token) => Language.GetString(token);

        /// <summary>
        /// Everything shown here is read from the body prefab and the loaded content packs, not
        /// from a spawned body.
        /// </summary>
        private static void PrintSurvivor()
        {
            CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
            Console.WriteLine($"Survivor: {Text(survivor.displayNameToken)}, \"{Text(body.subtitleNameToken)}\"");
            Console.WriteLine($"  health {body.baseMaxHealth} (+{body.levelMaxHealth} a level), damage {body.baseDamage}, regen {body.baseRegen}, armor {body.baseArmor}");
            Console.WriteLine($"  passive: {Text(body.skillLocator.passiveSkill.skillNameToken)}");
            // Variants are listed in index order, which is the order of the numbers that "loadout"
            // takes for that slot.
            foreach ((string slot, GenericSkill skill) in Slots(body))
                Console.WriteLine($"  {slot}: {string.Join(", ", skill.skillFamily.variants.Select(v => Text(v.skillDef.skillNameToken)))}");
            ModelSkinController skins = body.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            Console.WriteLine($"  skins: {string.Join(", ", skins.skins.Select(s => Text(s.nameToken)))}");
            foreach (ReadOnlyContentPack pack in ContentManager.allLoadedContentPacks)
            {
                ContentPack content = pack.contentPack;
                Console.WriteLine($"  content {pack.identifier}: {content.buffDefs.Length} buffs, {content.projectilePrefabs.Length} projectiles, {content.entityStateTypes.Length} states, "
                    + $"{content.skillDefs.Length} skill defs, {content.networkSoundEventDefs.Length} network sounds, {content.effectDefs.Length} effects");
            }
        }

        /// <summary>
        /// This fixed slot order is the order of the four loadout indices and of the skills line in
        /// status.
        /// </summary>
        private static IEnumerable<(string, GenericSkill)> Slots(CharacterBody body) => new[]
        {
            ("primary", body.skillLocator.primary), ("secondary", body.skillLocator.secondary),
            ("utility", body.skillLocator.utility), ("special", body.skillLocator.special),
        };

        /// <summary>
        /// The invariant culture makes "0.5" parse the same way on any system locale. Text that is
        /// not a number throws FormatException, which Main reports.
        /// </summary>
        private static float F(string text) => float.Parse(text, CultureInfo.InvariantCulture);

        /// <summary>
        /// Reads three consecutive words starting at index from. For "spawn enemy 0 0 10", V(words,
        /// 2) gives (0, 0, 10).
        /// </summary>
        private static Vector3 V(string[] words, int from) => new Vector3(F(words[from]), F(words[from + 1]), F(words[from + 2]));

        /// <summary>
        /// The InvalidOperationException is one of the types Main catches, so a command that needs
        /// the Soldier before any loadout is only reported.
        /// </summary>
        private static CharacterBody Soldier => soldier ? soldier : throw new InvalidOperationException("no Soldier yet: use loadout first");

        /// <summary>
        /// words is never empty here, because Main skips blank lines.
        /// </summary>
        private static void Run(string[] words)
        {
            switch (words[0])
            {
                case "select":
                    // The display is placed at the origin and is not stored, so later commands
                    // never refer to it.
                    GameObject display = Object.Instantiate(survivor.displayPrefab, Vector3.zero, Quaternion.identity);
                    Console.WriteLine($"  display {display.name}: {string.Join(", ", VisibleParts(display.transform))}");
                    break;
                case "loadout":
                    // Takes at most the four words after "loadout", and int.Parse throws
                    // FormatException on any that is not a whole number. For "loadout 0 1 0 0 2",
                    // the variants are [0,1,0,0] and the skin is 2.
                    int[] variants = words.Skip(1).Take(4).Select(int.Parse).ToArray();
                    if (variants.Length < 4) throw new FormatException("loadout takes four variant indices");
                    int skin = words.Length > 5 ? int.Parse(words[5]) : 0;
                    CharacterBody prefab = survivor.bodyPrefab.GetComponent<CharacterBody>();
                    (string slot, GenericSkill skill)[] slots = Slots(prefab).ToArray();
                    // Every index is checked against the prefab before the old Soldier is
                    // destroyed, so a bad line leaves the current Soldier in place.
                    for (int i = 0; i < slots.Length; i++)
                    {
                        int count = slots[i].skill.skillFamily.variants.Length;
                        if (variants[i] < 0 || variants[i] >= count) throw new FormatException($"{slots[i].slot} variant {variants[i]} is out of range 0 to {count - 1}");
                    }
                    int skins = prefab.modelLocator.modelTransform.GetComponent<ModelSkinController>().skins.Length;
                    if (skin < 0 || skin >= skins) throw new FormatException($"skin {skin} is out of range 0 to {skins - 1}");
                    if (soldier) Object.Destroy(soldier.gameObject);
                    // Both soldier and last point to the new body. spawned is left alone.
                    soldier = last = Host.SpawnSurvivor(survivor, variants, skin, Vector3.zero);
                    break;
                case "spawn":
                    // words[1] must be exactly "ally" or "enemy", and the match is case-sensitive.
                    bool ally = words[1] == "ally";
                    if (!ally && words[1] != "enemy") throw new FormatException("spawn enemy or spawn ally");
                    string name = ally ? $"ally{++allies}" : $"enemy{++enemies}";
                    // Words 2 to 4 give the position. An optional sixth word is parsed as a float
                    // and passed as the last argument, which is 0 when that word is absent.
                    last = spawned = Host.SpawnBody(ally ? TeamIndex.Player : TeamIndex.Monster, V(words, 2), name, words.Length > 5 ? F(words[5]) : 0f);
                    break;
                case "buff":
                    // "soldier" goes through the Soldier property, which throws if there is none.
                    // "last" is accepted only once some body has been created. Any other word
                    // throws FormatException.
                    CharacterBody target = words[1] == "soldier" ? Soldier : words[1] == "last" && last ? last : throw new FormatException("buff soldier, or buff last after a spawn");
                    BuffIndex buff = BuffCatalog.FindBuffIndex(words[2]);
                    // FindBuffIndex gives BuffIndex.None for an unknown name. With a duration word
                    // the buff is timed; without one, AddBuff adds a stack that does not expire.
                    if (buff == BuffIndex.None) throw new FormatException($"no buff named {words[2]}");
                    if (words.Length > 3) target.AddTimedBuff(buff, F(words[3]));
                    else target.AddBuff(buff);
                    break;
                case "hit":
                    // The host's part of an enemy's attack: the last spawned body hits the Soldier.
                    CharacterBody attacker = spawned ? spawned : throw new InvalidOperationException("no body spawned yet: use spawn first");
                    // Enum.IsDefined is case-sensitive and rejects combined names such as "A, B",
                    // so only a single exact member name reaches Enum.Parse.
                    if (words.Length > 2 && !Enum.IsDefined(typeof(DamageType), words[2])) throw new FormatException($"no damage type named {words[2]}");
                    Soldier.healthComponent.TakeDamage(new DamageInfo
                    {
                        damage = F(words[1]),
                        attacker = attacker.gameObject,
                        position = Soldier.transform.position,
                        damageType = words.Length > 2 ? (DamageType)Enum.Parse(typeof(DamageType), words[2]) : DamageType.Generic,
                    });
                    break;
                case "item":
                    // The second word, the stack count, is required. If it is missing,
                    // IndexOutOfRangeException is thrown and Main reports it.
                    ItemDef item = ItemCatalog.FindItemDef(words[1]) ?? throw new FormatException($"no item named {words[1]}");
                    Soldier.inventory.GiveItem(item, int.Parse(words[2]));
                    break;
                case "aim":
                    Soldier.inputBank.aimDirection = V(words, 1).normalized;
                    break;
                case "move":
                    // Movement lies in the horizontal plane: "move 0 1" sets (0, 0, 1).
                    Soldier.inputBank.moveVector = new Vector3(F(words[1]), 0f, F(words[2]));
                    break;
                case "hold":
                case "release":
                    // Host.Button returns a reference that is assigned directly: true for hold,
                    // false for release.
                    Host.Button(Soldier, words[1]) = words[0] == "hold";
                    break;
                case "wait":
                    // Time advances only through this command. All other commands act at the
                    // current instant.
                    Host.Step(F(words[1]));
                    break;
                case "status":
                    // Reports every live object that has a CharacterBody, in the order
                    // Engine.LiveObjects gives.
                    foreach (CharacterBody body in Engine.LiveObjects.Select(o => o.GetComponent<CharacterBody>()).Where(b => b)) PrintStatus(body);
                    break;
                default:
                    throw new FormatException("unknown command");
            }
        }

        /// <summary>The active children of a model that show a renderer.</summary>
        private static IEnumerable<string> VisibleParts(Transform model) =>
            model.Cast<Transform>().Where(c => c.gameObject.activeSelf && c.GetComponentsInChildren<Renderer>().Length > 0).Select(c => c.name);

        /// <summary>
        /// Expects the body to have a model with a CharacterModel, at least one base renderer info
        /// and an itemDisplayRuleSet. Otherwise the lookups below throw.
        /// </summary>
        private static void PrintStatus(CharacterBody body)
        {
            HealthComponent health = body.healthComponent;
            Console.WriteLine($"  {body.name} ({body.teamComponent.teamIndex}{(health.alive ? "" : ", dead")}) at {body.transform.position} velocity {body.characterMotor.velocity}{(body.characterMotor.isGrounded ? " grounded" : " airborne")}");
            Console.WriteLine($"    health {health.health:0.##}/{health.fullHealth:0.##} barrier {health.barrier:0.##}; damage {body.damage:0.##} attack speed {body.attackSpeed:0.##} move speed {body.moveSpeed:0.##} armor {body.armor:0.##} crit {body.crit:0.##} jumps {body.maxJumpCount}");
            Console.WriteLine($"    buffs: {string.Join(", ", body.Buffs.Select(b => $"{b.buffDef.name} x{b.count}"))}");
            Console.WriteLine($"    skills: {string.Join(", ", Slots(body).Select(s => $"{s.Item1} {Text(s.Item2.skillDef.skillNameToken)} {s.Item2.stock}/{s.Item2.maxStock}"))}");
            // A state machine with no current state prints only its name.
            Console.WriteLine($"    states: {string.Join(", ", body.GetComponents<EntityStateMachine>().Select(m => $"{m.customName} {m.state?.GetType().Name}"))}");
            Transform model = body.modelLocator.modelTransform;
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // Index 0 is the first renderer that SetupCharacterModel kept.
            CharacterModel.RendererInfo main = characterModel.baseRendererInfos[0];
            Console.WriteLine($"    visible: {string.Join(", ", VisibleParts(model))}; {main.renderer.name} material {(main.renderer.sharedMaterial ? main.renderer.sharedMaterial.name : "none")}");
            ItemDisplayRuleSet rules = characterModel.itemDisplayRuleSet;
            // A null runtimeRuleGroups is reported as not generated.
            Console.WriteLine($"    item displays: {rules.keyAssetRuleGroups.Length} rule groups, runtime values {(rules.runtimeRuleGroups != null ? "generated" : "not generated")}");
        }
    }
}
