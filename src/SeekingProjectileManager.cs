/*
 * Scales each homing projectile's vision cone angle, vision range and turn speed when it spawns. A
 * Harmony postfix on SeekingProjectile.OnSpawn reads each private float through GetField,
 * multiplies it by its factor from Main, and writes it back through SetField.
 */
using HarmonyLib;

namespace TerraTech
{
    public class SeekingProjectileManager
    {
        [HarmonyPatch(typeof(SeekingProjectile), "OnSpawn")]
        private class Patch
        {
            /// <summary>
            /// Runs after OnSpawn and scales whatever the fields hold then; a factor of 2 turns a
            /// range of 50 into 100.
            /// </summary>
            private static void Postfix(SeekingProjectile __instance) {
                System.Console.WriteLine("SeekingProjectile created");
                SetField(__instance, "m_VisionConeAngle", Main.seekingProjectileVisionConeAngleMultiplier.Value * GetField(__instance, "m_VisionConeAngle"));
                SetField(__instance, "m_VisionRange", Main.seekingProjectileVisionRangeMultiplier.Value * GetField(__instance, "m_VisionRange"));
                SetField(__instance, "m_TurnSpeed", Main.seekingProjectileTurningSpeedMultiplier.Value * GetField(__instance, "m_TurnSpeed"));
            }
        }

        private static float GetField(SeekingProjectile seekingProjectile, string field)
        {
            // A value that is not a float makes the as cast null, so 0 is returned and 0 gets
            // written back.
            return Traverse.Create(seekingProjectile).Field(field).GetValue() as float? ?? 0f;
        }

        private static void SetField(SeekingProjectile seekingProjectile, string field, float value)
        {
            Traverse.Create(seekingProjectile).Field(field).SetValue(value);
        }
    }
}
