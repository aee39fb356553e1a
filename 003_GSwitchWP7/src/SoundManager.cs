using System;
using System.Linq;

/// <summary>
/// Singleton node attached to the top scene. Each tick it drives the per-source sound fades and the
/// background music state machine.
/// </summary>
public class SoundManager : CCNode
{
	// Constants

	private const float MUSIC_FADE_IN_TIME = 1.7f;
	/// <summary>
	/// Durations in seconds for the music volume ramps in tick.
	/// </summary>
	private const float MUSIC_FADE_OUT_TIME = 1.5f;

	#region Properties

	private float _pitchChanger;
	public float pitchChanger
	{
		get
		{
			return _pitchChanger;
		}

		set
		{
			_pitchChanger = value;
		}
	}

	#endregion

	// Singleton stuff

	private static SoundManager _sharedManager = null;
	public static SoundManager sharedManager()
	{
		if (_sharedManager == null)
		{
			// Created lazily with new, which bypasses the alloc assertion. init adds the node to
			// the current top scene, so a scene must exist on first call.
			_sharedManager = new SoundManager().init() as SoundManager;
		}

		return _sharedManager;
	}

	public new static object alloc()
	{
		NSObject.NSAssert(_sharedManager == null, "Attempted to allocate a second instance of a singleton.");
		return new SoundManager();
	}

	public override object init()
	{
		if (base.init() != null)
		{
			_sounds = new NSMutableDictionary<SoundObject>().init();
			_paused = false;
			_musicState = MusicState.kMusicStateStopped;
			_elapsedTime = 0;
			_musicPlaying = null;
			schedule(new SEL("tick"));

			// Scheduled ticks only fire while the node is in a running scene.
			CCDirector.sharedDirector().topScene.addChild(this);
			_musicScheduledToPlay = null;
			_pitchChanger = 1;
		}

		return this;
	}

	public override void dealloc()
	{
		// _sounds owns its SoundObjects, so each one is freed here.
		foreach (SoundObject obj in _sounds.allValues().Cast<SoundObject>())
		{
			obj.dealloc();
			obj.release();
		}

		NSNotificationCenter.defaultCenter().removeObserver(this);

		_sounds.release();

		base.dealloc();
	}

	/// <summary>
	/// Sent by iOS when the player becomes available after having not been available. This will start scheduled music.
	/// </summary>
	/// <param name="not">Not.</param>
	public void sessionStarted(NSNotification not)
	{
		// Replays the music remembered by sessionEnded or by a refused playMusic call.
		if (_musicScheduledToPlay != null)
		{
			playMusic(_musicScheduledToPlay);
		}
	}

	/// <summary>
	/// Sent by iOS when the player becomes unavailable. This will trigger a fade out if the music is playing.
	/// </summary>
	/// <param name="not">Not.</param>
	public void sessionEnded(NSNotification not)
	{
		if (_musicState == MusicState.kMusicStatePlaying)
		{
			_musicScheduledToPlay = _musicPlaying;
		}
	}

	#region Manager functions

	/// <summary>
	/// Starts the fade in of the given sound.
	/// </summary>
	/// <param name="sound">Sound Source object of the sound to fade in.</param>
	public void fadeIn(SoundSource sound)
	{
		sound.fadeIn();
	}

	/// <summary>
	/// Starts the fade out of the given sound.
	/// </summary>
	/// <param name="sound">Sound Source object of the sound to fade out.</param>
	public void fadeOut(SoundSource sound)
	{
		sound.fadeOut();
	}

	/// <summary>
	/// Plays the sound if it exists in the sound database.
	/// </summary>
	/// <param name="sound">The name of the sound to play.</param>
	/// <returns>The SoundSource object if the sound was found and played, null otherwise.</returns>
	public SoundSource playSound(string soundName) {
		return playSound(soundName, true);
	}
	/// <summary>
	/// Plays the sound if it exists in the sound database.
	/// </summary>
	/// <param name="sound">The name of the sound to play.</param>
	/// <param name="canChangePitch">Wether this sound should use the manager pitch (which can be set by the slowmotion). For sounds like Music</param>
	/// <returns>The SoundSource object if the sound was found and played, null otherwise.</returns>
	public SoundSource playSound(string soundName, bool canChangePitch)
	{
		SoundObject obj = _sounds.objectForKey(soundName);
		if (obj != null)
		{
			SoundSource s = obj.play();
			if (s != null && canChangePitch)
			{
				// Pitch is applied only at start. Later pitchChanger changes do not affect sounds
				// already playing.
				s.pitch = _pitchChanger;
			}

			return s;
		}

		return null;
	}

