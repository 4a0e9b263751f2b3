// Stand-in for the generated hook assembly (namespace On: On.RoR2.*, On.EntityStates.*). Not the real one:
// each hooked method has its orig_/hook_ delegates and an event; the game stand-in calls the method
// through Chain_*, which wraps the method's own body in the hooks, the last added outermost.
using System.Collections.Generic;
using R = RoR2;
using S = EntityStates;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(R.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, R.CharacterBody self);
        public delegate void orig_OnBuffFirstStackGained(R.CharacterBody self, R.BuffDef buffDef);
        public delegate void hook_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig, R.CharacterBody self, R.BuffDef buffDef);
        public delegate void orig_OnBuffFinalStackLost(R.CharacterBody self, R.BuffDef buffDef);
        public delegate void hook_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig, R.CharacterBody self, R.BuffDef buffDef);

        private static readonly List<hook_RecalculateStats> recalculateStats = new List<hook_RecalculateStats>();
        private static readonly List<hook_OnBuffFirstStackGained> onBuffFirstStackGained = new List<hook_OnBuffFirstStackGained>();
        private static readonly List<hook_OnBuffFinalStackLost> onBuffFinalStackLost = new List<hook_OnBuffFinalStackLost>();

        public static event hook_RecalculateStats RecalculateStats { add => recalculateStats.Add(value); remove => recalculateStats.Remove(value); }
        public static event hook_OnBuffFirstStackGained OnBuffFirstStackGained { add => onBuffFirstStackGained.Add(value); remove => onBuffFirstStackGained.Remove(value); }
        public static event hook_OnBuffFinalStackLost OnBuffFinalStackLost { add => onBuffFinalStackLost.Add(value); remove => onBuffFinalStackLost.Remove(value); }

        /// <summary>
        /// Hooks reach only calls made through Chain_* in this stub. In the real hook assembly,
        /// adding to the event detours the method itself, so every call to it runs the hooks.
        /// </summary>
        public static orig_RecalculateStats Chain_RecalculateStats(orig_RecalculateStats orig)
        {
            foreach (var hook in recalculateStats.ToArray()) { var inner = orig; orig = self => hook(inner, self); }
            return orig;
        }

        public static orig_OnBuffFirstStackGained Chain_OnBuffFirstStackGained(orig_OnBuffFirstStackGained orig)
        {
            foreach (var hook in onBuffFirstStackGained.ToArray()) { var inner = orig; orig = (self, buffDef) => hook(inner, self, buffDef); }
            return orig;
        }

        public static orig_OnBuffFinalStackLost Chain_OnBuffFinalStackLost(orig_OnBuffFinalStackLost orig)
        {
            foreach (var hook in onBuffFinalStackLost.ToArray()) { var inner = orig; orig = (self, buffDef) => hook(inner, self, buffDef); }
            return orig;
        }
    }

    public static class CharacterMotor
    {
        public delegate void orig_PreMove(R.CharacterMotor self, float deltaTime);
        public delegate void hook_PreMove(orig_PreMove orig, R.CharacterMotor self, float deltaTime);
        public delegate void orig_OnLanded(R.CharacterMotor self);
        public delegate void hook_OnLanded(orig_OnLanded orig, R.CharacterMotor self);

        private static readonly List<hook_PreMove> preMove = new List<hook_PreMove>();
        private static readonly List<hook_OnLanded> onLanded = new List<hook_OnLanded>();

        public static event hook_PreMove PreMove { add => preMove.Add(value); remove => preMove.Remove(value); }
        public static event hook_OnLanded OnLanded { add => onLanded.Add(value); remove => onLanded.Remove(value); }

        public static orig_PreMove Chain_PreMove(orig_PreMove orig)
        {
            foreach (var hook in preMove.ToArray()) { var inner = orig; orig = (self, deltaTime) => hook(inner, self, deltaTime); }
            return orig;
        }

        public static orig_OnLanded Chain_OnLanded(orig_OnLanded orig)
        {
            foreach (var hook in onLanded.ToArray()) { var inner = orig; orig = self => hook(inner, self); }
            return orig;
        }
    }

    public static class HealthComponent
    {
        public delegate void orig_TakeDamage(R.HealthComponent self, R.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, R.HealthComponent self, R.DamageInfo damageInfo);

        private static readonly List<hook_TakeDamage> takeDamage = new List<hook_TakeDamage>();

        public static event hook_TakeDamage TakeDamage { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }

        public static orig_TakeDamage Chain_TakeDamage(orig_TakeDamage orig)
        {
            foreach (var hook in takeDamage.ToArray()) { var inner = orig; orig = (self, damageInfo) => hook(inner, self, damageInfo); }
            return orig;
        }
    }

    public static class CharacterModel
    {
        public delegate void orig_Awake(R.CharacterModel self);
        public delegate void hook_Awake(orig_Awake orig, R.CharacterModel self);

        private static readonly List<hook_Awake> awake = new List<hook_Awake>();

        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }

        public static orig_Awake Chain_Awake(orig_Awake orig)
        {
            foreach (var hook in awake.ToArray()) { var inner = orig; orig = self => hook(inner, self); }
            return orig;
        }
    }

    public static class GlobalEventManager
    {
        public delegate void orig_OnCharacterHitGroundServer(R.GlobalEventManager self, R.CharacterBody characterBody, R.CharacterMotor.HitGroundInfo hitGroundInfo);
        public delegate void hook_OnCharacterHitGroundServer(orig_OnCharacterHitGroundServer orig, R.GlobalEventManager self, R.CharacterBody characterBody, R.CharacterMotor.HitGroundInfo hitGroundInfo);

        private static readonly List<hook_OnCharacterHitGroundServer> onCharacterHitGroundServer = new List<hook_OnCharacterHitGroundServer>();

        public static event hook_OnCharacterHitGroundServer OnCharacterHitGroundServer { add => onCharacterHitGroundServer.Add(value); remove => onCharacterHitGroundServer.Remove(value); }

        public static orig_OnCharacterHitGroundServer Chain_OnCharacterHitGroundServer(orig_OnCharacterHitGroundServer orig)
        {
            foreach (var hook in onCharacterHitGroundServer.ToArray()) { var inner = orig; orig = (self, body, info) => hook(inner, self, body, info); }
            return orig;
        }
    }
}

