/*
 * Wraps FMOD Studio playback for the game. Start creates four snapshot instances whose parameters
 * carry the SFX and music bus volumes and the music filter, and sets the global time scale
 * parameter. Helpers create, position, start and release event instances: one-shots are released
 * as soon as they start, while loops are handed back to the caller to stop through StopLooping.
 * Menu and gameplay music handles live in fields and are steered by a "musicSection" parameter,
 * with gameplay tracks drawn from a playlist shuffled once per session. PlaySting records an
 * unscaled timestamp that Update turns into a global "sting" parameter held at 1 for 0.2 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;


public class AudioManager : Singleton<AudioManager>
{
	public enum GameplayMusicState
	{
		Match,
		RoundEnd
	}

	public Transform listener;

	/// <summary>
	/// Never assigned; both CreateLoop overloads return this handle instead of creating an instance
	/// when the event name is null or empty.
	/// </summary>
	private EventInstance invalidInstance;

	private EventInstance sfxBusVolumeSnapshot;
	private EventInstance musicBusVolumeSnapshot;
	private EventInstance musicFilterSnapshot;
	private EventInstance timeScaleSnapshot;

	public EventInstance menuMusic;
	public EventInstance gameplayMusic;
	/// <summary>
	/// Holds at most one entry, because PlaySting overwrites index 0 instead of appending and
	/// Update clears the list once the window has passed.
	/// </summary>
	[SerializeField] private List<float> stingRequestsTimestamps = new List<float>( 1 );
	/// <summary>
	/// Window in unscaled seconds during which Update keeps the global "sting" parameter at 1 after
	/// the latest PlaySting call.
	/// </summary>
	static float stingRequestDuration = 0.2f;

	/// <summary>
	/// Shuffled in place on the first PlayGameplayMusic call, after which that same order is walked
	/// and wrapped for the rest of the session.
	/// </summary>
	private List<string> gameplayMusicPlaylist = new List<string>()
	{
		"event:/music/gameplay_skulls",
		"event:/music/gameplay_trap",
		"event:/music/gameplay_stepup",
		"event:/music/gameplay_flutey",
		"event:/music/gameplay_shuffle",
		"event:/music/gameplay_jungle",
		"event:/music/gameplay_surf"
	};
	private bool firstMatchOfSession = true;
	private bool someoneHasWonThisMatch = false;
	private int gameplayMusicIndex = 0;

	/// <summary>
	/// Per-event state for PlayOneShotCounter: count is sent as the event's "counter" parameter and
	/// grows while calls keep arriving within cooldown of the previous one.
	/// </summary>
	private class SoundCounter
	{
		public int count;
		public float timeLastPlayed;
		public float cooldown;

		public SoundCounter( float cooldown )
		{
			// Unscaled, as the later updates store it and TimeSinceUnscaled reads it.
			this.timeLastPlayed = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
			this.cooldown = cooldown;
		}

	};

	private Dictionary<string, SoundCounter> soundEventCounters = new Dictionary<string, SoundCounter>();

	/// <summary>
	/// Each snapshot is created and started before its setter runs, because the setters skip
	/// invalid handles, so setter calls made before Start do nothing.
	/// </summary>
	void Start()
	{
		sfxBusVolumeSnapshot = RuntimeManager.CreateInstance( "snapshot:/SFXVolume" );
		sfxBusVolumeSnapshot.start();
		SetSFXBusVolume( Singleton<SettingsManager>.Instance.GameOptions.sfxVolume );

		musicBusVolumeSnapshot = RuntimeManager.CreateInstance( "snapshot:/MusicVolume" );
		musicBusVolumeSnapshot.start();
		SetMusicBusVolume( Singleton<SettingsManager>.Instance.GameOptions.musicVolume );


		musicFilterSnapshot = RuntimeManager.CreateInstance( "snapshot:/MusicFilter" );
		musicFilterSnapshot.start();
		SetMusicFilter( 0 );

		timeScaleSnapshot = RuntimeManager.CreateInstance( "snapshot:/TimeScale" );
		timeScaleSnapshot.start();
		SetTimeScale( 1 );
	}


	/// <summary>
	/// Example: PlaySting at 10.0; Update at 10.1 sees 0.1 &lt;= 0.2 and sets sting to 1; at 10.25
	/// it sees 0.25, clears the list and sets sting to 0; later frames do nothing until the next
	/// PlaySting.
	/// </summary>
	void Update()
	{
        if (stingRequestsTimestamps.Count > 0)
        {
            if (Singleton<TimeKeeper>.Instance.TimeSinceUnscaled(stingRequestsTimestamps[0]) <= stingRequestDuration)
            {
                RuntimeManager.StudioSystem.setParameterByName("sting", 1);
            }
            else
            {
				stingRequestsTimestamps.Clear();
                RuntimeManager.StudioSystem.setParameterByName("sting", 0);
            }
        }
		
	}

	public void SetMusicBusVolume( float value )
	{
		if( musicBusVolumeSnapshot.isValid() )
			musicBusVolumeSnapshot.setParameterByName( "musicBusVolume", value );
	}

	public void SetSFXBusVolume( float value )
	{
		if( sfxBusVolumeSnapshot.isValid() )
			sfxBusVolumeSnapshot.setParameterByName( "sfxBusVolume", value );
	}

	public void SetMusicFilter( float value )
	{
		if( musicFilterSnapshot.isValid() )
			musicFilterSnapshot.setParameterByName( "musicFilter", value );
	}

	public void PlayOneShotAttached( string eventName, GameObject go)
	{
		RuntimeManager.PlayOneShotAttached(eventName, go);
	}

	public void PlayOneShotAt( string eventName, Vector3 pos )
	{
		RuntimeManager.PlayOneShot( eventName, pos );
	}

	/// <summary>
	/// The handle is released right after start, so FMOD destroys the instance once it finishes;
	/// the returned handle is only good for short-lived parameter changes.
	/// </summary>
	public EventInstance PlayOneShot( string eventName )
	{
		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() )
		{
			instance.start();
			instance.release();
		}
		return instance;
	}

	/// <summary>
	/// Creates through CreateLoop, so the instance follows tf when one is given, then starts it;
	/// the caller owns the handle and ends it with StopLooping.
	/// </summary>
	public EventInstance PlayLooping( string eventName, Transform tf = null )
	{
		EventInstance instance = CreateLoop( eventName, tf );

		instance.start();

		return instance;
	}

	/// <summary>
	/// When tf is given, the instance gets its position now and is also attached, so it keeps
	/// tracking the transform as it moves; it is not started.
	/// </summary>
	public EventInstance CreateLoop( string eventName, Transform tf = null )
	{
		if( string.IsNullOrEmpty( eventName ) )
		{
			Debug.LogWarning( eventName + " is null or empty!" );
			return invalidInstance;
		}

		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() && tf != null )
			instance.set3DAttributes( RuntimeUtils.To3DAttributes( tf ) );

		if( tf != null )
			RuntimeManager.AttachInstanceToGameObject( instance, tf );

		return instance;
	}

	/// <summary>
	/// Places the instance at a fixed point without attaching it, so it does not move afterwards;
	/// the caller must start it.
	/// </summary>
	public EventInstance CreateLoop( string eventName, Vector3 pos )
	{
		if( string.IsNullOrEmpty( eventName ) )
		{
			Debug.LogWarning( eventName + " is null or empty!" );
			return invalidInstance;
		}

		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() )
			instance.set3DAttributes( RuntimeUtils.To3DAttributes( pos ) );

		return instance;
	}

	/// <summary>
	/// Stops and releases, so the passed handle must not be started again after this call.
	/// </summary>
	public void StopLooping( EventInstance instance, bool allowFadeOut = true )
	{
		if( !instance.isValid() )
			return;

		instance.stop( allowFadeOut ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE );
		instance.release();
	}

	/// <summary>
	/// Example with cooldown 3: the first call adds a counter at 0; a call 1s later gives 1;
	/// another 1.5s after that gives 2, since the gap is measured from the previous call; a call
	/// 3.5s later resets to 0. The cooldown given on the first call for a name is kept, and later
	/// values are ignored.
	/// </summary>
	public void PlayOneShotCounter( string eventName, float cooldown = 3, Transform tf = null )
	{
		if( string.IsNullOrEmpty( eventName ) )
			return;

		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() )
		{
			if( tf != null )
				instance.set3DAttributes( RuntimeUtils.To3DAttributes( tf ) );

			if( !soundEventCounters.ContainsKey( eventName ) )
			{
				soundEventCounters.Add( eventName, new SoundCounter( cooldown ) );
			}
			else
			{
				if( Singleton<TimeKeeper>.Instance.TimeSinceUnscaled( soundEventCounters[eventName].timeLastPlayed ) < soundEventCounters[eventName].cooldown )
					soundEventCounters[eventName].count++;
				else
					soundEventCounters[eventName].count = 0;

				soundEventCounters[eventName].timeLastPlayed = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled;
			}

			instance.setParameterByName( "counter", soundEventCounters[eventName].count );

			instance.start();
			instance.release();
		}
	}
	/// <summary>
	/// The parameter is set before start, so playback begins with that value instead of switching
	/// to it later.
	/// </summary>
	public void PlayOneShotAndSetParameter( string eventName, string parameterName, float value, Transform tf = null )
	{
		if( string.IsNullOrEmpty( eventName ) )
			return;

		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() )
		{
			instance.setParameterByName( parameterName, value );
			if( tf != null )
				instance.set3DAttributes( RuntimeUtils.To3DAttributes( tf ) );

			instance.start();
			instance.release();
		}
	}

	public void PlayOneShotAndSetParameterAt( string eventName, string parameterName, float value, Vector3 position )
	{
		if( string.IsNullOrEmpty( eventName ) )
			return;

		EventInstance instance = RuntimeManager.CreateInstance( eventName );
		if( instance.isValid() )
		{
			instance.setParameterByName( parameterName, value );
			instance.set3DAttributes( RuntimeUtils.To3DAttributes( position ) );

			instance.start();
			instance.release();
		}
	}

	public void SetEventInstanceParameter( EventInstance eventInstance, string name, float value )
	{
		if( string.IsNullOrEmpty( name ) )
			return;
		if( !eventInstance.isValid() )
			return;

		eventInstance.setParameterByName( name, value );
	}

	/// <summary>
	/// If the current menu instance is already PLAYING this returns early and the victory flag is
	/// ignored; otherwise a new instance replaces the handle.
	/// </summary>
	public void PlayMenuMusic( bool victory = false )
	{ 
		FMOD.Studio.PLAYBACK_STATE instanceState = FMOD.Studio.PLAYBACK_STATE.STOPPED;

		if (menuMusic.isValid()) // was it playing already??
		{
			menuMusic.getPlaybackState(out instanceState);
			if (instanceState == PLAYBACK_STATE.PLAYING)
				return;
		}

		menuMusic = CreateLoop("event:/music/menu");

		// change the music to play the victory bit of music
		if ( victory == true)
			menuMusic.setParameterByName("musicSection", 1);
		else
			menuMusic.setParameterByName("musicSection", 0);

			// play menu music (ON beat - musical parameters start going up)
		menuMusic.start();
	}

	/// <summary>
	/// Puts the running menu track back into section 0.
	/// </summary>
	public void ProgressMenuMusic()
	{
		if( menuMusic.isValid() ) // transistion it to the trap deployment section of the music (ON beat)
			menuMusic.setParameterByName("musicSection", 0);
	}
	
	public void StopMenuMusic()
	{
		if( menuMusic.isValid() )
		{
			menuMusic.stop(STOP_MODE.ALLOWFADEOUT);
			menuMusic.release();
		}
	}

	public void PlayGameplayMusic()
	{
		// Both tracks are stopped before a new gameplay track is created so at most one match
		// track is playing; stop also releases, so the old handle is simply overwritten.
		StopMenuMusic();
		StopGameplayMusic();
		someoneHasWonThisMatch = false;

        // Only the first match reshuffles and starts at 0; every later match advances the index by
        // one.
        if (firstMatchOfSession)
        {
            // shuffle the playlist
            for (int i = 0; i < gameplayMusicPlaylist.Count; i++)
            {
                string tmp = gameplayMusicPlaylist[i];
                int randomIndex = UnityEngine.Random.Range(i, gameplayMusicPlaylist.Count);
                gameplayMusicPlaylist[i] = gameplayMusicPlaylist[randomIndex];
                gameplayMusicPlaylist[randomIndex] = tmp;
            }

            gameplayMusicIndex = 0;
        }
        else
            gameplayMusicIndex++;

        // The modulo wraps the ever-growing index: with seven tracks, index 7 plays entry 0 again,
        // repeating the shuffled order.
        gameplayMusic = PlayLooping(gameplayMusicPlaylist[gameplayMusicIndex % gameplayMusicPlaylist.Count], transform );

		if( gameplayMusic.isValid() ) // put it into the First section of the music (ON beat)
			gameplayMusic.setParameterByName( "musicSection", 0 );

        firstMatchOfSession = false;
	}

	/// <summary>
	/// Sets section 1 on the current gameplay track; the matching musicSection meanings are 0 for
	/// the first section and 2 for the return to the menu music.
	/// </summary>
	public void GameplayMusicVictory()
	{
		gameplayMusic.setParameterByName( "musicSection", 1 ); // put it into the victory section of the music (ON beat)
	}

	public void GameplayMusicEnd()
	{
		gameplayMusic.setParameterByName( "musicSection", 2 ); // transition back to the menu music (OFF beat)
	}

	public void StopGameplayMusic()
	{
		if( gameplayMusic.isValid() )
		{
			gameplayMusic.stop( STOP_MODE.ALLOWFADEOUT );
			gameplayMusic.release();
		}
	}

	/// <summary>
	/// Overwriting the single timestamp means repeated stings extend the 0.2 second window instead
	/// of queuing separate stings.
	/// </summary>
	public void PlaySting()
	{
        if (stingRequestsTimestamps.Count > 0)
        {
            stingRequestsTimestamps[0] = Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled ;
        }
		else
		{
            stingRequestsTimestamps.Add(Singleton<TimeKeeper>.Instance.CurrentTimeUnscaled);
		}	
    }

	/// <summary>
	/// Drives the separate "roundEnd" parameter, leaving "musicSection" untouched.
	/// </summary>
	public void SetGameplayMusicState( GameplayMusicState state )
	{
		if (state == GameplayMusicState.RoundEnd)
		{
			if (gameplayMusic.isValid())
				gameplayMusic.setParameterByName("roundEnd", 1); // tell the gameplay music to play it's victory stuff			
		}
		else if (state == GameplayMusicState.Match)
		{
			if (gameplayMusic.isValid())
				gameplayMusic.setParameterByName("roundEnd", 0);
		}
	}

	/// <summary>
	/// Sets the global Studio parameter directly, not a parameter on timeScaleSnapshot.
	/// </summary>
	public void SetTimeScale( float t )
	{
		RuntimeManager.StudioSystem.setParameterByName( "timeScale", t );
	}

	
	/// <summary>
	/// Stops only events routed through the Diegetic and Atmos SFX buses, letting them fade out.
	/// </summary>
	public void StopAllWorldSounds()
	{
		Bus diegetic = RuntimeManager.GetBus( "bus:/SFX/Diegetic" );
		if( diegetic.isValid() )
			diegetic.stopAllEvents( STOP_MODE.ALLOWFADEOUT );

		Bus atmos = RuntimeManager.GetBus( "bus:/SFX/Atmos" );
		if( atmos.isValid() )
			atmos.stopAllEvents( STOP_MODE.ALLOWFADEOUT );
	}

	/// <summary>
	/// The flag is cleared only by PlayGameplayMusic, so only the first call per match plays the
	/// victory sounds and stops the music.
	/// </summary>
	public void WinMatch()
    {
		if (someoneHasWonThisMatch) // a bit patchy but this is for if multiple people win at the same time
			return;

		PlayOneShot( "event:/ui/circlewipe_victory" );
		PlayOneShot( "event:/music/sting_victory" );

		StopGameplayMusic();

		someoneHasWonThisMatch = true;
	}


}
