using System;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public class Cocos2DGame : Game
{
	private GraphicsDeviceManager graphics;
	#if true
	private UIApplicationDelegate appDelegate;
	#endif
	
	public static SpriteBatch batch;
	public static GraphicsDevice graphicsDevice;
	private XBoxLIVE xboxLive;
	
	#region AppDelegate
	
	public UIApplicationDelegate AppDelegate
	{
		get
		{
			return appDelegate;
		}
	}
	
	#endregion
	
	#region GraphicsDeviceManager

	public GraphicsDeviceManager GraphicsDeviceManager
	{
		get
		{
			return graphics;
		}
	}

	#endregion
	
	public static Cocos2DGame instance;

	public Cocos2DGame(UIApplicationDelegate appDelegate, bool enableXboxLive = false)
	{
		instance = this;
		this.appDelegate = appDelegate;
		
		Content.RootDirectory = "Content";
		
		UIApplication._delegate = appDelegate;
		UIApplication._game = this;
		
		if (Microsoft.Devices.Environment.DeviceType == DeviceType.Emulator)
		{
			enableXboxLive = false;
		}
		if (enableXboxLive)
		{
			xboxLive = new XBoxLIVE();
		}

		graphics = new GraphicsDeviceManager(this);

		graphics.IsFullScreen = true;
		graphics.PreferredBackBufferFormat = SurfaceFormat.Color;
		graphics.PreferredBackBufferWidth = 800;
		graphics.PreferredBackBufferHeight = 480;
		XNAGlue.hackPortrait = true;
        graphics.SupportedOrientations = Microsoft.Xna.Framework.DisplayOrientation.LandscapeLeft;
		
		// Support 30fps
        TargetElapsedTime = System.TimeSpan.FromTicks(348333);
	}

	protected override void Initialize()
	{
		try
		{
			// xboxLive shows a prompt, call first to make sure it is immediately visible
			if (xboxLive != null)
			{
				xboxLive.Initialize(this);
			}

			Components.Add(new XnaTaskQueue(this));

			base.Initialize();
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	protected override void OnActivated(object sender, System.EventArgs args)
	{
		try
		{
			base.OnActivated(sender, args);

			if (isActivated)
			{
				return;
			}
			else
			{
				isActivated = true;
				
				SentUIApplicationEvent("applicationWillEnterForeground");
				SentUIApplicationEvent("applicationSignificantTimeChange");
				SentUIApplicationEvent("applicationDidBecomeActive");
			}
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	bool isActivated = false;
	
	protected override void OnDeactivated(object sender, System.EventArgs args)
	{
		try
		{
			if (!isActivated)
			{
				return;
			}
			else
			{
				isActivated = false;
				
				SentUIApplicationEvent("applicationWillResignActive");
				SentUIApplicationEvent("applicationDidEnterBackground");
				
				base.OnDeactivated(sender, args);
			}
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	protected override void OnExiting(object sender, System.EventArgs args)
	{
		try
		{
			if (!isActivated)
			{
				return;
			}
			else
			{
				isActivated = false;
				
				SentUIApplicationEvent("applicationWillResignActive");
				SentUIApplicationEvent("applicationDidEnterBackground");
				
				base.OnExiting(sender, args);
			}
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	bool SentUIApplicationEvent(string name)
	{
		SEL sel  = new SEL(name);
		if (ObjectRTTID.respondsToSelector(appDelegate, sel))
		{
			ObjectRTTID.performSelector(appDelegate, sel, UIApplication.sharedApplication());
			return true;
		}
		else
		{
			return false;
		}
	}

	#region Debugging
	
	private static string debugText = "";
	
	public static void DebugText(string text)
	{
		debugText += text;
	}
	
	#endregion
	
	#region LoadContent

	protected override void LoadContent()
	{
		try
		{
			// Quick hack to display the splash screen
			try
			{
				Texture2D splashScreen = Content.Load<Texture2D>("SplashScreenImage");
				SpriteBatch spriteBatch = new SpriteBatch(GraphicsDevice);

				spriteBatch.Begin();
				spriteBatch.Draw(splashScreen, new Vector2(0.0f, 0.0f), Color.White);
				spriteBatch.End();

				GraphicsDevice.Present();
			}
			catch (Exception)
			{
			}

			XNAGlue.Init(GraphicsDevice, Content);

			batch = new SpriteBatch(GraphicsDevice);
			graphicsDevice = GraphicsDevice;

			bool launched = false;
			SEL sel1  = new SEL("application");
			if (ObjectRTTID.respondsToSelector(appDelegate, sel1))
			{
				ObjectRTTID.performSelector(appDelegate, sel1, UIApplication.sharedApplication(), null);
				launched = true;
			}
			SEL sel2  = new SEL("applicationDidFinishLaunching");
			if (ObjectRTTID.respondsToSelector(appDelegate, sel2))
			{
				ObjectRTTID.performSelector(appDelegate, sel2, UIApplication.sharedApplication());
				launched = true;
			}
			
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}

	protected override void UnloadContent()
	{
	}
	#endregion

	bool prevBackButtonDown = false;
	
	#region Update
	
	protected override void Update(GameTime gameTime)
	{
		try
		{
			bool backButtonDown = false;
			
			if (!XNAGlue.DisableReadingTouchpad)
			{
				GamePadState padState = GamePad.GetState(PlayerIndex.One);
				if (padState.Buttons.Back == ButtonState.Pressed)
				{
					backButtonDown = true;
				}
			}
			
			if (backButtonDown && !prevBackButtonDown)
			{
				bool handled = SentUIApplicationEvent("applicationBackButton");
				
				if (!handled)
				{
					this.Exit();
				}
			}
			
			prevBackButtonDown = backButtonDown;

			debugText = "";
			
			XNAGlue.Update(this, gameTime);
		
			// Get frame time
			float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
			
			CCDirector.sharedDirector().calculateDeltaTime();
			if (!CCDirector.sharedDirector().isPaused)
			{
				float directorDeltaTime = CCDirector.sharedDirector().CCDirectorDeltaTime;
				float scheduleUpdateDeltaXna = (directorDeltaTime == 0.0f) ? 0.0f : dt;
				CCScheduler.sharedScheduler().tick(scheduleUpdateDeltaXna);
			}

			XBoxLIVE.DisplayTitleUpdateMessageIfRequired();
			
			try
			{
				base.Update(gameTime);
			}
			catch (GameUpdateRequiredException e)
			{
				XBoxLIVE.HandleGameUpdateRequired(e);
			}
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	#endregion
	
	#region Draw

	protected override void Draw(GameTime gameTime)
	{
		try
		{
			GraphicsDevice.Clear(gl.clearColor);

			int depth = NSObject.glGetMatrixStackCurDepth();

			CCDirector.sharedDirector().drawScene();

			NSObject.NSAssert(NSObject.glGetMatrixStackCurDepth() == depth);

			base.Draw(gameTime);
		}
		catch (Exception e)
		{
			NSObject.NotifyUncaughtException(e);
			if (System.Diagnostics.Debugger.IsAttached)
			{
				throw;
			}
		}
	}
	
	#endregion
}
