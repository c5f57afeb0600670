/*
 * Registers the plugin, binds every multiplier setting to the config file with an allowed range,
 * and applies all Harmony patches in the assembly. The settings are public static entries, so the
 * patch classes read their Value directly when they apply a change. Settings that scale stored
 * block values rerun the matching manager's DoPatch when they change. The homing and muzzle
 * velocity settings have no handler, because the projectile patch reads them on every shot, and
 * neither have the seeking projectile settings, which the spawn postfix reads on every spawn.
 */
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib.Tools;
using HarmonyLib;

namespace TerraTech
{
	/// <summary>
	/// The GUID given here is also used below as the Harmony instance id.
	/// </summary>
	[BepInPlugin(pluginGuid, pluginName, pluginVersion)]
	public class Main : BaseUnityPlugin
	{
		// Unique ID for the mod
		private const string pluginGuid = "CykaMod";
		// ModName
		private const string pluginName = "CykaMod";
		// Current version
		private const string pluginVersion = "1.0.0";

		/// <summary>
		/// These entries are null until Awake binds them, and every patch reads them through these
		/// fields.
		/// </summary>
		public static ConfigEntry<float> xpMultiplier;
		public static ConfigEntry<float> moneyMultiplier;
		public static ConfigEntry<float> energyGenMultiplier;
		public static ConfigEntry<float> heartbeatIntervalMultiplier;

		public static ConfigEntry<float> shootingSpeedMultiplier;
		public static ConfigEntry<float> muzzleVelocityMultiplier;
		public static ConfigEntry<bool> allProjectilesHoming;
		public static ConfigEntry<float> seekingProjectileVisionConeAngleMultiplier;
		public static ConfigEntry<float> seekingProjectileVisionRangeMultiplier;
		public static ConfigEntry<float> seekingProjectileTurningSpeedMultiplier;

		public static ConfigEntry<float> magnetStrenghtMultiplier;
		public static ConfigEntry<float> magnetRadiusMultiplier;
		public static ConfigEntry<float> beamStrenghtMultiplier;
		public static ConfigEntry<float> beamRadiusMultiplier;

		public static ConfigEntry<float> fuelTankRefillMultiplier;
		public static ConfigEntry<float> fuelTankCapacityMultiplier;

		/// <summary>
		/// The miner and wheel entries only trigger DoPatch on their managers when they change.
		/// </summary>
		public static ConfigEntry<float> minerGroundArea;
		public static ConfigEntry<float> minerMiningSpeed;

		public static ConfigEntry<float> wheelTorqueMultiplier;
		public static ConfigEntry<float> wheelSpeedMultiplier;
		public static ConfigEntry<float> jetThrustMultiplier;

