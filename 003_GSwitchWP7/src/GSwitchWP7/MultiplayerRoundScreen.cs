/*
 * Builds the end-of-round popup for multiplayer: a background, placing frames, a result sprite and
 * win-count label for each place, a title, and END and NEXT buttons. initWithPlacingToPlayer posts
 * MPRoundEnded and lays everything out in iPad coordinates scaled by yiPadToLocal. It records slot
 * positions and labels first, then calls addPlayerSprites to fill them from the place and win
 * dictionaries. The scene starts at scale 0 and ignores input until the popup-in animation calls
 * fadeInComplete. END goes back to the menu scene. NEXT plays a popup-out animation, then tells
 * the multiplayer level loader that the popup closed.
 */
using System;


namespace GSwitchWP7
{
	public class MultiplayerRoundScreen : CCScene
	{
		#region iPadFields
		private const int	OBJECTS_DEPTH						= 1	;
		private const int	SECOND_LAYER_DEPTH					= 2	;
		
		/// <summary>
		/// Both arrays are indexed by placing, with 0 as the winner. setSpritePosition and
		/// setTextPosition must fill all four entries before addPlayerSprites reads them.
		/// </summary>
		private CGPoint[]				_spritePositions				= new CGPoint[4];
		private CCLabel[]				_winTexts						= new CCLabel[4];

		private CCSpriteBatchNode				_batchNode;
		private CCMenu		_menu;
		private bool					_acceptInput;
		#endregion
		#region iPadProperties
		/// <summary>
		/// Scale factor from iPad layout units to the current screen; every hard-coded coordinate
		/// below is multiplied by it.
		/// </summary>
		private static float IPADTOLOCAL
		{
			get
			{
				return Manager.sharedManager().configuration.yiPadToLocal;
			}
		}
		
		private static float RIGHT_OFFSET
		{
			get { return 50*IPADTOLOCAL; }
		}


		public CCMenu menu { get { return _menu; } }
		#endregion
		#region iPadPublicMethods
		
		/// <summary>
		/// Shifts a point right by RIGHT_OFFSET, or by twice that in the right half of the iPad
		/// layout. Example with a factor of 1: x 600 becomes 700, and x 124.95 becomes 174.95.
		/// </summary>
		public CGPoint offsetPosition(CGPoint pos)
		{
			if (pos.x > 512 * IPADTOLOCAL)
			{
				pos.x += RIGHT_OFFSET * 2;
			}
			else
			{
				pos.x += RIGHT_OFFSET;
			}
			return pos;
		}
		
		/// <summary>
		/// Creates the sprite inside _batchNode from a named frame. The position passes through
		/// offsetPosition, so callers give raw layout coordinates.
		/// </summary>
		public CCSprite createSprite(CGPoint pos, string /*NSString* */frameName, CGPoint anchor)
		{
			CCSpriteFrame frame = Utils.getSpriteFrame(frameName);
			CCSprite ret = CCSprite.spriteWithBatchNode(_batchNode, frame.rect);
			ret.setDisplayFrame(frame);
			ret.anchorPoint = anchor;
			pos = offsetPosition(pos);
			ret.position = pos;
			_batchNode.addChild(ret, OBJECTS_DEPTH);
			
			return ret;
		}
		
		/// <summary>
		/// The default anchor (0,1) makes pos the sprite's top-left corner.
		/// </summary>
		public CCSprite createSprite(CGPoint pos, string /*NSString* */frameName)
		{
			return createSprite(pos,frameName,new CGPoint(0,1));
		}
		
