/*
 * Shows Xbox LIVE best-score leaderboards for three game modes, with paging, on an XNA screen.
 * LoadContent builds all buttons hidden, and Update waits until a gamer is signed in, then shows
 * the mode buttons and loads the run-mode board. LoadLeaderboard and the page buttons start
 * asynchronous reads. Their callbacks store the reader, set gameState and show only the paging
 * buttons that apply. Draw renders from gameState: either a status message or the table held in
 * leaderboardReader.
 */
using System;
using cocos2d;
using Microsoft.Xna.Framework;
using XboxLiveWP7Sample;

public class LeaderboardsScreen : XboxLiveScreen 
{
    /// <summary>
    /// gameState drives Draw. It is WaitingForSignIn until a gamer signs in, WaitingForLeaderboard
    /// while a read or page is in flight, ViewingLeaderboard once the reader is ready, and Error
    /// when a read throws.
    /// </summary>
    enum GameState
    {
        Error,
        WaitingForSignIn,
        WaitingForLeaderboard,
        ViewingLeaderboard,
        Idle
    }

    /// <summary>
    /// Each id is passed as the game mode of a LeaderboardIdentity with the BestScoreLifeTime key.
    /// </summary>
    const int RunModeLeaderboard = 0;
    const int EndlessModeLeaderboard = 1;
    const int RescueModeLeaderboard = 2;//only win chapter

    /// <summary>
    /// Number of entries fetched per read or page.
    /// </summary>
    const int LeaderboardPageSize = 10;
    /// <summary>
    /// Right edge of the table relative to screenPosition. The Date column is right-aligned to it,
    /// and status text is centred across it.
    /// </summary>
    const int tableWidth = 450;

    GameState gameState = GameState.WaitingForSignIn;

    Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch;
    Microsoft.Xna.Framework.Graphics.SpriteFont mainFont;
    Microsoft.Xna.Framework.Graphics.SpriteFont detailFont;
    Microsoft.Xna.Framework.Graphics.SpriteFont titleFont;
    Microsoft.Xna.Framework.Graphics.Texture2D closeTexture;
    XboxLiveWP7Sample.Button exitButton;
    XboxLiveWP7Sample.Button bestScoresButton;
    XboxLiveWP7Sample.Button bestTimesButton;
    XboxLiveWP7Sample.Button bestTimesButton2;
    XboxLiveWP7Sample.Button pageUpButton;
    XboxLiveWP7Sample.Button pageDownButton;
    Microsoft.Xna.Framework.GamerServices.LeaderboardReader leaderboardReader;

    /// <summary>
    /// Offset added to the title, the status text and every table cell.
    /// </summary>
    Microsoft.Xna.Framework.Vector2 screenPosition = new Microsoft.Xna.Framework.Vector2(100, 0);

    string errorStatusText;

    /// <summary>
    /// Factory that constructs the screen, runs init and autoreleases it.
    /// </summary>
    public new static LeaderboardsScreen node()
    {
        return (LeaderboardsScreen)new LeaderboardsScreen().init().autorelease();
    }

    protected override void Initialize()
    {
        base.Initialize();
    }