	/// <summary>
	/// Fades the music in.
	/// </summary>
	/// <param name="musicName">The name of the new music to play.</param>
	public void fadeInMusic(string musicName)
	{
		// Switching to a different track while music is active fades the current one out and
		// queues the new one. musicFadeOutEnd then starts it.
		if (musicName != null && _musicState != MusicState.kMusicStateStopped && !NSString.isEqualToString(musicName, _musicPlaying))
		{
			fadeOutCurrentMusic();
			queueMusicToPlay(musicName);
			return;
		}

		_elapsedTime = 0;
		// Volume is set to zero before playback so tick ramps it up from silence.
		SimpleAudioEngine.sharedEngine().backgroundMusicVolume = 0;

		if (_musicState == MusicState.kMusicStateStopped)
		{
			SimpleAudioEngine.sharedEngine().playBackgroundMusic(musicName, true);
			_musicPlaying = musicName;
		}
		else 
		{
			// With the same name or a null name, the current track resumes instead of restarting.
			unpauseMusic();
		}

		_musicState = MusicState.kMusicStateFadingIn;
	}

	/// <summary>
	/// Fades the current music out.
	/// </summary>
	public void fadeOutCurrentMusic()
	{
		_elapsedTime = 0;
		_musicState = MusicState.kMusicStateFadingOut;
	}

	/// <summary>
	/// Handler called when the music fade out ends, in the manager's tick.
	/// </summary>
	public void musicFadeOutEnd () {
		stopMusic();
		
		_musicState = MusicState.kMusicStateStopped;

		// _nextMusicToPlay must be cleared before calling playMusic. Otherwise playMusic sees the
		// same name already queued and returns without playing.
		if (_nextMusicToPlay != null) 
		{
			String music = _nextMusicToPlay;
			_nextMusicToPlay = null;
			playMusic(music);
		}
		
		_elapsedTime = 0;
	}

	/// <summary>
	/// Queues the music to play once the current one ends fading out.
	/// </summary>
	/// <param name="musicName">The name of the music to play next.</param>
	public void queueMusicToPlay(string musicName)
	{
		_nextMusicToPlay = musicName;
	}

	/// <summary>
	/// Plays the background music.
	/// Note that the current music playing is taken into account.
	/// </summary>
	/// <param name="musicName">The name of the music to play.</param>
	public void playMusic(string musicName)
	{
		// Music can only play when enabled and no external music (iPod) is playing
		if (!Utils.isPlayingExternalMusic() && Savegame.sharedSavegame().isMusicEnabled)
		{
			// Can't play music while the controller is in slowdown
			if (Manager.sharedManager().controller == null || !Manager.sharedManager().controller.isSlowdown())
			{
				// Same music is already being played
				if (NSString.isEqualToString(musicName, _musicPlaying) && _musicScheduledToPlay == null)
				{
					return;
				}

				// A direct request replaces any music remembered for later.
				if (_musicScheduledToPlay != null)
				{
					_musicScheduledToPlay.release();
					_musicScheduledToPlay = null;
				}

				// Same music is already queued
				if (NSString.isEqualToString(_nextMusicToPlay, musicName))
				{
					return;
				}

				// Audible or paused music fades out first; the new track starts after the
				// fade-out.
				if (_musicState == MusicState.kMusicStatePlaying || _musicState == MusicState.kMusicStatePaused)
				{
					fadeOutCurrentMusic();
					queueMusicToPlay(musicName);
					return;
				}

				fadeInMusic(musicName);
				return;
			}
		}

		// The music is not allowed now (disabled, external music, or slowdown). It is remembered
		// so sessionStarted can play it later.
		if (_musicScheduledToPlay != null)
		{
			_musicScheduledToPlay.release();
		}

		_musicScheduledToPlay = musicName.retain();
	}

	/// <summary>
	/// Pauses the background music.
	/// </summary>
	public void pauseMusic()
	{
		if (SimpleAudioEngine.sharedEngine().isBackgroundMusicPlaying())
		{
			SimpleAudioEngine.sharedEngine().pauseBackgroundMusic();
		}

		// The state becomes paused even if the engine was not playing anything.
		_musicState = MusicState.kMusicStatePaused;
	}

	/// <summary>
	/// Unpauses the background music.
	/// </summary>
	public void unpauseMusic()
	{
		if (!SimpleAudioEngine.sharedEngine().isBackgroundMusicPlaying() && Savegame.sharedSavegame().isMusicEnabled
			&& !Utils.isPlayingExternalMusic())
		{
			SimpleAudioEngine.sharedEngine().resumeBackgroundMusic();
			_musicState = MusicState.kMusicStatePlaying;
		}
		else
		{
			// If the engine is already playing, or music is not allowed, the state falls back to
			// stopped.
			_musicState = MusicState.kMusicStateStopped;
		}
	}

