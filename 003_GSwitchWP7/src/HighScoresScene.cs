/*
 * Builds the high-score screen: a cocos2d scene whose artwork comes from one sprite-sheet batch,
 * plus a scrolling list of score rows, seven menu buttons and a label with the saved best score.
 * Every button routes through buttonClick by tag, and a disabled button marks the current choice.
 * One of buttons 5, 2 and 3 picks the period (daily, weekly, monthly), and one of buttons 0 and 1
 * picks top scores or scores compared to the best saved one. Each new choice clears the list,
 * shows the wait animation and sends a fresh request, and only the reply to the request held in
 * currentRequest fills the list through populateHighScores.
 */
using System;
using System.Collections.Generic;
using cocos2d;

public class HighScoresScene : MCScene, GKLeaderboardViewControllerDelegate, GKAchievementViewControllerDelegate
{
	private const int kTag_DiablingLayer = 4444;

	UIViewController tempController;
	CCMenu _menu;
	CCSpriteBatchNode _batchNode;

	/// <summary>
	/// Creates a sprite from a named frame inside _batchNode so it shares the sheet texture. The
	/// frame rect sizes it, setDisplayFrame applies the frame, and the zero anchor makes pos its
	/// lower-left corner. _batchNode must already exist, so this is only usable after init has
	/// created it.
	/// </summary>
	public CCSprite createFSSprite(CGPoint pos, string frameName)
	{
		CCSpriteFrame fs = Utils.getSpriteFrame(frameName); 
		CCSprite rtn = CCSprite.spriteWithBatchNode(_batchNode, fs.rect);
		rtn.setDisplayFrame(fs);
		rtn.anchorPoint = CGPoint.Zero;
		rtn.position = pos;
		_batchNode.addChild(rtn);
		return rtn;
	}

	List list;

	public void createList(CGPoint pos, CGSize size)
	{
		// The list is anchored at its top centre. At scale 1, pos (90, 225.05) and size (842.9,
		// 377.95) place it at (511.45, 603).
		list = (List) new List().initWithHSScene(this).autorelease();
		list.position = new CGPoint(pos.x + size.width * 0.5f, pos.y + size.height);
		list.anchorPoint = new CGPoint(.5f, 1f);

		this.addChild(list, 0);

		// min and max bound the list's vertical span after the aspect shift, so max is always min
		// plus size.height.
		pos.y = pos.y - global.OFFSET_DUE_TO_ASPECT;

		list.min = pos.y;
		list.max = pos.y + size.height;

		// Registered at priority 1 without swallowing, so touches the list sees can still reach
		// other handlers.
		CCTouchDispatcher.sharedDispatcher().addTargetedDelegate(list, 1, false);
	}

	public void setButtonSprite(CCSprite sprite, int button)
	{
		// button is an index into _buttons (0 to 6), which init fills before any sprite is
		// attached.
		_buttons[button].setSprite(sprite);
	}

	public void setLabelCenter(CGPoint pos, CGSize size)
	{
		pos.y = pos.y - global.OFFSET_DUE_TO_ASPECT;

		// Shows the saved highest score as an integer, with font size 30 scaled by iPadToLocal,
		// centred on pos at z 3 above the batch.
		CCLabel l = CCLabel.labelWithString(NSString.stringWithFormat("%d", (int)Savegame.sharedSavegame().highestScore), "defaultFont", 30 * Manager.sharedManager().configuration.iPadToLocal);
		l.anchorPoint = new CGPoint(0.5f, 0.5f);
		l.position = pos;

		addChild(l, 3);
	}
	
