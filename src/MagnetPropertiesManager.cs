/*
 * Scales each attached magnet's strength and its pickup range by the two magnet multipliers,
 * keeping the unscaled values in two dictionaries keyed by block. A prefix on OnAttached records
 * the current values once and writes the scaled ones. A prefix on OnDetaching writes the originals
 * back and drops the block. DoPatch, run when either magnet setting changes, restores and rescales
 * every recorded magnet. Both the strength and the pickup range are private fields reached through
 * Traverse.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace TerraTech
{
	[HarmonyPatch]
	public class MagnetPropertiesManager
	{
		[HarmonyPatch(typeof(ModuleItemHolderMagnet), "OnAttached")]
		[HarmonyPrefix]
		static void PostfixCreate(ModuleItemHolderMagnet __instance)
		{
			Console.WriteLine("ModuleItemHolderMagnet.OnAttached");
			// Only the first attach records values, so the stored numbers stay unscaled.
			if (!strenghts.ContainsKey(__instance))
			{
				// Recording must come first, because DoPatchSingle indexes both dictionaries.
				strenghts.Add(__instance, GetStrength(__instance));
				radii.Add(__instance, GetRadius(__instance));
				Console.WriteLine("Patching {0}; m_Strength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
				DoPatchSingle(__instance);
				Console.WriteLine("Patched {0}; m_Strength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			}
		}

		[HarmonyPatch(typeof(ModuleItemHolderMagnet), "OnDetaching")]
		[HarmonyPrefix]
		static void PostfixDestroy(ModuleItemHolderMagnet __instance)
		{
			Console.WriteLine("ModuleItemHolderMagnet.OnDetaching");
			Console.WriteLine("Restoring {0}; m_Strength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			// This runs before the removals below, since it needs the stored originals.
			DoRestoreSingle(__instance);
			Console.WriteLine("Restored {0}; m_Strength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			strenghts.Remove(__instance);
			radii.Remove(__instance);
		}

		public static void DoPatch()
		{
			Console.WriteLine("Modifying {0} ModuleItemHolderMagnet", strenghts.Count);
			// Rescaling from the originals avoids stacking: a strength of 3 with a multiplier of 2
			// becomes 6, and switching to 4 gives 12, not 24.
			foreach (var kv in strenghts)
			{
				DoRestoreSingle(kv.Key);
				DoPatchSingle(kv.Key);
			}
		}

		private static void DoPatchSingle(ModuleItemHolderMagnet moduleItemHolderMagnet)
		{
			// This throws for an unrecorded magnet, so only recorded blocks reach it.
			SetStrength(moduleItemHolderMagnet, strenghts[moduleItemHolderMagnet] * Main.magnetStrenghtMultiplier.Value);
			SetRadius(moduleItemHolderMagnet, radii[moduleItemHolderMagnet] * Main.magnetRadiusMultiplier.Value);
		}

		private static void DoRestoreSingle(ModuleItemHolderMagnet moduleItemHolderMagnet)
		{
			// Each dictionary is checked on its own; an unrecorded magnet gets no writes.
			if (strenghts.ContainsKey(moduleItemHolderMagnet))
			{
				SetStrength(moduleItemHolderMagnet, strenghts[moduleItemHolderMagnet]);
			}
			if (radii.ContainsKey(moduleItemHolderMagnet))
			{
				SetRadius(moduleItemHolderMagnet, radii[moduleItemHolderMagnet]);
			}
		}

		private static float GetStrength(ModuleItemHolderMagnet moduleItemHolderMagnet)
		{
			// A missing field or a non-float value reads as 0.
			return Traverse.Create(moduleItemHolderMagnet).Field("m_Strength").GetValue() as float? ?? 0;
		}

		private static void SetStrength(ModuleItemHolderMagnet moduleItemHolderMagnet, float value)
		{
			Traverse.Create(moduleItemHolderMagnet).Field("m_Strength").SetValue(value);
		}

		private static float GetRadius(ModuleItemHolderMagnet moduleItemHolderMagnet)
		{
			// Unity's truthiness makes a destroyed pickup count as absent, so the range reads as
			// 0.
			if (Traverse.Create(moduleItemHolderMagnet).Field("m_Pickup").GetValue() is ModuleItemPickup pickup && pickup)
			{
				return Traverse.Create(pickup).Field("m_PickupRange").GetValue() as float? ?? 0;
			}
			else return 0;
		}

		private static void SetRadius(ModuleItemHolderMagnet moduleItemHolderMagnet, float value)
		{
			// A magnet without a live pickup keeps its range unchanged.
			if (Traverse.Create(moduleItemHolderMagnet).Field("m_Pickup").GetValue() is ModuleItemPickup pickup && pickup)
			{
				Traverse.Create(pickup).Field("m_PickupRange").SetValue(value);
			}
		}

		/// <summary>
		/// These maps hold only the unscaled originals of attached magnets.
		/// </summary>
		private static Dictionary<ModuleItemHolderMagnet, float> strenghts = new Dictionary<ModuleItemHolderMagnet, float>();
		private static Dictionary<ModuleItemHolderMagnet, float> radii = new Dictionary<ModuleItemHolderMagnet, float>();
	}
}