		// Awake is called when your plugin is created. Use this to set up your mod.
		public void Awake()
		{
			// Each Bind uses a default of 1, which leaves stats unchanged, and an
			// AcceptableValueRange that constrains what the config accepts; most ranges start at
			// 1, so most settings can only raise a stat.
			xpMultiplier = Config.Bind("General", "XP Multiplier", 1f, new ConfigDescription("XP Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			moneyMultiplier = Config.Bind("General", "Money Multiplier", 1f, new ConfigDescription("Money Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			energyGenMultiplier = Config.Bind("General", "Energy Generation Multiplier", 1f, new ConfigDescription("Energy Generation Multiplier", new AcceptableValueRange<float>(1f, 64f)));
			// This is the only range that allows values below 1, from 0.1 up to 2.
			heartbeatIntervalMultiplier = Config.Bind("General", "Heartbeat Interval Multiplier", 1f, new ConfigDescription("Heartbeat Interval Multiplier", new AcceptableValueRange<float>(0.1f, 2f)));

			// Shooting speed can go down to 0.5 or up to 8.
			shootingSpeedMultiplier = Config.Bind("Weapons", "Shooting Speed Multiplier", 1f, new ConfigDescription("Shooting Speed Multiplier", new AcceptableValueRange<float>(0.5f, 8f)));
			// No change handler is attached; the Fire prefix reads this Value on each shot.
			muzzleVelocityMultiplier = Config.Bind("Weapons", "Muzzle Velocity Multiplier", 1f, new ConfigDescription("Muzzle Velocity Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			// These have no change handler either; the OnSpawn postfix reads them on each spawn.
			seekingProjectileVisionConeAngleMultiplier = Config.Bind("Weapons", "Seeking Projectile Vision Cone Angle Multiplier", 1f, new ConfigDescription("Seeking Projectile Vision Cone Angle Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			seekingProjectileVisionRangeMultiplier = Config.Bind("Weapons", "Seeking Projectile Vision Range Multiplier", 1f, new ConfigDescription("Seeking Projectile Vision Range Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			seekingProjectileTurningSpeedMultiplier = Config.Bind("Weapons", "Seeking Projectile Turning Speed Multiplier", 1f, new ConfigDescription("Seeking Projectile Turning Speed Multiplier", new AcceptableValueRange<float>(1f, 32f)));

			magnetStrenghtMultiplier = Config.Bind("Attractors", "Magnet Strength Multiplier", 1f, new ConfigDescription("Magnet Strength Multiplier", new AcceptableValueRange<float>(1f ,16f)));
			magnetRadiusMultiplier = Config.Bind("Attractors", "Magnet Radius Multiplier", 1f, new ConfigDescription("Magnet Radius Multiplier", new AcceptableValueRange<float>(1f, 16f)));
			beamStrenghtMultiplier = Config.Bind("Attractors", "Beam Strength Multiplier", 1f, new ConfigDescription("Beam Strength Multiplier", new AcceptableValueRange<float>(1f, 16f)));
			beamRadiusMultiplier = Config.Bind("Attractors", "Beam Radius Multiplier", 1f, new ConfigDescription("Beam Radius Multiplier", new AcceptableValueRange<float>(1f, 16f)));

			fuelTankRefillMultiplier = Config.Bind("Propulsion", "Fuel Tank Refill Rate Multiplier", 1f, new ConfigDescription("Fuel Tank Refill Rate Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			fuelTankCapacityMultiplier = Config.Bind("Propulsion", "Fuel Tank Capacity Multiplier", 1f, new ConfigDescription("Fuel Tank Capacity Multiplier", new AcceptableValueRange<float>(1f, 32f)));

			wheelTorqueMultiplier = Config.Bind("Propulsion", "Wheel Torque Multiplier", 1f, new ConfigDescription("Wheel Torque Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			wheelSpeedMultiplier = Config.Bind("Propulsion", "Wheel Max RPM Multiplier", 1f, new ConfigDescription("Wheel Max RPM Multiplier", new AcceptableValueRange<float>(1f, 32f)));
			jetThrustMultiplier = Config.Bind("Propulsion", "Jet Thrust Multiplier", 1f, new ConfigDescription("Jet Thrust Multiplier", new AcceptableValueRange<float>(1f, 32f)));

			minerGroundArea = Config.Bind("Production", "Miner Ground Deposit Scan Area", 1f, new ConfigDescription("Miner Ground Deposit Scan Area", new AcceptableValueRange<float>(1f, 32f)));
			minerMiningSpeed = Config.Bind("Production", "Miner Mining Speed", 1f, new ConfigDescription("Miner Mining Speed", new AcceptableValueRange<float>(1f, 32f)));

			// This is bound without a description or range, defaults to false, and is checked on
			// every shot.
			allProjectilesHoming = Config.Bind("General", "Make All Projectiles Home", false);


			// Each handler reruns the manager's DoPatch, which restores stored originals and
			// applies the new multiplier; XP, money and heartbeat have no handler here.
			shootingSpeedMultiplier.SettingChanged += (sender, args) => WeaponPropertiesManager.DoPatch();
			energyGenMultiplier.SettingChanged += (sender, args) => GeneratorPropertiesManager.DoPatch();

			// The strength and radius entries share one DoPatch, because it reapplies both
			// multipliers together.
			magnetStrenghtMultiplier.SettingChanged += (sender, args) => MagnetPropertiesManager.DoPatch();
			magnetRadiusMultiplier.SettingChanged += (sender, args) => MagnetPropertiesManager.DoPatch();
			beamStrenghtMultiplier.SettingChanged += (sender, args) => BeamPropertiesManager.DoPatch();
			beamRadiusMultiplier.SettingChanged += (sender, args) => BeamPropertiesManager.DoPatch();

			fuelTankRefillMultiplier.SettingChanged += (sender, args) => FuelPropertiesManager.DoPatch();
			fuelTankCapacityMultiplier.SettingChanged += (sender, args) => FuelPropertiesManager.DoPatch();

			wheelTorqueMultiplier.SettingChanged += (sender, args) => WheelPropertiesManager.DoPatch();
			wheelSpeedMultiplier.SettingChanged += (sender, args) => WheelPropertiesManager.DoPatch();
			jetThrustMultiplier.SettingChanged += (sender, args) => ThrusterPropertiesManager.DoPatch();

			minerGroundArea.SettingChanged += (sender, args) => MinerPropertiesManager.DoPatch();
			minerMiningSpeed.SettingChanged += (sender, args) => MinerPropertiesManager.DoPatch();

			// PatchAll below picks up every HarmonyPatch-annotated class in this assembly,
			// including the managers' OnAttached and OnDetaching prefixes, the Fire prefix and the
			// OnSpawn postfix.
			Logger.LogInfo("Cyka mod loaded");
			
			// Enable harmony logging.
			HarmonyFileLog.Enabled = true;

			// This code creates our Harmony instance, using the GUID as defined above.
			var harmony = new Harmony(pluginGuid);

			// Patch methods.
			harmony.PatchAll();

			// See what's patched
			var methods = harmony.GetPatchedMethods();
			// GetPatchedMethods lists the methods this Harmony instance has patched, counted here
			// through LINQ.
			Logger.LogInfo("Patched " + methods.Count() + " methods");
		}
	}
}
