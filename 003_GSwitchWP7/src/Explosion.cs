/*
 * Plays an explosion sound, pauses the music one second later, and polls every frame until the
 * sound is no longer playing. It then fades the music back in unless the controller is in
 * slowdown, and asks the controller to destroy the explosion.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

public class Explosion : CCNode
{
	private string _soundName;
	private SoundSource _src;
	
	public virtual object initWithSoundName(string soundName)
	{
		if (init() != null)
		{
			_soundName = soundName;
		}
		return this;
	}
	
	public void boom()
	{
		_src = SoundManager.sharedManager().playSound(_soundName);
		schedule(new SEL("pauseMusic"), 1f);
		schedule(new SEL("tick"));
	}
	
	public void pauseMusic()
	{
		SoundManager.sharedManager().pauseMusic();
		// Unscheduling inside its own callback makes the one-second pause run just once.
		unschedule(new SEL("pauseMusic"));
	}
	
	public void tick(float dt)
	{
		// A null source counts as finished, so the explosion ends on the first tick.
		if (_src == null || _src.state != SoundState.kSoundStatePlaying)
		{
			if (!Manager.sharedManager().controller.isSlowdown())
			{
				SoundManager.sharedManager().fadeInMusic(null);
			}
			unschedule(new SEL("tick"));
			Manager.sharedManager().controller.destroyExplosion();
		}
	}
	
	public void abruptStop()
	{
		_src.stop();
		SoundManager.sharedManager().unpauseMusic();
	}
}
