/*
 * Builds the menu layers that start each game mode, with one label-based CCMenu per layer.
 * MenuScene hosts a CCMultiplexLayer whose only layer is the player-selection MultiLayer. Every
 * item names its handler by string through SEL, so a handler's name must match its method exactly.
 * MultiLayer keeps the only real state here: the colour items, indexed by player id, and the ids
 * chosen so far. It enables its start item once two players are picked and passes the chosen ids
 * to Manager. The endless and preprocessor layers go straight to Manager.
 */
using System;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Content;

using CocosDenshion;


public class MenuScene : CCScene
{
    public override object init()
    {
        if (base.init() != null)
        {
            // The multiplexer holds a single layer, so switchTo(0) on it selects this MultiLayer;
            // the trailing null ends the layer list.
            CCMultiplexLayer layer = CCMultiplexLayer.layerWithLayers((CCLayer)(new MultiLayer().init()), null);
            addChild(layer, 1);
        }

        return this;
    }
}

// MAIN MENU
public class MainMenuLayer : CCLayer
{
    /// <summary>
    /// Set to null in init and ended in dealloc only when non-null, so either may stay unset for
    /// the layer's whole life.
    /// </summary>
    CustomLaunchEndlessViewController _customLaunchEndlessViewController;
    CustomLaunchLevelViewController _customLaunchLevelViewController;
    
