// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCScene, CCTransitionScene and CCFadeTransition
namespace cocos2d
{
	public class CCScene : CCNode
	{
		public CCScene()
		{
		}

		public new static CCScene node()
		{
			return (CCScene)new CCScene().init();
		}

		public override object init()
		{
			base.init();
			CGSize s = CCDirector.sharedDirector().winSize();
			isRelativeAnchorPoint_ = false;
			anchorPoint_ = new CGPoint(0.5f, 0.5f);
			setContentSize(s);
			return this;
		}
	}

	// A scene that shows the switch from the running scene (out) to a new one (in). It keeps both scenes
	// outside its children: it enters the new one, and exits the old one when it is itself exited.
	public class CCTransitionScene : CCScene
	{
		protected CCScene inScene_;
		protected CCScene outScene_;
		protected float duration_;
		protected bool inSceneOnTop_ = true;
		bool sendCleanupToScene_;

		public CCTransitionScene initWithDuration(float t, CCScene s)
		{
			NSObject.NSAssert(s != null, "Argument scene must be non-nil");
			base.init();
			duration_ = t;
			inScene_ = s;
			outScene_ = CCDirector.sharedDirector().runningScene;
			NSObject.NSAssert(inScene_ != outScene_, "Incoming scene must be different from the outgoing scene");
			// Touches wait until the transition is over.
			CCTouchDispatcher.sharedDispatcher().setDispatchEvents(false);
			return this;
		}

		public override void draw()
		{
			if (inSceneOnTop_)
			{
				if (outScene_ != null)
				{
					outScene_.visit();
				}
				inScene_.visit();
			}
			else
			{
				inScene_.visit();
				if (outScene_ != null)
				{
					outScene_.visit();
				}
			}
		}

		public void finish()
		{
			inScene_.visible = true;
			inScene_.position = CGPoint.Zero;
			inScene_.scale = 1.0f;
			inScene_.rotation = 0.0f;

			if (outScene_ != null)
			{
				outScene_.visible = false;
				outScene_.position = CGPoint.Zero;
				outScene_.scale = 1.0f;
				outScene_.rotation = 0.0f;
			}

			schedule(new SEL("setNewScene"), 0);
		}

		public void setNewScene(float dt)
		{
			unschedule(new SEL("setNewScene"));
			CCDirector director = CCDirector.sharedDirector();
			sendCleanupToScene_ = director.sendCleanupToScene;
			director.replaceScene(inScene_);
			CCTouchDispatcher.sharedDispatcher().setDispatchEvents(true);
			if (outScene_ != null)
			{
				outScene_.visible = true;
			}
		}

		public void hideOutShowIn()
		{
			inScene_.visible = true;
			if (outScene_ != null)
			{
				outScene_.visible = false;
			}
		}

		public override void onEnter()
		{
			base.onEnter();
			inScene_.onEnter();
		}

		public override void onExit()
		{
			base.onExit();
			if (outScene_ != null)
			{
				outScene_.onExit();
			}
			inScene_.onEnterTransitionDidFinish();
		}

		public override void cleanup()
		{
			base.cleanup();
			if (sendCleanupToScene_ && outScene_ != null)
			{
				outScene_.cleanup();
			}
		}
	}

	// Fades the screen to a colour (black), then from it to the new scene.
	public class CCFadeTransition : CCTransitionScene
	{
		const int kSceneFade = 0x0FADEFAD;

		ccColor3B color_;
		float elapsed_;
		bool switched_;
		CCColorLayer layer_;

		public static CCFadeTransition transitionWithDuration(float d, CCScene s)
		{
			return new CCFadeTransition().initWithDuration(d, s, ccColor3B.ccBLACK);
		}

		public CCFadeTransition initWithDuration(float d, CCScene s, ccColor3B color)
		{
			base.initWithDuration(d, s);
			color_ = color;
			return this;
		}

		public override void onEnter()
		{
			base.onEnter();

			layer_ = CCColorLayer.layerWithColor(new ccColor4B(color_.r, color_.g, color_.b, 0));
			inScene_.visible = false;
			addChild(layer_, 2, kSceneFade);

			elapsed_ = 0;
			switched_ = false;
			schedule(new SEL("fadeStep"));
		}

		// First half: the colour layer fades in over the old scene; second half: it fades out over the new one.
		public void fadeStep(float dt)
		{
			elapsed_ += dt;
			float half = duration_ / 2;
			float t = half > 0 ? elapsed_ / half : 2;

			if (t < 1)
			{
				layer_.setOpacity((byte)(255 * t));
				return;
			}

			if (!switched_)
			{
				switched_ = true;
				hideOutShowIn();
			}

			if (t < 2)
			{
				layer_.setOpacity((byte)(255 * (2 - t)));
				return;
			}

			layer_.setOpacity(0);
			unschedule(new SEL("fadeStep"));
			finish();
		}

		public override void onExit()
		{
			base.onExit();
			removeChildByTag(kSceneFade, false);
		}
	}
}
