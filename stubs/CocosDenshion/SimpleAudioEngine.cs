// Stand-in for CocosDenshion (not available; no audio device here): SimpleAudioEngine, keeps volumes, loaded effects and the background music state
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace CocosDenshion
{
	/// <summary>
	/// Keeps the volumes, the names of preloaded effects and the background music's playing and
	/// paused flags, but plays no sound, unlike CocosDenshion, which plays audio on the device;
	/// isBackgroundMusicPlaying reports only those flags.
	/// </summary>
	public class SimpleAudioEngine : NSObject
	{
		// set by the glue (XNAGlue.Init); nothing is loaded through it since no sound is played
		public static ContentManager contentManager;

		static SimpleAudioEngine shared_;

		readonly HashSet<string> loadedEffects_ = new HashSet<string>();
		float backgroundMusicVolume_ = 1;
		float effectsVolume_ = 1;
		string backgroundMusic_;
		bool backgroundMusicLoops_;
		bool backgroundMusicPlaying_;
		bool backgroundMusicPaused_;

		public static SimpleAudioEngine sharedEngine()
		{
			if (shared_ == null)
				shared_ = new SimpleAudioEngine();
			return shared_;
		}

		public float backgroundMusicVolume { get { return backgroundMusicVolume_; } set { backgroundMusicVolume_ = value; } }
		public float effectsVolume { get { return effectsVolume_; } set { effectsVolume_ = value; } }

		public void setEffectsVolume(float volume)
		{
			effectsVolume_ = volume;
		}

		public void playBackgroundMusic(string file, bool loop)
		{
			backgroundMusic_ = file;
			backgroundMusicLoops_ = loop;
			backgroundMusicPlaying_ = true;
			backgroundMusicPaused_ = false;
		}

		public void stopBackgroundMusic()
		{
			backgroundMusicPlaying_ = false;
			backgroundMusicPaused_ = false;
		}

		public void pauseBackgroundMusic()
		{
			if (backgroundMusicPlaying_)
				backgroundMusicPaused_ = true;
		}

		public void resumeBackgroundMusic()
		{
			backgroundMusicPaused_ = false;
		}

		public bool isBackgroundMusicPlaying()
		{
			return backgroundMusicPlaying_ && !backgroundMusicPaused_;
		}

		public void preloadEffect(string file)
		{
			loadedEffects_.Add(file);
		}

		public void unloadEffect(string file)
		{
			loadedEffects_.Remove(file);
		}

		public CDSoundSource soundSourceForFile(string file)
		{
			return new CDSoundSource(file);
		}
	}
}