    protected override void LoadContent()
    {
        //Create the SpriteBatch, and load the SpriteFont
        spriteBatch = new Microsoft.Xna.Framework.Graphics.SpriteBatch(GraphicsDevice);
        mainFont = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("XboxLiveMainFont");
        titleFont = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("XboxLiveTitleFont");
        detailFont = Content.Load<Microsoft.Xna.Framework.Graphics.SpriteFont>("XboxLiveDetailFont");
        closeTexture = Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Close");

        Microsoft.Xna.Framework.Rectangle screenRectangle = GraphicsDevice.Viewport.Bounds;

        //Create the prev page and next page buttons
        
        float defaultButtonTop = 135;
        float buttonWidth = 154;
        float buttonHeight = 50;
        float buttonMargin = 15;
        float buttonLineSpace = 10;



        float buttonStep = buttonHeight + buttonLineSpace;

         // X right-aligns the button column with a 15-pixel margin, for example 800 - 154 - 15 =
         // 631 on an 800-wide viewport. Each button then moves down by buttonStep = 60, giving Run
         // y 135, Rescue 195 and Endless 255, then Page Up 355 and Page Down 415 after the extra
         // 40.
         Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2
             (screenRectangle.Width - buttonWidth - buttonMargin, defaultButtonTop);


        string text = NSObject.NSLocalizedString("Run Chapter", "Leaderboards screen");

        // Takes the second word of a translated label, so "A B" gives "B" and any later words are
        // dropped. The English text, or a translation with no space, falls back to "Run".
        if (text != "Run Chapter" && text.Contains(" "))
            text = text.Split(' ')[1];
        else
            text = "Run";


        bestTimesButton = new XboxLiveWP7Sample.Button(GraphicsDevice, mainFont, text);
        bestTimesButton.Position = position;
        bestTimesButton.Size = new Microsoft.Xna.Framework.Vector2(buttonWidth, buttonHeight);
        // All buttons start hidden; Update and the read callbacks reveal them.
        bestTimesButton.IsVisible = false;
        {
            bestTimesButton.OnClick += delegate
                    {
                        LoadLeaderboard(RunModeLeaderboard);
                    };

        }
        position.Y += buttonStep;
        buttonList.Add(bestTimesButton);



        // Same second-word rule as the run label, falling back to "Rescue".
        string text2 = NSObject.NSLocalizedString("Rescue Chapter", "Leaderboards screen");

        if (text2 != "Rescue Chapter" && text2.Contains(" "))
            text2 = text2.Split(' ')[1];
        else
            text2 = "Rescue";

        bestTimesButton2 = new XboxLiveWP7Sample.Button(GraphicsDevice, mainFont, text2);
        bestTimesButton2.Position = position;
        bestTimesButton2.Size = new Microsoft.Xna.Framework.Vector2(buttonWidth, buttonHeight);
        bestTimesButton2.IsVisible = false;
        {
            bestTimesButton2.OnClick += delegate
            {
                LoadLeaderboard(RescueModeLeaderboard);
            };

        }
        position.Y += buttonStep;
        buttonList.Add(bestTimesButton2);




        bestScoresButton = new XboxLiveWP7Sample.Button
            (GraphicsDevice, mainFont, NSObject.NSLocalizedString("Endless", "Leaderboards screen"));
        bestScoresButton.Position = position;
        bestScoresButton.Size = new Microsoft.Xna.Framework.Vector2(buttonWidth, buttonHeight);
        bestScoresButton.IsVisible = false;
        bestScoresButton.OnClick += delegate
        {
            LoadLeaderboard(EndlessModeLeaderboard);
        };
        position.Y += buttonStep;
        buttonList.Add(bestScoresButton);


        // Extra gap that separates the paging buttons from the mode buttons.
        position.Y += 40;

        pageUpButton = new XboxLiveWP7Sample.Button
            (GraphicsDevice, mainFont, NSObject.NSLocalizedString("Page Up", "Leaderboards screen"));
        pageUpButton.Position = position;
        pageUpButton.Size = new Microsoft.Xna.Framework.Vector2(buttonWidth, buttonHeight);
        pageUpButton.IsVisible = false;
        pageUpButton.OnClick += OnPageUpButtonClicked;
        position.Y += buttonStep;
        buttonList.Add(pageUpButton);

        pageDownButton = new XboxLiveWP7Sample.Button
            (GraphicsDevice, mainFont, NSObject.NSLocalizedString("Page Down", "Leaderboards screen"));
        pageDownButton.Position = position;
        pageDownButton.Size = new Microsoft.Xna.Framework.Vector2(buttonWidth, buttonHeight);
        pageDownButton.IsVisible = false;
        pageDownButton.OnClick += OnPageDownButtonClicked;
        position.Y += buttonStep;
        buttonList.Add(pageDownButton);
        
        // The exit button sits 30 pixels from the right edge and 20 from the top, and Draw paints
        // closeTexture at its position.
        exitButton = new XboxLiveWP7Sample.Button(GraphicsDevice, mainFont, "X");
        exitButton.Size = new Microsoft.Xna.Framework.Vector2(35, 35);
        exitButton.Position = new Microsoft.Xna.Framework.Vector2(screenRectangle.Width - exitButton.Size.X - 30, 20);
        exitButton.OnClick += OnExitButtonClicked;
        exitButton.IsVisible = false;
        buttonList.Add(exitButton);

        gameState = GameState.WaitingForSignIn;
    }

