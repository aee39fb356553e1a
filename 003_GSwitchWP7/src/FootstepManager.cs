/*
 * Drives two looping speed sounds from the front player's horizontal speed. initWithSoundList
 * reads a setup plist for thresholds and a second plist listing the two sound files. tick plays
 * the first loop at low speed, the second above the threshold, and neither at or above 800. A
 * switch between loops goes through a one-second cross-fade that uses the same _elapsedTime clock
 * tick advances. While a loop stays in its band, its pitch rises with time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

    public class FootstepManager : CCNode
    {
        /// <summary>
        /// At or below this speed the first loop plays; above it and below _sonicBoomStartValue the
        /// second loop plays.
        /// </summary>
        private float _secondSpeedLoopStartValue;
        private float _sonicBoomStartValue;
        private float _pitchIncrease;
        /// <summary>
        /// Advanced by dt on every tick and reset only by crossFadeSoundSource, so during a fade it
        /// measures the time since the fade began.
        /// </summary>
        private float _elapsedTime = 0;

        private CDSoundSource _firstSpeedLoop;
        private CDSoundSource _secondSpeedLoop;

		
		private float _fadeDuration;
		private CDSoundSource _fadeInSound;
		private CDSoundSource _fadeOutSound;
		/// <summary>
		/// While true, tick only updates the fade gains and skips all speed-band checks.
		/// </summary>
		private bool _crossFading;

        public void setupInitialValues(NSDictionary initialValues)
        {
			_secondSpeedLoopStartValue = initialValues.objectForKey("secondLoopSpeedValue").floatValue();
			_sonicBoomStartValue = 800f;
			_pitchIncrease = initialValues.objectForKey("pitchIncrease").floatValue();
        }

        public void setupSounds(NSArray sounds)
        {
			SimpleAudioEngine audioEngine = SimpleAudioEngine.sharedEngine();
            // The files come from indexes 0 and 1 of the list. Both sources are retained here,
            // released in dealloc, and set to loop so they keep playing until tick stops them.
            _firstSpeedLoop = audioEngine.soundSourceForFile((string)sounds.objectAtIndex(0)).retain();
            _firstSpeedLoop.looping = true;
            _secondSpeedLoop = audioEngine.soundSourceForFile((string)sounds.objectAtIndex(1)).retain();
            _secondSpeedLoop.looping = true;
        }


		public void crossFadeSoundSource(CDSoundSource playingSound, CDSoundSource soundToPlay)
		{
			// A request made while a fade is running is ignored, so the current pair finishes
			// before another switch can start.
			if (!_crossFading)
			{
				_crossFading = true;
				_fadeOutSound = playingSound;
				_fadeInSound = soundToPlay;
				// The incoming loop starts silent and rises to full gain over _fadeDuration.
				// _elapsedTime is reset so the fade starts at t = 0.
				_fadeInSound.gain = 0;
				_fadeInSound.play();
				_fadeDuration = 1f;
				_elapsedTime = 0;
			}
		}

        public virtual object initWithSoundList(string soundList, string setupList)
        {
            if (init() != null)
            {
                string path = NSBundle.mainBundle().pathForResource(setupList, "plist", null);
                NSDictionary setupDictionary = NSDictionary.dictionaryWithContentsOfFile(path);
                setupInitialValues(setupDictionary);

                path = NSBundle.mainBundle().pathForResource(soundList, "plist", null);
                NSArray soundsArray = NSArray.arrayWithContentsOfFile(path);
                setupSounds(soundsArray);
                _elapsedTime = 0;
            }
            return this;
        }

        public override void dealloc()
        {
            _firstSpeedLoop.release();
            _secondSpeedLoop.release();
            base.dealloc();
        }

        public void tick(float dt)
        {
            Player player = Manager.sharedManager().controller.frontPlayer;
            float currentSpeed = player.speed.getSpeed().x;

			// cross fade
			if (_crossFading)
			{
				// Both gains use the same clamped fraction t. For example, 0.5 s into the 1 s fade
				// gives 0.5 each; at 0.95 s the incoming gain is 0.95 and the outgoing gain is
				// 0.05.
				_fadeInSound.gain = Utils.lerp(0f, 1f, StdC.clampf(_elapsedTime / _fadeDuration, 0f, 1f));
				_fadeOutSound.gain = Utils.lerp(1f, 0f, StdC.clampf(_elapsedTime / _fadeDuration, 0f, 1f));

				bool playFadeIn = false;
				bool stopFadeOut = false;
				// The fade ends only when the outgoing gain is under 0.1, which stops that loop,
				// and the incoming gain is above 0.9. With a 1 s fade both become true once t
				// passes 0.9.
				if (_fadeOutSound.gain < 0.1f)
				{
					_fadeOutSound.stop();
					stopFadeOut = true;
				}
				if (_fadeInSound.gain > 0.9f)
				{
					playFadeIn = true;
				}
				
				if (playFadeIn)
				{
					if (stopFadeOut)
					{
						_crossFading = false;
					}
				}
			}
            else if (currentSpeed <= _secondSpeedLoopStartValue)
            {
                if (_secondSpeedLoop.isPlaying)
                {
					crossFadeSoundSource(_secondSpeedLoop, _firstSpeedLoop);
                }
                else if (!_firstSpeedLoop.isPlaying)
                {
                    _firstSpeedLoop.pitch = 1;
                    _firstSpeedLoop.gain = 1;
                    _firstSpeedLoop.play();
                }
                else
                {
                    _firstSpeedLoop.pitch += dt * _pitchIncrease;
                }
            }
            else if (currentSpeed> _secondSpeedLoopStartValue && currentSpeed < _sonicBoomStartValue)
            {
                if (_firstSpeedLoop.isPlaying)
                {
					crossFadeSoundSource(_firstSpeedLoop, _secondSpeedLoop);
                }
                else if (!_secondSpeedLoop.isPlaying)
                {
                    _secondSpeedLoop.pitch = 1;
                    _secondSpeedLoop.gain = 1;
                    _secondSpeedLoop.play();
                }
                else
                {
                    _secondSpeedLoop.pitch += dt * _pitchIncrease;
                }
            }
            else if (currentSpeed>=_sonicBoomStartValue)
            {
                _firstSpeedLoop.stop();
                _secondSpeedLoop.stop();
            }
            _elapsedTime += dt;
        }

        public void stopAllSounds()
        {
            _firstSpeedLoop.pause();
            _secondSpeedLoop.pause();
        }

        public void resumeAllSounds()
        {
            // Both loops are played here. On the next tick the band check then cross-fades away
            // from the loop that does not match the current speed.
            _firstSpeedLoop.play();
            _secondSpeedLoop.play();
        }
    }
