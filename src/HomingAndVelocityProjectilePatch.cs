/*
 * Before every projectile fires, this can force seeking rounds and scales the FireData's muzzle
 * velocity, remembering each FireData's unscaled velocity so that it is not multiplied again on
 * every shot.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace TerraTech
{
	[HarmonyPatch(typeof(Projectile), "Fire")]
	public class HomingAndVelocityProjectilePatch
	{
		private static void Prefix(Vector3 fireDirection, ref FireData fireData, ref ModuleWeaponGun weapon, Tank shooter, ref bool seekingRounds, bool replayRounds)
		{
			if (Main.allProjectilesHoming.Value)
			{
				seekingRounds = true;
			}

			// On the first shot with a FireData, its original velocity is stored and the velocity
			// is scaled in place; on later shots it may be rewritten from the stored value times
			// the current multiplier.
			if (!velocities.ContainsKey(fireData))
			{
				velocities.Add(fireData, fireData.m_MuzzleVelocity);
				fireData.m_MuzzleVelocity *= Main.muzzleVelocityMultiplier.Value;
			}
			else if (velocities[fireData] * Main.muzzleVelocityMultiplier.Value != fireData.m_MuzzleVelocity)
			{
				fireData.m_MuzzleVelocity = velocities[fireData] * Main.muzzleVelocityMultiplier.Value;
			}
		}

		private static Dictionary<FireData, float> velocities = new Dictionary<FireData, float>();	
	}
}
