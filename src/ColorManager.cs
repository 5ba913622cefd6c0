/*
 * Picks colours and materials for discs, dust, teams and UI buttons from values set on this single
 * shared instance. Discs are drawn through one reused MaterialPropertyBlock. The block writes to
 * shader property IDs that Start caches, so SetDiscColor needs Start to have run first. Dust
 * colour depends on the floor under a point and on flags of the current level, which LevelManager
 * holds. Team and character colours are looked up on request and are not stored here.
 */
using UnityEngine;

public class ColorManager : Singleton<ColorManager>
{
    public Color teamOneBackgroundColor;
    public Color teamTwoBackgroundColor;
    
    [Header("Global colors")]
    // Teams correspond to indices: 0 - neutral/disqualified, 1 - first team, 2 - second team.
    public Color[] teamColors = {
        new Color(0f, 0f, 0f),
        new Color(1f, 0.42f ,0.42f),
        new Color(0.7f, 0.42f, 1f)
    };

    [Header("Disc Materials")]
    public Color goldenDiscColor;
    public Color burntDiscColor;
    public Material discMaterial;
    public Material discMaterialMinidisc;
    public Material discMaterialGhost;
    public Material discMaterialGolden;
    
    /// <summary>
    /// Shared by every SetDiscColor call, so each call overwrites the previous call's values before
    /// applying them to its own renderer.
    /// </summary>
    MaterialPropertyBlock discPropertyBlock;
    /// <summary>
    /// Both IDs stay at the default 0 until Start fills them in.
    /// </summary>
    int discColorPropertyID;
    int discOccludedColorPropertyID;

    [Header("UI")]
    // UI button colors
    public Color buttonNormalColor;
    public Color buttonNormalSelectedColor;
    public Color buttonNormalSelectedTextColor;
    
    public Color buttonDarkNormalColor;
    public Color buttonDarkTextColor;
    public Color buttonDarkSelectedColor;
    public Color buttonDarkSelectedTextColor;
    
    public Color buttonDarkBorderedNormalColor;
    
    public Color buttonSubmitColor;
    public Color buttonDarkSubmitColor;
    public Color buttonDarkBorderedSubmitColor;

    public Color buttonPopupNormalColor;
    public Color buttonPopupSelectedTextColor;

    public Color buttonLabelTextColor;
    public Color buttonLabelSelectedTextColor;

    public Color buttonTransparentColor;

    [Header("Powerups")]
    public Color powerupColor;

    /// <summary>
    /// If both flags are true, the mini-disc branch wins and the golden material is never chosen.
    /// </summary>
    public void SetDiscColor(Renderer renderer, Color targetColor, bool isMiniDisc = false, bool isGoldenDisc = false)
    {
        // Cache and reuse property block to avoid constant allocs
        if (discPropertyBlock == null)
        {
            discPropertyBlock = new MaterialPropertyBlock();
        }
        else
        {
            // Clearing drops values left over from the last renderer, so only the two colours set
            // below get applied.
            discPropertyBlock.Clear();
        }

        if (isMiniDisc)
        {
            renderer.material = discMaterialMinidisc;
            // Colour subtraction works on each component, so only alpha drops: a full-alpha colour
            // (r, g, b, 1) becomes (r, g, b, 0.5).
            targetColor -= new Color(0f, 0f, 0f, 0.5f);
        }
        else if (isGoldenDisc)
        {
            renderer.material = discMaterialGolden;
        }
        else
        {
            renderer.material = discMaterial;
        }

        discPropertyBlock.SetColor(discColorPropertyID, targetColor);
        // The occluded colour is the same target colour passed through SetAlpha(0.33f), so hidden
        // parts of a disc show the disc's hue.
        discPropertyBlock.SetColor(discOccludedColorPropertyID, targetColor.SetAlpha(0.33f));
        
        renderer.SetPropertyBlock(discPropertyBlock); 
    }

    /// <summary>
    /// The checks run in this order: no level, then the wet-floor layer, then floor colliders
    /// within radius 1, then the cloud-level flag. The first one that matches picks the colour.
    /// </summary>
    public Color GetDustColorAtPosition(Vector3 position)
    {
        Color color = Color.grey;

        // When the level is not present, just return grey
        if (Singleton<LevelManager>.Instance.level == null)
        {
            // This early return skips the dark-level step below, so a missing level always gives
            // plain grey.
            return color;
        }

        // Shifting 1 by the layer index builds a mask that holds only the WetFloor layer.
        if (Physics2D.OverlapPoint(position, 1 << LayerMask.NameToLayer("WetFloor")))
        {
            color = Singleton<LevelManager>.Instance.level.waterColor;
        }
        else
        {
            // OverlapCircle returns at most one collider, so if several floor pieces overlap, the
            // tag test sees only that one.
            Collider2D col = Physics2D.OverlapCircle(position, 1f, Singleton<LevelManager>.Instance.floorLayers);

            if (col && col.CompareTag("MovingFloor"))
            {
                color = Singleton<LevelManager>.Instance.level.movingPlatformColor;
            }
            else if (col)
            {
                color = Singleton<LevelManager>.Instance.level.dustColor;
            }
            else
            {
                if (Singleton<LevelManager>.Instance.level.isCloudLevel)
                {
                    color = Singleton<LevelManager>.Instance.level.fogColor;
                }
                else
                {
                    color = Singleton<LevelManager>.Instance.level.waterColor;
                }
            }
        }

        if (Singleton<LevelManager>.Instance.level.isDarkLevel)
        {
            // Multiplying by a float scales alpha too, so (0.8, 0.6, 0.4, 1) becomes (0.6, 0.45,
            // 0.3, 0.75).
            color *= 0.75f;
        }

        return color;
    }

    public Color GetTeamBackgroundColor(int team)
    {
        if (team == 1)
        {
            return teamOneBackgroundColor;
        }
        else if (team == 2)
        {
            return teamTwoBackgroundColor;
        }
        else
        {
            // Team 0 and any number other than 1 or 2 all fall through to the neutral cell colour.
            return UICharacterGridCell.backgroundColorNeutral;
        }
    }

    public Color GetColorForCharacterType(CharacterType characterType)
    {
        // Returns the colour of the first character with a matching type; later duplicates are
        // ignored.
        foreach (Character c in Singleton<GameManager>.Instance.characters)
        {
            if (c.characterType == characterType)
            {
                return c.Color;
            }
        }

        // Magenta is returned when no character matches.
        return Color.magenta;
    }

    void Start()
    {
        discColorPropertyID = Shader.PropertyToID("_Color");
        discOccludedColorPropertyID = Shader.PropertyToID("_OccludedColor");
    }
}
