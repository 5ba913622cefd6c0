/*
 * Counts down a grenade tied to a disc, blinking the disc faster as the fuse runs out and then
 * exploding. OnEnable resets the fuse to 1.33 s, and each Update drains it and steps the blink
 * timer. At zero, Explode spawns an explosion chosen by the parent disc's powerup and registers it
 * with GameManager. It then calls the disc's own Explode and deactivates the grenade. Blink
 * alternates the disc's renderer between white and the disc's projectile color through a property
 * block, emitting a particle and a sound on each white phase.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Rewired;


public class Grenade : MonoBehaviour
{

    public Player discOwner;
    public Disc parentDisc;
    Renderer grenadeRenderer;

    [HideInInspector]
    public float explosiveTimer;

    bool blinkOn;
    float blinkTimer;
    float blinkRate;
    /// <summary>
    /// Upper end of the blink interval, used as blinkRate when the grenade is enabled.
    /// </summary>
    float blinkRateInit = 0.25f;

    /// <summary>
    /// Counts white flashes and is sent to the audio event as its counter parameter.
    /// </summary>
    int blinkCounter;

    public ParticleSystem blinkPFX;
    ParticleSystem.MainModule blinkPFXMain;
    public Color blinkColorFire, blinkColorSlime;

    MaterialPropertyBlock blinkPropertyBlock;
    int blinkShaderPropertyID;

    private void Start()
    {
        // The MainModule is cached so Blink can set the particle start color without fetching it
        // each time.
        blinkPFXMain = blinkPFX.main;
        blinkShaderPropertyID = Shader.PropertyToID("_Color");
    }

    void OnEnable()
    {
        // These are reset on enable rather than in Start, so a grenade re-enabled after
        // SetActive(false) counts down again from 1.33 s.
        blinkRate = blinkRateInit;
        blinkCounter = 0;
        explosiveTimer = 1.33f;
    }

    void Update()
    {
        RunExplosiveTimer();
    }

    void RunExplosiveTimer()
    {
        if (explosiveTimer > 0)
        {
            explosiveTimer -= Time.deltaTime;
            // The Lerp input is explosiveTimer / 1.5, about 0.89 at the 1.33 s start and falling
            // toward 0. blinkRate is 0.03 where EaseIn returns 0 and 0.25 where it returns 1.
            blinkRate = Mathf.Lerp(0.03f, blinkRateInit, Easing.EaseIn(explosiveTimer / 1.5f));
        }
        else
        {
            // Explode deactivates the grenade, which stops Update after this frame.
            explosiveTimer = 0;
            Explode();
        }

        // blinkTimer counts up until it reaches the current blinkRate, so each toggle waits about
        // one blinkRate.
        if (blinkTimer < blinkRate)
        {
            blinkTimer += Time.deltaTime;
        }
        else
        {
            Blink();
            blinkTimer = 0;
        }
    }

    void Explode()
    {
        // This radius goes only to the disc's own Explode, not to the spawned Explosion.
        float explosionRadius = 1.75f;

        if (parentDisc != null)
        {
            Explosion explosion;

            // Slime is checked before fire, so a disc with both powerups gets the freeze
            // explosion.
            if (EnumExt.HasPowerup(parentDisc.discPowerup, PowerupType.SlimeDisc))
            {
                // The explosion is spawned at the grenade's position, offset by -1 on z.
                explosion = Singleton<GameManager>.Instance.explosionFreezePrefab.Spawn(transform.position + new Vector3(0, 0, -1), Quaternion.identity);

                if (parentDisc.isMiniDisc) Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionFreezeMini, transform.position);
                else Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionFreeze, transform.position);

            }
            else if (EnumExt.HasPowerup(parentDisc.discPowerup, PowerupType.FireDisc))
            {
                explosion = Singleton<GameManager>.Instance.explosionFirePrefab.Spawn(transform.position + new Vector3(0, 0, -1), Quaternion.identity);

                if (parentDisc.isMiniDisc) Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionMini, transform.position);
                else
                {
                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Explosion, transform.position);
                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionFire, transform.position);
                }

            }
            else
            {
                explosion = Singleton<GameManager>.Instance.explosionPrefab.Spawn(transform.position + new Vector3(0, 0, -1), Quaternion.identity);

                if (parentDisc.isMiniDisc) Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionMini, transform.position);
                else
                {
                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.Explosion, transform.position);
                    Singleton<ParticleManager>.Instance.PlayPFX(PFXType.ExplosionDebris, transform.position);
                }
            }

            // Every branch assigns explosion, so registration, ownership and Init run for any
            // powerup.
            Singleton<GameManager>.Instance.activeExplosives.Add(explosion.gameObject);
            explosion.owner = discOwner;
            explosion.Init(parentDisc.isMiniDisc);
        }

        // The disc explodes after the explosion object is set up, and the grenade is then
        // deactivated until it is enabled again.
        if (parentDisc != null) parentDisc.Explode(explosionRadius);
        gameObject.SetActive(false);

    }

    void Blink()
    {
        // Initialise the block class
        if (blinkPropertyBlock == null) blinkPropertyBlock = new MaterialPropertyBlock();
        else blinkPropertyBlock.Clear();

        // Clearing the block first leaves only the single color set below.
        if (blinkOn)
        {
            blinkOn = false;
            // The off phase restores the disc's projectile color.
            blinkPropertyBlock.SetColor(blinkShaderPropertyID, parentDisc.projectileColor);
        }
        else
        {
            // Fire is checked before slime here, the reverse of Explode. With neither powerup, the
            // particle keeps its last start color.
            if (EnumExt.HasPowerup(parentDisc.discPowerup, PowerupType.FireDisc))
            {
                blinkPFXMain.startColor = blinkColorFire;
            }
            else if (EnumExt.HasPowerup(parentDisc.discPowerup, PowerupType.SlimeDisc))
            {
                blinkPFXMain.startColor = blinkColorSlime;
            }

            blinkOn = true;
            blinkPFX.Emit(1);
            blinkPropertyBlock.SetColor(blinkShaderPropertyID, Color.white);

            // blinkCounter is passed before the increment, so the first flash sends 0.
            Singleton<AudioManager>.Instance.PlayOneShotAndSetParameter("event:/powerups/grenade_blink", "counter", blinkCounter, transform);

            blinkCounter++;
        }

        // The block is applied to the parent disc's renderer, not to grenadeRenderer.
        parentDisc.discRenderer.SetPropertyBlock(blinkPropertyBlock);
    }

}
