/*
 * Two batch nodes: the tint one draws exactly as its base does, and the opaque one disables GL
 * capability 10 during its draw and re-enables it afterwards.
 */
namespace GSwitchWP7
{
	public class TintSpriteBatchNode : CCSpriteBatchNode
	{
		#region iPadVirtualOverloads
		public override void draw()
		{
			base.draw();
		}
		#endregion
	}//class
	
	public class OpaqueSpriteBatchNode : TintSpriteBatchNode
	{
		#region iPadVirtualOverloads
		public override void draw()
		{
			NSObject.glDisable(10);
			
			base.draw();
			
			NSObject.glEnable(10);
		}
		#endregion
	}//class
}
