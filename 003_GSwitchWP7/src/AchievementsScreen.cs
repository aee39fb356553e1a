using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using XboxLiveWP7Sample;

/// <summary>
/// A screen for showing the achievements for an Xbox Live gamer
/// </summary>
public class AchievementsScreen : XboxLiveScreen
{
	
	/// <summary>
	/// Type for the different states
	/// </summary>
	enum GameState
	{
		/// <summary>
		/// Drawn the same as the waiting states, so a failed fetch leaves the fetching text on
		/// screen.
		/// </summary>
		Error,
		
		WaitingForSignIn,
		
		/// <summary>
		/// Entered only from GamerSignedInCallback and left only by GetAchievementsCallback, either
		/// to Ready or to Error.
		/// </summary>
		WaitingForAchivements,
		
		Ready
	}
	
	/// <summary>
	/// Used both as the left draw margin and as the constant term of the scroll deceleration in
	/// Update.
	/// </summary>
	private const int X_OFFSET = 100;
	
	//Velocity
	private const float Deceleration = 500f;
	private const float MaxVelocity = 2000f;
    
	private SpriteBatch spriteBatch;
	private SpriteFont mainFont;
	private SpriteFont detailFont;
	private SpriteFont titleFont;
	
	private Texture2D gamerscoreTexture;
	private Texture2D closeTexture;
	
	private AchievementCollection achievements;
	
	private int earnedGamerScore;
	private int maxGamerScore;
	private int earnedAchievements;
	private int maxAchievements;
	
	private Button exitButton;
	
	private float yOffset;			// integer offset when dragging
	private float yOffsetExtra;		// floating point offset when scrolling out of bounds
	private float ySpeed;			// speed of scrolling
	private float yOffsetMax;		// maximally allowed offset
	
	/// <summary>
	/// Guards achievementList and the four totals, which the achievements callback rebuilds while
	/// Draw reads them.
	/// </summary>
	object achievementsLockObject = new object();
	List<AchievementListItem> achievementList = new List<AchievementListItem>();
	
	GameState gamestate = GameState.WaitingForSignIn;
	
	public static AchievementsScreen node()
	{
		return ((AchievementsScreen)new AchievementsScreen().init()).autorelease();
	}
	
	protected override void LoadContent()
	{
		spriteBatch = new SpriteBatch(GraphicsDevice);
		mainFont = Content.Load<SpriteFont>("XboxLiveMainFont");
		titleFont = Content.Load<SpriteFont>("XboxLiveTitleFont");
		detailFont = Content.Load<SpriteFont>("XboxLiveDetailFont");
		closeTexture = Content.Load<Texture2D>("Close");
		gamerscoreTexture = Content.Load<Texture2D>("Gamerscore");
		
		Rectangle viewportBounds = GraphicsDevice.Viewport.Bounds;
		
		// add exit button on right side
		exitButton = new Button(GraphicsDevice, mainFont, "X");
		exitButton.Size = new Vector2(35, 35);
		// 30 px from the right edge; on an 800 wide viewport X = 800 - 35 - 30 = 735.
		exitButton.Position = new Vector2(viewportBounds.Width - exitButton.Size.X - 30, 20);
		exitButton.OnClick += OnExitButtonClicked;
		// The close texture drawn in Draw at this position stands in for the button's own look.
		exitButton.IsVisible = false;
		this.buttonList.Add(exitButton);
		
		// Removed in cleanup; a new delegate on the same target and method compares equal, so the
		// unsubscribe matches.
		SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(GamerSignedInCallback);
	}
	
	override public void cleanup()
	{		
		SignedInGamer.SignedIn -= new EventHandler<SignedInEventArgs>(GamerSignedInCallback);
		
		base.cleanup();
	}
	
