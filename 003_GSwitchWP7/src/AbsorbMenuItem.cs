/// <summary>
/// Window-sized menu item that swallows touches: init gives it a hit rect the size of the screen,
/// and both its click and select handlers do nothing.
/// </summary>
public class AbsorbMenuItem : CallbackButtonMenuItem 
{
	public override object init ()
	{
		
		#region region_0
						if (base.initWithTarget (this, new SEL ("absorb"), new SEL ("absorb")) != null) {
							var screenSize = CCDirector.sharedDirector ().winSize ();
							this.setRect (new CGPoint (-screenSize.width * 0.5f, -screenSize.height * 0.5f), screenSize);
						}
						return this;
		#endregion
	}
	
	public void absorb (CallbackButtonMenuItem item)
	{
	}
	
	public override void click (CCMenuItem item)
	{
	}
}