namespace On.EntityStates
{
    public static class GenericCharacterMain
    {
        public delegate void orig_GatherInputs(S.GenericCharacterMain self);
        public delegate void hook_GatherInputs(orig_GatherInputs orig, S.GenericCharacterMain self);
        public delegate void orig_ProcessJump(S.GenericCharacterMain self);
        public delegate void hook_ProcessJump(orig_ProcessJump orig, S.GenericCharacterMain self);
        public delegate void orig_ApplyJumpVelocity(R.CharacterMotor characterMotor, R.CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault);
        public delegate void hook_ApplyJumpVelocity(orig_ApplyJumpVelocity orig, R.CharacterMotor characterMotor, R.CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault);

        private static readonly List<hook_GatherInputs> gatherInputs = new List<hook_GatherInputs>();
        private static readonly List<hook_ProcessJump> processJump = new List<hook_ProcessJump>();
        private static readonly List<hook_ApplyJumpVelocity> applyJumpVelocity = new List<hook_ApplyJumpVelocity>();

        public static event hook_GatherInputs GatherInputs { add => gatherInputs.Add(value); remove => gatherInputs.Remove(value); }
        public static event hook_ProcessJump ProcessJump { add => processJump.Add(value); remove => processJump.Remove(value); }
        public static event hook_ApplyJumpVelocity ApplyJumpVelocity { add => applyJumpVelocity.Add(value); remove => applyJumpVelocity.Remove(value); }

        public static orig_GatherInputs Chain_GatherInputs(orig_GatherInputs orig)
        {
            foreach (var hook in gatherInputs.ToArray()) { var inner = orig; orig = self => hook(inner, self); }
            return orig;
        }

        public static orig_ProcessJump Chain_ProcessJump(orig_ProcessJump orig)
        {
            foreach (var hook in processJump.ToArray()) { var inner = orig; orig = self => hook(inner, self); }
            return orig;
        }

        public static orig_ApplyJumpVelocity Chain_ApplyJumpVelocity(orig_ApplyJumpVelocity orig)
        {
            foreach (var hook in applyJumpVelocity.ToArray()) { var inner = orig; orig = (motor, body, h, v, vault) => hook(inner, motor, body, h, v, vault); }
            return orig;
        }
    }
}
