/*
 * Declares a triggered entity that adds nothing to XTriggeredEntity beyond an empty constructor.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public class ScreenFlash : XTriggeredEntity
{
	public ScreenFlash()
	{
	}
}
