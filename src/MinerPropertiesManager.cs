/*
 * Scales miner, thruster, weapon and wheel values on game parts, and scales experience, money and
 * update interval as they are passed in. The part managers all work the same way. The first time a
 * hook sees a part, it stores that part's original values in static dictionaries keyed by the part
 * instance. It then writes scaled values computed from those originals and the multipliers in
 * Main. Detach hooks write the originals back and drop the entry, and each DoPatch restores and
 * re-scales every tracked part, so new settings never compound on old ones.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

using HarmonyLib;

using UnityEngine;

namespace TerraTech
{
  /// <summary>
  /// Reads and writes the producer's ground radius and seconds-per-item through Harmony Traverse by
  /// field name; area and speed always gain and lose the same keys together.
  /// </summary>
  [HarmonyPatch]
  public class MinerPropertiesManager
  {
    /// <summary>
    /// Runs before every reservoir lookup, not just once, so it also notices when the producer's
    /// values are back at their originals and scales them again.
    /// </summary>
    [HarmonyPrefix]
    [HarmonyPatch(
      typeof(ModuleItemProducer),
      "GetClosestResourceReservoirInRange"
    )]
    static void PostfixCreate(
      ModuleItemProducer __instance
    )
    {
      Console.WriteLine("ModuleItemProducer.GetClosestResourceReservoirInRange");
      // Originals are captured before the first scaling, so every later computation starts from
      // unscaled values.
      if (!area.ContainsKey(__instance))
      {
        area.Add(__instance, GetArea(__instance));
        speed.Add(__instance, GetSpeed(__instance));
        Console.WriteLine(
          "Patching {0}; m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
          __instance.name, GetArea(__instance), GetSpeed(__instance)
        );
        DoPatchSingle(__instance);
        Console.WriteLine(
          "Patched {0}; m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
          __instance.name, GetArea(__instance), GetSpeed(__instance)
        );
      }
      else
      {
        // A radius equal to the stored original means it is unscaled again. With a multiplier of 1
        // this is true on every call, and DoPatchSingle simply writes the same values again.
        if (GetArea(__instance) == area[__instance])
        {
          Console.WriteLine(
            "{0} area reset, patching again... m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
            __instance.name, GetArea(__instance), GetSpeed(__instance)
          );
          DoPatchSingle(__instance);
          Console.WriteLine(
            "Patched {0}; m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
            __instance.name, GetArea(__instance), GetSpeed(__instance)
          );
        }
        // Both checks may call DoPatchSingle in one pass; because it computes only from stored
        // originals, a second call gives the same result.
        if (GetSpeed(__instance) == speed[__instance])
        {
          Console.WriteLine(
            "{0} speed reset, patching again... m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
            __instance.name, GetArea(__instance), GetSpeed(__instance)
          );
          DoPatchSingle(__instance);
          Console.WriteLine(
            "Patched {0}; m_ResourceGroundRadius: {1}; m_SecPerItemProduced: {2}",
            __instance.name, GetArea(__instance), GetSpeed(__instance)
          );
        }
      }
    }

    [HarmonyPostfix]
    [HarmonyPatch(
      typeof(ModuleItemProducer),
      "OnDetaching"
    )]
    static void PostfixDestroy(
      ModuleItemProducer __instance
    )
    {
      // Runs after detaching: the part's original values are written back first, and only then are
      // its entries removed.
      Console.WriteLine("ModuleItemProducer.OnRecycle");
      DoRestoreSingle(__instance);
      area.Remove(__instance);
      speed.Remove(__instance);
    }

    public static void DoPatch()
    {
      Console.WriteLine("Modifying {0} ModuleItemProducer", area.Count);
      foreach (KeyValuePair<ModuleItemProducer, float> kvp in area)
      {
        // The restore step has no lasting effect here, because DoPatchSingle overwrites both
        // fields from the stored originals anyway.
        DoRestoreSingle(kvp.Key);
        DoPatchSingle(kvp.Key);
      }
    }

    private static void DoPatchSingle(
      ModuleItemProducer moduleItemProducer
    )
    {
      // Radius grows with the multiplier: an original 10 with minerGroundArea 2 becomes 20.
      SetArea(moduleItemProducer, area[moduleItemProducer] * Main.minerGroundArea.Value);
      // Seconds per item shrink as mining speed rises: 4 with minerMiningSpeed 2 becomes 2. A
      // multiplier of 0 gives positive infinity for a positive original, following float division.
      SetSpeed(moduleItemProducer, speed[moduleItemProducer] / Main.minerMiningSpeed.Value);

    }

    private static void DoRestoreSingle(
      ModuleItemProducer moduleItemProducer
    )
    {
      // Parts never seen by the prefix are left untouched.
      if (area.ContainsKey(moduleItemProducer))
      {
        SetArea(moduleItemProducer, area[moduleItemProducer]);
        SetSpeed(moduleItemProducer, speed[moduleItemProducer]);
      }
    }
    
    static float GetArea(ModuleItemProducer moduleItemProducer)
    {
      // The `as float?` cast yields null if the field is missing or not a float, so 0 is returned
      // and would be stored as the original.
      var value = Traverse.Create(moduleItemProducer).Field("m_ResourceGroundRadius").GetValue() as float?;
      return value ?? 0.0f;
    }

    static void SetArea(ModuleItemProducer moduleItemProducer, float value)
    {
      Traverse.Create(moduleItemProducer).Field("m_ResourceGroundRadius").SetValue(value);
    }
    
    static float GetSpeed(ModuleItemProducer moduleItemProducer)
    {
      var value = Traverse.Create(moduleItemProducer).Field("m_SecPerItemProduced").GetValue() as float?;
      return value ?? 0.0f;
    }

    static void SetSpeed(ModuleItemProducer moduleItemProducer, float value)
    {
      Traverse.Create(moduleItemProducer).Field("m_SecPerItemProduced").SetValue(value);
    }

    /// <summary>
    /// Original radius and original seconds-per-item for each tracked producer.
    /// </summary>
    static Dictionary<ModuleItemProducer, float> area = new Dictionary<ModuleItemProducer, float>();
    static Dictionary<ModuleItemProducer, float> speed = new Dictionary<ModuleItemProducer, float>();
  }

  [HarmonyPatch]
  public class Patches
  {
    [HarmonyPrefix]
    [HarmonyPatch(
      typeof(ManLicenses),
      "AddXP"
    )]
    static void XPMulti(
      FactionSubTypes corporation,
      ref int xp,
      bool showUI = true
    ) {
      // The product is truncated toward zero: 15 XP at 1.5 becomes 22, and 1 XP at 0.5 becomes 0.
      xp = (int)(xp * Main.xpMultiplier.Value);
    }

    [HarmonyPrefix]
    [HarmonyPatch(
      typeof(ManPlayer),
      "AddMoney"
    )]
    static void MoneyMulti(
      ref int amount
    ) {
      // Every amount passed in is scaled and truncated toward zero, negative ones included: -15 at
      // 1.5 becomes -22.
      amount = (int)(amount * Main.moneyMultiplier.Value);
    }

    [HarmonyPatch(
      typeof(TechHolders),
      "SetHeartbeatInterval"
    )]
    [HarmonyPrefix]
    static void HeartbeatMulti(
      ref float interval
    ) {
      // Larger multipliers lengthen the interval: 0.5 at 2 becomes 1.0.
      interval *= Main.heartbeatIntervalMultiplier.Value;
    }
  }

  /// <summary>
  /// Stores each jet's original force per booster, because one booster can hold several jets with
  /// different forces.
  /// </summary>
  [HarmonyPatch]
  public class ThrusterPropertiesManager
  {
    [HarmonyPrefix]
    [HarmonyPatch(
      typeof(ModuleBooster),
      "OnAttached"
    )]
    static void PostfixCreate(
      ModuleBooster __instance
    )
    {
      Console.WriteLine("ModuleBooster.OnAttached");
      // Only the first attach records originals; a booster already tracked keeps its scaled
      // values.
      if (!boosters.ContainsKey(__instance))
      {
        boosters.Add(__instance, Map(__instance));
        Console.WriteLine(
          "Patching {0}; force: {1}",
          __instance.name, GetForceAsString(__instance)
        );
        DoPatchSingle(__instance);
        Console.WriteLine(
          "Patched {0}; force: {1}",
          __instance.name, GetForceAsString(__instance)
        );
      }
    }

    [HarmonyPatch(
      typeof(ModuleBooster),
      "OnDetaching"
    )]
    [HarmonyPrefix]
    static void PostfixDestroy(
      ModuleBooster __instance
    )
    {
      Console.WriteLine("ModuleBooster.OnDetaching");
      Console.WriteLine(
        "Restoring {0}; force: {1}",
        __instance.name, GetForceAsString(__instance)
      );
      // Restoring looks up every current jet in the stored map, so the booster's jet list must
      // hold the same jets as when it was captured.
      DoRestoreSingle(__instance);
      Console.WriteLine(
        "Restored {0}; force: {1}",
        __instance.name, GetForceAsString(__instance)
      );
      boosters.Remove(__instance);
    }

    public static void DoPatch()
    {
      Console.WriteLine("Modifying {0} ModuleBooster", boosters.Count);
      foreach (KeyValuePair<ModuleBooster, Dictionary<BoosterJet, float>> kvp in boosters)
      {
        DoRestoreSingle(kvp.Key);
        DoPatchSingle(kvp.Key);
      }
    }

    private static void DoPatchSingle(
      ModuleBooster moduleBooster
    )
    {
      List<BoosterJet> value = GetValue(moduleBooster);
      for (int i = 0; i < value.Count; i++)
      {
        // Records the jet's current force as its original before scaling it, so callers must
        // restore first, as DoPatch does, or an already scaled force would be stored. A jet added
        // since capture gets a new entry here.
        boosters[moduleBooster][value[i]] = GetValue(value[i]);
        SetValue(value[i], GetValue(value[i]) * Main.jetThrustMultiplier.Value);
      }
      // Writes back the same list instance that was read, with its jets' forces already changed in
      // place.
      SetValue(moduleBooster, value);
    }

    private static void DoRestoreSingle(
      ModuleBooster moduleBooster
    )
    {
      if (boosters.ContainsKey(moduleBooster))
      {
        // A booster with no entry in boosters is left as it is.
        foreach (BoosterJet boosterJet in GetValue(moduleBooster))
        {
          SetValue(boosterJet, boosters[moduleBooster][boosterJet]);
        }
      }
    }

    private static Dictionary<BoosterJet, float> Map(
      ModuleBooster moduleBooster
    )
    {
      // Builds the jet-to-force map used as the booster's originals; Dictionary.Add throws if the
      // list contains the same jet twice.
      Dictionary<BoosterJet, float> thrust = new Dictionary<BoosterJet, float>();
      foreach (BoosterJet jet in GetValue(moduleBooster))
      {
        thrust.Add(jet, GetValue(jet));
      }
      return thrust;
    }

    private static List<BoosterJet> GetValue(
      ModuleBooster moduleBooster
    )
    {
      return Traverse.Create(moduleBooster).Field("jets").GetValue() as List<BoosterJet>;
    }

    private static void SetValue(
      ModuleBooster moduleBooster,
      List<BoosterJet> value
    )
    {
      Traverse.Create(moduleBooster).Field("jets").SetValue(value);
    }

    private static float GetValue(
      BoosterJet boosterJet
    )
    {
      var value = Traverse.Create(boosterJet).Field("m_Force").GetValue() as float?;
      // A missing or non-float m_Force field reads as 0.
      return value ?? 0.0f;
    }

    private static void SetValue(
      BoosterJet boosterJet,
      float value
    )
    {
      Traverse.Create(boosterJet).Field("m_Force").SetValue(value);
    }

    private static string GetForceAsString(
      ModuleBooster moduleBooster
    )
    {
      // Used only for logging: two jets at 100 give "100, 100, ", with a trailing separator.
      string result = "";
      foreach (BoosterJet boosterJet in GetValue(moduleBooster))
      {
        result += GetValue(boosterJet) + ", ";
      }
      return result;
    }

    private static Dictionary<ModuleBooster, Dictionary<BoosterJet, float>> boosters = new Dictionary<ModuleBooster, Dictionary<BoosterJet, float>>();
  }

  [HarmonyPatch]
  public class WeaponPropertiesManager
  {
    [HarmonyPatch(
      typeof(ModuleWeaponGun),
      "OnAttached"
    )]
    [HarmonyPrefix]
    static void PostfixCreate(
      ModuleWeaponGun __instance
    )
    {
      Console.WriteLine("ModuleWeaponGun.OnAttached");
      // The cooldown is stored only on first attach, so later attaches do not record a scaled
      // value as the original.
      if (!shotCooldown.ContainsKey(__instance))
      {
        shotCooldown.Add(__instance, __instance.m_ShotCooldown);
        Console.WriteLine(
          "Patching {0}; m_ShotCooldown: {1}",
          __instance.name, __instance.m_ShotCooldown
        );
        DoPatchSingle(__instance);
        Console.WriteLine(
          "Patched {0}; m_ShotCooldown: {1}",
          __instance.name, __instance.m_ShotCooldown
        );
      }
    }

    [HarmonyPatch(
      typeof(ModuleWeaponGun),
      "OnDetaching"
    )]
    [HarmonyPrefix]
    static void PostfixDestroy(
      ModuleWeaponGun __instance
    )
    {
      Console.WriteLine("ModuleWeaponGun.OnDetaching");
      Console.WriteLine(
        "Restoring {0}; m_ShotCooldown: {1}",
        __instance.name, __instance.m_ShotCooldown
      );
      DoRestoreSingle(__instance);
      Console.WriteLine(
        "Restored {0}; m_ShotCooldown: {1}",
        __instance.name, __instance.m_ShotCooldown
      );
      shotCooldown.Remove(__instance);
    }

    public static void DoPatch()
    {
      Console.WriteLine("Modifying {0} ModuleWeaponGun", shotCooldown.Count);
      foreach (KeyValuePair<ModuleWeaponGun, float> kvp in shotCooldown)
      {
        DoRestoreSingle(kvp.Key);
        DoPatchSingle(kvp.Key);
      }
    }

    private static void DoPatchSingle(
      ModuleWeaponGun moduleWeaponGun
    )
    {
      // A higher multiplier shortens the cooldown: an original 1.0 at shootingSpeedMultiplier 2
      // becomes 0.5, doubling the fire rate.
      moduleWeaponGun.m_ShotCooldown = shotCooldown[moduleWeaponGun] / Main.shootingSpeedMultiplier.Value;
    }

    private static void DoRestoreSingle(
      ModuleWeaponGun moduleWeaponGun
    )
    {
      if (shotCooldown.ContainsKey(moduleWeaponGun))
      {
        moduleWeaponGun.m_ShotCooldown = shotCooldown[moduleWeaponGun];
      }
    }

    /// <summary>
    /// Original shot cooldown for each attached gun.
    /// </summary>
    private static Dictionary<ModuleWeaponGun, float> shotCooldown = new Dictionary<ModuleWeaponGun, float>();
  }

  [HarmonyPatch]
  public class WheelPropertiesManager
  {
    [HarmonyPatch(
      typeof(ModuleWheels),
      "OnAttached"
    )]
    [HarmonyPrefix]
    static void PostfixCreate(
      ModuleWheels __instance
    ) {
      Console.WriteLine("ModuleWheels.OnAttached");
      // Only torques is checked, so torques and maxRpm must always gain and lose keys together, or
      // Add on maxRpm would throw on a duplicate.
      if (!torques.ContainsKey(__instance))
      {
        torques.Add(__instance, __instance.m_TorqueParams.torqueCurveMaxTorque);
        maxRpm.Add(__instance, __instance.m_TorqueParams.torqueCurveMaxRpm);
        Console.WriteLine(
          "Patching {0}; m_TorqueParams.torqueCurveMaxTorque: {1}; m_TorqueParams.torqueCurveMaxRpm: {2}",
          __instance.name, __instance.m_TorqueParams.torqueCurveMaxTorque, __instance.m_TorqueParams.torqueCurveMaxRpm
        );
        DoPatchSingle(__instance);
        Console.WriteLine(
          "Patched {0}; m_TorqueParams.torqueCurveMaxTorque: {1}; m_TorqueParams.torqueCurveMaxRpm: {2}",
          __instance.name, __instance.m_TorqueParams.torqueCurveMaxTorque, __instance.m_TorqueParams.torqueCurveMaxRpm
        );
      }
    }

    [HarmonyPrefix]
    [HarmonyPatch(
      typeof(ModuleWheels),
      "OnDetaching"
    )]
    static void PostfixDestroy(
      ModuleWheels __instance
    ) {
      Console.WriteLine("ModuleWheels.OnDetaching");
      Console.WriteLine(
        "Restoring {0}; m_TorqueParams.torqueCurveMaxTorque: {1}; m_TorqueParams.torqueCurveMaxRpm: {2}",
        __instance.name, __instance.m_TorqueParams.torqueCurveMaxTorque, __instance.m_TorqueParams.torqueCurveMaxRpm
      );
      DoRestoreSingle(__instance);
      Console.WriteLine(
        "Restored {0}; m_TorqueParams.torqueCurveMaxTorque: {1}; m_TorqueParams.torqueCurveMaxRpm: {2}",
        __instance.name, __instance.m_TorqueParams.torqueCurveMaxTorque, __instance.m_TorqueParams.torqueCurveMaxRpm
      );
      torques.Remove(__instance);
      maxRpm.Remove(__instance);
    }

    public static void DoPatch()
    {
      Console.WriteLine("Modifying {0} ModuleWheels", torques.Count);
      // Iterates only torques and relies on maxRpm holding the same wheels.
      foreach (KeyValuePair<ModuleWheels, float> kvp in torques)
      {
        DoRestoreSingle(kvp.Key);
        DoPatchSingle(kvp.Key);
      }
    }

    private static void DoPatchSingle(
      ModuleWheels moduleWheels
    )
    {
      // Both values scale linearly from the originals: max RPM 500 at wheelSpeedMultiplier 1.5
      // becomes 750.
      moduleWheels.m_TorqueParams.torqueCurveMaxRpm = maxRpm[moduleWheels] * Main.wheelSpeedMultiplier.Value;
      moduleWheels.m_TorqueParams.torqueCurveMaxTorque = torques[moduleWheels] * Main.wheelTorqueMultiplier.Value;
    }

    private static void DoRestoreSingle(
      ModuleWheels moduleWheels
    )
    {
      // Only torques is checked before maxRpm is indexed, which relies on the shared-key rule.
      if (torques.ContainsKey(moduleWheels))
      {
        moduleWheels.m_TorqueParams.torqueCurveMaxTorque = torques[moduleWheels];
        moduleWheels.m_TorqueParams.torqueCurveMaxRpm = maxRpm[moduleWheels];
      }
    }

    /// <summary>
    /// Original torqueCurveMaxTorque and torqueCurveMaxRpm for each tracked wheel module.
    /// </summary>
    private static Dictionary<ModuleWheels, float> torques = new Dictionary<ModuleWheels, float>();
    private static Dictionary<ModuleWheels, float> maxRpm = new Dictionary<ModuleWheels, float>();
  }
}
