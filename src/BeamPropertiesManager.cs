/*
 * Scales each attached beam holder's beam strength and its pickup range by the two beam
 * multipliers, while keeping the unscaled values so that repeated scaling never compounds. A
 * prefix on OnAttached records the block's current strength and range in two dictionaries keyed by
 * the block, then writes the scaled values. A prefix on OnDetaching writes the recorded values
 * back and drops the block. DoPatch, run when a beam setting changes, restores and rescales every
 * recorded block. Both fields are private, so they are read and written by name through Traverse.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace TerraTech
{
	[HarmonyPatch]
	public class BeamPropertiesManager
	{
		[HarmonyPatch(typeof(ModuleItemHolderBeam), "OnAttached")]
		[HarmonyPrefix]
		static void PostfixCreate(ModuleItemHolderBeam __instance)
		{
			Console.WriteLine("ModuleItemHolderBeam.OnAttached");
			// Only the first attach records values, so the stored numbers stay the unscaled ones
			// even if OnAttached runs again for the same block.
			if (!strenghts.ContainsKey(__instance))
			{
				// Values must be recorded before DoPatchSingle runs, because it indexes both
				// dictionaries and would throw for an unknown block.
				strenghts.Add(__instance, GetStrength(__instance));
				radii.Add(__instance, GetRadius(__instance));
				Console.WriteLine("Patching {0}; m_BeamStrength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
				DoPatchSingle(__instance);
				Console.WriteLine("Patched {0}; m_BeamStrength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			}
		}

		[HarmonyPatch(typeof(ModuleItemHolderBeam), "OnDetaching")]
		[HarmonyPrefix]
		static void PostfixDestroy(ModuleItemHolderBeam __instance)
		{
			Console.WriteLine("ModuleItemHolderBeam.OnDetaching");
			Console.WriteLine("Restoring {0}; m_BeamStrength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			// Restoring has to happen before the removal below, since DoRestoreSingle looks up the
			// stored values; an unrecorded block is left unchanged.
			DoRestoreSingle(__instance);
			Console.WriteLine("Restored {0}; m_BeamStrength: {1}; m_Pickup.m_PickupRange: {2}", __instance.name, GetStrength(__instance), GetRadius(__instance));
			strenghts.Remove(__instance);
			radii.Remove(__instance);
		}

		public static void DoPatch()
		{
			Console.WriteLine("Modifying {0} ModuleItemHolderBeam", strenghts.Count);
			// Restoring and then rescaling from the stored originals keeps results from stacking:
			// with a stored strength of 10, a multiplier of 2 gives 20, and changing it to 3 then
			// gives 30 rather than 60.
			foreach (var kv in strenghts)
			{
				DoRestoreSingle(kv.Key);
				DoPatchSingle(kv.Key);
			}
		}

		private static void DoPatchSingle(ModuleItemHolderBeam moduleItemHolderBeam)
		{
			SetStrength(moduleItemHolderBeam, strenghts[moduleItemHolderBeam] * Main.beamStrenghtMultiplier.Value);
			SetRadius(moduleItemHolderBeam, radii[moduleItemHolderBeam] * Main.beamRadiusMultiplier.Value);
		}

		private static void DoRestoreSingle(ModuleItemHolderBeam moduleItemHolderBeam)
		{
			// Only strenghts is checked; radii always gets the same keys, because both are added
			// and removed together.
			if (strenghts.ContainsKey(moduleItemHolderBeam))
			{
				SetStrength(moduleItemHolderBeam, strenghts[moduleItemHolderBeam]);
				SetRadius(moduleItemHolderBeam, radii[moduleItemHolderBeam]);
			}
		}

		private static float GetStrength(ModuleItemHolderBeam moduleItemHolderBeam)
		{
			// A missing field or a value that is not a float reads as 0.
			return Traverse.Create(moduleItemHolderBeam).Field("m_BeamStrength").GetValue() as float? ?? 0;
		}

		private static void SetStrength(ModuleItemHolderBeam moduleItemHolderBeam, float value)
		{
			Traverse.Create(moduleItemHolderBeam).Field("m_BeamStrength").SetValue(value);
		}

		private static float GetRadius(ModuleItemHolderBeam moduleItemHolderBeam)
		{
			// The second test uses Unity's object truthiness, so a destroyed pickup counts as
			// absent and the radius reads as 0.
			if (Traverse.Create(moduleItemHolderBeam).Field("m_Pickup").GetValue() is ModuleItemPickup pickup && pickup)
			{
				return Traverse.Create(pickup).Field("m_PickupRange").GetValue() as float? ?? 0;
			}
			else return 0;
		}

		private static void SetRadius(ModuleItemHolderBeam moduleItemHolderBeam, float value)
		{
			// A block without a live pickup gets no range change.
			if (Traverse.Create(moduleItemHolderBeam).Field("m_Pickup").GetValue() is ModuleItemPickup pickup && pickup)
			{
				Traverse.Create(pickup).Field("m_PickupRange").SetValue(value);
			}
		}

		/// <summary>
		/// Both maps hold the unscaled originals per block instance, and only attached blocks are
		/// kept.
		/// </summary>
		private static Dictionary<ModuleItemHolderBeam, float> strenghts = new Dictionary<ModuleItemHolderBeam, float>();
		private static Dictionary<ModuleItemHolderBeam, float> radii = new Dictionary<ModuleItemHolderBeam, float>();
	}
}
