/*
 * Player-selection screen for multiplayer. Four touch areas toggle whether each coloured player
 * has joined, back returns to the menu, and go starts a level with the joined players. init fills
 * two sprite batch nodes and records sprites in tables by player or button and state. It then lays
 * out the hit rectangles and schedules tick. A player press flips that player's ready sprites and
 * enables go only when at least two are ready. tick flickers each idle player's overlay at random
 * intervals and sweeps a light bar up and down.
 */
namespace GSwitchWP7
{
	public class MultiplayerSelect : MCScene
	{
		#region iPadFields
		/// <summary>
		/// Added, unscaled, to the x of every sprite and hit rectangle on this screen.
		/// </summary>
		const int HORIZONTAL_OFFSET = 40;
		/// <summary>
		/// Length in seconds of one flicker of an idle player's overlay.
		/// </summary>
		const float UNFOCUS_TIME = 0.4f;

		CCSpriteBatchNode		_batchNode;
		CCSpriteBatchNode		_batchNode2;
		CCMenu		_menu;
		CCSprite						_light;

		/// <summary>
		/// Row is the player; column 0 is the idle flicker overlay, 1 the ready image and 2 the
		/// Ready label. A player counts as joined exactly when column 1 is visible.
		/// </summary>
		private	CCSprite[,]					_playerButtonSprites = new CCSprite[4, 3];
		/// <summary>
		/// Row 0 is back and row 1 is go. Columns are 0 pressed, 1 resting and 2 disabled; back has
		/// no disabled sprite.
		/// </summary>
		private	CCSprite[,]					_buttonSprites = new CCSprite[2, 3];

		private	MPTransparentMenuItem[]		_playerButtons = new MPTransparentMenuItem[4];
		private	MPSpriteMenuItem[]			_buttons = new MPSpriteMenuItem[2];

		/// <summary>
		/// A negative value is a countdown before the next flicker. Values from 0 to UNFOCUS_TIME
		/// play the flicker.
		/// </summary>
		private	float[] _unfocusTimers = new float[4];
		/// <summary>
		/// Both start at their defaults, so the first tick moves the light up from MAX_LIGHT_Y.
		/// Because it is already above target 0, it turns and heads down from then on.
		/// </summary>
		private float						_lightTarget;
		private bool						_lightGoingDown;
		#endregion

		#region iPadProperties
		public CCMenu menu { get { return _menu; } }
		
		/// <summary>
		/// The light starts at MAX_LIGHT_Y. Each new target lies up to 2200 scaled units beyond one
		/// of these limits, so the light travels well past the screen before it turns.
		/// </summary>
		static float	MIN_LIGHT_Y
		{
			get {return -400* Manager.sharedManager().configuration.iPadToLocal;}
		}

		static float MAX_LIGHT_Y
		{
			get {return 768* Manager.sharedManager().configuration.iPadToLocal;}
		}
		#endregion

		#region iPadPublicMethods
		/// <summary>
		/// The anchor is the bottom-left corner, and x is shifted by HORIZONTAL_OFFSET. Every
		/// sprite made this way is added to the given node.
		/// </summary>
		public CCSprite createFSSprite(CGPoint pos, string frameName, CCSpriteBatchNode node)
		{
			CCSpriteFrame frame = Utils.getSpriteFrame(frameName);
			CCSprite ret = CCSprite.spriteWithBatchNode(node, frame.rect);
			ret.setDisplayFrame(frame);
			ret.anchorPoint = new CGPoint(0,0);
			pos.x += HORIZONTAL_OFFSET;
			ret.position = pos;
			node.addChild(ret);
			
			return ret;
		}
		
		/// <summary>
		/// The row is the integer value of playerId. playerButtonSelected and goButtonClick use a
		/// touch area's tag as the row, so a player's enum value and the tag of its area must
		/// agree.
		/// </summary>
		public void setPlayerSprite(CCSprite sprite, Players playerId, int spriteType)
		{
			_playerButtonSprites[(int)playerId, spriteType] = sprite;
		}
		
		/// <summary>
		/// The sprite is also passed to the menu item, so _buttons must exist before this is
		/// called.
		/// </summary>
		public void setButtonSprite(CCSprite sprite, int button, int state)
		{
			_buttonSprites[button, state] = sprite;
			_buttons[button].setSprite(sprite, state);
		}
		
