/*
 * One test a job, each driving the game's stand-ins the way the game does, through the patches that
 * the plug-in's Awake applied, then the branches those jobs rest on. The plug-in is loaded once for
 * the whole run, as the host does, and the tests run one at a time in the order they are written,
 * because the settings and the managers' records are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CykaMod.Tests
{
	/// <summary>
	/// Does the host's part: writes the user's config file, then creates the plug-in and calls Awake.
	/// </summary>
	public class Host
	{
		/// <summary>
		/// xUnit builds one Host through IClassFixture and hands the same one to every test in
		/// PluginTests, so Awake and its patching happen once for the class.
		/// </summary>
		public Host()
		{
			Directory.CreateDirectory(Path.Combine("BepInEx", "config"));
			// The file must exist before the plug-in is created, because its Config is opened and
			// read in the BaseUnityPlugin constructor and Bind takes the values read then; a file
			// written after Awake would change nothing.
			File.WriteAllText(Path.Combine("BepInEx", "config", "CykaMod.cfg"), "[General]\nXP Multiplier = 3\nMoney Multiplier = 100\n");
			// Single throws unless exactly one type in the plug-in assembly derives from
			// BaseUnityPlugin.
			PluginType = Assembly.Load("CykaMod").GetTypes().Single(t => t.IsSubclassOf(typeof(BaseUnityPlugin)));
			Plugin = (BaseUnityPlugin)Activator.CreateInstance(PluginType);
			// GetMethod with only a name finds public methods only, so a non-public Awake would
			// give null here and Invoke would throw.
			PluginType.GetMethod("Awake").Invoke(Plugin, null);
		}

		public Type PluginType { get; }
		public BaseUnityPlugin Plugin { get; }
	}

	/// <summary>
	/// Orders test cases by the metadata token of their methods, which follows the order they are
	/// declared in the class, so a test can rely on the settings left by the ones above it.
	/// </summary>
	public class DeclarationOrder : ITestCaseOrderer
	{
		public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase
		{
			return testCases.OrderBy(c => c.TestMethod.Method.ToRuntimeMethod().MetadataToken);
		}
	}

	/// <summary>
	/// xUnit finds the orderer by these two strings, type name and assembly name, so they must be
	/// changed along with the class or its namespace.
	/// </summary>
	[TestCaseOrderer("CykaMod.Tests.DeclarationOrder", "CykaMod.Tests")]
	public class PluginTests : IClassFixture<Host>
	{
		private readonly Host host;

		/// <summary>
		/// xUnit creates a new PluginTests for each test but passes the same Host each time, so
		/// nothing on this instance carries from one test to the next; the settings do, being
		/// static.
		/// </summary>
		public PluginTests(Host host)
		{
			this.host = host;
		}

		[Fact]
		public void AwakeBindsEverySettingFromTheConfigFileClampedIntoItsRange()
		{
			// Counts the plug-in's public static fields whose type derives from ConfigEntryBase,
			// one per bound setting; adding or removing a setting means changing 21.
			var settings = host.PluginType.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType.IsSubclassOf(typeof(ConfigEntryBase))).ToList();
			Assert.Equal(21, settings.Count);
			Assert.All(settings, f => Assert.NotNull(f.GetValue(null)));
			// This test must run first: no earlier Set has touched the multipliers, so they still
			// hold what Bind read from the file Host wrote, and XP 3 turns 10 into 10 × 3 = 30.
			var licenses = new ManLicenses();
			licenses.AddXP(default, 10);
			Assert.Equal(30, licenses.m_XP);
			// The file asks for 100, but 10 becomes 320, so the money multiplier is expected to be
			// clamped to 32 by its acceptable range.
			var player = new ManPlayer();
			player.AddMoney(10);
			Assert.Equal(320, player.m_Money);
		}

		[Fact]
		public void AddXPIsMultipliedAndTruncated()
		{
			// Set casts to ConfigEntry<T> with T taken from the argument, so the literal must be a
			// float; 1.5 as a double would throw InvalidCastException.
			Set("General", "XP Multiplier", 1.5f);
			var licenses = new ManLicenses();
			// 15 × 1.5 = 22.5, and the result is expected to drop the fraction to 22 rather than
			// round it.
			licenses.AddXP(default, 15);
			Assert.Equal(22, licenses.m_XP);
		}

		[Fact]
		public void AddMoneyIsMultiplied()
		{
			Set("General", "Money Multiplier", 4f);
			var player = new ManPlayer();
			player.AddMoney(250);
			Assert.Equal(1000, player.m_Money);
		}

		[Fact]
		public void HeartbeatIntervalIsMultiplied()
		{
			Set("General", "Heartbeat Interval Multiplier", 0.5f);
			var techHolders = new TechHolders();
			techHolders.SetHeartbeatInterval(2f);
			Assert.Equal(1f, techHolders.m_HeartbeatInterval);
		}

		[Fact]
		public void EnergyOutputIsScaledRescaledAndRestored()
		{
			// Attach scales 5 by 2 to 10; changing the multiplier while the block is attached
			// rescales from the original, so 8 gives 5 × 8 = 40 rather than 10 × 8 = 80; detaching
			// puts back 5.
			Set("General", "Energy Generation Multiplier", 2f);
			var generator = Block<ModuleEnergy>(("m_OutputPerSecond", 5f));
			generator.OnAttached();
			Assert.Equal(10f, Field(generator, "m_OutputPerSecond"));
			Set("General", "Energy Generation Multiplier", 8f);
			Assert.Equal(40f, Field(generator, "m_OutputPerSecond"));
			generator.OnDetaching();
			Assert.Equal(5f, Field(generator, "m_OutputPerSecond"));
		}

		[Fact]
		public void GunCooldownIsDividedRescaledAndRestored()
		{
			// Shooting speed divides the cooldown: 1 / 2 = 0.5, then 1 / 4 = 0.25 after the
			// change, and detach restores 1.
			Set("Weapons", "Shooting Speed Multiplier", 2f);
			var gun = new ModuleWeaponGun { m_ShotCooldown = 1f };
			gun.OnAttached();
			Assert.Equal(0.5f, gun.m_ShotCooldown);
			Set("Weapons", "Shooting Speed Multiplier", 4f);
			Assert.Equal(0.25f, gun.m_ShotCooldown);
			gun.OnDetaching();
			Assert.Equal(1f, gun.m_ShotCooldown);
		}

		[Fact]
		public void MagnetStrengthAndPickupRangeAreScaledRescaledAndRestored()
		{
			// Strength and pickup range have separate multipliers, and the range lives on the
			// pickup object the magnet refers to: 3 × 2 = 6 and 10 × 3 = 30, then 3 × 4 = 12 and
			// 10 × 2 = 20.
			Set("Attractors", "Magnet Strength Multiplier", 2f);
			Set("Attractors", "Magnet Radius Multiplier", 3f);
			var pickup = Block<ModuleItemPickup>(("m_PickupRange", 10f));
			var magnet = Block<ModuleItemHolderMagnet>(("m_Strength", 3f), ("m_Pickup", pickup));
			magnet.OnAttached();
			Assert.Equal((6f, 30f), (Field(magnet, "m_Strength"), Field(pickup, "m_PickupRange")));
			Set("Attractors", "Magnet Strength Multiplier", 4f);
			Set("Attractors", "Magnet Radius Multiplier", 2f);
			Assert.Equal((12f, 20f), (Field(magnet, "m_Strength"), Field(pickup, "m_PickupRange")));
			magnet.OnDetaching();
			Assert.Equal((3f, 10f), (Field(magnet, "m_Strength"), Field(pickup, "m_PickupRange")));
		}

		[Fact]
		public void BeamStrengthAndPickupRangeAreScaledRescaledAndRestored()
		{
			// Same pattern for the beam with its own settings: 10 × 2 = 20 and 20 × 3 = 60, then
			// 10 × 3 = 30 and 20 × 2 = 40.
			Set("Attractors", "Beam Strength Multiplier", 2f);
			Set("Attractors", "Beam Radius Multiplier", 3f);
			var pickup = Block<ModuleItemPickup>(("m_PickupRange", 20f));
			var beam = Block<ModuleItemHolderBeam>(("m_BeamStrength", 10f), ("m_Pickup", pickup));
			beam.OnAttached();
			Assert.Equal((20f, 60f), (Field(beam, "m_BeamStrength"), Field(pickup, "m_PickupRange")));
			Set("Attractors", "Beam Strength Multiplier", 3f);
			Set("Attractors", "Beam Radius Multiplier", 2f);
			Assert.Equal((30f, 40f), (Field(beam, "m_BeamStrength"), Field(pickup, "m_PickupRange")));
			beam.OnDetaching();
			Assert.Equal((10f, 20f), (Field(beam, "m_BeamStrength"), Field(pickup, "m_PickupRange")));
		}

		[Fact]
		public void FuelTankRefillRateAndCapacityAreScaledRescaledAndRestored()
		{
			// Refill rate 5 × 2 = 10 and capacity 100 × 3 = 300, then 5 × 4 = 20 and 100 × 2 =
			// 200, each from its original.
			Set("Propulsion", "Fuel Tank Refill Rate Multiplier", 2f);
			Set("Propulsion", "Fuel Tank Capacity Multiplier", 3f);
			var tank = new ModuleFuelTank { m_RefillRate = 5f, m_Capacity = 100f };
			tank.OnAttached();
			Assert.Equal((10f, 300f), (tank.m_RefillRate, tank.m_Capacity));
			Set("Propulsion", "Fuel Tank Refill Rate Multiplier", 4f);
			Set("Propulsion", "Fuel Tank Capacity Multiplier", 2f);
			Assert.Equal((20f, 200f), (tank.m_RefillRate, tank.m_Capacity));
			tank.OnDetaching();
			Assert.Equal((5f, 100f), (tank.m_RefillRate, tank.m_Capacity));
		}

		[Fact]
		public void WheelTorqueAndMaxRpmAreScaledRescaledAndRestored()
		{
			// TorqueParams is a struct held in a field, so its members are set in place: 200 × 2 =
			// 400 and 500 × 1.5 = 750, then 200 × 3 = 600 and 500 × 2 = 1000.
			Set("Propulsion", "Wheel Torque Multiplier", 2f);
			Set("Propulsion", "Wheel Max RPM Multiplier", 1.5f);
			var wheels = new ModuleWheels();
			wheels.m_TorqueParams.torqueCurveMaxTorque = 200f;
			wheels.m_TorqueParams.torqueCurveMaxRpm = 500f;
			wheels.OnAttached();
			Assert.Equal((400f, 750f), (wheels.m_TorqueParams.torqueCurveMaxTorque, wheels.m_TorqueParams.torqueCurveMaxRpm));
			Set("Propulsion", "Wheel Torque Multiplier", 3f);
			Set("Propulsion", "Wheel Max RPM Multiplier", 2f);
			Assert.Equal((600f, 1000f), (wheels.m_TorqueParams.torqueCurveMaxTorque, wheels.m_TorqueParams.torqueCurveMaxRpm));
			wheels.OnDetaching();
			Assert.Equal((200f, 500f), (wheels.m_TorqueParams.torqueCurveMaxTorque, wheels.m_TorqueParams.torqueCurveMaxRpm));
		}

		[Fact]
		public void EachJetsThrustIsScaledRescaledAndRestored()
		{
			Set("Propulsion", "Jet Thrust Multiplier", 2f);
			// ToList gives the booster its own list but the same jet objects, so the array sees
			// every change: 100 and 250 become 200 and 500, then 300 and 750.
			var jets = new[] { Block<BoosterJet>(("m_Force", 100f)), Block<BoosterJet>(("m_Force", 250f)) };
			var booster = Block<ModuleBooster>(("jets", jets.ToList()));
			booster.OnAttached();
			Assert.Equal(new[] { 200f, 500f }, jets.Select(j => Field(j, "m_Force")));
			Set("Propulsion", "Jet Thrust Multiplier", 3f);
			Assert.Equal(new[] { 300f, 750f }, jets.Select(j => Field(j, "m_Force")));
			booster.OnDetaching();
			Assert.Equal(new[] { 100f, 250f }, jets.Select(j => Field(j, "m_Force")));
		}

		[Fact]
		public void MinerRadiusAndSecondsPerItemAreScaledOnLookupRescaledAndRestored()
		{
			// The miner is scaled on its reservoir lookup, not on attach: radius 10 × 2 = 20 and
			// seconds per item 4 / 2 = 2, since a higher mining speed means fewer seconds; then 10
			// × 3 = 30 and 4 / 4 = 1.
			Set("Production", "Miner Ground Deposit Scan Area", 2f);
			Set("Production", "Miner Mining Speed", 2f);
			var miner = Block<ModuleItemProducer>(("m_ResourceGroundRadius", 10f), ("m_SecPerItemProduced", 4f));
			miner.GetClosestResourceReservoirInRange();
			Assert.Equal((20f, 2f), (Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
			Set("Production", "Miner Ground Deposit Scan Area", 3f);
			Set("Production", "Miner Mining Speed", 4f);
			Assert.Equal((30f, 1f), (Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
			miner.OnDetaching();
			Assert.Equal((10f, 4f), (Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
		}

		[Fact]
		public void MuzzleVelocityIsMultiplied()
		{
			// Expects the projectile to get 100 × 2 = 200 from the FireData it is fired with.
			Set("Weapons", "Muzzle Velocity Multiplier", 2f);
			var projectile = new Projectile();
			projectile.Fire(default, new FireData { m_MuzzleVelocity = 100f }, null, null, false, false);
			Assert.Equal(200f, projectile.m_MuzzleVelocity);
		}

		[Fact]
		public void AllProjectilesHomeWhenSet()
		{
			var projectile = new Projectile();
			// Setting false first gives a known start whatever the default or an earlier test
			// left; the seekingRounds argument is false both times, so only the setting can turn
			// it on.
			Set("General", "Make All Projectiles Home", false);
			projectile.Fire(default, new FireData(), null, null, false, false);
			Assert.False(projectile.m_SeekingRounds);
			Set("General", "Make All Projectiles Home", true);
			projectile.Fire(default, new FireData(), null, null, false, false);
			Assert.True(projectile.m_SeekingRounds);
		}

		[Fact]
		public void SeekingProjectileConeRangeAndTurnSpeedAreMultipliedOnSpawn()
		{
			// Expects 30 × 2 = 60, 50 × 3 = 150 and 5 × 4 = 20, applied on spawn.
			Set("Weapons", "Seeking Projectile Vision Cone Angle Multiplier", 2f);
			Set("Weapons", "Seeking Projectile Vision Range Multiplier", 3f);
			Set("Weapons", "Seeking Projectile Turning Speed Multiplier", 4f);
			var seeking = Block<SeekingProjectile>(("m_VisionConeAngle", 30f), ("m_VisionRange", 50f), ("m_TurnSpeed", 5f));
			seeking.OnSpawn();
			Assert.Equal((60f, 150f, 20f), (Field(seeking, "m_VisionConeAngle"), Field(seeking, "m_VisionRange"), Field(seeking, "m_TurnSpeed")));
		}

		[Fact]
		public void ASecondAttachDoesNotCompound()
		{
			// An earlier test left this multiplier at 8, so this Set does raise SettingChanged; a
			// second OnAttached on the same block must keep 10, not 5 × 2 × 2 = 20, and one detach
			// still restores 5.
			Set("General", "Energy Generation Multiplier", 2f);
			var generator = Block<ModuleEnergy>(("m_OutputPerSecond", 5f));
			generator.OnAttached();
			generator.OnAttached();
			Assert.Equal(10f, Field(generator, "m_OutputPerSecond"));
			generator.OnDetaching();
			Assert.Equal(5f, Field(generator, "m_OutputPerSecond"));
		}

		[Fact]
		public void ABlockNeverAttachedIsLeftAsItIsOnDetach()
		{
			// No Set here, so the multipliers are whatever earlier tests left, none of them 1; a
			// detach with no attach before it must still leave every value unchanged. The magnet
			// and beam have no pickup and the wheels no max RPM.
			var generator = Block<ModuleEnergy>(("m_OutputPerSecond", 5f));
			var gun = new ModuleWeaponGun { m_ShotCooldown = 1f };
			var magnet = Block<ModuleItemHolderMagnet>(("m_Strength", 3f));
			var beam = Block<ModuleItemHolderBeam>(("m_BeamStrength", 10f));
			var tank = new ModuleFuelTank { m_RefillRate = 5f, m_Capacity = 100f };
			var wheels = new ModuleWheels();
			wheels.m_TorqueParams.torqueCurveMaxTorque = 200f;
			var jet = Block<BoosterJet>(("m_Force", 100f));
			var booster = Block<ModuleBooster>(("jets", new List<BoosterJet> { jet }));
			var miner = Block<ModuleItemProducer>(("m_ResourceGroundRadius", 10f), ("m_SecPerItemProduced", 4f));
			generator.OnDetaching();
			gun.OnDetaching();
			magnet.OnDetaching();
			beam.OnDetaching();
			tank.OnDetaching();
			wheels.OnDetaching();
			booster.OnDetaching();
			miner.OnDetaching();
			Assert.Equal((5f, 1f, 3f, 10f), (Field(generator, "m_OutputPerSecond"), gun.m_ShotCooldown, Field(magnet, "m_Strength"), Field(beam, "m_BeamStrength")));
			Assert.Equal((5f, 100f, 200f), (tank.m_RefillRate, tank.m_Capacity, wheels.m_TorqueParams.torqueCurveMaxTorque));
			Assert.Equal((100f, 10f, 4f), (Field(jet, "m_Force"), Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
		}

		[Fact]
		public void AMagnetOrBeamWithoutAPickupKeepsWorking()
		{
			// Neither block has m_Pickup set, so it stays null, and attach and detach must still
			// scale and restore the strength: 3 × 2 = 6 and 10 × 3 = 30.
			Set("Attractors", "Magnet Strength Multiplier", 2f);
			Set("Attractors", "Beam Strength Multiplier", 3f);
			var magnet = Block<ModuleItemHolderMagnet>(("m_Strength", 3f));
			var beam = Block<ModuleItemHolderBeam>(("m_BeamStrength", 10f));
			magnet.OnAttached();
			beam.OnAttached();
			Assert.Equal((6f, 30f), (Field(magnet, "m_Strength"), Field(beam, "m_BeamStrength")));
			magnet.OnDetaching();
			beam.OnDetaching();
			Assert.Equal((3f, 10f), (Field(magnet, "m_Strength"), Field(beam, "m_BeamStrength")));
		}

		[Fact]
		public void TheMinerScalesAgainWhenItsValuesAreBackAtTheOriginals()
		{
			// Two lookups in a row give 20 and 2, not 40 and 1; once the fields are put back to 10
			// and 4, as if the game had reset them, the next lookup scales them again rather than
			// taking them as already scaled.
			Set("Production", "Miner Ground Deposit Scan Area", 2f);
			Set("Production", "Miner Mining Speed", 2f);
			var miner = Block<ModuleItemProducer>(("m_ResourceGroundRadius", 10f), ("m_SecPerItemProduced", 4f));
			miner.GetClosestResourceReservoirInRange();
			miner.GetClosestResourceReservoirInRange();
			Assert.Equal((20f, 2f), (Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
			Traverse.Create(miner).Field("m_ResourceGroundRadius").SetValue(10f);
			Traverse.Create(miner).Field("m_SecPerItemProduced").SetValue(4f);
			miner.GetClosestResourceReservoirInRange();
			Assert.Equal((20f, 2f), (Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced")));
			miner.OnDetaching();
		}

		[Fact]
		public void ALaterShotAfterASettingChangeUsesTheStoredOriginalVelocity()
		{
			// The same FireData is fired twice and the second shot still gives 200, not 400; after
			// the change to 3 the shot gives 100 × 3 = 300, so each shot multiplies the original
			// 100.
			Set("Weapons", "Muzzle Velocity Multiplier", 2f);
			var projectile = new Projectile();
			var fireData = new FireData { m_MuzzleVelocity = 100f };
			projectile.Fire(default, fireData, null, null, false, false);
			projectile.Fire(default, fireData, null, null, false, false);
			Assert.Equal(200f, projectile.m_MuzzleVelocity);
			Set("Weapons", "Muzzle Velocity Multiplier", 3f);
			projectile.Fire(default, fireData, null, null, false, false);
			Assert.Equal(300f, projectile.m_MuzzleVelocity);
		}

		/// <summary>
		/// Sets a setting as an in-game config manager does, which raises its SettingChanged.
		/// </summary>
		private void Set<T>(string section, string key, T value)
		{
			((ConfigEntry<T>)host.Plugin.Config[section, key]).Value = value;
		}

		/// <summary>
		/// Creates the object and writes each named field through Traverse, private ones included,
		/// in the order given; unlike the host program's helper it sets no name.
		/// </summary>
		private static T Block<T>(params (string field, object value)[] fields) where T : new()
		{
			var block = new T();
			foreach (var (field, value) in fields)
			{
				Traverse.Create(block).Field(field).SetValue(value);
			}
			return block;
		}

		/// <summary>
		/// The cast unboxes, so it throws unless the field holds a float; every field read through
		/// it here is a float.
		/// </summary>
		private static float Field(object instance, string field)
		{
			return (float)Traverse.Create(instance).Field(field).GetValue();
		}
	}
}
