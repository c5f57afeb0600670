/*
 * Does the host's part. It loads the plug-in as the mod loader does, with its settings from
 * BepInEx/config/CykaMod.cfg under the working directory, and plays the game's part once through
 * the stand-ins in stubs/. Then it applies each argument "Section:Key=value" as an in-game config
 * manager would, plays part of it again and detaches every block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;

// The loader creates the plug-in class it finds in the plug-in's assembly and calls its Awake.
Type pluginType = Assembly.Load("CykaMod").GetTypes().Single(t => t.IsSubclassOf(typeof(BaseUnityPlugin)));
var plugin = (BaseUnityPlugin)Activator.CreateInstance(pluginType);
pluginType.GetMethod("Awake").Invoke(plugin, null);

var generator = Block<ModuleEnergy>("Generator", ("m_OutputPerSecond", 5f));
var gun = new ModuleWeaponGun { name = "Gun", m_ShotCooldown = 1f };
var magnet = Block<ModuleItemHolderMagnet>("Magnet", ("m_Strength", 3f), ("m_Pickup", Block<ModuleItemPickup>("Magnet pickup", ("m_PickupRange", 10f))));
var beam = Block<ModuleItemHolderBeam>("Beam", ("m_BeamStrength", 10f), ("m_Pickup", Block<ModuleItemPickup>("Beam pickup", ("m_PickupRange", 20f))));
var fuelTank = new ModuleFuelTank { name = "Fuel tank", m_RefillRate = 5f, m_Capacity = 100f };
var wheels = new ModuleWheels { name = "Wheels" };
wheels.m_TorqueParams.torqueCurveMaxTorque = 200f;
wheels.m_TorqueParams.torqueCurveMaxRpm = 500f;
var jets = new List<BoosterJet> { Block<BoosterJet>("Jet 1", ("m_Force", 100f)), Block<BoosterJet>("Jet 2", ("m_Force", 250f)) };
var booster = Block<ModuleBooster>("Booster", ("jets", jets));
var miner = Block<ModuleItemProducer>("Miner", ("m_ResourceGroundRadius", 10f), ("m_SecPerItemProduced", 4f));

generator.OnAttached();
gun.OnAttached();
magnet.OnAttached();
beam.OnAttached();
fuelTank.OnAttached();
wheels.OnAttached();
booster.OnAttached();
LookUpReservoir();

var projectile = new Projectile();
var fireData = new FireData { m_MuzzleVelocity = 100f };
Fire();
Fire();

var seeking = Block<SeekingProjectile>("Seeking projectile", ("m_VisionConeAngle", 30f), ("m_VisionRange", 50f), ("m_TurnSpeed", 5f));
seeking.OnSpawn();
Console.WriteLine("Seeking projectile: m_VisionConeAngle {0}; m_VisionRange {1}; m_TurnSpeed {2}", Field(seeking, "m_VisionConeAngle"), Field(seeking, "m_VisionRange"), Field(seeking, "m_TurnSpeed"));

var licenses = new ManLicenses();
licenses.AddXP(default, 100);
var player = new ManPlayer();
player.AddMoney(1000);
var techHolders = new TechHolders();
techHolders.SetHeartbeatInterval(0.5f);
Console.WriteLine("AddXP 100 gave {0} XP; AddMoney 1000 gave {1}; SetHeartbeatInterval 0.5 set {2}", licenses.m_XP, player.m_Money, techHolders.m_HeartbeatInterval);

foreach (string argument in args)
{
	int colon = argument.IndexOf(':');
	int equals = argument.IndexOf('=');
	Console.WriteLine("Setting {0}", argument);
	plugin.Config[argument.Substring(0, colon), argument.Substring(colon + 1, equals - colon - 1)].SetSerializedValue(argument.Substring(equals + 1));
}
LookUpReservoir();
Fire();

generator.OnDetaching();
gun.OnDetaching();
magnet.OnDetaching();
beam.OnDetaching();
fuelTank.OnDetaching();
wheels.OnDetaching();
booster.OnDetaching();
miner.OnDetaching();
Console.WriteLine("Miner detached: m_ResourceGroundRadius {0}; m_SecPerItemProduced {1}", Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced"));

void LookUpReservoir()
{
	miner.GetClosestResourceReservoirInRange();
	Console.WriteLine("Miner: m_ResourceGroundRadius {0}; m_SecPerItemProduced {1}", Field(miner, "m_ResourceGroundRadius"), Field(miner, "m_SecPerItemProduced"));
}

void Fire()
{
	projectile.Fire(default, fireData, gun, null, false, false);
	Console.WriteLine("Fired: velocity {0}; seeking {1}", projectile.m_MuzzleVelocity, projectile.m_SeekingRounds);
}

// The game's private fields are set and read through Traverse, as the plug-in reaches them.
static T Block<T>(string name, params (string field, object value)[] fields) where T : UnityEngine.Object, new()
{
	var block = new T { name = name };
	foreach (var (field, value) in fields)
	{
		Traverse.Create(block).Field(field).SetValue(value);
	}
	return block;
}

static object Field(object instance, string field)
{
	return Traverse.Create(instance).Field(field).GetValue();
}
