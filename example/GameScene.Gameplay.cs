/*
 * Builds the play side of the scene in code rather than from saved assets: it fills the
 * GameManager object's manager scripts, makes every gameplay prefab under the Prefabs holder,
 * builds the gameplay HUD, and separately gives LevelManager three levels. BuildGameplayPrefabs
 * and BuildLevels are the two entry points, and each calls builders that share a small set of
 * shape helpers (Prefab, Part, Circle, Box, Visual, Particles, Anim). Some steps depend on order:
 * a value must be assigned before a later builder reads it, and the disc and actor parts must
 * exist before the objects that point at them. EmptyArrays always runs last over what was built,
 * so that serialized array and list fields still null become empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

/// <summary>
/// The play part of the scene: what the GameManager object's scripts hold (characters, the player,
/// discs, decoys, explosions, powerups, pooled effects, hats, the gameplay HUD) and the
/// LevelManager with its levels. Prefabs live under the inactive Prefabs holder.
/// </summary>
public static partial class GameScene
{
    /// <summary>
    /// Fills the GameManager object's scripts and makes every gameplay prefab. Root must already
    /// hold a child named GameManager that carries GameManager, ColorManager, ParticleManager,
    /// CellManager and DecalManager. Each builder below reads only those components and the Prefabs
    /// holder.
    /// </summary>
    static void BuildGameplayPrefabs()
    {
        // Transform.Find searches only direct children and returns null when none matches, so this
        // line throws unless a child of exactly this name exists.
        GameObject managers = Root.transform.Find("GameManager").gameObject;
        GameManager gm = managers.GetComponent<GameManager>();

        // Layer collision settings are global to the physics world rather than to any object, so
        // they hold for every disc and debris piece made later.
        SetLayerCollisions();

        // The camera rig's focus is an object of its own: as the camera's child it would move with
        // the camera it places.
        Root.GetComponentInChildren<Camera3D>(true).focusPoint = Obj("Camera Focus", Root.transform).transform;

        // Assigned before BuildColors runs, because BuildColors copies this value into
        // ColorManager and both managers must show the same golden color.
        gm.goldenDiscColor = new Color(1f, 0.8f, 0.2f);
        gm.hazardColor = new Color(0.35f, 0.65f, 0.85f);
        // Spawning close to something keeps off obstacles, players, plants, teleportals and fire
        // cells. Spawning far checks only against players.
        gm.layersToAvoidWhenSpawningClose = Mask("Obstacle", "Player", "Plant", "Teleportal", "Fire");
        gm.layersToAvoidWhenSpawningFar = Mask("Player");

        BuildColors(managers.GetComponent<ColorManager>(), gm);
        BuildParticleEffects(managers.GetComponent<ParticleManager>());
        BuildCellSystems(managers.GetComponent<CellManager>());
        BuildDecals(managers.GetComponent<DecalManager>());

        // One ricochet prefab serves both fields, so newVFXRico and VFXRico point at the same
        // object.
        gm.VFXRico = BuildVFXRico();
        gm.newVFXRico = gm.VFXRico;
        gm.impactLine = BuildImpactLine("ImpactLine");
        gm.impactLineMini = BuildImpactLine("ImpactLineMini");
        gm.discTrailPrefab = Prefab("DiscTrail");
        // The trail prefab is just a holder for one looping particle system that lasts one second
        // per cycle.
        Particles("Trail", gm.discTrailPrefab.transform, true, 1f);

        // For each explosion the tag is the same string as the name. The fire flag is set only on
        // ExplosionFire.
        gm.explosionPrefab = BuildExplosion("Explosion", "Explosion", false);
        gm.explosionFirePrefab = BuildExplosion("ExplosionFire", "ExplosionFire", true);
        gm.explosionFreezePrefab = BuildExplosion("ExplosionFreeze", "ExplosionFreeze", false);

        // hatLibrary is written through Set by its field name, not by direct assignment. Renaming
        // that field silently breaks this line.
        Set(gm, "hatLibrary", BuildHats());
        gm.characters = BuildCharacters();
        // These three lists only group character types. Every character still gets a prefab in
        // BuildCharacters, whether or not it appears in a list.
        gm.demoCharacters = new List<CharacterType> { CharacterType.Eggplant, CharacterType.Avocado, CharacterType.Banana, CharacterType.Milk };
        gm.dlcOneCharacters = new List<CharacterType> { CharacterType.Burger, CharacterType.Pineapple, CharacterType.Chips, CharacterType.SaltAndPepper, CharacterType.Grapes };
        gm.dlcTwoCharacters = new List<CharacterType> { CharacterType.BubbleTea, CharacterType.Jelly, CharacterType.Chocolate };

        // The disc is built first because the player keeps the disc's GameObject as its
        // discPrefab.
        gm.discPrefab = BuildDisc();
        gm.playerPrefab = BuildPlayer(gm.discPrefab.gameObject);
        gm.decoyPrefab = BuildDecoy();
        gm.powerupPrefab = BuildPowerup();

        // Runs after the characters and prefabs are made. It may add canvases under Root when the
        // UI part did not make them.
        BuildGameplayUI(gm);

        // Runs last so every assignment above has already happened. It touches only fields that
        // are still null, and it covers both trees because the prefabs sit under Prefabs, not
        // under the managers' object.
        EmptyArrays(Prefabs);
        EmptyArrays(managers);
    }

    /// <summary>
    /// Makes the LevelManager object and its level prefabs. Each level is built as an inactive
    /// child of a Levels holder.
    /// </summary>
    static void BuildLevels()
    {
        var holder = Obj("LevelManager", Root.transform);
        var levelManager = Add<LevelManager>(holder);
        // Floor, MovingFloor and WetFloor count as ground. The level builders put their floors on
        // Floor, and the workshop ferry on MovingFloor.
        levelManager.floorLayers = Mask("Floor", "MovingFloor", "WetFloor");

        // Level prefabs stay inactive until LevelManager makes one.
        var levels = Obj("Levels", holder.transform);
        // The order of these Add calls is the order of the levels list: Tutorial is index 0, Arena
        // 1, Workshop 2. levels must already be a list at this point, because EmptyArrays runs
        // only afterwards.
        levelManager.levels.Add(new LevelAsset { levelName = "Tutorial", levelPrefab = BuildTutorialLevel(levels.transform) });
        levelManager.levels.Add(new LevelAsset { levelName = "Arena", levelPrefab = BuildArenaLevel(levels.transform) });
        levelManager.levels.Add(new LevelAsset { levelName = "Workshop", levelPrefab = BuildWorkshopLevel(levels.transform) });
        // Fills any unset arrays on LevelManager and on every script in the level prefabs below
        // it, including inactive ones.
        EmptyArrays(holder);
    }

    // ---- Physics settings ----

    /// <summary>
    /// Discs do not touch discs, nor debris debris: no script reacts to those contacts.
    /// </summary>
    static void SetLayerCollisions()
    {
        // The last argument true turns contacts off between two objects on the same layer.
        // Contacts with other layers are unchanged.
        Physics2D.IgnoreLayerCollision(Layer("Projectile"), Layer("Projectile"), true);
        Physics2D.IgnoreLayerCollision(Layer("Debris"), Layer("Debris"), true);
    }

    // ---- Small shapes ----

    /// <summary>An object under the inactive Prefabs holder; the prefab itself stays active.</summary>
    static GameObject Prefab(string name, params Type[] components)
    {
        // Forwards the component types to Obj unchanged, so Prefab("X", typeof(A)) and Obj("X",
        // Prefabs.transform, typeof(A)) give the same object.
        return Obj(name, Prefabs.transform, components);
    }

    /// <summary>A child object on a layer (and tag) of its own.</summary>
    static GameObject Part(string name, Transform parent, string layer = null, string tag = null)
    {
        // A null layer or tag leaves the object as Obj made it. Passing null for the layer while
        // giving a tag is how the switches keep their layer but get the Switch tag.
        var go = Obj(name, parent);
        if (layer != null)
        {
            go.layer = Layer(layer);
        }
        if (tag != null)
        {
            go.tag = tag;
        }
        return go;
    }

    /// <summary>
    /// Adds the collider and returns it so callers can keep it in a field. The radius is in the
    /// object's local units.
    /// </summary>
    static CircleCollider2D Circle(GameObject go, float radius, bool trigger)
    {
        var circle = Add<CircleCollider2D>(go);
        circle.radius = radius;
        circle.isTrigger = trigger;
        return circle;
    }

    /// <summary>
    /// The box is centred on the object, so with size (4, 2) it reaches 2 units to each side and 1
    /// unit up and down.
    /// </summary>
    static BoxCollider2D Box(GameObject go, Vector2 size, bool trigger)
    {
        var box = Add<BoxCollider2D>(go);
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>A renderer whose materials carry the given names (scripts tint them by name).</summary>
    static MeshRenderer Visual(string name, Transform parent, params string[] materials)
    {
        // Each call builds a new array of materials, one per name, in the given order. With no
        // names the renderer gets an empty material array.
        var renderer = Add<MeshRenderer>(Obj(name, parent));
        var list = new Material[materials.Length];
        for (int i = 0; i < materials.Length; i++)
        {
            // Every call gets a fresh material, so no two renderers share one and tinting one
            // renderer by name leaves the others unchanged.
            list[i] = NamedMaterial(materials[i]);
        }
        renderer.sharedMaterials = list;
        return renderer;
    }

    static Material NamedMaterial(string name)
    {
        // The material's name is the only thing that differs between these materials, and it is
        // the key that scripts match on.
        return new Material(Shader.Find("Blank")) { name = name };
    }

    /// <summary>A particle system; one-shot effects do not loop, so they stop after duration.</summary>
    static ParticleSystem Particles(string name, Transform parent, bool loop, float duration, bool playOnAwake = true)
    {
        // main is a struct, but its setters write through to the particle system, so the
        // assignments below change the system without copying main back.
        var system = Add<ParticleSystem>(Obj(name, parent));
        var main = system.main;
        main.loop = loop;
        main.duration = duration;
        main.playOnAwake = playOnAwake;
        // Particle lifetime equals the cycle length. A one-shot of 0.6 s emits particles that also
        // live 0.6 s, so the whole effect is gone about 1.2 s after it starts.
        main.startLifetime = duration;
        return system;
    }

    /// <summary>
    /// Each animator gets its own empty override controller with no base controller set. No clips
    /// play until one is supplied.
    /// </summary>
    static Animator Anim(GameObject go)
    {
        var animator = Add<Animator>(go);
        animator.runtimeAnimatorController = new AnimatorOverrideController();
        return animator;
    }

    static AnimationCurve Linear()
    {
        // Maps 0 to 0 and 1 to 1 in a straight line, so a value looked up on this curve comes back
        // unchanged over [0, 1].
        return AnimationCurve.Linear(0f, 0f, 1f, 1f);
    }

    /// <summary>
    /// As the editor serializes them, arrays and lists of the game's scripts are never null: the
    /// ones left unset become empty.
    /// </summary>
    static void EmptyArrays(GameObject root)
    {
        // DeclaredOnly means each pass sees only the fields a class declares itself. The loop
        // below climbs the base types so that inherited fields are reached once each.
        const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (MonoBehaviour mb in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            // Behaviours whose type comes from the assembly that defines Component are skipped.
            // Only the other scripts' fields get filled.
            if (mb.GetType().Assembly == typeof(Component).Assembly)
            {
                continue;
            }
            // Stops before MonoBehaviour. For a Player this still covers fields declared on its
            // game base classes, such as Actor's.
            for (Type t = mb.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(fields))
                {
                    // Mirrors the rule for a serialized field: it must be public or marked
                    // SerializeField, and it must not be readonly or marked NonSerialized. A
                    // private field without SerializeField is never touched.
                    bool serialized = !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
                    // Any value already set, including an empty or filled array, is kept, so this
                    // never overwrites what a builder assigned.
                    if (!serialized || f.GetValue(mb) != null)
                    {
                        continue;
                    }
                    if (f.FieldType.IsArray)
                    {
                        // The new array has length zero and the field's element type. For a
                        // Renderer[] field this gives new Renderer[0].
                        f.SetValue(mb, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    }
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        // Only List<T> is handled, through its parameterless constructor. Other
                        // collection types and plain reference fields stay null.
                        f.SetValue(mb, Activator.CreateInstance(f.FieldType));
                    }
                }
            }
        }
    }

    // ---- Managers' assets ----

    static void BuildColors(ColorManager colors, GameManager gm)
    {
        colors.goldenDiscColor = gm.goldenDiscColor;
        // The burnt disc, powerup and team background colors are fixed here. Only the golden color
        // comes from GameManager.
        colors.burntDiscColor = new Color(0.2f, 0.18f, 0.16f);
        colors.powerupColor = new Color(0.4f, 0.85f, 1f);
        colors.teamOneBackgroundColor = new Color(0.5f, 0.2f, 0.2f);
        colors.teamTwoBackgroundColor = new Color(0.35f, 0.2f, 0.5f);
        // Each disc material is a separate NamedMaterial, told apart by its name.
        colors.discMaterial = NamedMaterial("m_disc");
        colors.discMaterialMinidisc = NamedMaterial("m_disc_mini");
        colors.discMaterialGhost = NamedMaterial("m_disc_ghost");
        colors.discMaterialGolden = NamedMaterial("m_disc_golden");
    }

    /// <summary>One pooled one-shot effect for each PFXType.</summary>
    static void BuildParticleEffects(ParticleManager particles)
    {
        var effects = new List<ParticleManager.ParticleEffect>();
        // Enum.GetValues yields the declared values in ascending numeric order, so the effect list
        // follows that order with None left out.
        foreach (PFXType type in Enum.GetValues(typeof(PFXType)))
        {
            if (type == PFXType.None)
            {
                continue;
            }
            // Every effect is the same 0.6 s non-looping system with one child system. The types
            // differ only by name and by the color chosen below.
            var prefab = Particles("PFX" + type, Prefabs.transform, false, 0.6f);
            Particles("Sub", prefab.transform, false, 0.6f);
            PFXColor color = PFXColor.None;
            string name = type.ToString();
            // The color is chosen from the type's name and identity. Any type whose name contains
            // "Splash" gets Water, and so do Sink and WaterBubbles. GroundSlam and Debris get
            // Dust, and every other type stays None.
            if (name.Contains("Splash") || type == PFXType.Sink || type == PFXType.WaterBubbles)
            {
                color = PFXColor.Water;
            }
            else if (type == PFXType.GroundSlam || type == PFXType.Debris)
            {
                color = PFXColor.Dust;
            }
            // The quantity is 4 for every type.
            effects.Add(new ParticleManager.ParticleEffect { type = type, prefab = prefab, quantity = 4, pfxColor = color });
        }
        particles.particleEffectList = effects.ToArray();
    }

    static void BuildCellSystems(CellManager cells)
    {
        // The six looping systems go under one CellPFX holder that is a child of the CellManager's
        // object, not under Prefabs.
        var holder = Obj("CellPFX", cells.transform);
        cells.fireSystem = Particles("Fire", holder.transform, true, 1f);
        cells.steamSystem = Particles("Steam", holder.transform, true, 1f);
        cells.glowSystem = Particles("Glow", holder.transform, true, 1f);
        cells.iceSparkleSystem = Particles("IceSparkle", holder.transform, true, 1f);
        cells.leafBurstSystem = Particles("LeafBurst", holder.transform, true, 1f);
        cells.leafBurstAutumnSystem = Particles("LeafBurstAutumn", holder.transform, true, 1f);
    }

    static void BuildDecals(DecalManager decals)
    {
        // The splat's renderer sits on a child Decal transform rather than on the root, so the
        // decal can be sized on its own. Its size runs from 0.8 to 1.4.
        var splat = Prefab("SplatDecal").AddComponent<SplatDecal>();
        splat.decal = Obj("Decal", splat.transform).transform;
        splat.rend = Visual("Quad", splat.decal, "m_splat");
        splat.minSize = 0.8f;
        splat.maxSize = 1.4f;
        // Only MovingFloor is listed, which is the layer the workshop ferry uses.
        splat.reparentLayers = Mask("MovingFloor");
        decals.splatDecal = splat;

        var ice = Prefab("IceDecal").AddComponent<IceDecal>();
        ice.decal = Obj("Decal", ice.transform).transform;
        ice.rend = Visual("Quad", ice.decal, "m_ice");
        ice.minSize = 0.9f;
        ice.maxSize = 1.2f;
        // Unlike the splat, the ice decal has a lifetime of 3 and a narrower size range of 0.9 to
        // 1.2.
        ice.lifetime = 3f;
        decals.iceDecal = ice;
    }

    static VFXRico BuildVFXRico()
    {
        var rico = Prefab("VFXRico").AddComponent<VFXRico>();
        rico.lifetime = 0.5f;
        // All three systems are one-shots of 0.3 s that do not play on awake, so they stay idle
        // until VFXRico plays them. The script's lifetime of 0.5 outlasts that 0.3 s.
        rico.particles = new[]
        {
            Particles("Flash", rico.transform, false, 0.3f, false),
            Particles("Sparks", rico.transform, false, 0.3f, false),
            Particles("Ring", rico.transform, false, 0.3f, false),
        };
        return rico;
    }

    static GameObject BuildImpactLine(string name)
    {
        var line = Prefab(name).AddComponent<ImpactLine>();
        // The line's width goes from 1 down to 0 over 0.4 s, the same length as its single
        // particle system.
        line.particles = new[] { Particles("Line", line.transform, false, 0.4f) };
        line.startWidth = 1f;
        line.finishWidth = 0f;
        line.duration = 0.4f;
        return line.gameObject;
    }

    static Explosion BuildExplosion(string name, string tag, bool fire)
    {
        var go = Prefab(name);
        // This tag is the string passed in, which here always equals the prefab's name.
        go.tag = tag;
        var explosion = go.AddComponent<Explosion>();
        // The blast hits what its rays reach (KillPlayersInRange), not through the collider's own
        // trigger contacts: the collider only names the blast to the damage handlers.
        explosion.explosionCollider = Circle(go, 0.5f, true);
        // The collider starts disabled.
        explosion.explosionCollider.enabled = false;
        explosion.meshFilter = Add<MeshFilter>(go);
        explosion.explosionRenderer = Add<MeshRenderer>(go);
        explosion.explosionRenderer.sharedMaterial = NamedMaterial("m_explosion");
        explosion.killLayers = Mask("Default", "Plant", "Powerup");
        explosion.obstacleLayer = Mask("Obstacle");
        // The final radius is 5.5.
        explosion.radiusFinal = 5.5f;
        // Damage lasts while the blast is younger than explosionDuration - fadeDuration.
        explosion.explosionDuration = 1f;
        // With these values the damage window is 1 - 0.5 = 0.5 s, after which the blast only
        // fades.
        explosion.fadeDuration = 0.5f;
        // The radius curve rises from 0 to full size at 0.4 of its time and then holds at full
        // size.
        explosion.radiusCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.4f, 1f), new Keyframe(1f, 1f));
        // A new Gradient with no keys is assigned, so the field is never null.
        explosion.gradient = new Gradient();
        explosion.isFireExplosion = fire;
        explosion.explosionSoundBig = "event:/combat/explosion";
        explosion.explosionSoundMini = "event:/combat/explosion_mini";
        return explosion;
    }

    // ---- Hats ----

    static Hat[] BuildHats()
    {
        var hats = new List<Hat>();
        // One Hat entry and prefab per HatType except None, in enum order. Every hat model shares
        // the m_hat material name.
        foreach (HatType type in Enum.GetValues(typeof(HatType)))
        {
            if (type == HatType.None)
            {
                continue;
            }
            var hatPrefab = Prefab("Hat" + type);
            Visual("Model", hatPrefab.transform, "m_hat");
            // The flags depend on type alone. TopHat, Wizard, Witch and Party are tall. Glasses,
            // Aviators and Snorkel sit on the Faceplate and keep the hair. Halo goes on the
            // HatJoint but also keeps the hair.
            hats.Add(new Hat
            {
                hatType = type,
                hatPrefab = hatPrefab,
                hatDebrisPrefab = BuildHatDebris("HatDebris" + type),
                isTall = type == HatType.TopHat || type == HatType.Wizard || type == HatType.Witch || type == HatType.Party,
                hideHair = type != HatType.Glasses && type != HatType.Aviators && type != HatType.Snorkel && type != HatType.Halo,
                hatAttachment = type == HatType.Glasses || type == HatType.Aviators || type == HatType.Snorkel ? Hat.HatAttachment.Faceplate : Hat.HatAttachment.HatJoint,
                bannedCharacters = new List<CharacterType>(),
                // The fruit hats come with the first DLC pack.
                dlcID = type == HatType.Lemon || type == HatType.Cherry ? DownloadableContentID.FreshFlavorsPack : DownloadableContentID.None,
            });
        }
        return hats.ToArray();
    }

    /// <summary>A hat knocked off: a dynamic body that slides, bounces on its height and lands.</summary>
    static HatDebris BuildHatDebris(string name)
    {
        // Each hat type gets its own debris prefab, named HatDebris plus the type.
        var go = Prefab(name);
        // On the Debris layer, which SetLayerCollisions keeps from colliding with itself, so two
        // knocked-off hats pass through each other.
        go.layer = Layer("Debris");
        // Unlike most colliders here, this one is solid, so the piece can collide with non-debris
        // colliders when its body is simulated.
        Circle(go, 0.3f, false);
        var debris = go.AddComponent<HatDebris>();
        debris.rb = Add<Rigidbody2D>(go);
        // The body starts with simulation off, so it takes no part in physics until the script
        // turns it on. A drag of 2 makes it slow down as it slides.
        debris.rb.simulated = false;
        debris.rb.drag = 2f;
        debris.debris = Obj("Debris", go.transform).transform;
        // A negative z here is height, as with the character's neck joint at z -1. The model is
        // lifted off the ground while the collider stays at z 0.
        debris.debris.localPosition = new Vector3(0f, 0f, -1f);
        Visual("Model", debris.debris, "m_hat");
        // The lifetime is 4.
        debris.lifetimeDuration = 4f;
        return debris;
    }

    // ---- Characters ----

    /// <summary>
    /// One prefab per character type. Players and decoys need a CharacterPlayer (Player casts to
    /// it), so types without a class of their own use CharacterPlayer itself.
    /// </summary>
    static Character[] BuildCharacters()
    {
        var list = new List<Character>();
        int index = 0;
        foreach (CharacterType type in Enum.GetValues(typeof(CharacterType)))
        {
            if (type == CharacterType.None)
            {
                continue;
            }
            // The class is looked up by name in GameManager's assembly. For example, Milk looks
            // for CharacterMilk, and a missing class or one not derived from CharacterPlayer falls
            // back to CharacterPlayer.
            Type script = typeof(GameManager).Assembly.GetType("Character" + type);
            if (script == null || !typeof(CharacterPlayer).IsAssignableFrom(script))
            {
                script = typeof(CharacterPlayer);
            }
            // index counts only the types actually built, since None is skipped before it, so the
            // first real type gets 0. It drives the hue in BuildCharacter.
            list.Add(BuildCharacter(type, script, index++));
        }
        return list.ToArray();
    }

    static Character BuildCharacter(CharacterType type, Type script, int index)
    {
        var go = Prefab("Character" + type);
        // The cast cannot fail, because BuildCharacters only ever passes CharacterPlayer or a
        // class assignable to it.
        var character = (CharacterPlayer)go.AddComponent(script);
        character.characterType = type;
        character.idleFace = FacialExpression.idle;
        // The hue steps by 0.13 and wraps at 1. Index 3 gives 0.39, while index 8 gives 1.04,
        // which wraps to about 0.04, a hue close to index 0's.
        float hue = (index * 0.13f) % 1f;
        character.colorDefault = new HSBColor(hue, 0.55f, 0.95f, 1f).ToColor();
        character.colorTeamOne = new Color(1f, 0.42f, 0.42f);
        character.colorTeamTwo = new Color(0.7f, 0.42f, 1f);
        // _discColor is written through Set by its field name and starts equal to the default
        // color just computed.
        Set(character, "_discColor", character.colorDefault);

        var model = Obj("Model", go.transform);
        Anim(model);
        var body = Visual("Body", model.transform, "m_char");
        var sliced = Visual("BodySliced", model.transform, "m_char");
        // The sliced body starts hidden. Only the normal body is active on a new character.
        sliced.gameObject.SetActive(false);
        character.faceplate = Visual("Faceplate", model.transform, "m_face");
        // Only the normal body is colorable. The sliced body, faceplate, hair and squished body
        // are not listed here.
        character.colorableBits = new Renderer[] { body };
        character.squishableBits = new[] { model };
        character.bodyNormal = new[] { body.gameObject };
        character.bodySliced = new[] { sliced.gameObject };

        character.hipJoint = Obj("Hip", model.transform).transform;
        character.neckJoint = Obj("Neck", character.hipJoint).transform;
        // The neck is lifted to z -1 under the hip. The hat and face joints are its children, so
        // hats and faces ride at that height.
        character.neckJoint.localPosition = new Vector3(0f, 0f, -1f);
        character.hatJoint = Obj("HatJoint", character.neckJoint).transform;
        character.faceJoint = Obj("FaceJoint", character.neckJoint).transform;
        character.leftHandJoint = Obj("LeftHand", character.hipJoint).transform;
        // The hands are mirrored on x at ±0.5, 0.3 forward and 0.6 up.
        character.leftHandJoint.localPosition = new Vector3(-0.5f, 0.3f, -0.6f);
        character.rightHandJoint = Obj("RightHand", character.hipJoint).transform;
        character.rightHandJoint.localPosition = new Vector3(0.5f, 0.3f, -0.6f);
        character.leftDisc = Visual("LeftDisc", character.leftHandJoint, "m_disc").gameObject;
        character.rightDisc = Visual("RightDisc", character.rightHandJoint, "m_disc").gameObject;
        // The held discs start hidden.
        character.leftDisc.SetActive(false);
        character.rightDisc.SetActive(false);

        // The squished body hangs from the root, not from Model, so it is outside the squishable
        // and animated parts. It starts hidden.
        character.bodySquished = Obj("BodySquished", go.transform);
        Visual("Squished", character.bodySquished.transform, "m_char");
        character.bodySquished.SetActive(false);

        // Liquid characters spill into decals at these points; the hairy ones hide hair under hats.
        var coffee = character as CharacterCoffee;
        // Each `as` cast is null unless the chosen class is that type, so at most one of these
        // blocks runs for any character.
        if (coffee != null)
        {
            coffee.sliceVectors = new[] { Vector2.down };
            // Coffee and milk both spill at SpillPoint0 and SpillPoint1. Coffee also slices
            // straight down and has its own liquid color.
            coffee.milkDecalPositions = DecalPoints(go.transform, "SpillPoint");
            coffee.coffeeLiquidColor = new Color(0.45f, 0.3f, 0.2f);
        }
        var milk = character as CharacterMilk;
        if (milk != null)
        {
            milk.milkDecalPositions = DecalPoints(go.transform, "SpillPoint");
        }
        var saltAndPepper = character as CharacterSaltAndPepper;
        if (saltAndPepper != null)
        {
            saltAndPepper.pepperDecalPositions = DecalPoints(go.transform, "PepperPoint");
            saltAndPepper.pepperLiquidColor = new Color(0.3f, 0.3f, 0.3f);
        }
        var bubbleTea = character as CharacterBubbleTea;
        if (bubbleTea != null)
        {
            bubbleTea.teaLiquidColor = new Color(0.8f, 0.65f, 0.5f);
        }
        // GetField with no flags finds only a public field named exactly "hair". A class without
        // one gets no hair object.
        FieldInfo hair = script.GetField("hair");
        if (hair != null)
        {
            // The hair goes under the hat joint, so it moves with the hats that hide it.
            hair.SetValue(character, new[] { Visual("Hair", character.hatJoint, "m_hair").gameObject });
        }
        return character;
    }

    static Transform[] DecalPoints(Transform parent, string name)
    {
        // Always two points, placed at x -0.4 and +0.4 and at y -0.3, in the character's local
        // space.
        var points = new Transform[2];
        for (int i = 0; i < points.Length; i++)
        {
            points[i] = Obj(name + i, parent).transform;
            points[i].localPosition = new Vector3(i == 0 ? -0.4f : 0.4f, -0.3f, 0f);
        }
        return points;
    }

    // ---- Discs and cells ----

    static Disc BuildDisc()
    {
        var go = Prefab("Disc");
        // The Disc tag is set together with the Projectile layer, whose objects never collide with
        // each other.
        go.tag = "Disc";
        go.layer = Layer("Projectile");
        // The disc's own collider is a trigger, and its Rigidbody2D is left at the defaults of
        // Add.
        Circle(go, 0.45f, true);
        Add<Rigidbody2D>(go);
        var disc = go.AddComponent<Disc>();
        disc.obstacleLayer = Mask("Obstacle");
        disc.discRenderer = Visual("Model", go.transform, "m_disc");

        // The grenade is a child of the disc that starts inactive. Its blink is a 0.2 s one-shot
        // that waits to be played and has separate fire and slime colors.
        var grenadeObject = Obj("Grenade", go.transform);
        var grenade = grenadeObject.AddComponent<Grenade>();
        grenade.blinkPFX = Particles("Blink", grenadeObject.transform, false, 0.2f, false);
        grenade.blinkColorFire = new Color(1f, 0.4f, 0.1f);
        grenade.blinkColorSlime = new Color(0.5f, 1f, 0.4f);
        grenadeObject.SetActive(false);
        disc.grenadeInstance = grenade;

        // Both cell prefabs are made here and live on as fields of the disc prefab, not of
        // GameManager.
        disc.fireCellPrefab = BuildFireCell();
        disc.slimeCellPrefab = BuildSlimeCell();
        return disc;
    }

    static FireCell BuildFireCell()
    {
        var go = Prefab("FireCell");
        // On the Fire layer, which layersToAvoidWhenSpawningClose lists, so items do not spawn
        // next to a burning cell.
        go.layer = Layer("Fire");
        var fire = go.AddComponent<FireCell>();
        // The fire collider is a trigger of radius 0.75. Obstacles are its collision layer and
        // WetFloor its extinguishing layer.
        fire.fireCollider = Circle(go, 0.75f, true);
        fire.collisionLayer = Mask("Obstacle");
        fire.extinguishLayers = Mask("WetFloor");
        fire.particles = Particles("Flames", go.transform, true, 1f);
        return fire;
    }

    static SlimeCell BuildSlimeCell()
    {
        var go = Prefab("SlimeCell");
        var slime = go.AddComponent<SlimeCell>();
        // The slime collider is a trigger of radius 0.6.
        slime.collider = Circle(go, 0.6f, true);
        slime.collisionLayer = Mask("Obstacle");
        slime.hazardLayers = Mask("Hazard");
        slime.bigSlime = Obj("BigSlime", go.transform).transform;
        // renderers[0] is always the big slime, and entries 1 to 3 are the three mini slimes in
        // order.
        var renderers = new List<SpriteRenderer> { Add<SpriteRenderer>(slime.bigSlime.gameObject) };
        slime.miniSlimes = new Transform[3];
        for (int i = 0; i < slime.miniSlimes.Length; i++)
        {
            slime.miniSlimes[i] = Obj("MiniSlime" + i, go.transform).transform;
            renderers.Add(Add<SpriteRenderer>(slime.miniSlimes[i].gameObject));
        }
        slime.renderers = renderers.ToArray();
        slime.colorDefault = new Color(0.5f, 1f, 0.4f);
        slime.colorFloor = new Color(0.4f, 0.8f, 0.3f);
        // The initial scale is one, and the growth curve is linear.
        slime.initScale = Vector3.one;
        slime.growthCurve = Linear();
        return slime;
    }

    // ---- Player and decoy ----

    static Player BuildPlayer(GameObject discPrefab)
    {
        // The Player tag is set together with the Player layer, which layersToAvoidWhenSpawningFar
        // uses to keep spawns away from players.
        var go = Prefab("Player");
        go.tag = "Player";
        go.layer = Layer("Player");
        // Humans get a RewiredController and bots a PlayerAI when GameManager makes them.
        var player = go.AddComponent<Player>();
        player.playerInput = go.AddComponent<PlayerInput>();
        Add<InterpolatedTransform>(go);
        // The body is kinematic, so movement comes from scripts and not from forces.
        Add<Rigidbody2D>(go).isKinematic = true;
        // This solid root collider is the one collider on the Player layer.
        player.physicsCollider = Circle(go, 0.5f, false);
        player.discPrefab = discPrefab;
        // This must run before the reads of player.appearance below, because BuildActorParts is
        // what creates Appearance.
        BuildActorParts(player);

        // The shield trigger has radius 1, the Default layer and the ShieldCollider tag, and
        // starts disabled.
        player.shieldCollider = Collider<ShieldCollider>(go, "ShieldCollider", "Default", "ShieldCollider", 1f);
        player.shieldCollider.enabled = false;
        // The disarm trigger sits 0.6 ahead of the player on its own DisarmCollider layer and
        // starts disabled.
        player.disarmCollider = Collider<DisarmCollider>(go, "DisarmCollider", "DisarmCollider", "DisarmCollider", 0.9f);
        player.disarmCollider.offset = new Vector2(0f, 0.6f);
        player.disarmCollider.enabled = false;
        player.pickupCollider = Collider<PickupCollider>(go, "PickupCollider", "Default", "PickupCollider", 1f);
        var insides = Part("InsidesCollider", go.transform, "PlayerInsides");
        player.insidesCollider = Circle(insides, 0.4f, true);
        // The death trigger has radius 1.2, is larger than the body and starts disabled. Its
        // revive timer canvas hangs from it.
        var death = Part("DeathCollider", go.transform, "PlayerDeath");
        player.deathCollider = Circle(death, 1.2f, true);
        player.deathCollider.enabled = false;
        TimerCanvas("UIRevive", death.transform);

        // Appearance was created by BuildActorParts above. Shield, retrieve effect, disguise and
        // melee trails all go under it.
        Transform appearance = player.appearance;
        var shield = Visual("Shield", appearance, "Shield");
        Anim(shield.gameObject);
        player.shield = shield.gameObject;
        shield.gameObject.SetActive(false);
        var retrieve = Particles("RetrievePFX", appearance, true, 1f);
        Particles("Glow", retrieve.transform, true, 1f);
        TimerCanvas("UITimer", go.transform);
        TimerCanvas("UISlimed", go.transform);
        TimerCanvas("UIGoldenTimer", go.transform);

        var disguise = Obj("Disguise", appearance);
        player.disguiseAnimator = Anim(disguise);
        player.disguiseObstacle = Obj("DisguiseObstacle", disguise.transform).transform;
        var disguises = new List<Player.Disguise>();
        // One hidden prop per DisguiseType except None, each paired with its type in the disguises
        // array, in enum order.
        foreach (Player.DisguiseType type in Enum.GetValues(typeof(Player.DisguiseType)))
        {
            if (type != Player.DisguiseType.None)
            {
                var prop = Visual("Disguise" + type, player.disguiseObstacle, "m_prop").gameObject;
                prop.SetActive(false);
                disguises.Add(new Player.Disguise { type = type, gameObject = prop });
            }
        }
        player.disguises = disguises.ToArray();

        // Both melee trails are 0.2 s one-shots that stay idle until played.
        player.meleeTrailRight = Particles("MeleeTrailRight", appearance, false, 0.2f, false);
        player.meleeTrailLeft = Particles("MeleeTrailLeft", appearance, false, 0.2f, false);
        player.outOfBoundsArrow = BuildOutOfBoundsArrow(go.transform);
        return player;
    }

    static Decoy BuildDecoy()
    {
        var go = Prefab("Decoy");
        go.tag = "Player";
        go.layer = Layer("Player");
        var decoy = go.AddComponent<Decoy>();
        // The decoy's DecoyInput is also handed to its DecoyAI by field name, so both scripts hold
        // the same component.
        decoy.decoyInput = go.AddComponent<DecoyInput>();
        var ai = go.AddComponent<DecoyAI>();
        Set(ai, "decoyInput", decoy.decoyInput);
        Add<InterpolatedTransform>(go);
        Add<Rigidbody2D>(go).isKinematic = true;
        decoy.physicsCollider = Circle(go, 0.5f, false);
        // The decoy is always marked as a bot, and it has no disc, pickup or death colliders of
        // its own.
        decoy.playerType = PlayerType.Bot;
        BuildActorParts(decoy);

        var shield = Visual("Shield", decoy.appearance, "Shield");
        // Unlike the player, the decoy keeps its shield's animator in a field.
        decoy.shieldAnimator = Anim(shield.gameObject);
        decoy.shield = shield.gameObject;
        shield.gameObject.SetActive(false);
        decoy.outOfBoundsArrow = BuildOutOfBoundsArrow(go.transform);
        return decoy;
    }

    /// <summary>What Actor reads on both players and decoys: appearance, shadow, trails, the damage and melee colliders.</summary>
    static void BuildActorParts(Actor actor)
    {
        Transform root = actor.transform;
        // Appearance is an empty transform. The shadow, dash trail and dust trail hang from the
        // root, while the frozen block and aim assistant go under Appearance.
        actor.appearance = Obj("Appearance", root).transform;
        actor.shadow = Visual("Shadow", root, "m_shadow").gameObject;
        actor.dashTrail = Particles("DashTrail", root, true, 1f);
        actor.dustTrail = Particles("DustTrail", root, true, 1f);
        actor.frozenBlockAnimator = Anim(Visual("FrozenBlock", actor.appearance, "m_ice").gameObject);
        actor.aimAssistantRenderer = Visual("AimAssistant", actor.appearance, "m_aim");
        // The damage trigger has radius 0.55 on the Default layer. The melee trigger has radius
        // 1.1, sits 0.8 ahead on its own layer and starts disabled.
        actor.damageCollider = Collider<DamageCollider>(root.gameObject, "DamageCollider", "Default", "DamageCollider", 0.55f);
        actor.meleeCollider = Collider<MeleeCollider>(root.gameObject, "MeleeCollider", "MeleeCollider", "MeleeCollider", 1.1f);
        actor.meleeCollider.offset = new Vector2(0f, 0.8f);
        actor.meleeCollider.enabled = false;
    }

    /// <summary>
    /// A trigger child with the script that forwards its contacts to the parent actor. Only the
    /// root's solid collider is on the Player layer: what finds a Player-layer collider reads the
    /// Actor from it (Actor.PenetrateActors, Debris3D).
    /// </summary>
    static Collider2D Collider<T>(GameObject parent, string name, string layer, string tag, float radius) where T : Component
    {
        // Layer and tag both come from the caller. For example, the damage collider ends up on
        // Default with the DamageCollider tag.
        var go = Part(name, parent.transform, layer, tag);
        go.AddComponent<T>();
        // Returns the circle and not the T script, so callers can enable, disable or offset the
        // trigger.
        return Circle(go, radius, true);
    }

    /// <summary>A world-space timer over the player: a canvas with an animator and a "Time" clock image.</summary>
    static void TimerCanvas(string name, Transform parent)
    {
        // The canvas and its child "Time" image are made but kept in no field, so scripts must
        // find them by name under the parent.
        var canvas = UIObj(name, parent, typeof(Canvas), typeof(Animator));
        UIObj("Time", canvas.transform, typeof(Image));
    }

    static OutOfBoundsArrow BuildOutOfBoundsArrow(Transform parent)
    {
        // The arrow is a child of the actor and its sprite renderer sits on the arrow object
        // itself.
        var arrow = Obj("OutOfBoundsArrow", parent).AddComponent<OutOfBoundsArrow>();
        arrow.sprite = Add<SpriteRenderer>(arrow.gameObject);
        return arrow;
    }

    // ---- Powerup ----

    static GameObject BuildPowerup()
    {
        var go = Prefab("Powerup");
        go.tag = "Powerup";
        go.layer = Layer("Powerup");
        // The pickup trigger has radius 0.6 on the Powerup layer, which explosions' killLayers
        // include.
        Circle(go, 0.6f, true);
        Anim(go);
        var powerup = go.AddComponent<Powerup>();
        powerup.obstaclesLayer = Mask("Obstacle");
        // The same InterpolatedTransform component is added to the object and kept on the powerup.
        powerup.interpolatedTransform = Add<InterpolatedTransform>(go);
        powerup.book = Visual("Book", go.transform, "m_book").transform;
        powerup.sparkles = Particles("Sparkles", go.transform, true, 1f).gameObject;
        powerup.glow = Visual("Glow", go.transform, "m_glow").gameObject;
        return go;
    }

    // ---- Gameplay HUD ----

    /// <summary>
    /// The HUD that follows the players (a bar of each kind per player, the seek attempts), the
    /// off-screen pointer, the powerup canvas and the two circle wipes. They go on the UI
    /// manager's canvases when the UI part made them, else on canvases of their own.
    /// </summary>
    static void BuildGameplayUI(GameManager gm)
    {
        // Passing true also finds an inactive UIManager. When none exists, ui stays null and the
        // canvases below are made but not recorded anywhere but here.
        UIManager ui = Root.GetComponentInChildren<UIManager>(true);
        Canvas gameplayCanvas = ui != null ? ui.gameplayCanvas : null;
        // An existing gameplay canvas is reused. Otherwise a new one is made and, when a UIManager
        // exists, given to it so both sides use the same canvas.
        if (gameplayCanvas == null)
        {
            gameplayCanvas = ScreenCanvas("Gameplay Canvas");
            if (ui != null)
            {
                ui.gameplayCanvas = gameplayCanvas;
            }
        }
        Canvas transitionCanvas = ui != null ? ui.screenTransitionCanvas : null;
        if (transitionCanvas == null)
        {
            transitionCanvas = ScreenCanvas("Screen Transition Canvas");
            if (ui != null)
            {
                ui.screenTransitionCanvas = transitionCanvas;
            }
        }

        var hud = UIObj("UIGameplay", gameplayCanvas.transform);
        ((RectTransform)hud.transform).sizeDelta = new Vector2(1920f, 1080f);
        gm.UIGameplay = hud;
        // Six of each bar, indexed 0 to 5, the same count as the spawn points each level gets.
        for (int i = 0; i < 6; i++)
        {
            BuildPowerupBar(hud.transform, i);
            BuildHintBar(hud.transform, i);
            BuildAlertBar(hud.transform, i);
        }
        gm.seekAttemptBar = BuildSeekAttemptBar(hud.transform);

        // The pointer and powerup canvas go under Prefabs, not the gameplay canvas, and are stored
        // as prefabs on GameManager.
        var pointer = UIObj("UIOffscreenPointer", Prefabs.transform, typeof(Image), typeof(OffscreenPointer));
        gm.UIOffscreenPointer = pointer;
        gm.UIPowerupCanvasPrefab = UIObj("UIPowerupCanvas", Prefabs.transform, typeof(Canvas));

        // The transition wipe is not inverse and the victory wipe is. Both go on the transition
        // canvas.
        gm.transitionCircleWipe = BuildCircleWipe("TransitionCircleWipe", transitionCanvas.transform, false);
        gm.victoryCircleWipe = BuildCircleWipe("VictoryCircleWipe", transitionCanvas.transform, true);

        // The level number canvas is nested inside the gameplay canvas, and its Text is a legacy
        // UI Text, not TextMeshPro.
        gm.levelNumberCanvas = UIObj("LevelNumberCanvas", gameplayCanvas.transform, typeof(Canvas)).GetComponent<Canvas>();
        gm.levelNumberText = UIObj("LevelNumberText", gm.levelNumberCanvas.transform, typeof(Text)).GetComponent<Text>();
    }

    static Canvas ScreenCanvas(string name)
    {
        // The fallback canvas goes under Root on the UI layer with a 1920 by 1080 size.
        var canvas = UIObj(name, Root.transform, typeof(Canvas));
        canvas.layer = Layer("UI");
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);
        return canvas.GetComponent<Canvas>();
    }

    static void BuildPowerupBar(Transform parent, int index)
    {
        var bar = UIObj("PowerupBar" + index, parent, typeof(Canvas), typeof(PowerupBar)).GetComponent<PowerupBar>();
        var icons = new List<PowerupIcon>();
        foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
        {
            if (type == PowerupType.None)
            {
                continue;
            }
            // One hidden icon per PowerupType except None, each with its own animator.
            var icon = UIObj("Icon" + type, bar.transform, typeof(Image), typeof(PowerupIcon)).GetComponent<PowerupIcon>();
            icon.powerupType = type;
            icon.anim = Anim(icon.gameObject);
            icon.gameObject.SetActive(false);
            icons.Add(icon);
        }
        bar.powerupIcons = icons.ToArray();
    }

    static void BuildHintBar(Transform parent, int index)
    {
        var bar = UIObj("HintBar" + index, parent, typeof(HintBar)).GetComponent<HintBar>();
        // Content starts hidden. The glyph image and the key with its text are both made, so the
        // prompt can show either one.
        bar.content = UIObj("Content", bar.transform, typeof(Image));
        var prompt = UIObj("ButtonPrompt", bar.content.transform, typeof(ButtonPrompt)).GetComponent<ButtonPrompt>();
        prompt.glyph = UIObj("Glyph", prompt.transform, typeof(Image)).GetComponent<Image>();
        prompt.key = UIObj("Key", prompt.transform, typeof(Image));
        prompt.keyText = UIObj("KeyText", prompt.key.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        bar.buttonPrompt = prompt;
        bar.content.SetActive(false);
    }

    static void BuildAlertBar(Transform parent, int index)
    {
        var bar = UIObj("AlertBar" + index, parent, typeof(AlertBar)).GetComponent<AlertBar>();
        bar.bg = UIObj("BG", bar.transform, typeof(Image)).GetComponent<Image>();
        bar.text = UIObj("Text", bar.bg.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        bar.anim = Anim(bar.gameObject);
        bar.icon = UIObj("Icon", bar.bg.transform, typeof(Image)).GetComponent<Image>();
        bar.chevron = UIObj("Chevron", bar.transform, typeof(Image)).GetComponent<Image>();
        bar.powerupColors = new List<AlertBar.PowerupColor>();
        foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
        {
            if (type != PowerupType.None)
            {
                // Each entry gets a new blank sprite named Alert plus the type, and white color.
                bar.powerupColors.Add(new AlertBar.PowerupColor { powerupType = type, sprite = BlankSprite("Alert" + type), color = Color.white });
            }
        }
    }

    static SeekAttemptBar BuildSeekAttemptBar(Transform parent)
    {
        var bar = UIObj("SeekAttemptBar", parent, typeof(Image), typeof(SeekAttemptBar)).GetComponent<SeekAttemptBar>();
        bar.background = bar.GetComponent<Image>();
        bar.text = UIObj("Text", bar.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        bar.anim = Anim(bar.gameObject);
        // The flash rises from 0 to 1 at the halfway point and falls back to 0 at the end.
        bar.flashCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        return bar;
    }

    static UICircleWipe BuildCircleWipe(string name, Transform parent, bool inverse)
    {
        var wipe = UIObj(name, parent, typeof(Image), typeof(UICircleWipe)).GetComponent<UICircleWipe>();
        ((RectTransform)wipe.transform).sizeDelta = new Vector2(1920f, 1080f);
        // Both wipe times are 0.5 s with linear curves.
        wipe.inverse = inverse;
        wipe.wipeInTime = 0.5f;
        wipe.wipeOutTime = 0.5f;
        wipe.progressCurve = Linear();
        wipe.colorCurve = Linear();
        // The start and end colors are both black, so the color curve does not change the color.
        wipe.startColor = Color.black;
        wipe.endColor = Color.black;
        return wipe;
    }

    static Sprite BlankSprite(string name)
    {
        // A new 4 by 4 texture per call. The sprite covers all of it and is pivoted at its centre.
        var texture = new Texture2D(4, 4) { name = name };
        return Sprite.Create(texture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    }

    // ---- Levels ----

    const float ArenaWidth = 36f;
    /// <summary>
    /// The arena and the workshop share this 36 by 22 box. Banks reads both constants, so a level
    /// of another size cannot use it.
    /// </summary>
    const float ArenaHeight = 22f;

    /// <summary>
    /// The tutorial: a walled box, all floor, with a switch in the middle; flipping it completes
    /// the hitter's tutorial.
    /// </summary>
    static Level BuildTutorialLevel(Transform parent)
    {
        // The tutorial is 28 by 18 with a single floor covering the whole box. Its walls put the
        // inner edge at x ±13 and y ±8, so spawn points at ±9 and ±5 sit inside.
        Level level = LevelRoot("Tutorial", parent, 28f, 18f);
        level.isTutorialLevel = true;
        Floor(level.transform, "Floor", Vector2.zero, new Vector2(28f, 18f));
        Walls(level.transform, 28f, 18f);
        SpawnPoints(level, 9f, 5f);

        // A null layer keeps the layer Obj gives, while the tag becomes Switch. The switch here
        // links no moving obstacles.
        var lever = Part("Switch", level.transform, null, "Switch");
        Box(lever, new Vector2(1.2f, 1.2f), true);
        var leverSwitch = lever.AddComponent<Switch>();
        leverSwitch.lever = Visual("Lever", lever.transform, "m_switch").transform;
        return level;
    }

    /// <summary>
    /// The arena: a walled box with a pillar on each side, and a pool across the middle where
    /// there is no floor (the hazard), crossed by two floor bridges. Two plants to hide in and two
    /// crates (a disguise for hide and seek) stand on the sides.
    /// </summary>
    static Level BuildArenaLevel(Transform parent)
    {
        Level level = LevelRoot("Arena", parent, ArenaWidth, ArenaHeight);
        // A pool 6 wide leaves two banks of (36 - 6) / 2 = 15 each, running from x ±3 to ±18.
        float poolWidth = 6f;
        Banks(level.transform, poolWidth);
        // The bridges cover y 4.5 to 7.5 and -7.5 to -4.5.
        Floor(level.transform, "BridgeTop", new Vector2(0f, 6f), new Vector2(poolWidth, 3f));
        Floor(level.transform, "BridgeBottom", new Vector2(0f, -6f), new Vector2(poolWidth, 3f));
        // The three hazard strips fill the rest of the pool column. The middle strip covers -4.5
        // to 4.5, the top 7.5 to 11, and the bottom -11 to -7.5, so together with the bridges the
        // column spans the full height of 22.
        Hazard(level.transform, "PoolMiddle", Vector2.zero, new Vector2(poolWidth, 9f));
        Hazard(level.transform, "PoolTop", new Vector2(0f, 9.25f), new Vector2(poolWidth, 3.5f));
        Hazard(level.transform, "PoolBottom", new Vector2(0f, -9.25f), new Vector2(poolWidth, 3.5f));
        Walls(level.transform, ArenaWidth, ArenaHeight);
        // The pillars sit at x ±10, which is on the banks (3 to 18), so they do not block the
        // bridges.
        Wall(level.transform, "PillarLeft", new Vector2(-10f, 0f), new Vector2(2f, 2f));
        Wall(level.transform, "PillarRight", new Vector2(10f, 0f), new Vector2(2f, 2f));
        Plant(level.transform, "PlantLeft", new Vector2(-7f, -6f));
        Plant(level.transform, "PlantRight", new Vector2(7f, 6f));
        Crate(level.transform, "CrateLeft", new Vector2(-7f, 4f));
        Crate(level.transform, "CrateRight", new Vector2(7f, -4f));
        // Spawn points at x ±14 stay inside the side walls, whose inner edge is at ±17.
        SpawnPoints(level, 14f, 7f);
        return level;
    }

    /// <summary>
    /// The workshop: the arena's walled box with a pool across the middle, crossed by a fixed bridge
    /// at the top and a moving floor that ferries between the banks lower down. On the left a press
    /// (a moving obstacle) rises against the top wall when its switch is hit; on the right a wobbly
    /// lantern stands; a pair of teleportals joins the bottom left corner and the top right.
    /// </summary>
    static Level BuildWorkshopLevel(Transform parent)
    {
        Level level = LevelRoot("Workshop", parent, ArenaWidth, ArenaHeight);
        // A pool 8 wide leaves banks of 14, running from x ±4 to ±18.
        float poolWidth = 8f;
        Banks(level.transform, poolWidth);
        Floor(level.transform, "Bridge", new Vector2(0f, 6f), new Vector2(poolWidth, 3f));
        Hazard(level.transform, "PoolTop", new Vector2(0f, 9.25f), new Vector2(poolWidth, 3.5f));
        // The bottom strip is centred at -3.25 and 15.5 high, covering -11 to 4.5. With the bridge
        // (4.5 to 7.5) and the top strip (7.5 to 11), the column is full, and the ferry's lane at
        // y -4 lies over water.
        Hazard(level.transform, "PoolBottom", new Vector2(0f, -3.25f), new Vector2(poolWidth, 15.5f));
        Walls(level.transform, ArenaWidth, ArenaHeight);

        // The ferry: a raft that waits at each bank, its waypoints beside it on the level.
        var ferry = Part("MovingFloor", level.transform, "MovingFloor", "MovingFloor");
        // The raft's 4 by 4 box centred at x -2 spans -4 to 0 and touches the left bank's edge at
        // -4.
        ferry.transform.localPosition = new Vector2(-2f, -4f);
        var raft = ferry.AddComponent<MovingFloor>();
        raft.collider = Box(ferry, new Vector2(4f, 4f), true);
        Visual("Model", ferry.transform, "m_raft");
        var path = Obj("FerryPath", level.transform);
        // The waypoints are added in the order 2 then -2. At x 2 the raft spans 0 to 4 and meets
        // the right bank. raft.waypoints must already be a list here.
        foreach (float x in new[] { 2f, -2f })
        {
            var point = Obj("Waypoint", path.transform).transform;
            point.localPosition = new Vector2(x, -4f);
            raft.waypoints.Add(point);
        }

        // The press slides up against the top wall and back, each time its switch is hit.
        var block = Part("Press", level.transform, "Obstacle", "MovingObstacle");
        // The press box is 4 by 2 at y 7, covering 6 to 8. Its move offset of +2 takes it to 8 to
        // 10, which meets the top wall's inner edge at y 10.
        block.transform.localPosition = new Vector2(-10f, 7f);
        Box(block, new Vector2(4f, 2f), false);
        Visual("Model", block.transform, "m_press");
        var press = block.AddComponent<MovingObstacle>();
        press.moveOffset = new Vector3(0f, 2f, 0f);
        press.moveDuration = 0.5f;
        // With moveOnStart false, the press stays still until the switch below moves it.
        press.moveOnStart = false;
        var lever = Part("Switch", level.transform, null, "Switch");
        lever.transform.localPosition = new Vector2(-10f, 2f);
        Box(lever, new Vector2(1.2f, 1.2f), true);
        var pressSwitch = lever.AddComponent<Switch>();
        pressSwitch.lever = Visual("Lever", lever.transform, "m_switch").transform;
        // The switch 5 units below the press is the only object linked to it.
        pressSwitch.movingObstacles = new[] { press };

        // The lantern is a solid obstacle with no tag. Its animator sits on the root, while the
        // wobble acts on the model.
        var lantern = Part("Lantern", level.transform, "Obstacle");
        lantern.transform.localPosition = new Vector2(10f, -4f);
        Box(lantern, new Vector2(1.5f, 1.5f), false);
        var wobbly = lantern.AddComponent<WobblyObstacle>();
        wobbly.wobbleTarget = Visual("Model", lantern.transform, "m_lantern").transform;
        wobbly.animator = Anim(lantern);

        // The pair faces into the level: walking left into the left one comes out of the right
        // one walking left.
        Teleportal(level.transform, "TeleportalLeft", new Vector2(-10f, -7f), -90f);
        Teleportal(level.transform, "TeleportalRight", new Vector2(10f, 7f), 90f);
        SpawnPoints(level, 14f, 7f);
        return level;
    }

    /// <summary>
    /// The floor on both sides of a pool of that width across the middle of the arena.
    /// </summary>
    static void Banks(Transform level, float poolWidth)
    {
        // For example, pool 6 gives a bank width of 15 and centres at ±(6 + 15) / 2 = ±10.5, so
        // each bank spans from the pool edge to the arena edge.
        float sideWidth = (ArenaWidth - poolWidth) * 0.5f;
        Floor(level, "FloorLeft", new Vector2(-(poolWidth + sideWidth) * 0.5f, 0f), new Vector2(sideWidth, ArenaHeight));
        Floor(level, "FloorRight", new Vector2((poolWidth + sideWidth) * 0.5f, 0f), new Vector2(sideWidth, ArenaHeight));
    }

    /// <summary>A teleportal whose front (its up axis) is turned by angle degrees from +y.</summary>
    static void Teleportal(Transform level, string name, Vector2 center, float angle)
    {
        var go = Part(name, level, "Teleportal", "Teleportal");
        go.transform.localPosition = center;
        // Only the z rotation is set, so the portal turns within the play plane.
        go.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        // The teleportal is a trigger of radius 1 on the Teleportal layer, which spawning avoids.
        Circle(go, 1f, true);
        Visual("Model", go.transform, "m_teleportal");
        go.AddComponent<Teleportal>();
    }

    static Level LevelRoot(string name, Transform parent, float width, float height)
    {
        var go = Obj(name, parent);
        // The level is deactivated before its components are added.
        go.SetActive(false);
        var level = go.AddComponent<Level>();
        var bounds = Part("Bounds", go.transform);
        // The bounds box stores the level's width and height and is disabled, so it registers no
        // contacts.
        level.box = Box(bounds, new Vector2(width, height), true);
        level.box.enabled = false;
        return level;
    }

    static void Floor(Transform level, string name, Vector2 center, Vector2 size)
    {
        // Floors are triggers on the Floor layer, one of LevelManager's floorLayers.
        var floor = Part(name, level, "Floor");
        floor.transform.localPosition = center;
        Box(floor, size, true);
    }

    /// <summary>Water, on the Hazard layer: the bots' grid keeps off it.</summary>
    static void Hazard(Transform level, string name, Vector2 center, Vector2 size)
    {
        // Hazards are triggers on the Hazard layer, which slime cells list as hazardLayers.
        var water = Part(name, level, "Hazard");
        water.transform.localPosition = center;
        Box(water, size, true);
    }

    static void Wall(Transform level, string name, Vector2 center, Vector2 size)
    {
        // Walls are solid boxes on the Obstacle layer, which discs, powerups and explosions read
        // as obstacles.
        var wall = Part(name, level, "Obstacle");
        wall.transform.localPosition = center;
        Box(wall, size, false);
    }

    static void Plant(Transform level, string name, Vector2 center)
    {
        // A plant is a trigger of radius 1.5 with the Plant layer and tag. Spawning avoids that
        // layer and explosions include it in killLayers.
        var go = Part(name, level, "Plant", "Plant");
        go.transform.localPosition = center;
        Circle(go, 1.5f, true);
        go.AddComponent<Plant>().foliage = Visual("Foliage", go.transform, "m_foliage").gameObject;
    }

    static void Crate(Transform level, string name, Vector2 center)
    {
        var go = Part(name, level, "Obstacle");
        go.transform.localPosition = center;
        Box(go, new Vector2(1.5f, 1.5f), false);
        Visual("Model", go.transform, "m_crate");
        var crate = go.AddComponent<InteractiveObstacle>();
        // Every crate is the Crate disguise type and has its own animator on the root.
        crate.disguiseType = InteractiveObstacle.DisguiseType.Crate;
        crate.animator = Anim(go);
    }

    /// <summary>Four walls just inside the level's edge.</summary>
    static void Walls(Transform level, float width, float height)
    {
        // With a thickness of 1 the walls sit inside the box. For a 22-high level the top wall is
        // centred at 10.5, spans 10 to 11 and ends flush with the edge.
        float t = 1f;
        Wall(level, "WallTop", new Vector2(0f, (height - t) * 0.5f), new Vector2(width, t));
        Wall(level, "WallBottom", new Vector2(0f, -(height - t) * 0.5f), new Vector2(width, t));
        Wall(level, "WallLeft", new Vector2(-(width - t) * 0.5f, 0f), new Vector2(t, height));
        Wall(level, "WallRight", new Vector2((width - t) * 0.5f, 0f), new Vector2(t, height));
    }

    /// <summary>Six spawn points, three on each side (team tables use 0-5), facing the middle.</summary>
    static void SpawnPoints(Level level, float x, float y)
    {
        var holder = Obj("SpawnPoints", level.transform);
        // Even indices are on the left (-x) and odd indices on the right. Index 0 is top left, 1
        // bottom right, 2 bottom left, 3 top right, 4 middle left and 5 middle right.
        Vector2[] points =
        {
            new Vector2(-x, y), new Vector2(x, -y), new Vector2(-x, -y),
            new Vector2(x, y), new Vector2(-x, 0f), new Vector2(x, 0f),
        };
        for (int i = 0; i < points.Length; i++)
        {
            var point = Obj("SpawnPoint" + i, holder.transform).transform;
            point.localPosition = points[i];
            // playerSpawnPoints must already be a list here, because EmptyArrays runs only after
            // all levels are built.
            level.playerSpawnPoints.Add(point);
        }
    }
}
