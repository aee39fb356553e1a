/*
 * Connects XNA's device, content and touch panel to the cocos-style layer through static state.
 * Init stores the device and content manager, builds an orthographic projection over a fixed
 * 480x800 logical screen, and hands the content manager to the audio and texture classes.
 * ViewportToLCD maps logical points and rectangles to device pixels. Update polls the touch panel
 * each frame and sends began, moved, ended and cancelled events to UIView.touchDelegate. DrawFont
 * draws text at the current matrix's position and scale. The hackPortrait flag swaps axes
 * throughout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

public class XNAGlue : NSObject
{
	internal static GraphicsDevice graphicsDevice = null;
	
	internal static ContentManager contentManager = null;

	public static bool hackPortrait = false;
	
	internal static Matrix projectionMatrix;

	public static bool projectionMatrixModified = true;
	
	private static CGRect xnaViewport;

	#region Initialization

	/// <summary>
	/// The logical screen is always 480x800, whatever the back buffer size.
	/// </summary>
	public static CGSize ScreenSize
	{
		get
		{
			return new CGSize(480, 800);
		}
	}
	
	/// <summary>
	/// With hackPortrait set, width and height are read from the swapped viewport sides: an 800x480
	/// viewport gives DeviceWidth 480 and DeviceHeight 800.
	/// </summary>
	private static int DeviceWidth
	{
		get
		{
			if (hackPortrait == false)
			{
				return graphicsDevice.Viewport.Width;
			}
			else
			{
				return graphicsDevice.Viewport.Height;
			}
		}
	}

	private static int DeviceHeight
	{
		get
		{
			if (hackPortrait == false)
			{
				return graphicsDevice.Viewport.Height;
			}
			else
			{
				return graphicsDevice.Viewport.Width;
			}
		}
	}
	
	/// <summary>
	/// Set to 1 in Init, since dpiScale is 1; it scales the viewport origin offsets.
	/// </summary>
	private static float DeviceScale
	{
		get;
		set;
	}

	#region Init

	/// <summary>
	/// Must run once the device exists, because DeviceWidth and DeviceHeight read its viewport; the
	/// game calls it from LoadContent.
	/// </summary>
	public static void Init(GraphicsDevice device, ContentManager content)
	{
		graphicsDevice = device;
		contentManager = content;

		int deviceWidth = XNAGlue.DeviceWidth;
		int deviceHeight = XNAGlue.DeviceHeight;

		CGSize winSize = XNAGlue.ScreenSize;
		
		float dpiScale = 1.0f;
		// The viewport starts at 0,0, so every origin-offset term below works out to zero.
		xnaViewport = new CGRect(0, 0, winSize.width, winSize.height);
		DeviceScale = 1.0f / dpiScale;
        
		NSObject.glMatrixMode(120);
		NSObject.glLoadIdentity();
		glOrthof(xnaViewport.origin.x, 
		         xnaViewport.origin.x + xnaViewport.size.width, 
		         xnaViewport.origin.y, 
		         xnaViewport.origin.y + xnaViewport.size.height, 
		         1, 10000.0f);
		NSObject.glMatrixMode(121);
		
		SimpleAudioEngine.contentManager = contentManager;
		CCTexture2D.contentManager = contentManager;
		
		gl.SetDevice(graphicsDevice);
	}
	
	public static void glOrthof(float minx, float maxx, float miny, float maxy, float minz, float maxz)
	{
		projectionMatrixModified = true;
		// Multiplies onto the existing projectionMatrix instead of replacing it, and the right and
		// top bounds are one less than the values passed in.
		projectionMatrix *= Matrix.CreateOrthographicOffCenter(minx, maxx - 1, miny, maxy - 1, minz, maxz);
		
		if (hackPortrait)
		{
			// A quarter turn about Z lays the portrait logical space onto the landscape back
			// buffer.
			projectionMatrix *= Matrix.CreateRotationZ(MathHelper.PiOver2);
		}
	}
	
	public static void gluPerspective(float fovDegrees, float aspectRatio, float minz, float maxz)
	{
		projectionMatrixModified = true;
		// Degrees become radians, so 60 becomes Pi/3.
		projectionMatrix *= Matrix.CreatePerspectiveFieldOfView((fovDegrees * MathHelper.Pi) / 180.0f, aspectRatio, minz, maxz);
		
		if (hackPortrait)
		{
			projectionMatrix *= Matrix.CreateRotationZ(MathHelper.PiOver2);
		}
	}

	/// <summary>
	/// Removes the translation of the first matrix on NSObject.stack. It then scales from logical
	/// to device units, which is a factor of 1 when both are 480x800.
	/// </summary>
	public static Vector2 ViewportToLCD(Vector2 p)
	{
		p.X = p.X - NSObject.stack[0].M41;
		p.Y = p.Y - NSObject.stack[0].M42;

		Vector2 retPoint = new Vector2(
										p.X / xnaViewport.size.width * DeviceWidth - xnaViewport.origin.x * DeviceScale,
										p.Y / xnaViewport.size.height * DeviceHeight - xnaViewport.origin.y * DeviceScale
									   );

		if (hackPortrait)
		{
			// Portrait mapping: X becomes old Y, Y becomes DeviceWidth-1-old X, then X becomes
			// DeviceHeight-1-X. With DeviceWidth 480 and DeviceHeight 800, the point (10,20) goes
			// to (20,469) and then to (779,469).
			float swapX = DeviceWidth;
			float swapY = retPoint.X;
			retPoint.X = retPoint.Y;
			retPoint.Y = swapX - 1 - swapY;
			
			retPoint.X = DeviceHeight - 1 - retPoint.X;
		}
		else
		{
			// Flips Y so that it grows downward on the device.
			retPoint.Y = DeviceHeight - 1 - retPoint.Y;
		}

		return retPoint;
	}

	public static Rectangle ViewportToLCD(Rectangle r)
	{
		Rectangle retRect = new Rectangle();
		// Adding 0.5 before the int cast rounds non-negative values to the nearest pixel.
		retRect.X = (int)(r.X / xnaViewport.size.width * DeviceWidth - xnaViewport.origin.x * DeviceScale + 0.5f);
		retRect.Y = (int)(r.Y / xnaViewport.size.height * DeviceHeight - xnaViewport.origin.y * DeviceScale + 0.5f);

		retRect.Width = (int)(r.Width / xnaViewport.size.width * DeviceWidth + 0.5f);
		retRect.Height = (int)(r.Height / xnaViewport.size.height * DeviceHeight + 0.5f);

		if (hackPortrait)
		{
			int swapX = DeviceWidth;
			int swapY = retRect.X;
			retRect.X = retRect.Y;
			retRect.Y = swapX - 1 - swapY;
			
			retRect.X = DeviceHeight - 1 - retRect.X;

			// The mapped corner is the far one, so width and height are subtracted to reach the
			// top-left. Width and height are then exchanged, because the axes were swapped.
			retRect.Y = retRect.Y - retRect.Width;
			retRect.X = retRect.X - retRect.Height;
			
			swapX = retRect.Width;
			retRect.Width = retRect.Height;
			retRect.Height = swapX;
			
		}
		else
		{
			// After the flip, Y marks the rectangle's lower device edge, and subtracting the
			// height moves it to the top edge.
			retRect.Y = DeviceHeight - 1 - retRect.Y;

			retRect.Y = retRect.Y - retRect.Height;
		}

		return retRect;
	}
	#endregion

	public static Matrix ProjectionMatrix
	{
		get
		{
			return projectionMatrix;
		}
	}
	#endregion
	
	#region Input
	
	/// <summary>
	/// When set, Update returns at once, and the game also stops reading the Back button.
	/// </summary>
	public static bool DisableReadingTouchpad = false;
	
	enum TouchState
	{
		Pressed,
		Released,
		Moved,
		None,
	}
	
	/// <summary>
	/// Holds one UITouch per panel id across frames, so a moving finger keeps updating the same
	/// object. usedIds records the ids seen in the current frame.
	/// </summary>
	static Dictionary<int, UITouch> touches = new Dictionary<int, UITouch>();
	static List<int> usedIds = new List<int>();
	
	public static void Update(Game game, GameTime gameTime)
	{
		if (DisableReadingTouchpad)
		{
			return;
		}
		
		usedIds.Clear();

		#region Touches
		
		TouchCollection collection = TouchPanel.GetState();
		foreach (TouchLocation tl in collection)
		{
			usedIds.Add(tl.Id);
			
			UITouch currTouch = null;

			if (touches.ContainsKey(tl.Id))
			{
				currTouch = touches[tl.Id];
			}

            TouchState state = TouchState.None;
            if (tl.State == TouchLocationState.Pressed)
                state = TouchState.Pressed;
            else if (tl.State == TouchLocationState.Released)
                state = TouchState.Released;
            else if (tl.State == TouchLocationState.Moved)
                state = TouchState.Moved;

            float mx = tl.Position.X;
			float my = tl.Position.Y;

			UpdateMouseTouch(game, ref currTouch, mx, my, state);

			// UpdateMouseTouch nulls the touch on release or while the game is inactive, and
			// removing the entry lets that id start fresh.
			if (currTouch == null)
			{
				touches.Remove(tl.Id);
			}
			else
			{
				touches[tl.Id] = currTouch;
			}
		}
		
		// Loops over a copy of the keys because entries are removed inside the loop. Ids that
		// vanished without a Released state are ended at their last position.
		foreach (int id in new List<int>(touches.Keys))
		{
			if (!usedIds.Contains(id))
			{
				var mouseTouch = touches[id];
				
				float mx = mouseTouch.x;
				float my = mouseTouch.y;

				TouchState state = TouchState.Released;

                UpdateMouseTouch(game, ref mouseTouch, mx, my, state);

				touches.Remove(id);
			}
		}
		#endregion
	}

	private static void UpdateMouseTouch(Game game, ref UITouch mouseTouch, float mx, float my, TouchState state)
	{
		// Fixed at Portrait, so the switch below takes the default branch and keeps mx and my.
		var orientation = DisplayOrientation.Portrait;

        // A new touch is created only while the game is active. Otherwise an unknown id stays null
        // and no event is sent.
        if (game.IsActive && mouseTouch == null)
        {
            mouseTouch = new UITouch(0f, 0f);
        }

        if (mouseTouch != null)
        {
			if (hackPortrait)
			{
				// Rotates raw panel coordinates: with DeviceWidth 480, the raw point (700,100)
				// becomes (380,700).
				float swap = mx;
				mx = DeviceWidth - my;
				my = swap;
			}

			// Converts device pixels to logical units, which changes nothing when both are
			// 480x800.
			mx = ((mx + (xnaViewport.origin.x * DeviceScale)) * xnaViewport.size.width) / DeviceWidth;
			my = ((my + (xnaViewport.origin.y * DeviceScale)) * xnaViewport.size.height) / DeviceHeight;

			float width = UIScreen.mainScreen().bounds.width;
			float height = UIScreen.mainScreen().bounds.height;

			// The old position is saved first so that the Moved case can compare against it.
			mouseTouch.prevX = mouseTouch.x;
			mouseTouch.prevY = mouseTouch.y;
			
            switch (orientation)
            {
                case DisplayOrientation.LandscapeLeft:
                    mouseTouch.x = width - my;
                    mouseTouch.y = mx;
                    break;

                case DisplayOrientation.LandscapeRight:
                    mouseTouch.x = my;
                    mouseTouch.y = height - mx;
                    break;

                default:
                    mouseTouch.x = mx;
                    mouseTouch.y = my;
                    break;
            }
        }

		// While the game is inactive, any live touch is cancelled and dropped.
		if (!game.IsActive && mouseTouch != null)
        {
            UIView.touchDelegate.touchesCancelled(new NSSet().initWithObjects(mouseTouch), new UIEvent());
            
			mouseTouch = null;
        }

        if (mouseTouch != null)
        {
            if (state == TouchState.Pressed)
            {
                UIView.touchDelegate.touchesBegan(new NSSet().initWithObjects(mouseTouch), new UIEvent());
            }
            else if (state == TouchState.Released)
            {
                UIView.touchDelegate.touchesEnded(new NSSet().initWithObjects(mouseTouch), new UIEvent());
				mouseTouch = null;
            }
            else if (state == TouchState.Moved)
            {
				// Moves that leave the position unchanged send no event.
				if (mouseTouch.x != mouseTouch.prevX || mouseTouch.y != mouseTouch.prevY)
				{
                	UIView.touchDelegate.touchesMoved(new NSSet().initWithObjects(mouseTouch), new UIEvent());
				}
            }
        }
	}

	#endregion
	
	#region Font support
	
	public static void DrawFont(SpriteFont font, string text, Color color, int alignment = (int)NSObject.NSTextAlignment.NSTextAlignmentCenter, CGSize? dimensions = null)
	{
		// The text is placed at this matrix's translation mapped by ViewportToLCD. The scale is
		// the length of (M11,M12), which gives the matrix's X scale even when it is rotated.
		Matrix transformationMatrix = NSObject.glGetMatrix();

		Vector2 pos = new Vector2(transformationMatrix.M41, transformationMatrix.M42);

		pos = ViewportToLCD(pos);
		
		float rotation = 0.0f;
		
		float scale = 1.0f;
		
		Vector2 origin = Vector2.Zero;
		
		scale = (float)(System.Math.Sqrt(transformationMatrix.M11 * transformationMatrix.M11 + 
		                                 transformationMatrix.M12 * transformationMatrix.M12
		                                )
		               );
		scale *= DeviceScale;
		
		Vector2 screenSize;
		Vector2 size = font.MeasureString(text);
		// The measured height is padded by 15% plus 8 units.
		size.Y = size.Y * 1.15f + 8.0f;

		if (dimensions != null)
		{
			screenSize = ((CGSize)dimensions).ToVector2();
		}
		else
		{
			screenSize = size;
		}
		
		// In portrait, the text is not rotated, and alignment shifts X by the box width. Otherwise
		// it is rotated a quarter turn, so alignment shifts Y instead.
		if (hackPortrait)
		{
			if (alignment == (int) NSTextAlignment.NSTextAlignmentCenter)
			{
				// Centered text: the origin is at the half width, and the position moves by half
				// the scaled box, so the text centers in the box.
				origin.X = size.X / 2.0f;
				pos.X = pos.X + ((screenSize.X * scale) / 2.0f);
			}
			else if (alignment == (int) NSTextAlignment.NSTextAlignmentRight)
			{
				origin.X = size.X;
				pos.X = pos.X + ((screenSize.X * scale));
			}
			
			origin.Y = size.Y / 2.0f;
			pos.Y = pos.Y - ((screenSize.Y * scale) / 2.0f);
		}
		else
		{
			rotation = MathHelper.PiOver2;
			
			// Preserve alignment
			if (alignment == (int) NSTextAlignment.NSTextAlignmentCenter)
			{
				origin.X = size.X / 2.0f;
				pos.Y = pos.Y + ((screenSize.X * scale) / 2.0f);
			}
			else if (alignment == (int) NSTextAlignment.NSTextAlignmentRight)
			{
				origin.X = size.X;
				pos.Y = pos.Y + ((screenSize.X * scale));
			}
			
			origin.Y = size.Y / 2.0f;
			pos.X = pos.X + ((screenSize.Y * scale) / 2.0f);
		}
			
		// Begin sets its own blend state, so the previous one is saved here and restored after
		// End.
		BlendState oldBlendState = Cocos2DGame.graphicsDevice.BlendState;

		// Draw sprite batch, sorting front to back
        Cocos2DGame.batch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend, 
		                        SamplerState.LinearClamp, 
		                        Cocos2DGame.graphicsDevice.DepthStencilState, 
		                        Cocos2DGame.graphicsDevice.RasterizerState);

        Cocos2DGame.batch.DrawString(font, text, pos, color, rotation, origin, scale, SpriteEffects.None, 0);

        Cocos2DGame.batch.End();
		
		Cocos2DGame.graphicsDevice.BlendState = oldBlendState;
	}

	#endregion
}