		/// <summary>
		/// Type 1 gives a NEXT button wired to nextButtonClick; any other value gives END with
		/// endButtonClick. The position is truncated to whole units. Only the button's menuItem
		/// goes into _menu, which is what lets it receive touches.
		/// </summary>
		public void createButton(CGPoint pos, CGSize size, int type)
		{
			SEL selector = new SEL("endButtonClick");
			string text = NSObject.NSLocalizedString("END", "Multiplayer end screen");

			if (type == 1)
			{
				selector = new SEL("nextButtonClick");
				text = NSObject.NSLocalizedString("NEXT", "Multiplayer end screen");
			}
			
			pos = offsetPosition(pos);
			
			FramedSpriteButton button = FramedSpriteButton.framedSpriteButton("FramedSpriteButton1Desc","FramedSpriteButton1_ONDesc", this, selector);
			button.position = new CGPoint((int)pos.x, (int)pos.y);
			button.contentSize = size;
			
			this.addChild(button,SECOND_LAYER_DEPTH);
			
			float fontSize = 45 * IPADTOLOCAL;
			CCLabel label = CCLabel.labelWithString(text,new CGSize(button.contentSize.width,fontSize),0,"defaultFont",fontSize);
			button.setText(label, new CGPoint(-button.contentSize.width * 0.08f,-button.contentSize.height * 0.35f));
			
			_menu.addChild(button.menuItem);
		}
		
		public void setSpritePosition(CGPoint pos, int /*NSUInteger*/ index)
		{
			_spritePositions[index] = pos;
		}
		
		/// <summary>
		/// Languages other than English get a smaller font and a shift of 15 units to the right.
		/// The dashes are placeholder text that addPlayerSprites replaces. The label is
		/// right-aligned with anchor (1,0.5), so pos marks its right edge.
		/// </summary>
		public void setTextPosition(CGPoint pos, int /*NSUInteger*/ index)
		{
			int fontsize = 30;
			
			if (NSBundle.CurrentLanguage != "en")
			{
				fontsize = 27;
				pos.x += 15*IPADTOLOCAL;
			}
			
			_winTexts[index] = CCLabel.labelWithString("------------",new CGSize(300*IPADTOLOCAL,44*IPADTOLOCAL),1/*kCCTextAlignment_Right*/,"defaultFont", fontsize*IPADTOLOCAL);
			_winTexts[index].position = offsetPosition(pos);
			_winTexts[index].anchorPoint = new CGPoint(1,0.5f);
			_winTexts[index].color = new ccColor3B(153,251,255);
			this.addChild(_winTexts[index]);
		}
		
		/// <summary>
		/// The title is centred horizontally on the window whatever pos.x is. Its y is pos.y minus
		/// half the height, so pos.y is the title's top edge.
		/// </summary>
		public void createTitle(CGPoint pos, CGSize size)
		{
			CGSize winSize = CCDirector.sharedDirector().winSize();
			CGPoint position = new CGPoint(winSize.width * 0.5f,(int)(pos.y - size.height * 0.5f));
			FramedSprite titleSprite = null;
			titleSprite = FramedSpriteCache.framedSpriteWithName("FramedSprite_titleDesc");
			this.addChild(titleSprite, SECOND_LAYER_DEPTH);
			titleSprite.anchorPoint = new CGPoint(0.5f,0.5f);
			titleSprite.position = position;
			titleSprite.requestSize(size,kFramedSpriteRoundPreference.kFramedSpriteRoundClosest);
			
			CCLabel titleLabel = CCLabel.labelWithString(NSObject.NSLocalizedString("ROUND ENDED","Multiplayer end screen"), "defaultFont", 30f*IPADTOLOCAL);
			titleLabel.position = CGPoint.Zero;
			titleLabel.anchorPoint = new CGPoint(0.5f,0.5f);
			titleSprite.addChild(titleLabel,3);
		}
		
		/// <summary>
		/// Place 0 selects the large image. For example, placing 0 produces "race result_" + the
		/// player's id string + "_big.png", while other places drop "_big".
		/// </summary>
		public string /*NSString* */formatImageWithPlacing(int placing, Players playerId)
		{
			string i = placing == 0 ? "_big" : "";
			return NSString.stringWithFormat("race result_%@%@.png",Utils.playerIdToString(playerId),i);
		}
		