		/// <summary>
		/// A one-pixel frame stretched 800 scaled units wide. It is added right after the
		/// background and before the top layer in the same batch node.
		/// </summary>
		public void createLight()
		{
			CCSpriteFrame frame = Utils.getSpriteFrame("MPSelect_Light1Pixel");
			CCSprite ret = CCSprite.spriteWithBatchNode(_batchNode2, frame.rect);
			ret.setDisplayFrame(frame);
			ret.anchorPoint = new CGPoint(0,0);
			ret.position = new CGPoint(100 * Manager.sharedManager().configuration.iPadToLocal + HORIZONTAL_OFFSET, MAX_LIGHT_Y);

			ret.scaleX = 800* Manager.sharedManager().configuration.iPadToLocal;
			ret.opacity = 180;
			_batchNode2.addChild(ret);

			_light = ret;
		}
		
		/// <summary>
		/// Sets a wait of 2 to 5 seconds. For example, a random 0.5 gives -3.5, so the next flicker
		/// starts after 3.5 s of ticks.
		/// </summary>
		public void randomizeUnfocus(int index)
		{
			_unfocusTimers[index] = -2.0f - @global.CCRANDOM_0_1() * 3.0f;
		}
		#endregion
		#region iPadVirtualOverloads
		/// <summary>
		/// _batchNode2 sits at z -11, behind _batchNode at -10. The player sprites therefore draw
		/// over the background, light, top layer and buttons.
		/// </summary>
		public override object init()
		{
			if (base.init() != null)
			{
				_menu = CCMenu.menuWithItems(null);
				
				CCSprite sprite = null;
				string pngPath = Manager.sharedManager().bundle.pathForResource("MultiplayerSelect","png");
				_batchNode = new CCSpriteBatchNode().initWithFile(pngPath, (uint)18/*capacity:*/).autorelease();
				this.addChild(_batchNode, -10);
				
				pngPath = Manager.sharedManager().bundle.pathForResource("MultiplayerSelect2","png");
				_batchNode2 = new CCSpriteBatchNode().initWithFile(pngPath, (uint)18/*capacity:*/).autorelease();
				this.addChild(_batchNode2, -11);
				
				float localScale = Manager.sharedManager().configuration.iPadToLocal;
				
				_buttons[0] = (MPSpriteMenuItem)new MPSpriteMenuItem().initWithTarget(this, new SEL("backButtonClick"));
				_menu.addChild(_buttons[0]);
				
				_buttons[1] = (MPSpriteMenuItem)new MPSpriteMenuItem().initWithTarget(this, new SEL("goButtonClick"));
				_menu.addChild(_buttons[1]);
				
				for (int i = 0; i < 4; i++)
				{
					_playerButtons[i] = (MPTransparentMenuItem)new MPTransparentMenuItem().initWithTarget(this, new SEL("playerButtonClick"), new SEL("playerButtonSelected"));
					_playerButtons[i].tag = i;
					_menu.addChild(_playerButtons[i]);
				}
				
				// Vertical shift applied only to the hit rectangles, not to the sprites.
				float yOffset = -42.5f * Manager.sharedManager().configuration.iPadToLocal;

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_BG.png",_batchNode2);
				createLight();
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_TopLayer.png",_batchNode2);
				
				sprite = createFSSprite(new CGPoint(355,67),"MPSelect_Join.png",_batchNode2);
				sprite.anchorPoint = new CGPoint(1,0);
				sprite = createFSSprite(new CGPoint(371,67),"MPSelect_Join.png",_batchNode2);
				sprite.anchorPoint = new CGPoint(0,0);
				sprite = createFSSprite(new CGPoint(355,376),"MPSelect_Join.png",_batchNode2);
				sprite.anchorPoint = new CGPoint(1,0);
				sprite = createFSSprite(new CGPoint(371,376),"MPSelect_Join.png",_batchNode2);
				sprite.anchorPoint = new CGPoint(0,0);

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_blue_unfocus",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerBlue,0);

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_blue_ready",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerBlue,1);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_red_unfocus",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerRed,0);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_red_ready",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerRed,1);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_green_unfocus",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerGreen,0);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_green_ready",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerGreen,1);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_yellow_unfocus",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerYellow,0);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_yellow_ready",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerYellow,1);
				