	/// <summary>
	/// Allows the game to run logic.
	/// </summary>
	protected override void Update(GameTime gameTime)
	{
		// base updates buttons
		base.Update(gameTime);
		
		// hardware exit button, move back one menu
		if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
		{
			this.OnExitButtonClicked(this);
		}
		
		// a gamer already signed in raises no SignedIn event
		if (this.gamestate == AchievementsScreen.GameState.WaitingForSignIn && Gamer.SignedInGamers.Count > 0)
			this.GamerSignedInCallback(this, new SignedInEventArgs(Gamer.SignedInGamers[0]));
		
		// get touch state
		TouchCollection touches = this.GetTouchPanelState();
		// Not reset per touch, so once one touch is consumed the later touches this frame skip the
		// exit and drag handling.
		bool processed = false;
		
		foreach (TouchLocation location in touches)
		{
			// you have to process each gesture to empty its queue
			foreach (Button button in this.buttonList)
			{
				// Using |= instead of a short-circuit keeps HandleTouch running on every button
				// even after one has returned true.
				processed |= button.HandleTouch(location);
			}
			
			// breaker for other touch handling
			if (!processed)
			{
				// check if click on exit button
				if (location.State == TouchLocationState.Pressed && location.Position.X > exitButton.Position.X - 10 && location.Position.Y < exitButton.Position.Y + exitButton.Size.Y + 10)
				{
					this.OnExitButtonClicked(this);
					
					processed = true;
				}
	
	            if (!processed && location.State == TouchLocationState.Moved)
	            {
	                TouchLocation prevLoc;
	
	                if (!location.TryGetPreviousLocation(out prevLoc))
	                {
	                    // The first sample of a move has no previous location, so it neither drags
	                    // nor sets speed.
	                    continue;
	                }
	
	                Vector2 diff = location.Position - prevLoc.Position;
	
	                // drag
	                yOffset += -diff.Y;
	
	                // strangely, normal touch moving sets speed to enormeous values, thus it is clamped here
	                if (gameTime.ElapsedGameTime.TotalSeconds > 0)
					{
						// Dragging up gives a positive speed. A 10 px move in a 1/30 s frame gives
						// 0.5 * 10 * 30 = 150 px/s. The guard avoids dividing by a zero frame
						// time.
						ySpeed = 0.5f * -diff.Y / (float)gameTime.ElapsedGameTime.TotalSeconds;
					}
					
					processed = true;
	            }
			}
		}
		
		// clamp maxnmimal scrolling speed
		if (Math.Abs(ySpeed) > MaxVelocity)
		{
			ySpeed = Math.Sign(ySpeed) * MaxVelocity;
		}
					
		// if there are no touches, scrolly back into bounds
        if (touches.Count == 0)
		{
			// scroll by speed
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
			// Momentum applies only while no finger is down; during a drag yOffset follows the
			// finger directly.
			yOffset += ySpeed * elapsedTime;
		
			// linear deacceleration + quadratic deacceleration until velocity is zero
			float deaccel = (X_OFFSET + 2f * Math.Abs(ySpeed) + 0f * Math.Abs(ySpeed * ySpeed)) * elapsedTime;
			if (Math.Abs(ySpeed) < deaccel)
			{
				// Snaps to zero so a small speed does not flip sign.
				ySpeed = 0;
			}
			else
			{
				ySpeed -= Math.Sign(ySpeed) * deaccel;
			}
		}
		
        // clamp below limit
        if (yOffset < 0)
        {
            yOffset = 0;
            ySpeed = 0;
        }
            
        // clamp above limit
        if (yOffset > yOffsetMax)
        {
            // yOffsetMax is computed in Draw, so this clamps against the previous frame's value.
            // It is 0 until the first Ready draw.
            yOffset = yOffsetMax;
            ySpeed = 0;
        }
	}
	
	/// <summary>
	/// This is called when the game should draw itself.
	/// </summary>
	protected override void Draw(GameTime gameTime)
	{
		// The title scrolls with the list.
		Vector2 pos = new Vector2(X_OFFSET, -10 - (int)(this.yOffset + Math.Sign(this.yOffset) * this.yOffsetExtra)); // current draw position
		
		spriteBatch.Begin();
		
		Rectangle viewportBounds = GraphicsDevice.Viewport.Bounds;
		
	    // title
	    spriteBatch.DrawString(titleFont, NSObject.NSLocalizedString("achievements", "Achievements screen"), pos, Color.DarkGray);
	
		// exit
		spriteBatch.Draw(closeTexture, exitButton.Position, Color.White);
	    
		switch (gamestate)
		{
			case GameState.Error:
			case GameState.WaitingForSignIn:
			case GameState.WaitingForAchivements:
				// 'fetching data' text;
	            string fetchingDataPromptText = NSObject.NSLocalizedString("Fetching data...", "Achievements screen");
	            pos.X = (int) ((viewportBounds.Width - mainFont.MeasureString(fetchingDataPromptText).X) / 2);
	            pos.Y = viewportBounds.Height / 2;
	            spriteBatch.DrawString(mainFont, fetchingDataPromptText, pos, Color.White);
	            
				break;
			case GameState.Ready:
	            // 'achievements max / earned' right aligned
				pos.X = 120;
				pos.Y += (titleFont.LineSpacing - 5);
	            string earnedAchievementsText = this.earnedGamerScore + " / " + this.maxGamerScore + " G";
				// Right-aligns the text so it ends at x = 700, the right edge of the 100 + 600
				// list rows.
				pos.X = 700 - mainFont.MeasureString(earnedAchievementsText).X;
	            spriteBatch.DrawString(mainFont, earnedAchievementsText, pos, Color.White);
	
	            // 'achievement max / earned'
	            pos.X = 110;
	            string totalAchievements = NSObject.NSLocalizedString("<NUMBER> / <TOTAL> achievements", "Achievements screen");
	            // Placeholders become format indices so a translation may reorder them. A literal
	            // brace in the translation would make string.Format throw.
	            totalAchievements = totalAchievements.Replace("<NUMBER>", "{0}").Replace ("<TOTAL>", "{1}");
				spriteBatch.DrawString(mainFont, string.Format(totalAchievements, this.earnedAchievements, this.maxAchievements), pos, Color.White);
	
	            // achievements			
				this.yOffsetMax = pos.Y;
				
				lock(this.achievementsLockObject)
				{
					foreach (AchievementListItem achievment in this.achievementList)
		            {
		                // Rows keep absolute positions, and the scroll is applied only as a draw
		                // offset.
		                achievment.Draw(spriteBatch, new Vector2(0, -this.yOffset));
		                
						float bottomBound = achievment.Position.Y + achievment.Size.Y;
						
		                if (bottomBound > this.yOffsetMax)
						{
							this.yOffsetMax = bottomBound;
						}
		            }
				}
				
				// offset max by visible height
				this.yOffsetMax -= 480;
				// The range is reduced by the 480 px visible height. For 10 rows the bottom is 120
				// + 10 * 80 = 920, which allows 440; a list shorter than the screen cannot scroll.
				if (this.yOffsetMax < 0)
				{
					this.yOffsetMax = 0;
				}
				break;
		}
		
		spriteBatch.End();
		
		// draw buttons
		foreach (Button button in this.buttonList)
		{
			button.Draw(spriteBatch);
		}
		
		// this calls draw on the superclass - this MUST be called after end() otherwise the buttons will go before the game backgrounds a spritebatch
		base.Draw(gameTime);
	}
	
