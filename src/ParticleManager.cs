/*
 * Spawns particle effects by type from an inspector-filled table using pooled instances,
 * optionally tints them, plays the effect's audio event through AudioManager, and recycles them.
 * Setup must run first: it records each prefab's scale and creates its pool, then clears the
 * tracking list. The PlayPFX overloads route to SpawnPFX, where the tint comes from the level or
 * the dust color, or to SpawnPFXWithColor, where a caller color may be overridden. Both add the
 * instance to activeParticles and, for non-looping systems, start a coroutine that recycles it
 * after its duration. CleanUpParticles cancels those coroutines and recycles every tracked
 * instance at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

public class ParticleManager : Singleton<ParticleManager>
{
	public void Setup()
	{
		for (int i = 0; i < this.particleEffectList.Length; i++)
		{
			if (this.particleEffectList[i].prefab != null)
			{
				// Captured so each spawn can reset the instance's local scale, which SetParent may
				// have changed during an earlier use of the pooled object.
				this.particleEffectList[i].initialScale = this.particleEffectList[i].prefab.transform.localScale;
				this.particleEffectList[i].prefab.CreatePool(this.particleEffectList[i].quantity);
			}
		}
		this.activeParticles.Clear();
	}

	/// <summary>
	/// Linear search: the first entry with a matching type wins, and an unknown type logs and
	/// yields null.
	/// </summary>
	private ParticleManager.ParticleEffect GetEffectAsset(PFXType type)
	{
		for (int i = 0; i < this.particleEffectList.Length; i++)
		{
			if (type == this.particleEffectList[i].type)
			{
				return this.particleEffectList[i];
			}
		}
		Debug.Log("Error: particle effect not found");
		return null;
	}

	private ParticleSystem SpawnPFX(PFXType type, Vector3 position, Transform parent, Quaternion rotation)
	{
		ParticleManager.ParticleEffect effectAsset = this.GetEffectAsset(type);
		if (effectAsset == null)
		{
			Debug.LogError("Could not find particle asset for " + type);
			return null;
		}
		ParticleSystem particleSystem = effectAsset.prefab.Spawn(position + effectAsset.offset, rotation);
		particleSystem.transform.localScale = effectAsset.initialScale;
		if (parent != null)
		{
			particleSystem.transform.SetParent(parent);
		}
		// A tint is applied only when the effect asks for one and a level is loaded; any PFXColor
		// other than Dust or Water leaves startColor at default(Color), all zeros.
		if (effectAsset.pfxColor != PFXColor.None && Singleton<LevelManager>.Instance.level != null)
		{
			Color startColor = default(Color);
			switch (effectAsset.pfxColor)
			{
			case PFXColor.Dust:
				startColor = Singleton<ColorManager>.Instance.GetDustColorAtPosition(position + effectAsset.offset);
				break;
			case PFXColor.Water:
				startColor = Singleton<LevelManager>.Instance.level.waterColor;
				break;
			}
			if (effectAsset.recolorChildren)
			{
				// GetComponentsInChildren also returns the root system, so the root is tinted here
				// too.
				foreach (ParticleSystem childSystem in particleSystem.GetComponentsInChildren<ParticleSystem>())
				{
					ParticleSystem.MainModule childMain = childSystem.main;
					childMain.startColor = startColor;
				}
			}
			else
			{
				ParticleSystem.MainModule rootMain = particleSystem.main;
				rootMain.startColor = startColor;
			}
		}
		this.activeParticles.Add(particleSystem);
		// Looping systems are never recycled automatically; they stay tracked until
		// StopPFXAndRecycle or CleanUpParticles.
		if (!particleSystem.main.loop)
		{
			base.StartCoroutine(this.RecycleWhenFinished(particleSystem));
		}
		if (!string.IsNullOrEmpty(effectAsset.audioEvent))
		{
			Singleton<AudioManager>.Instance.PlayOneShotAt(effectAsset.audioEvent, position);
		}
		return particleSystem;
	}

	private ParticleSystem SpawnPFXWithColor(PFXType type, Vector3 position, Color color, Transform parent, Quaternion rotation)
	{
		ParticleManager.ParticleEffect effectAsset = this.GetEffectAsset(type);
		if (effectAsset == null)
		{
			return null;
		}
		ParticleSystem particleSystem = effectAsset.prefab.Spawn(position + effectAsset.offset, rotation);
		particleSystem.transform.localScale = effectAsset.initialScale;
		if (parent != null)
		{
			particleSystem.transform.SetParent(parent);
		}
		// With recolorChildren, every system first gets the resolved color, then the root is set
		// back to the caller's color unless pfxColor is None. For example, a Water effect called
		// with red gets the level's water color on its children and red on its root.
		if (effectAsset.recolorChildren)
		{
			Color startColor = color;
			PFXColor pfxColor = effectAsset.pfxColor;
			// Unlike the Water branch, Dust sampling does not check that a level is loaded.
			if (pfxColor != PFXColor.Dust)
			{
				// As in SpawnPFX, the level's tint is skipped while no level is loaded.
				if (pfxColor == PFXColor.Water && Singleton<LevelManager>.Instance.level != null)
				{
					startColor = Singleton<LevelManager>.Instance.level.waterColor;
				}
			}
			else
			{
				startColor = Singleton<ColorManager>.Instance.GetDustColorAtPosition(position + effectAsset.offset);
			}
			foreach (ParticleSystem childSystem in particleSystem.GetComponentsInChildren<ParticleSystem>())
			{
				ParticleSystem.MainModule childMain = childSystem.main;
				childMain.startColor = startColor;
			}
			if (effectAsset.pfxColor != PFXColor.None)
			{
				ParticleSystem.MainModule rootMain = particleSystem.main;
				rootMain.startColor = color;
			}
		}
		else
		{
			ParticleSystem.MainModule rootMain = particleSystem.main;
			rootMain.startColor = color;
		}
		this.activeParticles.Add(particleSystem);
		if (!particleSystem.main.loop)
		{
			base.StartCoroutine(this.RecycleWhenFinished(particleSystem));
		}
		if (!string.IsNullOrEmpty(effectAsset.audioEvent))
		{
			Singleton<AudioManager>.Instance.PlayOneShotAt(effectAsset.audioEvent, position);
		}
		return particleSystem;
	}

	public ParticleSystem PlayPFX(PFXType type, Vector3 position, Color color, Transform parent, Quaternion rotation)
	{
		return this.SpawnPFXWithColor(type, position, color, parent, rotation);
	}

	public ParticleSystem PlayPFX(PFXType type, Vector3 position, Color color, Transform parent = null)
	{
		// The rotation defaults to the prefab's own rotation.
		return this.SpawnPFXWithColor(type, position, color, parent, this.GetEffectAsset(type).prefab.transform.rotation);
	}

	public ParticleSystem PlayPFX(PFXType type, Vector3 position, Transform parent, Quaternion rotation)
	{
		return this.SpawnPFX(type, position, parent, rotation);
	}

	public ParticleSystem PlayPFX(PFXType type, Vector3 position, Transform parent = null)
	{
		return this.SpawnPFX(type, position, parent, this.GetEffectAsset(type).prefab.transform.rotation);
	}

	public void CleanUpParticles()
	{
		// Cancels pending RecycleWhenFinished runs so none of them later touches an instance
		// recycled here; this also stops any other coroutine on this component.
		base.StopAllCoroutines();
		for (int i = 0; i < this.activeParticles.Count; i++)
		{
			// A destroyed Unity object compares equal to null, so it is skipped.
			if (!(this.activeParticles[i] == null))
			{
				this.activeParticles[i].gameObject.Recycle();
			}
		}
		this.activeParticles.Clear();
	}

	private IEnumerator RecycleWhenFinished(ParticleSystem pfx)
	{
		ParticleSystem.MainModule main = pfx.main;
		// Waits the system's configured duration in scaled time, not the lifetime of its last
		// particles.
		yield return new WaitForSeconds(main.duration);
		this.activeParticles.Remove(pfx);
		// The activeSelf check skips an instance that is already inactive, such as one recycled by
		// another path.
		if (pfx != null && pfx.gameObject.activeSelf)
		{
			pfx.gameObject.Recycle();
		}
		yield break;
	}

	public void StopPFXAndRecycle(ParticleSystem pfx)
	{
		// An untracked system is registered so that CleanUpParticles can still reach it if it runs
		// before the delay ends.
		if (!this.activeParticles.Contains(pfx))
		{
			this.activeParticles.Add(pfx);
		}
		// StopEmitting lets particles that are already alive play out; recycling follows after one
		// full duration from now.
		pfx.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		base.StartCoroutine(this.RecycleWhenFinished(pfx));
	}

	[SerializeField]
	private List<ParticleSystem> activeParticles = new List<ParticleSystem>();

	[SerializeField]
	private List<ParticleSystem> particlesToRecycle = new List<ParticleSystem>();

	public ParticleManager.ParticleEffect[] particleEffectList;

	[Serializable]
	public class ParticleEffect
	{
		public PFXType type;

		public ParticleSystem prefab;

		/// <summary>
		/// Passed to CreatePool as the number of instances to create for this prefab.
		/// </summary>
		public int quantity;

		public PFXColor pfxColor;

		[EventRef]
		public string audioEvent;

		/// <summary>
		/// Added both to the spawn position and to the point where the dust color is sampled.
		/// </summary>
		public Vector3 offset = Vector3.zero;

		public bool recolorChildren = true;

		[HideInInspector]
		public Vector3 initialScale = Vector3.one;
	}
}