		/// <summary>
		/// Keys of placeToPlayer are 1-based places, so key 1 fills slot 0. Each player's wins are
		/// looked up in pidToWins by player id. Slots after the highest filled one get the
		/// kPlayerNone image. Example: with keys 1 and 2, max ends at 1, becomes 2, and slots 2 and
		/// 3 get empty images. With an empty dictionary max becomes 1, so slot 0 receives no
		/// sprite.
		/// </summary>
		public void addPlayerSprites(NSDictionary<NSNumber,Player> /*NSDictionary* */placeToPlayer, NSDictionary<NSNumber,NSNumber>/*NSDictionary */pidToWins)
		{
			int max = 0;
			foreach (var kvp in NSDictionaryExtensions.allKeys(placeToPlayer))
			{
				NSNumber key = kvp;
				int /*NSUInteger*/ index = key.intValue() - 1;
				Player value = placeToPlayer.objectForKey(key);
				
				this.createSprite(this._spritePositions[index],this.formatImageWithPlacing(index, value.playerId),CGPoint.Zero);
				
				int playerIdValue = (int)value.playerId;
				int wins = pidToWins.objectForKey(NSNumber.numberWithInt(playerIdValue)).intValue();
				
				// The localized template carries a <NUMBER_OF_WINS> token, which is turned into %d
				// so the win count can be formatted in.
				string text = NSObject.NSLocalizedString("<NUMBER_OF_WINS> WINS", "Multiplayer end screen");
				this._winTexts[index].setString(NSString.stringWithFormat(text.Replace("<NUMBER_OF_WINS>", "%d"),wins));
				
				if (max < index)
				{
					max = index;
				}
			}
			
			max++;
			
			for ( ; max < 4; ++max)
			{
				this.createSprite(this._spritePositions[max],this.formatImageWithPlacing(max,Players.kPlayerNone),CGPoint.Zero);
			}
		}
		#endregion
		public void dummySelector()
		{
		}
		
