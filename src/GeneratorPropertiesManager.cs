/*
 * Multiplies each attached energy module's output per second by the energy multiplier and keeps
 * the unscaled output per module. An OnAttached prefix records the output once and scales it. An
 * OnDetaching prefix writes the original back and removes the entry. DoPatch, run when the setting
 * changes, restores and rescales every recorded module. The private field is accessed through
 * Traverse.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;

namespace TerraTech
{
	[HarmonyPatch]
	public class GeneratorPropertiesManager
	{
		[HarmonyPatch(typeof(ModuleEnergy), "OnAttached")]
		[HarmonyPrefix]
		static void PostfixCreate(ModuleEnergy __instance)
		{
			Console.WriteLine("ModuleEnergy.OnAttached");
			// A module that is already recorded keeps its first, unscaled value.
			if (!generators.ContainsKey(__instance))
			{
				generators.Add(__instance, GetValue(__instance));
				Console.WriteLine("Patching {0}; m_OutputPerSecond: {1}", __instance.name, GetValue(__instance));
				DoPatchSingle(__instance);
				Console.WriteLine("Patched {0}; m_OutputPerSecond: {1}", __instance.name, GetValue(__instance));
			}
		}

		[HarmonyPatch(typeof(ModuleEnergy), "OnDetaching")]
		[HarmonyPrefix]
		static void PostfixDestroy(ModuleEnergy __instance)
		{
			Console.WriteLine("ModuleEnergy.OnDetaching");
			Console.WriteLine("Restoring {0}; m_OutputPerSecond: {1}", __instance.name, GetValue(__instance));
			DoRestoreSingle(__instance);
			Console.WriteLine("Restored {0}; m_OutputPerSecond: {1}", __instance.name, GetValue(__instance));
			generators.Remove(__instance);
		}

		public static void DoPatch()
		{
			Console.WriteLine("Modifying {0} ModuleEnergy", generators.Count);
			// Each module is restored and then rescaled, so multipliers never stack.
			foreach (var kv in generators)
			{
				DoRestoreSingle(kv.Key);
				DoPatchSingle(kv.Key);
			}
		}

		private static void DoPatchSingle(ModuleEnergy moduleEnergy)
		{
			// For example, an output of 5 with a multiplier of 8 becomes 40.
			SetValue(moduleEnergy, generators[moduleEnergy] * Main.energyGenMultiplier.Value);
		}

		private static void DoRestoreSingle(ModuleEnergy moduleEnergy)
		{
			if (generators.ContainsKey(moduleEnergy))
			{
				SetValue(moduleEnergy, generators[moduleEnergy]);
			}
		}

		private static float GetValue(ModuleEnergy moduleEnergy)
		{
			// A missing field or a non-float value reads as 0.
			return Traverse.Create(moduleEnergy).Field("m_OutputPerSecond").GetValue() as float? ?? 0;
		}

		private static void SetValue(ModuleEnergy moduleEnergy, float value)
		{
			Traverse.Create(moduleEnergy).Field("m_OutputPerSecond").SetValue(value);
		}

		private static Dictionary<ModuleEnergy, float> generators = new Dictionary<ModuleEnergy, float>();
	}
}
