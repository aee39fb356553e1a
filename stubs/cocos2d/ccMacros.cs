// Stand-in for the cocos2d-iphone 0.99 C# port (not available): ccMacros (CCDirector.h macros forwarded from the glue's global class)
namespace cocos2d
{
	public static class ccMacros
	{
		public static void CC_ENABLE_DEFAULT_GL_STATES()
		{
			NSObject.glEnableClientState(@global.GL_VERTEX_ARRAY);
			NSObject.glEnableClientState(@global.GL_COLOR_ARRAY);
			NSObject.glEnableClientState(@global.GL_TEXTURE_COORD_ARRAY);
			NSObject.glEnable(@global.GL_TEXTURE_2D);
		}

		public static void CC_DISABLE_DEFAULT_GL_STATES()
		{
			NSObject.glDisable(@global.GL_TEXTURE_2D);
			NSObject.glDisableClientState(@global.GL_COLOR_ARRAY);
			NSObject.glDisableClientState(@global.GL_TEXTURE_COORD_ARRAY);
			NSObject.glDisableClientState(@global.GL_VERTEX_ARRAY);
		}

		/// <summary>
		/// The cocos2d macro also picks a director type and sets orientation, FPS display and frame
		/// interval; this one does not.
		/// </summary>
		public static UIWindow CC_DIRECTOR_INIT()
		{
			UIWindow window = new UIWindow().initWithFrame(UIScreen.mainScreen().bounds);
			EAGLView glView = EAGLView.viewWithFrame(window.bounds(), NSObject.kEAGLColorFormatRGB565, 0, false);
			CCDirector.sharedDirector().setOpenGLView(glView);
			window.addSubview(glView);
			window.makeKeyAndVisible();
			return window;
		}

		public static void CC_DIRECTOR_END()
		{
			CCDirector.sharedDirector().end();
		}
	}
}