	public override object init()
	{
		if (base.init() != null)
		{
			// The menu starts empty and sits at z 10, above the batch node (z 1) and the
			// background (z -1), so buttons take clicks over the artwork.
			_menu = CCMenu.menuWithItems(null);
			this.addChild(_menu, 10);

			CCSprite sprite = null;

			string hsSheet = Manager.sharedManager().bundle.pathForResource("HighScoresScreen", "png");
			// Initial capacity 18 for the batch, which receives the frame, seven button sprites
			// and the locked submit overlay below.
			_batchNode = new CCSpriteBatchNode().initWithFile(hsSheet, 18).autorelease();
			this.addChild(_batchNode, 1);

			float scale = Manager.sharedManager().configuration.iPadToLocal;

			// Every button reports to buttonClick and is told apart by its tag, which equals its
			// array index.
			for (int i = 0; i < 7; i++)
			{
				_buttons[i] = (HideSpriteOnClickMenuItem)new HideSpriteOnClickMenuItem().initWithTarget(this, "buttonClick").autorelease();
				_buttons[i].tag = i;
				_menu.addChild(_buttons[i]);
			}

			// Shared vertical shift added to each button's y. At scale 1 the top row sits at 692 -
			// 42.5 = 649.5.
			float y = -42.5f * scale;

			CCSpriteFrame fs = Utils.getSpriteFrame("HighScoresBackground.png");
			sprite = CCSprite.spriteWithSpriteFrame(fs);
			sprite.setDisplayFrame(fs);
			sprite.position = CGPoint.Zero;
			sprite.anchorPoint = CGPoint.Zero;
			this.addChild(sprite, -1);

			createList(new CGPoint(90f * scale, 225.05f * scale), new CGSize(842.9f * scale, 377.95f * scale));

			// Each sprite below is placed at the origin with a zero anchor; setTopLeft afterwards
			// gives each button its own position and size.
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresFrame.png");

			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresBackButton.png");
			setButtonSprite(sprite, 4);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresDailyButton.png");
			setButtonSprite(sprite, 5);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresMonthlyButton.png");
			setButtonSprite(sprite, 3);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresSubmitButton.png");
			setButtonSprite(sprite, 6);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresTop10Button.png");
			setButtonSprite(sprite, 0);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresWeeklyButton.png");
			setButtonSprite(sprite, 2);
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresRankingsButton.png");
			setButtonSprite(sprite, 1);
			// The locked overlay is kept as the lid for button 6 and is shown whenever submit is
			// disabled.
			sprite = createFSSprite(new CGPoint(0 * scale, 0 * scale), "HighScoresSubmitButtonLocked.png");
			_buttonLids[6] = sprite;

			_buttons[0].setTopLeft(new CGPoint(696f * scale, 692f * scale + y), new CGSize(255f * scale, 84f * scale));
			_buttons[1].setTopLeft(new CGPoint(79f * scale, 692f * scale + y), new CGSize(255f * scale, 84f * scale));
			_buttons[2].setTopLeft(new CGPoint(386f * scale, 225.05f * scale + y), new CGSize(255f * scale, 84f * scale));
			_buttons[3].setTopLeft(new CGPoint(692f * scale, 217.05f * scale + y), new CGSize(255f * scale, 84f * scale));
			_buttons[4].setTopLeft(new CGPoint(77f * scale, 129.05f * scale + y), new CGSize(253.95f * scale, 120f * scale));
			_buttons[5].setTopLeft(new CGPoint(77f * scale, 217.05f * scale + y), new CGSize(255f * scale, 84f * scale));
			_buttons[6].setTopLeft(new CGPoint(693f * scale, 129.05f * scale + y), new CGSize(253.95f * scale, 120f * scale));

			setLabelCenter(new CGPoint(513 * scale, 79.05f * scale), new CGSize(314f * scale, 44f * scale));

			// Submit is offered only for a positive score that Norronor reports as the highest and
			// not yet saved; otherwise the lid covers the button.
			int score = (int)Savegame.sharedSavegame().highestScore;
			// check if this score was achieved
			
			if (score > 0 && Norronor.sharedNorronor().isScoreHighest(NSNumber.numberWithInt(score)) && !Norronor.sharedNorronor().isScoreSaved(NSNumber.numberWithInt(score)))
			{
				_buttons[6].isEnabled = true;
				_buttonLids[6].visible = false;
			}
			else
			{
				_buttons[6].isEnabled = false;
				_buttonLids[6].visible = true;
			}
			
			// populate initial data
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);
			// The first request fetches top daily scores, matching the disabled daily (5) and
			// top-10 (0) buttons set just after.
			currentRequest.request.fetchTopDailyHighscores();
			currentRequest.request.sendRequest();

			_buttons[5].isEnabled = false;

			_buttons[0].isEnabled = false;


			// add waiting animation
			waitAnimation = Wait.node();
			// The wait animation stays visible until populateHighScores or the error handler hides
			// it.
			waitAnimation.position = Wait.lccp(512f, 384f);
			this.addChild(waitAnimation);

		}

