/*
 * Sound playback built from configuration data. SoundInfo reads volume, looping, a sample count
 * and optional fade times from a dictionary. SoundObject keeps maxSamples SoundSource slots for
 * one named sound and hands out the first slot that is stopped or fading out. A SoundSource
 * fetches its engine source lazily and tracks a state that the SoundManager's fade calls move from
 * fading in to playing to fading out to stopped.
 */
using System;
using cocos2d;

using CocosDenshion;

	public class SoundInfo : NSObject
	{
		#region Members
		private float _maxVolume;
		private float _fadeInDuration;
		private float _fadeOutDuration;
		private bool _loops;
		private int _maxSamples;
		#endregion
		#region Properties
		public float maxVolume
		{
			get
			{
				return this._maxVolume;
			}
		}
		
		public bool loops
		{
			get
			{
				return this._loops;
			}
		}
		
		public int maxSamples
		{
			get
			{
				return this._maxSamples;
			}
		}
		
		public float fadeInDuration
		{
			get
			{
				return this._fadeInDuration;
			}
		}
		
		public float fadeOutDuration
		{
			get
			{
				return this._fadeOutDuration;
			}
		}
		#endregion
		#region Methods
		public virtual object initWithDictionary(NSDictionary d)
		{
			if (base.init() != null) {
				this._maxVolume = d.objectForKey("volume").floatValue();
				this._loops = d.objectForKey("loop").boolValue();
				// maxPlayCount sets how many SoundSource slots SoundObject creates, which is the
				// limit on copies of this sound playing at once.
				this._maxSamples = d.objectForKey("maxPlayCount").intValue();
				object fadeInDurationObj = d.objectForKey("fadeInDuration");
				if (fadeInDurationObj != null) {
					this._fadeInDuration = fadeInDurationObj.floatValue();
				} else {
					// -1 marks a fade time that the dictionary does not give.
					this._fadeInDuration = -1.0f;
				}
				object fadeOutDurationObj = d.objectForKey("fadeOutDuration");
				if (fadeOutDurationObj != null) {
					this._fadeOutDuration = fadeOutDurationObj.floatValue();
				} else {
					this._fadeOutDuration = -1.0f;
				}
			}
			return this;
		}
		#endregion
	}
	
	public class SoundSource : NSObject
	{
		#region Members
		private CDSoundSource _sound;
		private SoundState _state;
		private float _pitch;
		private SoundObject _object;
		private float _elapsedTime;
		/// <summary>
		/// Set after fadeOut switches a gs_slide sound to its fade-out clip. requestSource then
		/// loads the fade-start clip for that slot.
		/// </summary>
		private bool isTempSource = false;
		#endregion
		#region Properties
		public SoundState state
		{
			get
			{
				return this._state;
			}
		}
		
		public CDSoundSource sound
		{
			get
			{
				return this._sound;
			}
		}
		
		public SoundObject @object
		{
			get
			{
				return this._object;
			}
		}
		
		public float pitch
		{
			get
			{
				return this._pitch;
			}
			set
			{
				this.setPitch(value);
			}
		}
		
		public float elapsedTime
		{
			get
			{
				return this._elapsedTime;
			}
			set
			{
				this._elapsedTime = value;
			}
		}
		#endregion
		#region Methods
		public virtual object initWithName(string name, SoundObject obj)
		{
			if (base.init() != null) {
				this._sound = null;
				this._state = SoundState.kSoundStateStopped;
				this._object = obj;
				this._pitch = 1.0f;
			}
			return this;
		}
		
		public override void dealloc()
		{
			if (this._sound != null) {
				this._sound.dealloc();
			}
			this._sound.release();
			base.dealloc();
		}
		
		/// <summary>
		/// Reads 0 when no engine source is attached. fadeOut relies on that to stop at once.
		/// </summary>
		public float volume
		{
			get
			{
				if (this._sound == null) {
					return 0.0f;
				}
				return this._sound.gain;
			}
			set
			{
				this.setVolume(value);
			}
		}
		
		public void setVolume(float volume)
		{
			if (this._sound != null) {
				this._sound.gain = volume;
			}
		}
		
		public void setPitch(float pitch)
		{
			this._pitch = pitch;
			if (this._sound != null) {
				this._sound.pitch = pitch;
			}
		}
		
		/// <summary>
		/// Marks the slot free once its source is gone or has stopped playing, so getSoundSource
		/// can reuse it.
		/// </summary>
		public void checkSoundCompletion()
		{
			if (this._sound == null || this._sound.isPlaying == false) {
				this._state = SoundState.kSoundStateStopped;
			}
		}
		
		public bool isPlaying
		{
			get
			{
				if (this._sound == null) {
					return false;
				}
				return this._sound.isPlaying;
			}
		}
		
		/// <summary>
		/// A slot that still holds a source, for example one taken while fading out, keeps that
		/// source. Only an empty slot loads the object's own file.
		/// </summary>
		public void requestSource()
		{
			if (this.isTempSource && this._object.name.StartsWith("gs_slide.")) {
				string name = this._object.name;
				{
					name = "gs_slide#fadestart";
					var engine = SimpleAudioEngine.sharedEngine();
					this._sound = engine.soundSourceForFile(name).retain();
				}
			}
			this.isTempSource = false;
			if (this._sound == null) {
				var engine = SimpleAudioEngine.sharedEngine();
				this._sound = engine.soundSourceForFile(this._object.name).retain();
			}
		}
		
		public void play()
		{
			if (this._sound != null) {
				this._sound.play();
			}
			this._state = SoundState.kSoundStatePlaying;
		}
		
		public void pause()
		{
			if (this._sound != null) {
				this._sound.pause();
			}
			this._state = SoundState.kSoundStatePaused;
		}
		
		public void stopSound()
		{
			if (this._sound != null) {
				this._sound.stop();
			}
			if (this._sound != null) {
				this._sound.release();
			}
			this._sound = null;
			this._state = SoundState.kSoundStateStopped;
		}
		
		/// <summary>
		/// Looping sounds are faded out through the SoundManager. Others are stopped and release
		/// their source at once.
		/// </summary>
		public void stop()
		{
			if (this._object.info.loops) {
				SoundManager.sharedManager().fadeOut(this);
			} else {
				this.stopSound();
			}
		}
		
		public void fadeIn()
		{
			this.setVolume(0.0f);
			this._elapsedTime = 0.0f;
			this._state = SoundState.kSoundStateFadingIn;
		}
		
		/// <summary>
		/// gs_slide sounds get an extra step: the current source is swapped for a dedicated
		/// fade-out clip, which starts playing right away.
		/// </summary>
		public void fadeOut()
		{
			this._elapsedTime = 0.0f;
			this._state = SoundState.kSoundStateFadingOut;
			if (this.volume <= 0.0f) {
				this.stopSound();
			} else {
				if (this._object.name.StartsWith("gs_slide.")) {
					string name = "gs_slide#fadeout";
					if (this._sound != null) {
						this._sound.stop();
						this._sound.release();
						this._sound = null;
					}
					var engine = SimpleAudioEngine.sharedEngine();
					this._sound = engine.soundSourceForFile(name).retain();
					if (this._sound != null) {
						this._sound.play();
						this.isTempSource = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Sets the full configured volume and returns the slot to the plain playing state.
		/// </summary>
		public void fadeInEnded()
		{
			this.setVolume(this._object.info.maxVolume);
			this._elapsedTime = 0.0f;
			this._state = SoundState.kSoundStatePlaying;
		}
		
		public void fadeOutEnded()
		{
			this._elapsedTime = 0.0f;
			this.stopSound();
		}
		#endregion
	}
	
	public class SoundObject : NSObject
	{
		#region Members
		private string _name;
		private SoundInfo _info;
		private NSMutableArray<SoundSource> _sounds;
		#endregion
		#region Properties
		public string name
		{
			get
			{
				return this._name;
			}
		}
		
		public SoundInfo info
		{
			get
			{
				return this._info;
			}
		}
		
		public NSArray<SoundSource> sounds
		{
			get
			{
				return this._sounds;
			}
		}
		#endregion
		#region Methods
		public virtual object initWithName(string name, NSDictionary info)
		{
			if (base.init() != null) {
				this._name = name;
				this._info = (SoundInfo)(new SoundInfo()).initWithDictionary(info);
				// One slot is built up front for each allowed sample. A maxPlayCount of 0 leaves
				// no slots, and play then always returns null.
				this._sounds = new NSMutableArray<SoundSource>().initWithCapacity(this._info.maxSamples);
				for (int i = 0; i < this._info.maxSamples; i++) {
					SoundSource sound = (SoundSource)new SoundSource().initWithName(name, this);
					this._sounds.addObject(sound);
				}
			}
			return this;
		}
		
		public override void dealloc()
		{
			this._info.release();
			this._info = null;
			for (int i = 0; i < this._sounds.count(); i++) {
				this._sounds.objectAtIndex(i).dealloc();
				this._sounds.objectAtIndex(i).release();
			}
			this._sounds = null;
			base.dealloc();
		}
		
		/// <summary>
		/// First updates every slot's state, then claims the first stopped or fading-out slot.
		/// Returns null when all slots are busy.
		/// </summary>
		public SoundSource getSoundSource()
		{
			foreach (SoundSource sound in this._sounds) {
				sound.checkSoundCompletion();
			}
			foreach (SoundSource sound in this._sounds) {
				if (sound.state == SoundState.kSoundStateStopped || sound.state == SoundState.kSoundStateFadingOut) {
					sound.requestSource();
					return sound;
				}
			}
			return null;
		}
		
		public SoundSource play()
		{
			SoundSource source = this.getSoundSource();
			if (source != null) {
				source.sound.looping = this._info.loops;
				source.play();
				// Looping sounds start through a SoundManager fade-in. One-shot sounds play as
				// they are.
				if (this._info.loops) {
					SoundManager.sharedManager().fadeIn(source);
				}
				return source;
			}
			return null;
		}
		#endregion
	}