		/// <summary>
		/// Sets up the scene in order. Positions and labels are recorded before addPlayerSprites
		/// runs, because that method reads _spritePositions and _winTexts.
		/// </summary>
		public virtual object initWithPlacingToPlayer(NSDictionary<NSNumber,Player> /*NSDictionary* */placeToPlayer, NSDictionary<NSNumber,NSNumber> /*NSDictionary* */pidToWins)
		{
			if (base.init() != null)
			{
				NSNotificationCenter.defaultCenter().postNotificationName("MPRoundEnded", this);
				
				CGSize winSize = CCDirector.sharedDirector().winSize();
				_menu = CCMenu.menuWithItems(null);
				this.addChild(_menu, 10);
				
				// A full-window item placed at z 1000 in the menu and not drawn.
				CallbackButtonMenuItem button = (AbsorbMenuItem)new AbsorbMenuItem().init();
				_menu.addChild(button,1000);
				button.setRect(CGPoint.Zero,winSize);
				button.drawArea = false;
				string pngPath = Manager.sharedManager().bundle.pathForResource("MultiplayerRound-1.2","png");
				_batchNode = new CCSpriteBatchNode().initWithFile(pngPath, (uint)18/*capacity*/).autorelease();
				this.addChild(_batchNode, OBJECTS_DEPTH);
				
				float localScale = IPADTOLOCAL;
				
				FramedSprite background = null;
				background = FramedSpriteCache.framedSpriteWithName("FramedSprite1Desc");
				this.addChild(background, 0);
				background.anchorPoint = new CGPoint(0.5f,0.5f);
				background.requestSize(winSize,kFramedSpriteRoundPreference.kFramedSpriteRoundDownward);
				
				// Halving the window size gives its centre, where the background is placed.
				winSize.width *= 0.5f;
				winSize.height *= 0.5f;
				background.position = NSObject.ccpFromSize(winSize);
				
				this.createSprite(new CGPoint(69.45f * localScale, 653.5f * localScale),"multip_result_winner_frame.png");
				this.createSprite(new CGPoint(565.95f * localScale, 650f * localScale),"multip_result_player_frame.png");
				this.createSprite(new CGPoint(565.95f * localScale, 478.05f * localScale),"multip_result_player_frame.png");
				this.createSprite(new CGPoint(565.95f * localScale, 306.5f * localScale),"multip_result_player_frame.png");
				
				this.createButton(new CGPoint(263 * localScale, 89.05f * localScale),new CGSize(298.95f * localScale,98 * localScale),0);
				this.createButton(new CGPoint(752 * localScale, 89.05f * localScale),new CGSize(298.95f * localScale,98 * localScale),1);
				
				this.setSpritePosition(new CGPoint(574 * localScale, 196 * localScale),3);
				this.setSpritePosition(new CGPoint(574 * localScale, 366.05f * localScale),2);
				this.setSpritePosition(new CGPoint(574 * localScale, 537.05f * localScale),1);
				this.setSpritePosition(new CGPoint(124.95f * localScale, 212.1f * localScale),0);
				
				this.setTextPosition(new CGPoint(455.05f * localScale, 198.55f * localScale),0);
				this.setTextPosition(new CGPoint(938.05f * localScale, 195.55f * localScale),3);
				this.setTextPosition(new CGPoint(938.05f * localScale, 365.55f * localScale),2);
				this.setTextPosition(new CGPoint(938.05f * localScale, 538.5f * localScale),1);
				
				this.createTitle(new CGPoint(265.9f * localScale, 726 * localScale),new CGSize(529 * localScale,43 * localScale));
				this.addPlayerSprites(placeToPlayer,pidToWins);
				
				// These place badges are added after the player sprites at the same depth, so they
				// draw above them.
				this.createSprite(new CGPoint(703.45f * localScale, 277.55f * localScale),"race result_4th.png");
				this.createSprite(new CGPoint(699.45f * localScale, 449.5f * localScale),"race result_3rd.png");
				this.createSprite(new CGPoint(704.45f * localScale, 622 * localScale),"race result_2nd.png");
				this.createSprite(new CGPoint(332 * localScale, 323.55f * localScale),"race result_1st.png");
				
				// The scene stays at scale 0 with input off until the popup-in animation ends and
				// calls fadeInComplete.
				Utils.addPopupInAnimation(this,CCCallFunc.actionWithTarget(this, new SEL("fadeInComplete")));
				this.scale = 0f;
				_acceptInput = false;
			}
			
			return this;
		}
		
		public void fadeInComplete()
		{
			_acceptInput = true;
			SoundManager.sharedManager().playSound("gs_win.mp3");
		}
		
		public void endButtonClick(CCMenuItem /*CCMenuItem* */item)
		{
			if (_acceptInput)
			{
				SoundManager.sharedManager().playSound("gs_click.mp3");
				Manager.sharedManager().initMenuSceneFromDifferentState();
			}
		}
		
		/// <summary>
		/// Returns to the menu like END, but without the sound or the _acceptInput check.
		/// </summary>
		public void end()
		{
			Manager.sharedManager().initMenuSceneFromDifferentState();
		}
		
		/// <summary>
		/// Input is turned off at once, so more taps during the popup-out animation cannot start it
		/// again.
		/// </summary>
		public void nextButtonClick(CCMenuItem /*CCMenuItem* */item)
		{
			if (_acceptInput)
			{
				SoundManager.sharedManager().playSound("gs_click.mp3");
				
				Utils.addPopupOutAnimation(this,CCCallFunc.actionWithTarget(this, new SEL("next")));
				_acceptInput = false;
			}
		}
		
		/// <summary>
		/// Assumes the controller's loader is a MultiPlayerLevelLoader; the cast throws if it is
		/// not.
		/// </summary>
		public void next()
		{
			((MultiPlayerLevelLoader)Manager.sharedManager().controller.loader).popupClosed();
		}
	}//class
}
