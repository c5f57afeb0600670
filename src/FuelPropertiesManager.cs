/*
 * Multiplies each attached fuel tank's refill rate and capacity by the two fuel multipliers. It
 * works on the tank's public fields directly, and it keeps the unscaled values in two dictionaries
 * keyed by tank. An OnAttached prefix records and scales the values, and an OnDetaching prefix
 * restores them and forgets the tank. DoPatch, run on a setting change, restores and rescales
 * every recorded tank.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace TerraTech
{
	[HarmonyPatch]
	public class FuelPropertiesManager
	{
		[HarmonyPatch(typeof(ModuleFuelTank), "OnAttached")]
		[HarmonyPrefix]
		static void PostfixCreate(ModuleFuelTank __instance)
		{
			Console.WriteLine("ModuleFuelTank.OnAttached");
			// Only the first attach records values, so the originals are never overwritten by
			// scaled ones.
			if (!refillRate.ContainsKey(__instance))
			{
				refillRate.Add(__instance, __instance.m_RefillRate);
				capacity.Add(__instance, __instance.m_Capacity);
				Console.WriteLine("Patching {0}; m_RefillRate: {1}; m_Capacity: {2}", __instance.name, __instance.m_RefillRate, __instance.m_Capacity);
				DoPatchSingle(__instance);
				Console.WriteLine("Patched {0}; m_RefillRate: {1}; m_Capacity: {2}", __instance.name, __instance.m_RefillRate, __instance.m_Capacity);
			}
		}

		[HarmonyPatch(typeof(ModuleFuelTank), "OnDetaching")]
		[HarmonyPrefix]
		static void PostfixDestroy(ModuleFuelTank __instance)
		{
			Console.WriteLine("ModuleFuelTank.OnDetaching");
			Console.WriteLine("Restoring {0}; m_RefillRate: {1}; m_Capacity: {2}", __instance.name, __instance.m_RefillRate, __instance.m_Capacity);
			// This must run before the removals, since it needs the stored originals; an
			// unrecorded tank is left untouched.
			DoRestoreSingle(__instance);
			Console.WriteLine("Restored {0}; m_RefillRate: {1}; m_Capacity: {2}", __instance.name, __instance.m_RefillRate, __instance.m_Capacity);
			refillRate.Remove(__instance);
			capacity.Remove(__instance);
		}

		public static void DoPatch()
		{
			Console.WriteLine("Modifying {0} ModuleFuelTank", refillRate.Count);
			foreach (var kv in refillRate)
			{
				// Rescaling starts from the originals, so with a capacity of 100, a multiplier of
				// 2 gives 200, and changing it to 4 gives 400, not 800.
				DoRestoreSingle(kv.Key);
				DoPatchSingle(kv.Key);
			}
		}

		private static void DoPatchSingle(ModuleFuelTank moduleFuelTank)
		{
			// This throws if the tank was never recorded, so callers only pass recorded tanks.
			moduleFuelTank.m_RefillRate = refillRate[moduleFuelTank] * Main.fuelTankRefillMultiplier.Value;
			moduleFuelTank.m_Capacity = capacity[moduleFuelTank] * Main.fuelTankCapacityMultiplier.Value;
		}

		private static void DoRestoreSingle(ModuleFuelTank moduleFuelTank)
		{
			if (refillRate.ContainsKey(moduleFuelTank))
			{
				moduleFuelTank.m_RefillRate = refillRate[moduleFuelTank];
				moduleFuelTank.m_Capacity = capacity[moduleFuelTank];
			}
		}

		/// <summary>
		/// Both maps always share keys, so checking refillRate alone is enough.
		/// </summary>
		private static Dictionary<ModuleFuelTank, float> refillRate = new Dictionary<ModuleFuelTank, float>();
		private static Dictionary<ModuleFuelTank, float> capacity = new Dictionary<ModuleFuelTank, float>();
	}
}
