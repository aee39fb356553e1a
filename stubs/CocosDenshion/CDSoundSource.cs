// Stand-in for CocosDenshion (not available; no audio device here): CDSoundSource, one playable sound that keeps its gain, pitch, looping and playing state
namespace CocosDenshion
{
	public class CDSoundSource : NSObject
	{
		readonly string file_;
		float gain_ = 1;
		float pitch_ = 1;
		bool looping_;
		bool playing_;

		internal CDSoundSource(string file)
		{
			file_ = file;
		}

		public float gain { get { return gain_; } set { gain_ = value; } }
		public float pitch { get { return pitch_; } set { pitch_ = value; } }
		public bool looping { get { return looping_; } set { looping_ = value; } }

		// With nothing rendered, a one-shot sound is over as soon as it starts; a looping one plays until stopped or paused.
		public bool isPlaying { get { return playing_ && looping_; } }

		public void play()
		{
			playing_ = true;
		}

		public void pause()
		{
			playing_ = false;
		}

		public void stop()
		{
			playing_ = false;
		}
	}
}
