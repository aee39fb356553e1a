/*
 * Runs the player's shield power-up: a menu button, a neon bar and shield icon on the controller,
 * a purchase count label, and an animated shield sprite attached to the front player. Pressing the
 * button uses one stored shield if there is one, or pauses the game and offers a purchase popup.
 * Store notifications registered in init bring the result back here. A scheduled tick advances the
 * animation and moves the state from disabled to powering to shielding. setVisible, tick and
 * startShield work on the sprites built in connectToController, so that call comes first.
 */
using Microsoft.Xna.Framework.Graphics;

public class PlayerShield : CCNode
{
	private CCMenuItemSprite _button;

	/// <summary>
	/// Drives tick's switch; any value other than kShieldDisabled counts as enabled in isEnabled.
	/// </summary>
	private ShieldState _state;

	/// <summary>
	/// Seconds spent in the current state; it only advances while the level runs unpaused.
	/// </summary>
	private float _elapsedTime;

	/// <summary>
	/// The neon light's full texture rect, captured at setup so powering can restore the whole bar.
	/// </summary>
	private CGRect _fullBarRect;

	private CCSprite _neonLight;

	private CCSprite _shield;

	private CCBitmapFontAtlas _countLabel;

	private SoundSource _shieldSound;

	private Animation _fxAnim;

	/// <summary>
	/// The shield effect shown on the front player; this object owns it and releases it in dealloc
	/// or disconnectFormController.
	/// </summary>
	private CCSprite _sprite;

	public ShieldState state
	{
		get { return (_state); }
	}

	public float elapsedTime
	{
		get { return (_elapsedTime); }
	}

