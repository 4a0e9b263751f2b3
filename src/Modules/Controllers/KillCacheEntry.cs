/*
 * Holds one record linking an attacking body, the skill locator it used, a damage type and a timer
 * value; the constructor only stores its four arguments.
 */
using RoR2;

namespace TF2SoldierMod.Modules.Controllers
{
    public class KillCacheEntry
    {
        public SkillLocator skillUsed;

        public CharacterBody attacker;

        public DamageType damageType;

        public float timer;

        public KillCacheEntry(CharacterBody body, SkillLocator skill, float time, DamageType type)
        {
            attacker = body;
            skillUsed = skill;
            timer = time;
            damageType = type;
        }
    }
}
