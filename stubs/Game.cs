/*
 * Stand-in for the game, which cannot be had here: only the blocks, projectiles and managers that the
 * plug-in reads, writes or patches. Patched methods are never inlined, so every call passes through
 * its patch. Their bodies are empty, but where a patch changes an argument the stand-in keeps what
 * it received, as the game would.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Program sets these private fields by name through Traverse and reads them back after each call,
/// so each field name here must match the string Program passes. Fire copies the muzzle velocity
/// and seeking flag it receives into public fields that Program prints. AddXP and AddMoney add to
/// their totals instead of replacing them, so each printed value sums every call made so far.
/// </summary>
public enum FactionSubTypes
{
}

public class Tank : MonoBehaviour
{
}

public class ModuleItemPickup : MonoBehaviour
{
	private float m_PickupRange;
}

public class BoosterJet : MonoBehaviour
{
	private float m_Force;
}

public class FireData : MonoBehaviour
{
	public float m_MuzzleVelocity;
}

public class ModuleEnergy : MonoBehaviour
{
	private float m_OutputPerSecond;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleWeaponGun : MonoBehaviour
{
	public float m_ShotCooldown;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleFuelTank : MonoBehaviour
{
	public float m_RefillRate;
	public float m_Capacity;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleItemHolderMagnet : MonoBehaviour
{
	private float m_Strength;
	private ModuleItemPickup m_Pickup;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleItemHolderBeam : MonoBehaviour
{
	private float m_BeamStrength;
	private ModuleItemPickup m_Pickup;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleWheels : MonoBehaviour
{
	public struct TorqueParams
	{
		public float torqueCurveMaxTorque;
		public float torqueCurveMaxRpm;
	}

	public TorqueParams m_TorqueParams;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleBooster : MonoBehaviour
{
	private List<BoosterJet> jets;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnAttached() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class ModuleItemProducer : MonoBehaviour
{
	private float m_ResourceGroundRadius;
	private float m_SecPerItemProduced;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void GetClosestResourceReservoirInRange() { }

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnDetaching() { }
}

public class SeekingProjectile : MonoBehaviour
{
	private float m_VisionConeAngle;
	private float m_VisionRange;
	private float m_TurnSpeed;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void OnSpawn() { }
}

public class Projectile : MonoBehaviour
{
	public float m_MuzzleVelocity;
	public bool m_SeekingRounds;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void Fire(Vector3 fireDirection, FireData fireData, ModuleWeaponGun weapon, Tank shooter, bool seekingRounds, bool replayRounds)
	{
		m_MuzzleVelocity = fireData.m_MuzzleVelocity;
		m_SeekingRounds = seekingRounds;
	}
}

public class ManLicenses : MonoBehaviour
{
	public int m_XP;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AddXP(FactionSubTypes corporation, int xp, bool showUI = true)
	{
		m_XP += xp;
	}
}

public class ManPlayer : MonoBehaviour
{
	public int m_Money;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void AddMoney(int amount)
	{
		m_Money += amount;
	}
}

public class TechHolders : MonoBehaviour
{
	public float m_HeartbeatInterval;

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void SetHeartbeatInterval(float interval)
	{
		m_HeartbeatInterval = interval;
	}
}
