// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCDirector, the scene stack, frame timing, orientation and projection
using System;
using System.Collections.Generic;

namespace cocos2d
{
	public class CCDirector : NSObject
	{
		static CCDirector sharedDirector_;

		CCScene runningScene_;
		CCScene nextScene_;
		CCScene topScene_;
		readonly List<CCScene> scenesStack_ = new List<CCScene>();
		bool sendCleanupToScene_;

		EAGLView openGLView_;
		ccDeviceOrientation deviceOrientation_ = ccDeviceOrientation.kCCDeviceOrientationPortrait;
		ccDirectorProjection projection_ = ccDirectorProjection.CCDirectorProjection2D;

		bool isPaused_;
		bool nextDeltaTimeZero_;
		float dt_;
		DateTime lastUpdate_;
		bool hasLastUpdate_;
		double animationInterval_ = 1.0 / 60.0;
		double oldAnimationInterval_;
		bool animating_;
		bool glDefaultsSet_;

		public static CCDirector sharedDirector()
		{
			if (sharedDirector_ == null)
			{
				sharedDirector_ = new CCDirector();
			}
			return sharedDirector_;
		}

		#region Properties

		public CCScene runningScene
		{
			get { return runningScene_; }
		}

		// A scene that lives above the scene stack: it is running all the time and visited after the running scene.
		public CCScene topScene
		{
			get { return topScene_; }
			set
			{
				if (topScene_ == value)
				{
					return;
				}
				if (topScene_ != null && topScene_.isRunning_)
				{
					topScene_.onExit();
				}
				topScene_ = value;
				if (topScene_ != null && !topScene_.isRunning_)
				{
					topScene_.onEnter();
					topScene_.onEnterTransitionDidFinish();
				}
			}
		}

		public bool isPaused
		{
			get { return isPaused_; }
		}

		public float CCDirectorDeltaTime
		{
			get { return dt_; }
		}

		public EAGLView openGLView
		{
			get { return openGLView_; }
		}

		public ccDeviceOrientation deviceOrientation
		{
			get { return deviceOrientation_; }
		}

		public bool sendCleanupToScene
		{
			get { return sendCleanupToScene_; }
		}

		#endregion

		#region View, orientation, projection

		public void setOpenGLView(EAGLView view)
		{
			if (view == openGLView_)
			{
				return;
			}
			openGLView_ = view;
			// The dispatcher installs itself as the glue's touch delegate.
			CCTouchDispatcher.sharedDispatcher();
			setProjection(projection_);
		}

		/// <summary>
		/// Only the value is stored. cocos2d also turns the status bar to the new orientation
		/// through UIApplication.
		/// </summary>
		public void setDeviceOrientation(ccDeviceOrientation orientation)
		{
			deviceOrientation_ = orientation;
		}

		// The surface the glue renders into: portrait 480x800.
		public CGSize displaySize()
		{
			return XNAGlue.ScreenSize;
		}

		public CGSize winSize()
		{
			CGSize s = displaySize();
			if (deviceOrientation_ == ccDeviceOrientation.kCCDeviceOrientationLandscapeLeft ||
				deviceOrientation_ == ccDeviceOrientation.kCCDeviceOrientationLandscapeRight)
			{
				return new CGSize(s.height, s.width);
			}
			return s;
		}

		public void setProjection(ccDirectorProjection projection)
		{
			CGSize size = displaySize();
			switch (projection)
			{
				case ccDirectorProjection.CCDirectorProjection3D:
					NSObject.glMatrixMode(120);
					NSObject.glLoadIdentity();
					NSObject.gluPerspective(60, size.width / size.height, 0.5f, 1500.0f);
					NSObject.glMatrixMode(121);
					NSObject.glLoadIdentity();
					NSObject.gluLookAt(size.width / 2, size.height / 2, size.height / 1.1566f,
						size.width / 2, size.height / 2, 0,
						0.0f, 1.0f, 0.0f);
					break;

				default:
					NSObject.glMatrixMode(120);
					NSObject.glLoadIdentity();
					NSObject.glOrthof(0, size.width, 0, size.height, -1024, 1024);
					NSObject.glMatrixMode(121);
					NSObject.glLoadIdentity();
					break;
			}
			projection_ = projection;
		}

		// Rotates the game's landscape space into the portrait surface (the glue turns that into the landscape back buffer).
		void applyOrientation()
		{
			CGSize s = displaySize();
			float w = s.width / 2;
			float h = s.height / 2;

			switch (deviceOrientation_)
			{
				case ccDeviceOrientation.kCCDeviceOrientationPortraitUpsideDown:
					NSObject.glTranslatef(w, h, 0);
					NSObject.glRotatef(180, 0, 0, 1);
					NSObject.glTranslatef(-w, -h, 0);
					break;

				case ccDeviceOrientation.kCCDeviceOrientationLandscapeLeft:
					NSObject.glTranslatef(w, h, 0);
					NSObject.glRotatef(-90, 0, 0, 1);
					NSObject.glTranslatef(-h, -w, 0);
					break;

				case ccDeviceOrientation.kCCDeviceOrientationLandscapeRight:
					NSObject.glTranslatef(w, h, 0);
					NSObject.glRotatef(90, 0, 0, 1);
					NSObject.glTranslatef(-h, -w, 0);
					break;
			}
		}

