/*
 * Adds extra banana slices that fly off with the normal slice; their rest positions are recorded
 * in InitCharacter and restored on Reset.
 */
using UnityEngine;

public class CharacterBanana : CharacterPlayer
{
	public DeathSlice[] extraSlices;
	Vector3[] extraSlicesInitPos;

	public override void Reset()
	{
		base.Reset();

		// The rest positions come from InitCharacter, so it must have run first.
		for (int i = 0; i < extraSlices.Length; i++)
		{
			extraSlices[i].Reset();
			extraSlices[i].transform.localPosition = extraSlicesInitPos[i];
		}
	}

	public override void InitCharacter(CharacterMode mode)
	{
		extraSlicesInitPos = new Vector3[extraSlices.Length];
		for (int i = 0; i < extraSlices.Length; i++)
		{
			extraSlicesInitPos[i] = extraSlices[i].transform.localPosition;
		}

		base.InitCharacter(mode);

		if (actor != null)
		{
			for (int i = 0; i < extraSlices.Length; i++)
			{
				extraSlices[i].InitDebris(Color);

				if (actor != null)
				{
					Physics2D.IgnoreCollision(extraSlices[i].GetComponent<Collider2D>(), actor.physicsCollider);
				}
			}
		}
	}

	public override void Slice(Vector3 sliceVector)
	{
		base.Slice(sliceVector);

		// Each slice turns the vector further, so with 5 degrees the slices leave at 5, 15 and 30
		// degrees. The loop bound re-rolls on each check but can only drop the last slice.
		float angle = (Chance.PercentageTrue(50f) ? 5 : -5);
		for(int i = 0; i < extraSlices.Length - (Chance.PercentageTrue(50f) ? 0 : 1); i++)
		{
			sliceVector = Quaternion.AngleAxis(angle * (i + 1), Vector3.forward) * sliceVector;
			extraSlices[i].Slice(sliceVector);
		}
	}

	public override void EvaporateSlice()
	{
		base.EvaporateSlice();

		// Only slices that are still active get a spawn burst effect.
		for (int i = 0; i < extraSlices.Length; i++)
		{
			if (extraSlices[i].gameObject.activeSelf)
			{
				Singleton<ParticleManager>.Instance.PlayPFX(PFXType.SpawnBurst, extraSlices[i].transform.position, null);
			}
		}
	}
}