    protected override void Update(Microsoft.Xna.Framework.GameTime gameTime)
    {
        // The hardware Back button leaves the screen just as the exit button does.
        if (Microsoft.Xna.Framework.Input.GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One).Buttons.Back ==
            Microsoft.Xna.Framework.Input.ButtonState.Pressed)
        {
            OnExitButtonClicked(this);
        }

        //Detect if the user has signed in yet
        if (gameState == GameState.WaitingForSignIn && Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers.Count > 0)
        {
            // Runs once, because LoadLeaderboard moves gameState to WaitingForLeaderboard and this
            // block no longer fires on later frames.
            bestScoresButton.IsVisible = true;
            bestTimesButton.IsVisible = true;
            bestTimesButton2.IsVisible = true;
            LoadLeaderboard(RunModeLeaderboard);
        }

        Microsoft.Xna.Framework.Input.Touch.TouchCollection touchCollection = GetTouchPanelState();

        // handled is OR-ed over every button and every touch. Once any button takes a touch in
        // this frame, the exit-corner test is skipped for all later touches.
        bool handled = false;
        foreach (Microsoft.Xna.Framework.Input.Touch.TouchLocation location in touchCollection)
        {
            foreach (XboxLiveWP7Sample.Button currentButton in buttonList)
                handled |= currentButton.HandleTouch(location);

            // Fallback hit area around the exit corner: a press right of the button's x minus 10
            // and above its bottom plus 10. On an 800-wide viewport that is x > 725 and y < 65.
            if (!handled && location.State == Microsoft.Xna.Framework.Input.Touch.TouchLocationState.Pressed &&
                location.Position.X > exitButton.Position.X - 10 &&
                location.Position.Y < exitButton.Position.Y + exitButton.Size.Y + 10)
            {
                OnExitButtonClicked(this);
                handled = true;
            }
        }

