/*
 * Drives how a character looks: it picks a face from a sprite sheet, swaps body materials for the
 * burnt, slimed and squished states, toggles visibility, picks team colors and can wear a hat,
 * either in gameplay or in UI. InitCharacter has to run first. It caches the snow shader ID, the
 * animator, the renderer lists and the hat, and it picks the animator controller, update mode and
 * layer for the mode. The state setters change renderers only when the value actually changes.
 * Update picks a new face from the owning actor's state each time the expression timer runs out.
 * Subclasses hook in through the virtual disc, color and slice methods.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
using DG.Tweening;

public class Character : MonoBehaviour
{
	public enum CharacterMode
	{
		Gameplay,
		UI
	}

	public CharacterMode characterMode;

	[Header("Details")]
	public CharacterType characterType;

	public FacialExpression idleFace;
	FacialExpression currentFacialExpression;
	public float facialExpressionTimer;

	[HideInInspector]
	public Actor actor;
	[HideInInspector]
	public Animator anim;
	public AnimatorOverrideController animControllerGameplay;
	public AnimatorOverrideController animControllerUI;

	public Vector3 characterOffset = new Vector3(0.4f, 0f, 0f);
	public Vector3 shadowOffset = new Vector3(0f, 0f, 0f);

	public FacialExpression blinkFace = FacialExpression.blinkcontent;
	public FacialExpression victoryFace = FacialExpression.happy;
	public FacialExpression spawnFace = FacialExpression.aggressive;

	[Header("Materials")]
	[SerializeField]
    public Color colorDefault;
    [HideInInspector]
    public virtual Color Color
    {
        get
        {
            if (actor == null)
            {
                return colorDefault;
            }
            if ((actor != null) && (actor.team == 1))
            {
                return colorTeamOne;
            }
            if ((actor != null) && (actor.team == 2))
            {
                return colorTeamTwo;
            }
            return colorDefault;
        }
    }

    [SerializeField]
	public Color colorTeamOne;

	[SerializeField]
	public Color colorTeamTwo;

	public Renderer[] colorableBits;

	public Sprite lobbySpriteIdle;
	public Sprite lobbySpriteHappy;
	public Sprite scoresSpriteIdle;

	public Material _bodyMatNormal;
    public virtual Material BodyMatNormal
    {
        get
        {
            return _bodyMatNormal;
        }
    }
	public Material bodyMatBurnt;

	[SerializeField]
	protected Renderer[] visibleBits;

	[Header("Components")]
	public Renderer faceplate;
	public Transform leftHandJoint;
	public Transform rightHandJoint;
	public Transform neckJoint;
	public Transform hipJoint;
	public Transform hatJoint;
	public Transform faceJoint;
	[HideInInspector]
	public float hipJointPosZ = 0.889f;
	/// <summary>
	/// Filled by InitCharacter from the _SnowThr shader property; the IsSlimed setter writes
	/// through it, so InitCharacter has to run before that setter is used.
	/// </summary>
	protected int snowShaderPropertyID = -1;

	protected Hat _currentHat;
	public Hat CurrentHat
	{
		get { return _currentHat; }
	}
	/// <summary>
	/// Spawned hat object under the hat or face joint; null when no hat is worn or the current hat
	/// has no prefab.
	/// </summary>
	GameObject currentHatInstance;
	/// <summary>
	/// Spawned lazily by LoseCurrentHat and reused on later losses until RemoveCurrentHat recycles
	/// it.
	/// </summary>
	Debris3D currentHatDebrisInstance;

	public HatType equippedHat;

	MaterialPropertyBlock faceplatePropertyBlock;

	public GameObject leftDisc;
	public GameObject rightDisc;

	protected Renderer[] meleeDiscRenderers = new Renderer[0];

	[Header("State")]
	[SerializeField]
	protected bool _isVisible;
    /// <summary>
    /// Toggling visibility switches every collected renderer, the melee disc renderers, the actor's
    /// shadow and the hat together; setting the current value again does nothing. Showing brings
    /// the hat back only for an actor that is not Dead, so a character without an actor stays
    /// hatless until AddHat shows it.
    /// </summary>
    public bool IsVisible
    {
        get { return _isVisible; }
        set
        {
            if (_isVisible == value)
            {
                return;
            }
            if (value)
            {
                if (actor != null)
                {
                    actor.shadow.SetActive(true);
                }
                IsSliced = IsSliced;
                IsBurnt = IsBurnt;
                IsSquished = IsSquished;
                for (int i = 0; i < visibleBits.Length; i++)
                {
                    visibleBits[i].enabled = true;
                }
                // meleeDiscRenderers is only built when both discs are assigned; otherwise it is
                // empty.
                for (int i = 0; i < meleeDiscRenderers.Length; i++)
                {
                    meleeDiscRenderers[i].enabled = true;
                }
                if (actor != null && actor.actorState != Actor.ActorState.Dead)
                {
                    ShowCurrentHat();
                }
            }
            else
            {
                if (actor != null)
                {
                    actor.shadow.SetActive(false);
                }
                for (int i = 0; i < visibleBits.Length; i++)
                {
                    visibleBits[i].enabled = false;
                }
                for (int i = 0; i < meleeDiscRenderers.Length; i++)
                {
                    meleeDiscRenderers[i].enabled = false;
                }
                HideCurrentHat();
            }

            _isVisible = value;
        }
    }

    [SerializeField]
	protected bool _isSliced;
    /// <summary>
    /// The death sound plays only on the change from not sliced to sliced; assigning true again is
    /// silent.
    /// </summary>
    public virtual bool IsSliced
    {
        get { return _isSliced; }
        set
        {
            if (!_isSliced && value)
            {
                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/sliced", transform.position);
            }
            _isSliced = value;
        }
    }

    [SerializeField]
	protected float _dangerEffect;
    public virtual float DangerEffect
    {
        get { return _dangerEffect; }
        set { _dangerEffect = value; }
    }

    [SerializeField]
	protected bool _isBurnt;
    /// <summary>
    /// Swaps the material on every colorable renderer; turning it off restores BodyMatNormal, which
    /// subclasses may override, and clears the animator's IsBurnt flag when an actor owns this
    /// character.
    /// </summary>
    public virtual bool IsBurnt
    {
        get { return _isBurnt; }
        set
        {
            if (_isBurnt == value)
            {
                return;
            }
            if (value)
            {
                for (int i = 0; i < colorableBits.Length; i++)
                {
                    colorableBits[i].material = bodyMatBurnt;
                }
            }
            else
            {
                if (actor != null)
                {
                    anim.SetBool("IsBurnt", false);
                }
                for (int i = 0; i < colorableBits.Length; i++)
                {
                    colorableBits[i].material = BodyMatNormal;
                }
            }
            _isBurnt = value;
        }
    }

    [SerializeField]
	protected bool _isSlimed;
    public bool IsSlimed
    {
        get { return _isSlimed; }
        set
        {
            if (_isSlimed == value)
            {
                return;
            }

            // One block is reused across calls; Clear drops the previous values before the new
            // snow threshold is written.
            if (snowPropertyBlock == null)
            {
                snowPropertyBlock = new MaterialPropertyBlock();
            }
            else
            {
                snowPropertyBlock.Clear();
            }

            if (value == true)
            {
                for (int i = 0; i < colorableBits.Length; i++)
                {
                    // SetPropertyBlock replaces any block already on the renderer, so after this
                    // the snow threshold is the only override that renderer carries.
                    snowPropertyBlock.SetFloat(snowShaderPropertyID, 0.425f);

                    colorableBits[i].SetPropertyBlock(snowPropertyBlock);
                }
            }
            else
            {
                for (int i = 0; i < colorableBits.Length; i++)
                {
                    snowPropertyBlock.SetFloat(snowShaderPropertyID, 0);

                    colorableBits[i].SetPropertyBlock(snowPropertyBlock);
                }
            }

            _isSlimed = value;
        }
    }

    MaterialPropertyBlock snowPropertyBlock;

    [SerializeField]
	protected bool _hasGoldenDisc;
    public virtual bool IsHoldingGoldenDisc
    {
        get { return _hasGoldenDisc; }
        set { _hasGoldenDisc = value; }
    }

    [SerializeField]
	protected bool _isSquished;
    /// <summary>
    /// Squishing swaps the full body for the flat squished model and hides the shadow and melee
    /// discs; unsquishing swaps the body back and restores the shadow.
    /// </summary>
    public virtual bool IsSquished
    {
        get { return _isSquished; }
        set
        {
            if (_isSquished == value)
            {
                return;
            }

            if (value)
            {
                // Kill shadow.
                if (actor != null)
                {
                    actor.shadow.SetActive(false);
                }

                for (int i = 0; i < squishableBits.Length; i++)
                {
                    squishableBits[i].SetActive(false);
                }

                bodySquished.SetActive(true);
                // DOComplete finishes any running scale tween first, so the pop-in from zero to
                // 0.8 over 0.25 s with an overshoot always starts cleanly.
                bodySquished.transform.DOComplete();
                bodySquished.transform.localScale = Vector3.zero;
                bodySquished.transform.DOScale(Vector3.one * 0.8f, 0.25f).SetEase(Ease.OutBack);

                SetMeleeDiscs(0);

                Singleton<AudioManager>.Instance.PlayOneShotAt("event:/death/squished", transform.position);
            }
            else
            {
                for (int i = 0; i < squishableBits.Length; i++)
                {
                    squishableBits[i].SetActive(true);
                }
                bodySquished.SetActive(false);

                if (actor != null)
                {
                    actor.shadow.SetActive(true);
                }
            }

            _isSquished = value;
        }
    }

	[Header("Death")]
	public GameObject[] squishableBits;
	public GameObject bodySquished;
	[Header("Delays")]
	public float groundSlamDelayOnSpawn = 0.4333f;
	public float slicedFaceplantDelay = 0.75f;

	[Header("Shadow")]
	public float shadowScale = 1f;

	/// <summary>
	/// Caches what the other members rely on (anim, the renderer lists, the shader ID), so it has
	/// to run before Reset, Update or any state property.
	/// </summary>
	public virtual void InitCharacter(CharacterMode mode)
	{
		snowShaderPropertyID = Shader.PropertyToID("_SnowThr");

		anim = GetComponentInChildren<Animator>();

		characterMode = mode;

		if (leftDisc != null && rightDisc != null)
		{
			meleeDiscRenderers = new Renderer[]
			{
				rightDisc.GetComponent<Renderer>(),
				leftDisc.GetComponent<Renderer>()
			};
		}

		// Passing true also collects renderers on inactive children, so IsVisible can switch them
		// all.
		visibleBits = transform.GetComponentsInChildren<Renderer>(true);

		SetHat();

		if (mode == CharacterMode.Gameplay)
		{
			// Scale to reference scale.
			transform.localScale = Vector3.one;
			anim.runtimeAnimatorController = animControllerGameplay;
			anim.updateMode = AnimatorUpdateMode.Normal;

			// Gameplay moves the character from the UI layer to Default; the UI branch below moves
			// it the other way.
			transform.MoveFromLayerToLayer(LayerMask.NameToLayer("UI"), LayerMask.NameToLayer("Default"));
		}
		else if (mode == CharacterMode.UI)
		{
			anim.runtimeAnimatorController = animControllerUI;
			// Unscaled time keeps UI characters animating even when the game's time scale is zero.
			anim.updateMode = AnimatorUpdateMode.UnscaledTime;

			transform.MoveFromLayerToLayer(LayerMask.NameToLayer("Default"), LayerMask.NameToLayer("UI"));

			if (anim.gameObject.activeSelf)
			{
				// A random offset between 0 and 0.99 starts each UI character's idle animation at
				// a different point.
				anim.SetFloat("IdleOffset", Random.Range(0f, 0.99f));
			}
		}

		SetFacialExpression(idleFace, 0.7f);
	}

	/// <summary>
	/// Returns the character to its spawn look: visible, not burnt, slimed, squished or sliced,
	/// with the hat chosen again by SetHat.
	/// </summary>
	public virtual void Reset()
	{
		IsHoldingGoldenDisc = false;
		IsVisible = true;
		IsBurnt = false;
		IsSlimed = false;
		IsSquished = false;
		IsSliced = false;
		bodySquished.SetActive(false);

		if (actor != null)
		{
			anim.SetBool("IsSliced", false);
			anim.SetBool("IsFalling", false);
		}

		SetHat();
		// If the same hat was kept and had been knocked off earlier, its debris copy is still
		// spawned and is reset here.
		if (_currentHat != null 
			&& currentHatDebrisInstance != null)
		{
			currentHatDebrisInstance.Reset();
		}
	}

	/// <summary>
	/// An explicitly equipped hat always wins. Otherwise a Player actor gets the crown while
	/// leading, except in trailer mode or Hide and Seek, and every other case removes the hat.
	/// Nothing changes unless both the hat and face joints are assigned.
	/// </summary>
	public void SetHat()
	{
		if (hatJoint != null && faceJoint != null)
		{
			if (equippedHat != HatType.None)
			{
				AddHat(equippedHat);
			}
			else if (actor != null
				&& actor as Player != null)
			{
				if (Singleton<GameManager>.Instance.IsLeadingPlayer(actor as Player)
					&& !Singleton<SettingsManager>.Instance.trailerMode
					&& Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.HideAndSeek)
				{
					AddHat(HatType.Crown);
				}
				else
				{
					RemoveCurrentHat();
				}
			}
			else
			{
				RemoveCurrentHat();
			}
		}
	}

	public void BounceCurrentHat()
	{
		if (currentHatInstance != null)
		{
			// DOComplete ends a running bounce first; From makes the hat grow from 0.8 back to its
			// current scale over 0.15 s.
			currentHatInstance.transform.DOComplete();
			currentHatInstance.transform.DOScale(Vector3.one * 0.8f, .15f).From().SetEase(Ease.OutBack);
		}
	}

	/// <summary>
	/// Only hats marked tall react; squashing flattens the hat to 40 percent height, and
	/// unsquashing restores unit scale.
	/// </summary>
	public void SquashTallHat(bool squash)
	{
		if (currentHatInstance == null)
		{
			return;
		}

		if (_currentHat == null)
		{
			return;
		}

		if (!_currentHat.isTall)
		{
			return;
		}


		if (squash)
		{
			currentHatInstance.transform.localScale = new Vector3(1f, 0.4f, 1f);
		}
		else
		{
			currentHatInstance.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// UI characters count down in unscaled time so their faces keep changing while the game's time
	/// scale is zero.
	/// </summary>
	protected virtual void Update()
	{
		if (characterMode == CharacterMode.UI)
		{
			facialExpressionTimer -= Time.unscaledDeltaTime;
		}
		else
		{
			facialExpressionTimer -= Time.deltaTime;
		}

		// When the timer runs out, the first matching condition in this chain wins; a dead actor
		// shows the dead face even while aiming. Gameplay characters without a Player or Decoy
		// actor keep their current face.
		if (facialExpressionTimer <= 0f)
		{
			if (characterMode == CharacterMode.Gameplay
				&& actor != null
				&& actor as Player)
			{
				if (actor.actorState == Actor.ActorState.Dead)
				{
					SetFacialExpression(FacialExpression.dead, 0.7f);
				}
				else if ((actor as Player).activePowerup.HasPowerup(PowerupType.ReverseInputs))
				{
					SetFacialExpression(FacialExpression.bamboozled, 0.7f);
				}
				else if (actor.IsAiming)
				{
					SetFacialExpression(FacialExpression.focus, 0.7f);
				}
				else if (actor.IsFrozen)
				{
					SetFacialExpression(FacialExpression.retrieving, 0.7f);
				}
				else if ((actor.actorState == Actor.ActorState.Falling) || actor.isOnFire)
				{
					SetFacialExpression(FacialExpression.panic, 0.7f);
				}
				else if (Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.GoldenDisc
					&& Singleton<SettingsManager>.Instance.matchType != SettingsManager.MatchType.KingOfTheHill
					&& Singleton<GameManager>.Instance.OpponentsLeftStandingNow() < 2f)
				{
					// Reached outside Golden Disc and King of the Hill when fewer than two
					// opponents stand. In Hide and Seek a seeker looks shocked while hiders
					// remain; otherwise the player looks happy, or shows victoryFace while showing
					// off.
					if (Singleton<SettingsManager>.Instance.matchType == SettingsManager.MatchType.HideAndSeek)
					{
						if (Singleton<GameManager>.Instance.IsPlayerSeeker(actor as Player) && Singleton<GameManager>.Instance.HidersLeftStandingNow() > 0)
						{
							SetFacialExpression(FacialExpression.shocked, 0.7f);
						}
						else
						{
							SetFacialExpression(FacialExpression.happy, 0.7f);
						}
					}
					else
					{
						if (actor.isShowingOff)
						{
							SetFacialExpression(victoryFace, 0.7f);
						}
						else
						{
							SetFacialExpression(FacialExpression.happy, 0.7f);
						}
					}
				}
				else if ((actor as Player).isOutOfBounds && (actor as Player).outOfBoundsTimer < Player.outOfBoundsDuration * 0.5f)
				{
					// With an out-of-bounds duration of 4, for example, the worried face shows
					// while outOfBoundsTimer is under 2.
					SetFacialExpression(FacialExpression.worried, 0.7f);
				}
				else if (actor.IsStunned)
				{
					SetFacialExpression(FacialExpression.hurt, 0.7f);
				}
				else if (actor.IsDashing || actor.IsAttacking
					|| actor.isLunging)
				{
					SetFacialExpression(FacialExpression.aggressive, 0.7f);
				}
				else
				{
					SetFacialExpression(FacialExpression.idle, 0.7f);
				}
			}
			else if (characterMode == CharacterMode.UI || actor as Decoy)
			{
				SetFacialExpression(FacialExpression.idle, 0.7f);
			}
		}
	}

	/// <summary>
	/// An idle request while already idle keeps the face and only sometimes starts a blink lasting
	/// 0.07 to 0.1 s. The timer is left as it is otherwise, so Update asks again every frame until
	/// a blink starts. The blink is stored as its own expression, so the next idle request takes
	/// the full path and restores idleFace.
	/// </summary>
	public void SetFacialExpression(FacialExpression expression, float duration = 0.7f)
	{
		if (currentFacialExpression == FacialExpression.idle
			&& expression == FacialExpression.idle)
		{
			if (Chance.PercentageTrue(0.2f))
			{
				SetFaceSheetOffset(blinkFace);
				facialExpressionTimer = UnityEngine.Random.Range(0.07f, 0.1f);
				currentFacialExpression = FacialExpression.blink;
			}
			return;
		}


		currentFacialExpression = expression;
		if (expression == FacialExpression.idle)
		{
			SetFaceSheetOffset(idleFace);
		}
		else
		{
			SetFaceSheetOffset(expression);
		}

		// A positive duration gives a slightly random hold, such as 0.7 to 0.8 s for 0.7. Zero or
		// less sets -1, so Update picks a new face on the next frame.
		if (duration > 0f)
		{
			facialExpressionTimer = UnityEngine.Random.Range(duration, duration + 0.1f);
		}
		else
		{
			facialExpressionTimer = -1f;
		}
	}

	/// <summary>
	/// Picks one cell of a 4 by 4 face sheet by the enum's integer value, with columns running left
	/// to right and rows counted from the top. For value 6: tileX is 2, tileY is 1, and the offset
	/// is (0.5, 0.75 - 0.25 = 0.5) at scale 0.25, which shows column 2 of the second row from the
	/// top.
	/// </summary>
	public virtual void SetFaceSheetOffset(FacialExpression expression)
	{
		float tileSize = 4f;

		float tileX = (float)expression % tileSize;
		float tileY = Mathf.Floor((int)expression / (int)tileSize);

		Vector2 tileOffset = new Vector2((tileX / tileSize), (((tileSize - 1) / tileSize) - (tileY / tileSize)) );

		if (faceplatePropertyBlock == null)
		{
			faceplatePropertyBlock = new MaterialPropertyBlock();
		}
		// Writing _MainTex_ST through a property block changes only this renderer's tiling and
		// offset and leaves the shared faceplate material untouched.
		faceplatePropertyBlock.SetVector("_MainTex_ST", new Vector4(1 / tileSize, 1 / tileSize, tileOffset.x, tileOffset.y));
		faceplate.SetPropertyBlock(faceplatePropertyBlock);
	}

	public virtual void UpdateColors()
	{

	}

	/// <summary>
	/// Empty in the base class; IsSquished calls it with 0.
	/// </summary>
	public virtual void SetMeleeDiscs(int numDiscs)
	{

	}

	public virtual void SetMiniDiscs(int numGhostDiscs)
	{

	}

	/// <summary>
	/// The sliced animation flag is set only for a living actor; the IsSliced flag and the hat loss
	/// happen in every case.
	/// </summary>
	public virtual void Slice(Vector3 sliceVector)
	{
		if (actor != null && actor.actorState == Actor.ActorState.Alive)
		{
			anim.SetBool("IsSliced", true);
		}
		IsSliced = true;
		LoseCurrentHat(sliceVector);
	}

	/// <summary>
	/// The hat is hidden, not removed, so _currentHat stays set and IsVisible or AddHat can show it
	/// again. A flying debris copy appears only when there is an actor and the hat has a debris
	/// prefab.
	/// </summary>
	public virtual void LoseCurrentHat(Vector3 direction)
	{
		if (_currentHat != null)
		{
			if (actor != null
					&& _currentHat.hatDebrisPrefab != null)
			{
				if (currentHatDebrisInstance == null)
				{
					currentHatDebrisInstance = _currentHat.hatDebrisPrefab.Spawn(null, actor.transform.position, actor.transform.rotation);
					// The debris is kept from colliding with the actor it came off.
					Physics2D.IgnoreCollision(currentHatDebrisInstance.GetComponent<Collider2D>(), actor.physicsCollider);

					currentHatDebrisInstance.InitDebris();
				}
				else
				{
					currentHatDebrisInstance.transform.position = actor.transform.position;
					currentHatDebrisInstance.Reset();
				}

				// Only the direction of the slice vector matters; its length is normalized away.
				currentHatDebrisInstance.ApplyForce(direction.normalized);
			}
			HideCurrentHat();
		}
	}

	public virtual void EvaporateSlice()
	{

	}

	/// <summary>
	/// Falling into a hazard only hides the character, its shadow and its hat through IsVisible.
	/// </summary>
	public virtual void FallInHazard()
	{
		IsVisible = false;
	}

	/// <summary>
	/// Measures how tall the first colorable renderer looks on screen. All eight corners of its
	/// world bounds are projected to GUI points, and the height of their 2D bounding box is
	/// returned in pixels. colorableBits must hold at least one renderer, and the game camera must
	/// exist.
	/// </summary>
	public float GetBodyHeight()
	{
		Vector3 origin = colorableBits[0].bounds.center;
		Vector3 extents = colorableBits[0].bounds.extents;
		Vector2[] pointArray = new Vector2[]{
			WorldToGUIPoint(new Vector3(origin.x - extents.x, origin.y - extents.y, origin.z - extents.z)),
			WorldToGUIPoint(new Vector3(origin.x + extents.x, origin.y - extents.y, origin.z - extents.z)),
			WorldToGUIPoint(new Vector3(origin.x - extents.x, origin.y - extents.y, origin.z + extents.z)),
			WorldToGUIPoint(new Vector3(origin.x + extents.x, origin.y - extents.y, origin.z + extents.z)),
			WorldToGUIPoint(new Vector3(origin.x - extents.x, origin.y + extents.y, origin.z - extents.z)),
			WorldToGUIPoint(new Vector3(origin.x + extents.x, origin.y + extents.y, origin.z - extents.z)),
			WorldToGUIPoint(new Vector3(origin.x - extents.x, origin.y + extents.y, origin.z + extents.z)),
			WorldToGUIPoint(new Vector3(origin.x + extents.x, origin.y + extents.y, origin.z + extents.z)) };
		Vector2 min = pointArray[0];
		Vector2 max = pointArray[0];
		foreach (Vector2 v in pointArray)
		{
			min = Vector2.Min(min, v);
			max = Vector2.Max(max, v);
		}
		return max.y - min.y;
	}

	public static Vector2 WorldToGUIPoint(Vector3 world)
    {
		Vector2 screenPoint = (Vector2)Singleton<Camera3D>.Instance.gameCamera.WorldToScreenPoint(world);
		// Screen coordinates start at the bottom left, so flipping y gives top-left GUI
		// coordinates; y 100 on a 1080-pixel-high screen becomes 980.
		screenPoint.y = Screen.height - screenPoint.y;
		return screenPoint;
	}

	/// <summary>
	/// A different hat type replaces the current one, while the same type keeps its instance and is
	/// only shown again. If GetHat returns null, no hat is worn afterwards.
	/// </summary>
	public virtual void AddHat(HatType targetHatType)
	{
		if (_currentHat != null)
		{
			if (_currentHat.hatType != targetHatType)
			{
				RemoveCurrentHat();
			}
		}

		if (_currentHat == null)
		{
			_currentHat = Singleton<GameManager>.Instance.GetHat(targetHatType);
			if (_currentHat != null
				&& _currentHat.hatPrefab != null)
			{
				Transform targetAnchor = hatJoint;
				// Faceplate hats sit on the face joint; all other hats use the hat joint.
				if (_currentHat.hatAttachment == Hat.HatAttachment.Faceplate)
				{
					targetAnchor = faceJoint;
				}

				currentHatInstance = _currentHat.hatPrefab.Spawn(targetAnchor, Vector3.zero);
				currentHatInstance.transform.localScale = Vector3.one;

				// The hat takes the character's layer, so it matches the UI or Default layer set
				// by InitCharacter.
				currentHatInstance.transform.MoveFromLayerToLayer(currentHatInstance.layer, gameObject.layer);
			}
		}

		if (_currentHat != null
			&& _currentHat.hatType == targetHatType)
		{
			// This also re-shows a matching hat that had been hidden. A hat with no prefab has no
			// instance to show.
			ShowCurrentHat();
		}
	}

	/// <summary>
	/// Recycles the hat object and any debris copy and clears the hat, so the next AddHat spawns a
	/// fresh one.
	/// </summary>
	public virtual void RemoveCurrentHat()
	{
		if (_currentHat != null)
		{
			currentHatInstance.Recycle();
			currentHatInstance = null;
			if (currentHatDebrisInstance != null)
			{
				currentHatDebrisInstance.Reset();
				currentHatDebrisInstance.Recycle();
				currentHatDebrisInstance = null;
			}
			_currentHat = null;
		}
	}

	public virtual void ShowCurrentHat()
	{
		if (_currentHat != null && currentHatInstance != null)
		{
			currentHatInstance.SetActive(true);
		}
	}

	protected virtual void HideCurrentHat()
	{
		if (_currentHat != null && currentHatInstance != null)
		{
			currentHatInstance.SetActive(false);
		}
	}

	/// <summary>
	/// Gives Vector3.zero when no hat object exists.
	/// </summary>
	public Vector3 GetHatInstancePos()
	{
		if (currentHatInstance == null)
		{
			return Vector3.zero;
		}

		return currentHatInstance.transform.position;
	}

	/// <summary>
	/// Scales the character by the parent width, lowers it by the same amount and places it at -100
	/// on z. For width 200 and relative scale 0.5, the scale is 100 and the position is (0, -100,
	/// -100).
	/// </summary>
	public void UpdateUIScaleAndPosition(float parentWidth, float relativeScale)
	{
		transform.localScale = Vector3.one * relativeScale * parentWidth;
		transform.localPosition = new Vector3(0f, -parentWidth * relativeScale, -100f);
	}
}