				// The Ready labels sit at the same points and anchors as the Join sprites, one for
				// each player.
				sprite = createFSSprite(new CGPoint(355, 67),"MPSelect_Ready.png",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerGreen,2);
				sprite.anchorPoint = new CGPoint(1,0);
				sprite = createFSSprite(new CGPoint(371, 67),"MPSelect_Ready.png",_batchNode);
				sprite.anchorPoint = new CGPoint(0,0);
				setPlayerSprite(sprite,Players.kPlayerYellow,2);
				sprite = createFSSprite(new CGPoint(355, 376),"MPSelect_Ready.png",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerBlue,2);
				sprite.anchorPoint = new CGPoint(1,0);
				sprite = createFSSprite(new CGPoint(371, 376),"MPSelect_Ready.png",_batchNode);
				setPlayerSprite(sprite,Players.kPlayerRed,2);
				sprite.anchorPoint = new CGPoint(0,0);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_goBut_ON.png",_batchNode2);
				setButtonSprite(sprite, 1,0);

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_goBut_OFF.png",_batchNode2);
				setButtonSprite(sprite, 1,1);
				
				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_goBut_Disabled.png",_batchNode2);
				setButtonSprite(sprite, 1,2);

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_backBut_ON.png",_batchNode2);
				setButtonSprite(sprite, 0,0);

				sprite = createFSSprite(new CGPoint(0 * localScale, 0 * localScale),"MPSelect_backBut_OFF.png",_batchNode2);
				setButtonSprite(sprite, 0,1);
				
				// Each rectangle is given as a bottom-left corner and size in scaled layout units,
				// plus the same offsets as the sprites.
				_playerButtons[1].setRect(new CGPoint(85.025f * localScale + HORIZONTAL_OFFSET, 85.575f * localScale + yOffset),new CGSize(427.95f * localScale,302.95f * localScale));
				_playerButtons[3].setRect(new CGPoint(85.025f * localScale + HORIZONTAL_OFFSET, 389.525f * localScale + yOffset),new CGSize(427.95f * localScale,302.95f * localScale));
				_playerButtons[0].setRect(new CGPoint(513.025f * localScale + HORIZONTAL_OFFSET, 85.575f * localScale + yOffset),new CGSize(427.95f * localScale,302.95f * localScale));
				_playerButtons[2].setRect(new CGPoint(513.025f * localScale + HORIZONTAL_OFFSET, 389.525f * localScale + yOffset),new CGSize(427.95f * localScale,302.95f * localScale));
				_buttons[1].setRect(new CGPoint(400.95f * localScale + HORIZONTAL_OFFSET, 366.025f * localScale + yOffset),new CGSize(213 * localScale,141.95f * localScale));
				_buttons[0].setRect(new CGPoint(403.95f * localScale + HORIZONTAL_OFFSET , 271.55f * localScale + yOffset),new CGSize(208 * localScale,94 * localScale));
				
				// Initial state with nobody joined: overlays transparent, and ready images and
				// labels hidden.
				for (int i = 0; i < 4; i++)
				{
					_playerButtonSprites[i, 0].opacity = 0;
					_playerButtonSprites[i, 1].visible = false;
					_playerButtonSprites[i, 2].visible = false;
				}

				// Only the resting sprites stay visible. Hidden pressed and disabled sprites are
				// shown later by buttonSelected and setCustomEnable.
				for (int i = 0; i < 2; i++)
				{
					_buttonSprites[i, 0].visible = false;
					if (_buttonSprites[i, 2] != null)
					{
						_buttonSprites[i, 2].visible = false;
					}
				}

				// This goes through the setCustomEnable override, so go starts showing its
				// disabled sprite and ignores touches.
				_buttons[1].customEnable = false;
				