		return this;
	}

	Wait waitAnimation;

	MCRequestWrapper currentRequest;

    /// <summary>
    /// A click on the already selected period only reapplies the same button states. Otherwise it
    /// clears the list and sends a new request, and daily becomes the only disabled period button.
    /// </summary>
    public void dailyPressed()
	{
		// if not yet selected
		if (_buttons[5].isEnabled)
		{
			list.clear();
			waitAnimation.visible = true;
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);

			// Button 0 disabled means top-10 mode is active, so top daily scores are fetched;
			// otherwise the request compares against the best saved score.
			if (!_buttons[0].isEnabled)
				currentRequest.request.fetchTopDailyHighscores();
			else
				currentRequest.request.fetchDailyHighscoresComparedToBestSaved();

			currentRequest.request.sendRequest();
		}

		_buttons[5].isEnabled = false;
		_buttons[2].isEnabled = true;
		_buttons[3].isEnabled = true;

		
	}

	/// <summary>
	/// Same flow as dailyPressed for the weekly period, with button 2 as the selection marker.
	/// </summary>
	public void weeklyPressed()
	{
		// if not yet selected
		if (_buttons[2].isEnabled)
		{
			list.clear();
			waitAnimation.visible = true;
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);

			if (!_buttons[0].isEnabled)
				currentRequest.request.fetchTopWeeklyHighscores();
			else
				currentRequest.request.fetchWeeklyHighscoresComparedToBestSaved();

			currentRequest.request.sendRequest();
		}

		_buttons[5].isEnabled = true;
		_buttons[2].isEnabled = false;
		_buttons[3].isEnabled = true;
		
	}

	/// <summary>
	/// Same flow as dailyPressed for the monthly period, with button 3 as the selection marker.
	/// </summary>
	public void monthlyPressed()
	{
		// if not yet selected
		if (_buttons[3].isEnabled)
		{
			list.clear();
			waitAnimation.visible = true;
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);
			
			if (!_buttons[0].isEnabled)
				currentRequest.request.fetchTopMonthlyHighscores();
			else
				currentRequest.request.fetchMonthlyHighscoresComparedToBestSaved();

			currentRequest.request.sendRequest();
		}

		_buttons[5].isEnabled = true;
		_buttons[2].isEnabled = true;
		_buttons[3].isEnabled = false;
	}

	/// <summary>
	/// Switches the mode to my ranking. The period is read from whichever of buttons 5, 2 or 3 is
	/// disabled, checked in that order, with monthly as the fallback.
	/// </summary>
	public void myRankingPressed()
	{
		// if not yet selected
		if (_buttons[1].isEnabled)
		{
			list.clear();
			waitAnimation.visible = true;
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);

			if (!_buttons[5].isEnabled)
				currentRequest.request.fetchDailyHighscoresComparedToBestSaved();
			else if (!_buttons[2].isEnabled)
				currentRequest.request.fetchWeeklyHighscoresComparedToBestSaved();
			else
				currentRequest.request.fetchMonthlyHighscoresComparedToBestSaved();

			currentRequest.request.sendRequest();
		}

		_buttons[0].isEnabled = true;
		_buttons[1].isEnabled = false;
	}

	/// <summary>
	/// Mirror of myRankingPressed for top scores, choosing the period the same way.
	/// </summary>
	public void top10PlayersPressed()
	{
		// if not yet selected
		if (_buttons[0].isEnabled)
		{
			list.clear();
			waitAnimation.visible = true;
			currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);

			if (!_buttons[5].isEnabled)
				currentRequest.request.fetchTopDailyHighscores();
			else if (!_buttons[2].isEnabled)
				currentRequest.request.fetchTopWeeklyHighscores();
			else
				currentRequest.request.fetchTopMonthlyHighscores();

			currentRequest.request.sendRequest();
		}

		_buttons[0].isEnabled = false;
		_buttons[1].isEnabled = true;
	}

	/// <summary>
	/// Submits under the stored player name by reusing the text-entry callback.
	/// </summary>
	public void submitPressed()
	{
		textEntered(Savegame.sharedSavegame().playerName);
	}

	/// <summary>
	/// Runs once: it unschedules itself, then removes every subview of the OpenGL view.
	/// </summary>
	public void cleanup(float dt)
	{
		unschedule("cleanup");

		foreach (UIView uiView in CCDirector.sharedDirector().openGLView.subviews)
		{
			uiView.removeFromSuperview();
		}
	}
	
	/// <summary>
	/// Dismisses and releases tempController, restores the landscape-right status bar, then
	/// schedules cleanup to run one second later.
	/// </summary>
	public void achievementViewControllerDidFinish(GKAchievementViewController viewController)
	{
		tempController.dismissModalViewControllerAnimated(true);
		tempController.release();
		UIApplication.sharedApplication().setStatusBarOrientation(UIInterfaceOrientation.LandscapeRight, false);

		schedule("cleanup", 1);
	}

	/// <summary>
	/// Same teardown as the achievement handler.
	/// </summary>
	public void leaderboardViewControllerDidFinish(GKLeaderboardViewController viewController)
	{
		tempController.dismissModalViewControllerAnimated(true);
		tempController.release();
		UIApplication.sharedApplication().setStatusBarOrientation(UIInterfaceOrientation.LandscapeRight, false);

		schedule("cleanup", 1);
	}

	public void backPressed()
	{
		Manager.sharedManager().initMenuSceneFromDifferentState();
	}

	public CCSpriteBatchNode batchNode
	{
		get 
		{
			return _batchNode;
		}
	}

	HideSpriteOnClickMenuItem[] _buttons = new HideSpriteOnClickMenuItem[7];
	CCSprite[] _buttonLids = new CCSprite[7];

	/// <summary>
	/// Tags match the indices set in init: 0 top 10, 1 rankings, 2 weekly, 3 monthly, 4 back, 5
	/// daily, 6 submit. Any other tag is ignored.
	/// </summary>
	public void buttonClick(HideSpriteOnClickMenuItem item)
	{
		switch (item.tag)
		{
			case 0:
				top10PlayersPressed();
				break;
			case 1:
				myRankingPressed();
				break;
			case 2:
				weeklyPressed();
				break;
			case 3:
				monthlyPressed();
				break;
			case 4:
				backPressed();
				break;
			case 5:
				dailyPressed();
				break;
			case 6:
				submitPressed();
				break;

		}

	}

	/// <summary>
	/// Runs on the main thread with the array built in highscoreRequest, where index 0 is the
	/// request and index 1 the entries. Each entry becomes a list row, flagged when it is the
	/// player's own.
	/// </summary>
	public void populateHighScores(NSArray arr)
	{
		waitAnimation.visible = false;

		NSArray entries = (NSArray) arr.objectAtIndex(1);

		foreach (NorronorHighscoreEntry entry in entries)
		{
			list.addItemWithName(entry.username, entry.score, entry.position, entry.isMyScore());
		}

	}


	public override void preDealloc()
	{
		base.preDealloc();
	}

	// TextEntry Delegate
    public void textEntered(string text)
	{

		// Saves the highest score under the given name through a new wrapper, which becomes
		// currentRequest, so replies to older requests are ignored from now on.
		int score = (int)Savegame.sharedSavegame().highestScore;
		NorronorHighscoreEntry entry = NorronorHighscoreEntry.entryWithName(text,  NSNumber.numberWithInt(score));

		currentRequest = (MCRequestWrapper) new MCRequestWrapper().initWithDelegate(this);

		currentRequest.request.saveScore(entry);

		Savegame.sharedSavegame().playerName = text;

		// disable submit
		_buttons[6].isEnabled = false;
		_buttonLids[6].visible = true;
		// select top scores
		_buttons[0].isEnabled = true;
		// With button 1 disabled and button 0 enabled, ranking mode becomes the selection, and
		// daily becomes the period below; the list is then emptied.
		_buttons[1].isEnabled = false;

		_buttons[5].isEnabled = false;
		_buttons[2].isEnabled = true;
		_buttons[3].isEnabled = true;

		list.clear();

	}

	public void textCancelled()
	{
	}

	/// <summary>
	/// A reply whose request is not currentRequest is dropped, and every reply's wrapper is
	/// released either way. The list update is posted to the main thread without waiting.
	/// </summary>
	public void highscoreRequest(MCRequestWrapper req, NSArray highscores)
	{
		if (req.isEqual(currentRequest))
			this.performSelectorOnMainThread("populateHighScores", NSArray.arrayWithObjects(req, highscores, null), false);

		req.release();
	}

	/// <summary>
	/// Only a failure of the current request hides the wait animation and shows the connection
	/// popup, at z 1000 above all other children.
	/// </summary>
	public void highscoreRequest(MCRequestWrapper req, NSError error)
	{
		if (req.isEqual(currentRequest))
		{
			waitAnimation.visible = false;

			this.addChild(PopupDescriptionCache.popupWithDescriptionName("checkInternetConnection", this), 1000);
		}

		req.release();
	}

	}
