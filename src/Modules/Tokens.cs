/*
 * Registers English text for every Soldier token with R2API's LanguageAPI, each under TokenPrefix
 * plus a key. The keys mirror those Soldier builds for its body, skins and skills, including the
 * UTILITY_{name} and SPECIAL_{name} forms composed by BannerInfo and MeleeInfo. Apart from the
 * Buff Banner attack speed, every number in this text is a literal that does not follow the values
 * used by the skill code.
 */
using R2API;
using System;

namespace TF2SoldierMod.Modules
{
	internal static class Tokens
	{
		internal static void AddTokens()
		{
			// This is the same TokenPrefix Soldier uses, so a key here such as UTILITY_CONCH_NAME
			// pairs with BannerInfo(prefix, "CONCH", ...).
			string prefix = TF2SoldierPlugin.TokenPrefix;
			// The description is built piece by piece, with each tip followed by two
			// Environment.NewLine values, which are "\r\n" on Windows and "\n" elsewhere, so every
			// tip is separated by a blank line.
			string desc = "The Soldier is a seasoned war veteran capable of dealing ranged attacks while staying on the move.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine;
			desc += "< ! > The Rocket Launcher allows for solid damage, and powerful mobility at the cost of HP." + Environment.NewLine + Environment.NewLine;
			desc += "< ! > The Shotgun is a reliable means of keeping enemies in check, but it falls off at range." + Environment.NewLine + Environment.NewLine;
			desc += "< ! > The Concheror provides a way to offset some of the damage taken when Rocket Jumping." + Environment.NewLine + Environment.NewLine;
			desc += "< ! > The Market Gardener inflicts massive damage, if you can successfully land a hit with it when Rocket Jumping." + Environment.NewLine + Environment.NewLine;

			LanguageAPI.Add(prefix + "NAME", "Soldier");
			LanguageAPI.Add(prefix + "DESCRIPTION", desc);
			LanguageAPI.Add(prefix + "SUBTITLE", "The Explosive Jumper");
			LanguageAPI.Add(prefix + "LORE", "The Soldier finds himself in a bizarre land after angering Merasmus again.");
			LanguageAPI.Add(prefix + "OUTRO_FLAVOR", $"..and so he left, to fight a new war.");
			LanguageAPI.Add(prefix + "OUTRO_FAILURE", $"..and so he vanished, forever a civilian.");

			// Soldier looks up these two skin names through full literal keys in InitializeSkins
			// rather than through TokenPrefix, so the prefix value and those literals must agree.
			LanguageAPI.Add(prefix + "DEFAULT_SKIN_NAME", "RED");
			LanguageAPI.Add(prefix + "BLU_SKIN_NAME", "BLU");

			LanguageAPI.Add(prefix + "PASSIVE_NAME", "Where Eagles Dare");
			LanguageAPI.Add(prefix + "PASSIVE_DESCRIPTION", "By using Rocket Launcher, The Soldier is capable of Rocket Jumping, significantly increasing his ability to airstrafe.");

			LanguageAPI.Add(prefix + "PRIMARY_ROCKET_NAME", "Rocket Launcher");
			// Helpers.agilePrefix is prepended to exactly the texts of the skills that Soldier
			// gives KEYWORD_AGILE: the four primaries and the two shotguns.
			LanguageAPI.Add(prefix + "PRIMARY_ROCKET_DESCRIPTION", Helpers.agilePrefix + $"Fire a rocket, dealing up to <style=cIsDamage>600% damage</style>.");

			LanguageAPI.Add(prefix + "PRIMARY_BAZOOKA_NAME", "Beggar's Bazooka");
			LanguageAPI.Add(prefix + "PRIMARY_BAZOOKA_DESCRIPTION", Helpers.agilePrefix + $"<style=cIsUtility>Loading.</style> Fire up to 3 rockets, each dealing up to <style=cIsDamage>700% damage</style> and <style=cIsHealth>deviating from your crosshair by a small amount.</style> On hit, inflicts a debuff that makes <style=cIsDamage>subsequent rockets deal increased damage.</style>");

			LanguageAPI.Add(prefix + "PRIMARY_JUMPER_NAME", "Rocket Jumper");
			LanguageAPI.Add(prefix + "PRIMARY_JUMPER_DESCRIPTION", Helpers.agilePrefix + "Fire a rocket, dealing <style=cIsHealth>ZERO damage</style> to you and enemies.");

			LanguageAPI.Add(prefix + "PRIMARY_AIRSTRIKE_NAME", "Air Strike");
			// Inside a single token, lines are split with "\n" rather than Environment.NewLine.
			LanguageAPI.Add(prefix + "PRIMARY_AIRSTRIKE_DESCRIPTION", Helpers.agilePrefix + $"Fire a rocket, dealing up to <style=cIsDamage>400% damage</style>.\nIf Rocket Jumping, fire rockets <style=cIsUtility>60% faster</style>.\nFor every 6 kills, <style=cIsUtility>increase the maximum number of rockets by 1.</style>");

			LanguageAPI.Add(prefix + "SECONDARY_SHOTGUN_NAME", "Shotgun");
			LanguageAPI.Add(prefix + "SECONDARY_SHOTGUN_DESCRIPTION", Helpers.agilePrefix + $"Fire a shotgun for <style=cIsDamage>9x65% damage</style>.");

			LanguageAPI.Add(prefix + "SECONDARY_RESERVE_SHOOTER_NAME", "Reserve Shooter");
			LanguageAPI.Add(prefix + "SECONDARY_RESERVE_SHOOTER_DESCRIPTION", Helpers.agilePrefix + $"Fire a shotgun for <style=cIsDamage>9x50% damage</style>." + "\nIf the enemy is airborne, the attack deals a <style=cIsDamage>Mini Crit</style> and <style=cIsDamage>applies Death Mark</style>.");

			// The key is spelled MANNTREADS with two Ns to match the SkillDefInfo keys in Soldier,
			// while the displayed name is Mantreads.
			LanguageAPI.Add(prefix + "SECONDARY_MANNTREADS_NAME", "Mantreads");
			LanguageAPI.Add(prefix + "SECONDARY_MANNTREADS_DESCRIPTION", $"<style=cIsUtility>Passive.</style> Landing with enough vertical speed deals damage in a small radius.\nDamage is between <style=cIsDamage>1500% - 4000%</style> depending on your falling speed and is a <style=cIsDamage>guaranteed critical strike.</style>\n<style=cIsUtility>Grants immunity to fall damage.</style>");

			LanguageAPI.Add(prefix + "UTILITY_CONCH_NAME", "Concheror");
			// Concheror's text lists no keyword, matching the null keyword list its BannerInfo
			// call passes.
			LanguageAPI.Add(prefix + "UTILITY_CONCH_DESCRIPTION", $"After a small delay, sound a horn providing <style=cIsHealing>20% lifesteal</style> and <style=cIsUtility>50% movespeed</style> to you and nearby allies.");

			LanguageAPI.Add(prefix + "UTILITY_BUFFBANNER_NAME", "Buff Banner");
			// The interpolated 1.5 is formatted with the current culture when this runs, so it
			// can appear with a comma instead of a point.
			LanguageAPI.Add(prefix + "UTILITY_BUFFBANNER_DESCRIPTION", $"After a small delay, sound a horn providing <style=cIsDamage>Mini Crits</style> and <style=cIsUtility>{StaticValues.buffBannerAttackSpeedMultiplier}x attack speed</style> to you and nearby allies.");

			LanguageAPI.Add(prefix + "UTILITY_BATTALION_NAME", "Battalion's Backup");
			// Death Resistance here pairs with the KEYWORD_DEATHRESIST token that Soldier attaches
			// to the Battalion banner.
			LanguageAPI.Add(prefix + "UTILITY_BATTALION_DESCRIPTION", $"After a small delay, sound a horn providing <style=cIsUtility>200 armor</style> and <style=cIsUtility>Death Resistance</style> to you and nearby allies.");

			LanguageAPI.Add(prefix + "UTILITY_CHUTE_TOGGLE_NAME", "B.A.S.E. Jumper");
			LanguageAPI.Add(prefix + "UTILITY_CHUTE_TOGGLE_DESCRIPTION", "Deploy a parachute,<style=cIsUtility> greatly slowing your descent.</style> While active, <style=cIsHealth>air control is lowered,</style> but gain <style=cIsDamage>1.2x damage and attack speed.</style>");
			
			LanguageAPI.Add(prefix + "SPECIAL_SHOVEL_NAME", "Market Gardener");
			// The 150% and 2500% figures are typed text and are not read from the MarketGardener
			// state.
			LanguageAPI.Add(prefix + "SPECIAL_SHOVEL_DESCRIPTION", $"Swing your shovel, dealing <style=cIsDamage>150% damage</style>. If Rocket Jumping, this instead deals <style=cIsDamage>2500% damage</style> and is a <style=cIsDamage>guaranteed critical strike.</style>");

			LanguageAPI.Add(prefix + "SPECIAL_WHIP_NAME", "Disciplinary Action");
			// Motivation in this text pairs with the KEYWORD_MOTIVATE token that Soldier passes to
			// MeleeInfo for WHIP.
			LanguageAPI.Add(prefix + "SPECIAL_WHIP_DESCRIPTION", $"Swing your whip, dealing <style=cIsDamage>200% damage</style>. Hitting an ally <style=cIsUtility>cleanses most negative effects</style> and grants you and them <style=cIsUtility>Motivation</style> for 40 seconds. Soldier gains an additional <style=cIsUtility>25% damage increase for every Motivated ally nearby.</style>");

			LanguageAPI.Add(prefix + "SPECIAL_KATANA_NAME", "Half Zatoichi");
			// Overhealing and Dueling match the two keywords Soldier passes to MeleeInfo for
			// KATANA; the 5% and 40% heal figures are literal text.
			LanguageAPI.Add(prefix + "SPECIAL_KATANA_DESCRIPTION", $"<style=cIsHealing>Overhealing.</style> <style=cIsDamage>Dueling.</style> Swing your katana, dealing <style=cIsDamage>500% damage</style>. When hitting an enemy, heal for <style=cIsHealing>5%</style> of max health. When killing an enemy, heal for <style=cIsHealing>40%</style> of max health. <style=cIsDamage>Duel</style> elites for additional damage!");
		}
	}
}