	/// <summary>
	/// Stops the background music.
	/// </summary>
	public void stopMusic()
	{
		SimpleAudioEngine.sharedEngine().stopBackgroundMusic();
		_musicPlaying = null;
	}

	/// <summary>
	/// Pauses the sound manager, i.e., all the sounds and music.
	/// </summary>
	public void pause()
	{
		// Only sources that are currently playing are paused.
		NSArray<string> allKeys = _sounds.allKeys();

		foreach (String key in allKeys)
		{
			SoundObject obj = _sounds.objectForKey(key);

			foreach (SoundSource snd in obj.sounds)
			{
				if (snd.state == SoundState.kSoundStatePlaying)
				{
					snd.pause();
				}
			}
		}

		pauseMusic();
	}

	/// <summary>
	/// Unpauses the sound manager.
	/// </summary>
	/// <param name="unpauseMusic">If set to <c>true</c>, then it also resumes the music.</param>
	public void unpauseAndResumeMusic(bool unpauseMusic)
	{
		NSArray<string> allKeys = _sounds.allKeys();
		
		foreach (String key in allKeys)
		{
			SoundObject obj = _sounds.objectForKey(key);
			
			foreach (SoundSource snd in obj.sounds)
			{
				// Resumes every paused source, including ones paused outside pause().
				if (snd.state == SoundState.kSoundStatePaused)
				{
					snd.play();
				}
			}
		}

		if (unpauseMusic)
		{
			this.unpauseMusic();
		}
	}

	public void unpause()
	{
		unpauseAndResumeMusic(true);
	}

	/**
	 *  Update elapsed times, fade in or out sounds, start or end sounds...
	 */
	public void tick(float dt)
	{
		const float MIN_VOLUME = 0f;
		float volume = 0;

		foreach (SoundObject snd in _sounds.Values)
		{
			foreach (SoundSource s in snd.sounds)
			{
				switch (s.state)
				{
				case SoundState.kSoundStatePlaying:
					// Non-looping sources are stopped once the engine reports playback finished.
					if(!s.isPlaying && !s.@object.info.loops){
						s.stopSound();
					}
					break;

				case SoundState.kSoundStateFadingIn:
					s.elapsedTime += dt;
					float fadeInTargetVol;
					// A negative fadeInDuration means the default of 0.5 s.
					if(s.@object.info.fadeInDuration >= 0){
						fadeInTargetVol = s.@object.info.fadeInDuration;
					}else{
						fadeInTargetVol = 0.5f;
					}

					// With maxVolume 1 and a 0.5 s fade, a source reaches volume 0.5 after 0.25 s.
					volume = Utils.containedLerp(MIN_VOLUME, s.@object.info.maxVolume, s.elapsedTime / fadeInTargetVol);
					s.volume = volume;
					// if it's over, move to playing state
					if (s.volume >= s.@object.info.maxVolume)
					{
						s.fadeInEnded();
					}
					break;

				case SoundState.kSoundStateFadingOut:
					s.elapsedTime += dt;
					float fadeOutTargetVol;
					// A negative fadeOutDuration means the default of 0.7 s.
					if(s.@object.info.fadeOutDuration >= 0){
						fadeOutTargetVol = s.@object.info.fadeOutDuration;
					}else{
						fadeOutTargetVol = 0.7f;
					}
					volume = Utils.containedLerp(s.@object.info.maxVolume, MIN_VOLUME, s.elapsedTime / fadeOutTargetVol);
					s.volume = volume;
					// if it's over, remove the sound
					if (s.volume <= 0)
					{
						s.fadeOutEnded();
					}
					break;

				default:
					break;
				}
			}

		}

		switch (_musicState)
		{
		case MusicState.kMusicStateFadingIn:
			_elapsedTime += dt;
			float maxVol = Manager.sharedManager().backgroundMusicVolume;
			// Halfway through the fade, at 0.85 s, the music is at half the manager's volume.
			float musicCurVolume = Utils.containedLerp(0, maxVol, _elapsedTime / MUSIC_FADE_IN_TIME);
			SimpleAudioEngine.sharedEngine().backgroundMusicVolume = musicCurVolume;
			// if it's over, move to playing state
			if (musicCurVolume == Manager.sharedManager().backgroundMusicVolume)
			{
				_musicState = MusicState.kMusicStatePlaying;
				_elapsedTime = 0;
			}
			break;

		case MusicState.kMusicStatePlaying:
			// The volume is re-applied every tick so changes to the manager's volume take effect
			// while music plays.
			SimpleAudioEngine.sharedEngine().backgroundMusicVolume = Manager.sharedManager().backgroundMusicVolume;
			break;

		case MusicState.kMusicStateFadingOut:
			_elapsedTime += dt;
			// Each tick lerps from the last tick's volume, not the starting volume. The fade
			// therefore drops faster than linear.
			float targetVol = SimpleAudioEngine.sharedEngine().backgroundMusicVolume;
			float currVol = Utils.containedLerp(targetVol, 0, _elapsedTime / MUSIC_FADE_OUT_TIME);
			SimpleAudioEngine.sharedEngine().backgroundMusicVolume = currVol;

			// if it's over, move to stopped state and stop library from playing the music
			if (currVol == 0)
			{
				musicFadeOutEnd();
			}
			break;

		default:
			break;
		}
	}