        base.Update(gameTime);
    }

    protected override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
    {
        // The title is drawn at (100, -10) after adding screenPosition.
        Microsoft.Xna.Framework.Vector2 position = new Microsoft.Xna.Framework.Vector2(0, -10);
        Microsoft.Xna.Framework.Rectangle screenRectangle = GraphicsDevice.Viewport.Bounds;

        spriteBatch.Begin();
        spriteBatch.DrawString(titleFont, NSObject.NSLocalizedString("leaderboards", "Leaderboards screen"), position + screenPosition, Microsoft.Xna.Framework.Color.DarkGray);
        spriteBatch.Draw(closeTexture, exitButton.Position, Microsoft.Xna.Framework.Color.White);

        string text = null;

        switch (gameState)
        {
            case GameState.Error:
                // The error text is localized and passed through CCLabel.ApplyTextAlignment once,
                // then cached for later frames.
                if (errorStatusText == null)
                {
                    errorStatusText = NSObject.NSLocalizedString("Could not connect to Xbox LIVE. Please check your internet connection and try again.", "Leaderboards screen");
                    errorStatusText = CCLabel.ApplyTextAlignment(errorStatusText, mainFont, (int)CCTextAlignment.CCTextAlignmentLeft);
                }
                text = errorStatusText;
                break;
            case GameState.WaitingForLeaderboard:
            case GameState.WaitingForSignIn:
                text = NSObject.NSLocalizedString("Fetching data...", "Leaderboards screen");
                break;
            case GameState.ViewingLeaderboard:
                DrawBestScoreLeaderboard();
                break;
            case GameState.Idle:
                //Don't draw anything
                break;
        }

        if (!string.IsNullOrEmpty(text))
        {
            // Centres the text across the table and vertically on the viewport, truncated to whole
            // pixels. A 250-wide message gives x = 100 + (450 - 250) / 2 = 200.
            position.X = (int)(screenPosition.X + ((tableWidth - mainFont.MeasureString(text).X) / 2.0f));
            position.Y = (int)((screenRectangle.Height - mainFont.MeasureString(text).Y) / 2.0f);
            spriteBatch.DrawString(mainFont, text, position, Microsoft.Xna.Framework.Color.White);
        }

        spriteBatch.End();

        // Buttons are drawn after End, each handed the same sprite batch.
        for (int i = 0; i < buttonList.Count; i++)
            buttonList[i].Draw(spriteBatch);

        base.Draw(gameTime);
    }

    protected void DrawBestScoreLeaderboard()
    {
        Microsoft.Xna.Framework.Color normalColor = Microsoft.Xna.Framework.Color.DarkGray;
        Microsoft.Xna.Framework.Color highlightColor = Microsoft.Xna.Framework.Color.Yellow;

        // The header row sits at y 100, with Gamer at the left, Highscore right-aligned at x 320
        // and Date right-aligned at tableWidth. Each entry row uses the same column edges.
        Microsoft.Xna.Framework.Vector2 strOffset = new Microsoft.Xna.Framework.Vector2(0, 100);
        spriteBatch.DrawString(mainFont, NSObject.NSLocalizedString("Gamer", "Leaderboards screen"), strOffset + screenPosition, normalColor);

        string text;
        text = NSObject.NSLocalizedString("Highscore", "Leaderboards screen");
        strOffset.X = 320 - mainFont.MeasureString(text).X;
        spriteBatch.DrawString(mainFont, text, strOffset + screenPosition, normalColor);

        text = NSObject.NSLocalizedString("Date", "Leaderboards screen");
        strOffset.X = tableWidth - mainFont.MeasureString(text).X;
        spriteBatch.DrawString(mainFont, text, strOffset + screenPosition, normalColor);

        strOffset.Y += mainFont.LineSpacing;

        //Display each entry on the screen
        
            Microsoft.Xna.Framework.GamerServices.LeaderboardReader reader = leaderboardReader;

            for (int i = 0; i < reader.Entries.Count; ++i)
            {
                Microsoft.Xna.Framework.GamerServices.LeaderboardEntry entry = reader.Entries[i];

                bool isLocalGamer = false;

                // Rows belonging to the gamer signed in as player one are yellow; all others are
                // white.
                isLocalGamer = (entry.Gamer.Gamertag == Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One].Gamertag);
                Microsoft.Xna.Framework.Color color = (isLocalGamer ? highlightColor : Microsoft.Xna.Framework.Color.White);

                strOffset.X = 0;
                spriteBatch.DrawString(detailFont, entry.Gamer.Gamertag, strOffset + screenPosition, color);

                text = entry.Rating.ToString();
                strOffset.X = 320 - detailFont.MeasureString(text).X;
                spriteBatch.DrawString(detailFont, text, strOffset + screenPosition, color);

                // The date comes from the TimeStamp column, in short date format.
                text = entry.Columns.GetValueDateTime("TimeStamp").ToString("d");
                strOffset.X = tableWidth - detailFont.MeasureString(text).X;
                spriteBatch.DrawString(detailFont, text, strOffset + screenPosition, color);

                // Rows advance by the main font's line spacing even though they are drawn with
                // detailFont.
                strOffset.Y += mainFont.LineSpacing;
            }
        
    }

    /// <summary>
    /// Shared by the X button, the hardware Back button and the exit corner; it leaves through
    /// backButtonClick.
    /// </summary>
    protected void OnExitButtonClicked(object sender )
    {
        backButtonClick();
        
    }

    protected void LoadLeaderboard(int leaderboardId)
    {
        // Reads for the gamer signed in as player one. Until the callback runs, the paging buttons
        // stay hidden and only the chosen mode button is latched.
        Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One];

        pageUpButton.IsVisible = false;
        pageDownButton.IsVisible = false;
        bestScoresButton.IsLatched= (leaderboardId == EndlessModeLeaderboard);
        bestTimesButton.IsLatched = (leaderboardId == RunModeLeaderboard);
        bestTimesButton2.IsLatched = (leaderboardId == RescueModeLeaderboard);
        gameState = GameState.WaitingForLeaderboard;

        Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity leaderboardId_new = Microsoft.Xna.Framework.GamerServices.LeaderboardIdentity.Create(Microsoft.Xna.Framework.GamerServices.LeaderboardKey.BestScoreLifeTime, leaderboardId);

        // Requests a page of 10 entries, with gamer passed as the async state.
        Microsoft.Xna.Framework.GamerServices.LeaderboardReader.BeginRead(leaderboardId_new, gamer, LeaderboardPageSize, LeaderboardReadCallback, gamer);
    }

    /// <summary>
    /// Any exception from EndRead switches to Error. Either way, the three mode buttons become
    /// visible again.
    /// </summary>
    protected void LeaderboardReadCallback(System.IAsyncResult result)
    {
        try
        {
            leaderboardReader = Microsoft.Xna.Framework.GamerServices.LeaderboardReader.EndRead(result);
            // Each paging button shows only when the reader reports more entries in its direction.
            pageUpButton.IsVisible = leaderboardReader.CanPageUp;
            pageDownButton.IsVisible = leaderboardReader.CanPageDown;
            gameState = GameState.ViewingLeaderboard;
        }
        catch (System.Exception)
        {
            gameState = GameState.Error;
            pageUpButton.IsVisible = false;
            pageDownButton.IsVisible = false;
        }

        bestScoresButton.IsVisible = true;
        bestTimesButton.IsVisible = true;
        bestTimesButton2.IsVisible = true;
    }

    /// <summary>
    /// Hides both paging buttons while the page-up request is in flight; the callback restores them
    /// from CanPageUp and CanPageDown. Paging reuses leaderboardReader, so it depends on a read
    /// having succeeded, which is the only case where these buttons become visible.
    /// </summary>
    protected void OnPageUpButtonClicked(object sender)
    {
        Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One];

        pageUpButton.IsVisible = false;
        pageDownButton.IsVisible = false;
        gameState = GameState.WaitingForLeaderboard;

        leaderboardReader.BeginPageUp(LeaderboardPageUpCallback, gamer);
    }

    /// <summary>
    /// Same flow as OnPageUpButtonClicked for the next page.
    /// </summary>
    protected void OnPageDownButtonClicked(object sender)
    {
        Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Microsoft.Xna.Framework.PlayerIndex.One];

        pageUpButton.IsVisible = false;
        pageDownButton.IsVisible = false;
        gameState = GameState.WaitingForLeaderboard;

        leaderboardReader.BeginPageDown(LeaderboardPageDownCallback, gamer);
    }

    protected void LeaderboardPageUpCallback(System.IAsyncResult result)
    {
        // The callback only acts when the async state is the signed-in gamer passed in by
        // OnPageUpButtonClicked.
        Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = result.AsyncState as Microsoft.Xna.Framework.GamerServices.SignedInGamer;

        if (gamer != null)
        {
            try
            {
                leaderboardReader.EndPageUp(result);
                pageUpButton.IsVisible = leaderboardReader.CanPageUp;
                pageDownButton.IsVisible = leaderboardReader.CanPageDown;
                gameState = GameState.ViewingLeaderboard;
            }
            catch (System.Exception)
            {
                gameState = GameState.Error;
                pageUpButton.IsVisible = false;
                pageDownButton.IsVisible = false;
            }

            bestScoresButton.IsVisible = true;
            bestTimesButton.IsVisible = true;
            bestTimesButton2.IsVisible = true;
        }
    }

    protected void LeaderboardPageDownCallback(System.IAsyncResult result)
    {
        // Handles the page-down result the same way as LeaderboardPageUpCallback, leaving the mode
        // buttons as they are.
        Microsoft.Xna.Framework.GamerServices.SignedInGamer gamer = result.AsyncState as Microsoft.Xna.Framework.GamerServices.SignedInGamer;

        if (gamer != null)
            try
            {
                leaderboardReader.EndPageDown(result);
                pageUpButton.IsVisible = leaderboardReader.CanPageUp;
                pageDownButton.IsVisible = leaderboardReader.CanPageDown;
                gameState = GameState.ViewingLeaderboard;
            }
            catch (System.Exception)
            {
                gameState = GameState.Error;
                pageUpButton.IsVisible = false;
                pageDownButton.IsVisible = false;
            }
    }
}