		// UIKit coordinates (portrait surface, origin top-left) to the game's GL coordinates (origin bottom-left).
		public CGPoint convertToGL(CGPoint uiPoint)
		{
			CGSize s = displaySize();
			float newY = s.height - uiPoint.y;
			float newX = s.width - uiPoint.x;

			switch (deviceOrientation_)
			{
				case ccDeviceOrientation.kCCDeviceOrientationPortraitUpsideDown:
					return new CGPoint(newX, uiPoint.y);
				case ccDeviceOrientation.kCCDeviceOrientationLandscapeLeft:
					return new CGPoint(uiPoint.y, uiPoint.x);
				case ccDeviceOrientation.kCCDeviceOrientationLandscapeRight:
					return new CGPoint(newY, newX);
				default:
					return new CGPoint(uiPoint.x, newY);
			}
		}

		#endregion

		#region Timing

		public void calculateDeltaTime()
		{
			DateTime now = DateTime.Now;
			StdC.gettimeofday(ref now, null);

			if (nextDeltaTimeZero_ || !hasLastUpdate_)
			{
				dt_ = 0;
				nextDeltaTimeZero_ = false;
			}
			else
			{
				dt_ = (float)(now - lastUpdate_).TotalSeconds;
				if (dt_ < 0)
				{
					dt_ = 0;
				}
			}
			lastUpdate_ = now;
			hasLastUpdate_ = true;
		}

		public void setNextDeltaTimeZero(bool value)
		{
			nextDeltaTimeZero_ = value;
		}

		// Frame pacing belongs to the XNA game loop: these keep the state only.
		public void setAnimationInterval(double interval)
		{
			animationInterval_ = interval;
		}

		public void startAnimation()
		{
			animating_ = true;
			nextDeltaTimeZero_ = true;
		}

		public void stopAnimation()
		{
			animating_ = false;
		}

		public void pause()
		{
			if (isPaused_)
			{
				return;
			}
			oldAnimationInterval_ = animationInterval_;
			setAnimationInterval(1 / 4.0);
			isPaused_ = true;
		}

		public void resume()
		{
			if (!isPaused_)
			{
				return;
			}
			setAnimationInterval(oldAnimationInterval_);
			isPaused_ = false;
			dt_ = 0;
			nextDeltaTimeZero_ = true;
		}

		#endregion

		#region Scene management

		public void runWithScene(CCScene scene)
		{
			NSObject.NSAssert(scene != null, "Argument must be non-nil");
			NSObject.NSAssert(runningScene_ == null, "You can't run a scene if another scene is running. Use replaceScene or pushScene instead");
			pushScene(scene);
			startAnimation();
		}

		/// <summary>
		/// On an empty scene stack this stub adds the scene. cocos2d replaces the object at index
		/// count-1, so on an empty stack it raises a range exception.
		/// </summary>
		public void replaceScene(CCScene scene)
		{
			NSObject.NSAssert(scene != null, "Argument must be non-nil");
			sendCleanupToScene_ = true;
			if (scenesStack_.Count == 0)
			{
				scenesStack_.Add(scene);
			}
			else
			{
				scenesStack_[scenesStack_.Count - 1] = scene;
			}
			nextScene_ = scene;
		}

		public void pushScene(CCScene scene)
		{
			NSObject.NSAssert(scene != null, "Argument must be non-nil");
			sendCleanupToScene_ = false;
			scenesStack_.Add(scene);
			nextScene_ = scene;
		}

		public void popScene()
		{
			NSObject.NSAssert(runningScene_ != null, "A running Scene is needed");
			scenesStack_.RemoveAt(scenesStack_.Count - 1);
			if (scenesStack_.Count == 0)
			{
				end();
			}
			else
			{
				sendCleanupToScene_ = true;
				nextScene_ = scenesStack_[scenesStack_.Count - 1];
			}
		}

		void setNextScene()
		{
			bool runningIsTransition = runningScene_ is CCTransitionScene;
			bool newIsTransition = nextScene_ is CCTransitionScene;

			// A transition keeps the outgoing scene alive: it exits it itself.
			if (!newIsTransition && runningScene_ != null)
			{
				runningScene_.onExit();
				if (sendCleanupToScene_)
				{
					runningScene_.cleanup();
				}
			}

			runningScene_ = nextScene_;
			nextScene_ = null;

			// Coming out of a transition, the new scene has already entered.
			if (!runningIsTransition)
			{
				runningScene_.onEnter();
				runningScene_.onEnterTransitionDidFinish();
			}
		}

		/// <summary>
		/// Unlike cocos2d's drawScene, this stub does not compute the frame's delta time, tick the
		/// scheduler, clear the buffers or show the FPS. Delta time and scheduling therefore depend
		/// on calls made outside this method.
		/// </summary>
		public void drawScene()
		{
			if (nextScene_ != null)
			{
				setNextScene();
			}

			// Without a graphics device (tests) nothing is drawn.
			if (Cocos2DGame.graphicsDevice == null)
			{
				return;
			}

			if (!glDefaultsSet_)
			{
				NSObject.glEnable(@global.GL_BLEND);
				NSObject.glBlendFunc(@global.CC_BLEND_SRC, @global.CC_BLEND_DST);
				ccMacros.CC_ENABLE_DEFAULT_GL_STATES();
				glDefaultsSet_ = true;
			}

			NSObject.glPushMatrix();

			applyOrientation();

			if (runningScene_ != null)
			{
				runningScene_.visit();
			}
			if (topScene_ != null)
			{
				topScene_.visit();
			}

			NSObject.glPopMatrix();

			if (openGLView_ != null)
			{
				openGLView_.swapBuffers();
			}
		}

		/// <summary>
		/// Unlike cocos2d's end, this purges none of the shared caches, such as the cached bitmap
		/// font configurations.
		/// </summary>
		public void end()
		{
			if (runningScene_ != null)
			{
				runningScene_.onExit();
				runningScene_.cleanup();
			}
			runningScene_ = null;
			nextScene_ = null;
			scenesStack_.Clear();
			stopAnimation();
		}

		#endregion
	}
}