	#endregion

	#region Resource loading

	/// <summary>
	/// Dumps all the sounds name of those loaded.
	/// </summary>
	public void dumpLoadedSoundsList()
	{
		NSArray<string> allKeys = _sounds.allKeys();
		foreach (String key in allKeys)
		{
		}
	}

	/// <summary>
	/// Loads the sounds needed for the current "state" of the game (i.e. level). Assumes that sounds like menu bouncing balls, in menu scene, don't count as part of the state.
	/// </summary>
	/// <param name="listName">Name of the plist with the sounds to load.</param>
	public void loadResourceStateWithSoundList(String listName)
	{
		// Plist keys are sound file names, and they also key _sounds.
		String plistPath = NSBundle.mainBundle().pathForResource(listName, "plist", null);
		NSDictionary temp = NSDictionary.dictionaryWithContentsOfFile(plistPath);

		NSArray keys = temp.allKeys();
		foreach (String key in keys.Cast<String>())
		{
			NSDictionary data = temp.objectForKey(key) as NSDictionary;

			SimpleAudioEngine.sharedEngine().preloadEffect(key);

			// preload also this two special sounds (to allow fading and stuff)
			if(key.StartsWith("gs_slide.")){
				// The slide sound also needs its fade-start and fade-out variants preloaded.
				SimpleAudioEngine.sharedEngine().preloadEffect("gs_slide#fadestart");
				SimpleAudioEngine.sharedEngine().preloadEffect("gs_slide#fadeout");
			}

			SoundObject obj = new SoundObject().initWithName(key, data) as SoundObject;
			_sounds.setObject(obj, key);
		}
	}

	/// <summary>
	/// Unloads the state sounds loaded with the given sound list plist.
	/// </summary>
	/// <param name="listName">Name of the plist with the sounds to unload.</param>
	public void unloadResourceStateWithSoundList(String listName)
	{
		String plistPath = NSBundle.mainBundle().pathForResource(listName, "plist", null);
		NSDictionary temp = NSDictionary.dictionaryWithContentsOfFile(plistPath);

		NSArray keys = temp.allKeys();
		foreach (String key in keys.Cast<String>())
		{
			SoundObject obj = _sounds.objectForKey(key);

			// Keys that were never loaded, or are already unloaded, are skipped.
			if (obj != null)
			{
				// remove from the SimpleAudioEngine
				SimpleAudioEngine.sharedEngine().unloadEffect(key);

				// remove player effect from the map
				_sounds.removeObjectForKey(key);

				obj.dealloc();
				obj.release();
			}
		}
	}

	/// <summary>
	/// Stops and unloads all sounds.
	/// </summary>
	public void stopAndUnloadAllSounds()
	{
		NSArray<string> allKeys = _sounds.allKeys();
		foreach (String key in allKeys)
		{
			// stop the sound
			SoundObject obj = _sounds.objectForKey(key);
			NSArray<SoundSource> sounds = obj.sounds;
			foreach (SoundSource s in sounds)
			{
				// Every source is stopped before its effect is unloaded and its object freed.
				s.stopSound();
			}

			// by unloading the effect, it's already stopped
			SimpleAudioEngine.sharedEngine().unloadEffect(key);
			_sounds.removeObjectForKey(key);
			obj.dealloc();
			obj.release();
		}
	}

	#endregion

	/// <summary>
	/// The player of the sounds.
	/// </summary>
	private NSMutableDictionary<SoundObject> _sounds;

	/// <summary>
	/// Whether the player has been paused or not.
	/// </summary>
	private bool _paused;

	/// <summary>
	/// Elapsed time since last updated.
	/// </summary>
	private float _elapsedTime;

	/// <summary>
	/// Current state of the music.
	/// </summary>
	private MusicState _musicState;

	/// <summary>
	/// The name of the current music playing.
	/// </summary>
	private String _musicPlaying;

	/// <summary>
	/// The next music to play.
	/// </summary>
	private String _nextMusicToPlay;

	/// <summary>
	/// The music to play once the iPod is disconnected (when disconnected while playing it)
	/// </summary>
	private String _musicScheduledToPlay;
}