    public override object init()
    {
        if (base.init() != null)
        {
            CCLabel label1 = CCLabel.labelWithString("Single Player", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label2 = CCLabel.labelWithString("Multi Player", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label3 = CCLabel.labelWithString("Endless", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label4 = CCLabel.labelWithString("Custom Endless Launch", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label5 = CCLabel.labelWithString("Custom Level Launch", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label6 = CCLabel.labelWithString("Preprocessor", "Marker Felt", global._MENU_FONT_SIZE);

            CCMenuItem item1 = CCMenuItemLabel.itemWithLabel(label1, this, new SEL("menuSinglePlayer"));
            CCMenuItem item2 = CCMenuItemLabel.itemWithLabel(label2, this, new SEL("menuMultiPlayer"));
            CCMenuItem item3 = CCMenuItemLabel.itemWithLabel(label3, this, new SEL("menuEndless"));
            CCMenuItem item4 = CCMenuItemLabel.itemWithLabel(label4, this, new SEL("menuCustomEndless"));
            CCMenuItem item5 = CCMenuItemLabel.itemWithLabel(label5, this, new SEL("menuCustomLevel"));
            CCMenuItem item6 = CCMenuItemLabel.itemWithLabel(label6, this, new SEL("menuPreprocess"));

            // Items are passed in a different order from their creation, so "Custom Level Launch"
            // sits above "Custom Endless Launch" in the vertical list; null ends the list.
            CCMenu menu = CCMenu.menuWithItems(item1, item2, item3, item5, item4, item6, null);

            menu.alignItemsVertically();
            addChild(menu);

            _customLaunchEndlessViewController = null;
            _customLaunchLevelViewController = null;
        }

        return this;
    }

    /// <summary>
    /// Ends any controller still held before the base teardown runs.
    /// </summary>
    public override void dealloc()
    {
        if (_customLaunchEndlessViewController != null)
            _customLaunchEndlessViewController.end();
        if (_customLaunchLevelViewController != null)
            _customLaunchLevelViewController.end();

        base.dealloc();
    }

    public void menuSinglePlayer()
    {
    }

    /// <summary>
    /// Casts the parent to CCMultiplexLayer, so this layer must be added to a multiplexer; any
    /// other parent throws InvalidCastException. Index 0 picks that multiplexer's first layer.
    /// </summary>
    public void menuMultiPlayer()
    {
        ((CCMultiplexLayer)parent).switchTo(0);
    }

    public void menuEndless()
    {
    }

    public void menuPreprocess()
    {
    }
}

// SINGLE TYPE SELECT
public class SingleTypeSelectLayer : CCLayer
{
    public override object init()
    {
        if (base.init() != null)
        {
            CCLabel label1 = CCLabel.labelWithString("SP Level -1", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label2 = CCLabel.labelWithString("SP Level -2", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label3 = CCLabel.labelWithString("SP Level -3", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label4 = CCLabel.labelWithString("SP Level -4", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label5 = CCLabel.labelWithString("SP Level -5", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label6 = CCLabel.labelWithString("Back", "Marker Felt", global._MENU_FONT_SIZE);

            // All five level items share one handler, which receives the clicked item; the tags
            // set below, 1 to 5, are the only thing that tells them apart.
            CCMenuItem item1 = CCMenuItemLabel.itemWithLabel(label1, this, new SEL("menuGameType1"));
            CCMenuItem item2 = CCMenuItemLabel.itemWithLabel(label2, this, new SEL("menuGameType1"));
            CCMenuItem item3 = CCMenuItemLabel.itemWithLabel(label3, this, new SEL("menuGameType1"));
            CCMenuItem item4 = CCMenuItemLabel.itemWithLabel(label4, this, new SEL("menuGameType1"));
            CCMenuItem item5 = CCMenuItemLabel.itemWithLabel(label5, this, new SEL("menuGameType1"));
                        
            item1.tag = 1;
            item2.tag = 2;
            item3.tag = 3;
            item4.tag = 4;
            item5.tag = 5;
            
            CCMenuItem item6 = CCMenuItemLabel.itemWithLabel(label6, this, new SEL("menuBack"));
            
            CCMenu menu = CCMenu.menuWithItems(item1, item2, item3, item4, item5, item6, null);

            menu.alignItemsVertically();
            addChild(menu);
        }

        return this;
    }

    public void menuGameType1(CCMenuItem item)
    {
    }

    public void menuGameTypeBaseLevel()
    {
    }

    public void menuBack()
    {
    }
}

// MULTI TYPE SELECT

public class MultiLayer : CCLayer
{
    /// <summary>
    /// Indexed by player id, not by position on screen; setPlayerId fills it, and
    /// setButtonsToStartState expects all four entries to be set.
    /// </summary>
    CCMenuItem[]    _playerChoices = new CCMenuItem[4];
    CCMenuItem      _startGame;
    /// <summary>
    /// Holds boxed player ids in tap order. Disabled items cannot be tapped again, so an id is
    /// never added twice before a reset.
    /// </summary>
    NSMutableArray  _chosenPlayerIndexes;
    /// <summary>
    /// A quarter of the window size; init uses it to offset the four colour items from the menu's
    /// origin.
    /// </summary>
    CGSize          _quarterSize;
    
    /// <summary>
    /// The id becomes both the item's tag and its slot in _playerChoices, so it must be 0 to 3 or
    /// the array store throws.
    /// </summary>
    public void setPlayerId(CCMenuItem item, int index)
    {
        item.tag = index;
        _playerChoices[index] = item;
    }
    
    /// <summary>
    /// Clears the choices, re-enables all four colour items and disables start, so at least two new
    /// picks are needed before a game can begin.
    /// </summary>
    public void setButtonsToStartState()
    {
        _chosenPlayerIndexes.removeAllObjects();

        for (int i = 0; i < 4; i++)
            _playerChoices[i].isEnabled = true;

        _startGame.isEnabled = false;
    }

    public override object init()
    {
        if (base.init() != null)
        {
            // Example: an 800x480 window gives a quarter size of 200x120.
            _quarterSize = CCDirector.sharedDirector().winSize();
            _quarterSize.width = _quarterSize.width / 4;
            _quarterSize.height = _quarterSize.height / 4;

            CCLabel label1 = CCLabel.labelWithString("Red Player", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label2 = CCLabel.labelWithString("Green Player", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label3 = CCLabel.labelWithString("Yellow Player", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label4 = CCLabel.labelWithString("Blue Player", "Marker Felt", global._MENU_FONT_SIZE);

            CCLabel label5 = CCLabel.labelWithString("Tap to start", "Marker Felt", global._MENU_FONT_SIZE);

            label1.color = Utils.playerIdToColor(Players.kPlayerRed);
            label2.color = Utils.playerIdToColor(Players.kPlayerGreen);
            label3.color = Utils.playerIdToColor(Players.kPlayerYellow);
            label4.color = Utils.playerIdToColor(Players.kPlayerBlue);

            CCMenuItem item1 = CCMenuItemLabel.itemWithLabel(label1, this, new SEL("menuChosePlayer"));
            CCMenuItem item2 = CCMenuItemLabel.itemWithLabel(label2, this, new SEL("menuChosePlayer"));
            CCMenuItem item3 = CCMenuItemLabel.itemWithLabel(label3, this, new SEL("menuChosePlayer"));
            CCMenuItem item4 = CCMenuItemLabel.itemWithLabel(label4, this, new SEL("menuChosePlayer"));

            _startGame = CCMenuItemLabel.itemWithLabel(label5, this, new SEL("menuBegin"));

            // Player ids by colour: Yellow 0, Green 1, Red 2, Blue 3. menuChosePlayer reads these
            // ids back from the tags.
            setPlayerId(item1, 2);
            setPlayerId(item2, 1);
            setPlayerId(item3, 0);
            setPlayerId(item4, 3);

            CCMenu menu = CCMenu.menuWithItems(item1, item2, item3, item4, _startGame, null);
            addChild(menu);

            // Created before setButtonsToStartState, which clears this array; calling that first
            // would hit a null array.
            _chosenPlayerIndexes = new NSMutableArray().init();

            setButtonsToStartState();

            // The items sit at plus or minus a quarter width and a quarter height plus 30. With
            // 200x120, Red is at (200,150), Green at (200,-150), Yellow at (-200,150) and Blue at
            // (-200,-150).
            item1.setPosition(new CGPoint(_quarterSize.width, _quarterSize.height + 30));
            item2.setPosition(new CGPoint(_quarterSize.width, -_quarterSize.height - 30));
            item3.setPosition(new CGPoint(-_quarterSize.width, _quarterSize.height + 30));
            item4.setPosition(new CGPoint(-_quarterSize.width, -_quarterSize.height - 30));
        }

        return this;
    }

    public override void dealloc()
    {
        _chosenPlayerIndexes.release();
        
        base.dealloc();
    }

    /// <summary>
    /// Passes the ids in tap order, so the first colour tapped is the first entry Manager receives.
    /// </summary>
    public void menuBegin()
    {
        Manager.sharedManager().initMultiPlayerLevel(_chosenPlayerIndexes);
    }

    public void menuBack()
    {
        setButtonsToStartState();
    }

    /// <summary>
    /// Ignores taps on disabled items. Otherwise it records the item's tag as a player id and
    /// disables the item.
    /// </summary>
    public void menuChosePlayer(CCMenuItem item)
    {
        if (item.isEnabled)
        {
            _chosenPlayerIndexes.addObject(@global.NSN_I(item.tag));
            item.isEnabled = false;

            // Example: after Red then Blue are tapped the array holds 2 and 3, its count reaches 2
            // and start is enabled. Later picks keep it enabled.
            if (_chosenPlayerIndexes.count() >= 2)
                _startGame.isEnabled = true;
        }
    }
}

// ENDLESS

public class EndlessLayer : CCLayer
{
    public override object init()
    {
        if (base.init() != null)
        {
            CCLabel label1 = CCLabel.labelWithString("Play", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label2 = CCLabel.labelWithString("Back", "Marker Felt", global._MENU_FONT_SIZE);

            CCMenuItem item1 = CCMenuItemLabel.itemWithLabel(label1, this, new SEL("menuBegin"));
            CCMenuItem item2 = CCMenuItemLabel.itemWithLabel(label2, this, new SEL("menuBack"));

            CCMenu menu = CCMenu.menuWithItems(item1, item2, null);

            menu.alignItemsVertically();
            addChild(menu);
        }

        return this;
    }

    public void menuBegin()
    {
		// Endless play takes no options from this layer; Manager sets up the level.
		Manager.sharedManager().initEndlessLevel();
    }

    public void menuBack()
    {
    }
}

// PREPROCESSOR
public class PreprocessorLayer : CCLayer
{
    public override object init()
    {
        if (base.init() != null)
        {
            CCLabel label1 = CCLabel.labelWithString("Debug On", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label2 = CCLabel.labelWithString("Debug Off", "Marker Felt", global._MENU_FONT_SIZE);
            CCLabel label3 = CCLabel.labelWithString("Back", "Marker Felt", global._MENU_FONT_SIZE);

            CCMenuItem item1 = CCMenuItemLabel.itemWithLabel(label1, this, new SEL("runOn"));
            CCMenuItem item2 = CCMenuItemLabel.itemWithLabel(label2, this, new SEL("runOff"));
            CCMenuItem item3 = CCMenuItemLabel.itemWithLabel(label3, this, new SEL("menuBack"));

            CCMenu menu = CCMenu.menuWithItems(item1, item2, item3, null);

            menu.alignItemsVertically();
            addChild(menu);
        }

        return this;
    }

    /// <summary>
    /// The two items differ only in the flag they pass: runOn passes true and runOff passes false.
    /// </summary>
    public void runOn()
    {
        Manager.sharedManager().initPreprocessorLevel(true);
    }

    public void runOff()
    {
        Manager.sharedManager().initPreprocessorLevel(false);
    }

    public void menuBack()
    {
    }
}