	protected void OnExitButtonClicked(object sender)
	{
		this.backButtonClick();
	}
	
	/// <summary>
	/// This callback receives notifications when a gamer account signs in or a guest signs in.
	/// A "guest" is a player signed into any profile on the same console as the signed-in gamer.
	/// </summary>
	/// <param name="sender">The sender of the event. For this callback, the sender shouldn't be used.</param>
	/// <param name="args">Contains the signed-in gamer.</param>
	protected void GamerSignedInCallback(object sender, SignedInEventArgs args)
	{
		SignedInGamer signedInGamer = args.Gamer;
		
		//Only do this if we haven't already processed a different sign-in.
		if (signedInGamer != null && this.gamestate == AchievementsScreen.GameState.WaitingForSignIn)
		{
			// Set before the request starts, so later SignedIn events and the per-frame poll in
			// Update do not start a second fetch.
			this.gamestate = AchievementsScreen.GameState.WaitingForAchivements;
			// The gamer is passed as state and read back from AsyncState in the callback.
			signedInGamer.BeginGetAchievements(GetAchievementsCallback, signedInGamer);
		}
	}
	
	/// <summary>
	/// Callback for getting achievements.
	/// </summary>
	protected void GetAchievementsCallback(IAsyncResult result)
	{
		SignedInGamer signedInGamer = result.AsyncState as SignedInGamer;
		
		if (signedInGamer == null)
		{
			return;
		}
		
		lock (this.achievementsLockObject)
		{
			// Totals are cleared before EndGetAchievements, so a failure leaves an empty list.
			this.achievementList.Clear();
			this.maxGamerScore = 0;
			this.earnedGamerScore = 0;
			this.maxAchievements = 0;
			this.earnedAchievements = 0;
			
		    // empty list replaced by current achievements
		    try
		    {
		        this.achievements = signedInGamer.EndGetAchievements(result);
		    }
		    catch (Exception)
		    {
		        // Error is never left: sign-in is handled only in WaitingForSignIn, so no new
		        // fetch starts.
		        this.gamestate = AchievementsScreen.GameState.Error;
		        return;
		    }
		    
		    // create list of achievements in achievement screen
		    for (int i = 0; i < this.achievements.Count; i++)
		    {
				Microsoft.Xna.Framework.GamerServices.Achievement achievement = achievements[i];
		
		        // update max gamescore user can get
		        maxGamerScore += achievement.GamerScore;
		        maxAchievements++;
		
		        // update gamerscore user already has
		        if (achievement.IsEarned)
		        {
		            earnedGamerScore += achievement.GamerScore;
		            earnedAchievements ++;
		        }
		        
		        // add achievement to draw in list
				AchievementListItem item = new AchievementListItem(GraphicsDevice, achievement, mainFont, detailFont);
				item.Size = new Vector2(600, 80);
				// Rows are 80 high from y = 120, so row 2 starts at 280.
				item.Position = new Vector2(100, 120 + i * item.Size.Y);
		
		        this.achievementList.Add(item);
		    }
		
		    // Ready is set inside the lock only once the list and totals are complete.
		    this.gamestate = AchievementsScreen.GameState.Ready;
		}
	}
}