				this.addChild(_menu, 10);
				// tick runs every frame from here on and drives both the flicker and the light.
				this.schedule(new SEL("tick"));
				for (int i = 0; i < 4; i++)
				{
					randomizeUnfocus(i);
				}
			}
			
			return this;
		}
		
		public override void preDealloc()
		{
			for (int i = 0; i < 4; i++)
			{
				_playerButtons[i].release();
			}
			_buttons[0].release();
			_buttons[1].release();
			base.preDealloc();
		}
		#endregion
		#region iPadPublicMethods
		/// <summary>
		/// Left empty; playerButtonSelected does the work.
		/// </summary>
		public void playerButtonClick(MPTransparentMenuItem item)
		{
		}
		
		/// <summary>
		/// Called on both press and release. The isSelected test makes the toggle happen once, on
		/// press. The label follows the ready image, and go is enabled only when at least two
		/// players are ready. That call also resets go's sprite to resting or disabled.
		/// </summary>
		public void playerButtonSelected(MPTransparentMenuItem item)
		{
			if (item.isSelected)
			{
				SoundManager.sharedManager().playSound("gs_click.mp3");
	
				_playerButtonSprites[item.tag, 1].visible = !_playerButtonSprites[item.tag, 1].visible;
				_playerButtonSprites[item.tag, 2].visible = _playerButtonSprites[item.tag, 1].visible;
				
				int amm = 0;
				for (int i = 0; i < 4; i++)
				{
					if (_playerButtonSprites[i, 1].visible)
					{
						amm++;
					}
				}

				_buttons[1].customEnable = amm > 1;
			}
		}
		
		public void backButtonClick(MPSpriteMenuItem item)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			Manager.sharedManager().initMenuSceneFromDifferentState();
		}
		
		/// <summary>
		/// Passes the rows of joined players, in ascending order, as boxed numbers. Go accepts
		/// touches only when at least two are ready.
		/// </summary>
		public void goButtonClick(MPSpriteMenuItem item)
		{
			SoundManager.sharedManager().playSound("gs_click.mp3");
			
			NSMutableArray blueRedGreenYellow =  NSMutableArray.array();
			for (int i = 0; i < 4; i++)
			{
				if (_playerButtonSprites[i, 1].visible)
				{
					blueRedGreenYellow.addObject(@global.NSN_I(i));
				}
			}

			Manager.sharedManager().initMultiPlayerLevel(blueRedGreenYellow);
		}
		#endregion
		/// <summary>
		/// Light speed in scaled units per second. With a factor of 1 and a 1/60 s frame, the light
		/// moves 20 units per frame.
		/// </summary>
		static float LIGHT_SPEED
		{
			get{return 1200.0f * Manager.sharedManager().configuration.iPadToLocal;}
		}
		/// <summary>
		/// Idle overlay: the timer is clamped to 0..0.4, and the opacity is |2·sin(2π·t/0.4)|
		/// capped at 1. Example: t 0.05 gives 2·0.707 = 1.41, capped to full 255. t 0.2 gives 0,
		/// transparent, and any negative t also gives 0. This makes two flashes per flicker.
		/// Passing 0.4 starts a new random wait.
		/// </summary>
		public void tick(float delta)
		{
			for (int i = 0; i < 4; i++)
			{
				if (_playerButtonSprites[i, 1].visible)
				{
					_playerButtonSprites[i, 0].visible = false;
				}
				else
				{
					_playerButtonSprites[i, 0].visible = true;
					_unfocusTimers[i] += delta;
					if (_unfocusTimers[i] > UNFOCUS_TIME)
					{
						randomizeUnfocus(i);
					}
					float val = StdC.clampf(_unfocusTimers[i], 0.0f, UNFOCUS_TIME);
					float v = StdC.sin(val / UNFOCUS_TIME * 3.1415927f * 2.0f);
					v *= 2.0f;

					v = StdC.clampf(StdC.fabs(v), 0.0f, 1.0f);
					_playerButtonSprites[i, 0].opacity = (byte)(v * 255.0f);
				}
			}
			
			// When the light passes its target it reverses and picks a new target beyond the
			// opposite limit.
			float spd = (LIGHT_SPEED * delta);
			if (_lightGoingDown)
			{
				_light.position = new CGPoint(_light.position.x, _light.position.y - spd);
				if (_light.position.y < _lightTarget)
				{
					_lightGoingDown = false;
					_lightTarget = MAX_LIGHT_Y + @global.CCRANDOM_0_1() * 2200.0f * Manager.sharedManager().configuration.iPadToLocal;
				}
			}
			else
			{
				_light.position = new CGPoint(_light.position.x, _light.position.y + spd);
				if (_light.position.y > _lightTarget)
				{
					_lightGoingDown = true;
					_lightTarget = MIN_LIGHT_Y - @global.CCRANDOM_0_1() * 2200.0f * Manager.sharedManager().configuration.iPadToLocal;
				}
			}
		}
	}//class
}