	public override object init()
	{
		// Starts with the shield off and ticking every frame, and listens for both store results
		// so a purchase started from the popup reports back here.
		if (base.init() != null)
		{
			_state = ShieldState.kShieldDisabled;
			base.schedule(new SEL("tick"));
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("purchaseSucceeded"), "STORE_PURCHASE_SUCCEEDED", null);
			NSNotificationCenter.defaultCenter().addObserver(this, new SEL("purchaseFailed"), "STORE_PURCHASE_FAILED", null);
		}
		return this;
	}

	public override void dealloc()
	{
		if (_sprite != null)
		{
			_sprite.release();
		}
		base.dealloc();
		NSNotificationCenter.defaultCenter().removeObserver(this, "STORE_PURCHASE_SUCCEEDED", null);
		NSNotificationCenter.defaultCenter().removeObserver(this, "STORE_PURCHASE_FAILED", null);
	}

	public void shieldButtonPressed()
	{
		// Only starts from the disabled state during a running, unpaused level, so repeated
		// presses do not stack shields.
		if (_state == ShieldState.kShieldDisabled && Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning && !Manager.sharedManager().controller.gamePaused)
		{
			start();
		}
	}

	public void updateShieldCount()
	{
		// Reads how many shields the store holds; a count of 0 hides the label instead of showing
		// "0".
		int num = StoreManager.sharedStoreManager().productQuantity("com.norronor.gravityguywp7.shield");
		string countText = NSString.stringWithFormat("%d", num);
		_countLabel.setString(countText);
		if (num == 0)
		{
			_countLabel.visible = false;
		}
		else
		{
			_countLabel.visible = true;
		}
	}

	public void connectToController(Controller c)
	{
		CGSize winSize = CCDirector.sharedDirector().winSize();
		CCSpriteFrame spriteFrame = Utils.getSpriteFrame("ShieldBaseHighlight.png");
		CCSprite highlightSprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
		spriteFrame = Utils.getSpriteFrame("ShieldBase.png");
		CCSprite baseSprite = CCSprite.spriteWithSpriteFrame(spriteFrame);
		_button = ((CCMenuItemSprite)new CCMenuItemSprite().initFromNormalSprite(highlightSprite, baseSprite, null, this, new SEL("shieldButtonPressed"))).autorelease();
		// Offsets from the window centre: with a window 480 wide and a sprite 80 wide, x = -240 +
		// 40 = -200, putting the button's edge on the window's left edge; y does the same for the
		// top.
		_button.position = new CGPoint((0f - winSize.width) * 0.5f + highlightSprite.contentSize.width * 0.5f, winSize.height * 0.5f - highlightSprite.contentSize.height * 0.5f);
		spriteFrame = Utils.getSpriteFrame("GravitySnailLigths.png");
		_neonLight = CCSprite.spriteWithSpriteFrame(spriteFrame);
		_neonLight.position = new CGPoint(highlightSprite.contentSize.width * 0.5f, winSize.height - highlightSprite.contentSize.height);
		_neonLight.visible = false;
		// Rotated 180 degrees with its anchor at the top, so the bar hangs from its anchor point.
		_neonLight.rotation = 180f;
		_neonLight.anchorPoint = new CGPoint(0.5f, 1f);
		_fullBarRect = _neonLight.textureRect;
		// Both indicators sit at z 51, just above the count label at 50.
		c.addChild(_neonLight, 51);
		spriteFrame = Utils.getSpriteFrame("ShieldIcon.png");
		_shield = CCSprite.spriteWithSpriteFrame(spriteFrame);
		_shield.position = new CGPoint(highlightSprite.contentSize.width * 0.5f, winSize.height - highlightSprite.contentSize.height * 0.5f);
		_shield.visible = false;
		c.addChild(_shield, 51);
		string path = Manager.sharedManager().bundle.processResourceName("scoreFont", "fnt");
		_countLabel = new CCBitmapFontAtlas().initWithString("0", path);
		_countLabel.anchorPoint = new CGPoint(0f, 0f);
		_countLabel.position = new CGPoint(_shield.position.x + highlightSprite.contentSize.width * 0.5f, winSize.height - _countLabel.contentSize.height - 14f * global.IPADTOLOCAL);
		c.addChild(_countLabel, 50);
		updateShieldCount();
		AnimationDefinition animationDefinition = (AnimationDefinition)Manager.sharedManager().playerEffects.objectForKey("shield");
		_fxAnim = (Animation)new Animation().initWithDefinition(animationDefinition);
		_sprite = (CCSprite)new CCSprite().init();
		c.menu.addChild(_button);
	}

	public void disconnectFormController(Controller c)
	{
		c.menu.removeChild(_button, true);
		_button = null;
		removeShieldAnim();
		_sprite.release();
		_sprite = null;
	}

	public override void setVisible(bool vis)
	{
		base.setVisible(vis);
		_button.visible = vis;
		_neonLight.visible = vis;
		_shield.visible = vis;
		_countLabel.visible = vis;
	}

	public void hide()
	{
		setVisible(false);
		removeShieldAnim();
	}

	public void show()
	{
		setVisible(true);
	}

	public void startShield()
	{
		updateShieldCount();
		_state = ShieldState.kPoweringShield;
		// Shows the current animation frame at zero opacity and fades it in over 0.3 s, the same
		// time tick waits before moving to kShielding. No shield is consumed here; start does
		// that.
		_sprite.setDisplayFrame(_fxAnim.getCurrentFrame());
		_sprite.opacity = 0;
		_sprite.visible = true;
		_sprite.runAction(CCFadeIn.actionWithDuration(0.3f));
		Manager.sharedManager().controller.frontPlayer.addChild(_sprite);
		_sprite.position = new CGPoint(0f, -10f * global.IPADTOLOCAL);
		playShieldSound();
	}

	public void start()
	{
		bool flag = StoreManager.sharedStoreManager().consumeProduct("com.norronor.gravityguywp7.shield", 1);
		if (flag)
		{
			startShield();
			return;
		}
		// No stored shield: the game is paused with its button hidden and the purchase popup is
		// added above it at z 198, with this object as the popup's target.
		Manager.sharedManager().controller.pauseGameHideButton(true);
		Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("buyShield", this), 198);
	}

	public void stop()
	{
		// The guard stops a second call from replaying the fade and sounds. The state stays
		// kUnpoweringShield, which tick does not handle, until removeShieldAnim resets it to
		// disabled.
		if (_state != ShieldState.kUnpoweringShield)
		{
			_state = ShieldState.kUnpoweringShield;
			_sprite.runAction(CCFadeOut.actionWithDuration(0.15f));
			Player frontPlayer = Manager.sharedManager().controller.frontPlayer;
			CCSprite dissipateSprite = CCSprite.spriteWithSpriteFrameName("Shield_Dessipate.png");
			frontPlayer.addChild(dissipateSprite);
			// The dissipate sprite fades out and scales to 1.8 at the same time over 0.15 s,
			// matching the shield's own fade.
			CCSpawn action = CCSpawn.actionOne(CCFadeOut.actionWithDuration(0.15f), CCScaleTo.actionWithDuration(0.15f, 1.8f));
			dissipateSprite.runAction(action);
			stopShieldSound();
			SoundManager.sharedManager().playSound("gs_shieldDown.mp3", true);
		}
	}

	public void tick(float dt)
	{
		if (!Manager.sharedManager().controller.gamePaused && Manager.sharedManager().controller.levelState == LevelState.kLevelStateRunning)
		{
			_elapsedTime += dt;
		}
		_fxAnim.tick(dt);
		_sprite.setDisplayFrame(_fxAnim.getCurrentFrame());
		Player frontPlayer = Manager.sharedManager().controller.frontPlayer;
		// The sprite is a child of the front player, so this position is relative to it: 16 units
		// below when gravity is 0 and 16 above otherwise.
		if (frontPlayer.gravity == 0)
		{
			_sprite.position = new CGPoint(0f, -16f * global.IPADTOLOCAL);
		}
		else
		{
			_sprite.position = new CGPoint(0f, 16f * global.IPADTOLOCAL);
		}
		switch (_state)
		{
		// Disabled keeps the timer at zero and everything hidden every frame. kShielding and
		// kUnpoweringShield have no case, so their visuals are left as they are.
		case ShieldState.kShieldDisabled:
			_elapsedTime = 0f;
			_shield.visible = false;
			_neonLight.visible = false;
			_sprite.visible = false;
			_sprite.opacity = 0;
			break;
		case ShieldState.kPoweringShield:
			_shield.visible = true;
			_neonLight.visible = true;
			_neonLight.setTextureRect(_fullBarRect);
			// After 0.3 s of powering (for example 19 frames of 1/60 s), the state becomes
			// kShielding and the timer restarts from zero.
			if (_elapsedTime > 0.3f)
			{
				_state = ShieldState.kShielding;
				_elapsedTime = 0f;
			}
			break;
		}
	}

	public void buyCancelled()
	{
		// Used after a cancelled or failed purchase: a 3-2-1 countdown on the controller calls
		// unpauseGame when it ends.
		Countdown321Object countdown = Countdown321Object.countdownWithTarget(Manager.sharedManager().controller, new SEL("unpauseGame"));
		Manager.sharedManager().controller.addChild(countdown, 199);
	}

	public void buyShield()
	{
		SKProduct productWithId = StoreManager.sharedStoreManager().getProductWithId("com.norronor.gravityguywp7.shield");
		// If the store has no product record, the popup explaining that purchases are unavailable
		// is shown instead.
		if (productWithId != null)
		{
			StoreManager.sharedStoreManager().buy(productWithId.productIdentifier);
		}
		else
		{
			Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("purchasesUnavailable", this), 198);
		}
	}

	public void purchaseSucceeded(NSNotification not)
	{
		// Only reacts to the shield product, then offers a popup to use the shield at z 1000,
		// above the other popups.
		if (NSString.isEqualToString((string)not.userInfo().objectForKey("productId"), "com.norronor.gravityguywp7.shield"))
		{
			updateShieldCount();
			Manager.sharedManager().controller.addChild(PopupDescriptionCache.popupWithDescriptionName("useShield", this), 1000);
		}
	}

	public void useShield()
	{
		// Unpauses first, because shieldButtonPressed does nothing while the controller reports
		// the game paused.
		Manager.sharedManager().controller.unpauseGameShowButton(true);
		shieldButtonPressed();
	}

	public void purchaseFailed(NSNotification not)
	{
		buyCancelled();
	}

	public void restoreValuesWithState(ShieldState state, float elapsedTime)
	{
		_state = state;
		_elapsedTime = elapsedTime;
		switch (_state)
		{
		case ShieldState.kShieldDisabled:
			_elapsedTime = 0f;
			_shield.visible = false;
			_neonLight.visible = false;
			break;
		case ShieldState.kShielding:
		{
			// startShield sets the state to kPoweringShield, so the kShielding state is written
			// back afterwards. The restored elapsed time is kept, so powering resumes partway
			// through its 0.3 s.
			startShield();
			_shield.visible = true;
			_neonLight.visible = true;
			CGRect fullBarRect = _fullBarRect;
			_neonLight.setTextureRect(fullBarRect);
			_state = ShieldState.kShielding;
			break;
		}
		case ShieldState.kPoweringShield:
		{
			startShield();
			_shield.visible = true;
			_neonLight.visible = true;
			CGRect fullBarRect = _fullBarRect;
			_neonLight.setTextureRect(fullBarRect);
			break;
		}
		}
	}

	public bool isEnabled()
	{
		return _state != ShieldState.kShieldDisabled;
	}

	public void touchedByPursuitGuy()
	{
		removeShieldAnim();
	}

	public void removeShieldAnim()
	{
		_state = ShieldState.kShieldDisabled;
		// Passing false keeps the sprite's running actions; the sprite itself stays owned here so
		// startShield can add it to the player again.
		Manager.sharedManager().controller.frontPlayer.removeChild(_sprite, false);
	}

	public void playShieldSound()
	{
		_shieldSound = SoundManager.sharedManager().playSound("gs_shieldLoop.aiff", true);
	}

	public void stopShieldSound()
	{
		// May run before any sound has played, hence the null check.
		if (_shieldSound != null)
		{
			_shieldSound.stop();
		}
	}
}
