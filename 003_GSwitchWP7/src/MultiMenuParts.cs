/*
 * Builds a multi-slot menu. A MultiMenuScreen owns five options and, on start, binds each one to
 * the slot with the same number through MultiMenu. Each slot slides in from a point outside the
 * screen. As setMotionFactor scales the out-to-in offset, the slot's frame sprites and its bound
 * option move with it, and a TransparentMenuItem gives the slot its touch area. Options render as
 * left/right sprite pairs in batchNode2, while slot frames use batchNode. bind and unbind add and
 * remove those sprites when a slot takes or drops an option. The file also holds a looping
 * parallax mover and a slide-in newsfeed button with an unread count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


// MULTI MENU OPTION

public class MultiMenuOption : CCNode
{
    protected MultiMenuScreen   _screen;
    protected int               _index;

    /// <summary>
    /// The callback that click() runs: _selector is invoked on _target with _args as its only
    /// argument.
    /// </summary>
    protected object            _target;
    protected SEL               _selector;
    protected object            _args;

    protected CGPoint           _absolutePos;
    protected CGPoint           _relativePos;

    public int index
    {
        get { return _index; }
    }
    
    public virtual object initWithScreen(MultiMenuScreen screen, int index)
    {
        
        if (base.init() != null)
        {
            _screen = screen;
            _index = index;
        }

        return this;
    }
    
    public void setToInitialValue()
    {
    }
    
    /// <summary>
    /// Fires the stored callback with the stored argument. setCall must have run first.
    /// </summary>
    public virtual void click()
    {
        ObjectRTTID.performSelector(_target, _selector, new object[] { _args });
    }
    
    /// <summary>
    /// args must not be null, since it is retained here; dealloc releases it.
    /// </summary>
    public void setCall(NSObject target, SEL selector, NSNumber args) 
    {
        _target = target;
        _selector = selector;
        _args = args;

        args.retain();
    }

    public override void dealloc()
    {
        _args.release();

        base.dealloc();
    }

    public void calcRelativePos(MultiMenuSlot slot)
    {
        this.position = _absolutePos;
    }
    
    public virtual void bind()
    {
    }
    
    public virtual void unbind()
    {
    }

    /// <summary>
    /// Moves the node itself to absolute position plus offset, then truncates both coordinates
    /// toward zero. Example: (100,50) plus (12.7,-3.4) gives (112.7,46.6), which becomes (112,46).
    /// </summary>
    public virtual void offsetPosition(CGPoint pos)
    {
        position = NSObject.ccpAdd(_absolutePos, pos);

        position = new CGPoint((int)position.x, (int)position.y);
    }
}

public class MultiMenuSingleTextOption : MultiMenuOption
{
    CCSprite _leftSprite;
    CCSprite _rightSprite;

    /// <summary>
    /// Must be called before bind, which adds these sprites to the batch node. The node needs its
    /// screen already set by initWithScreen.
    /// </summary>
    public void setImage(string image, CGPoint absolutePos)
    {
        // The image name is a base: "l" and "r" prefixes pick the left and right frames of one
        // option.
        CCSpriteFrame leftSpriteFrame  = Utils.getSpriteFrame("l" +  image + ".png");
        CCSpriteFrame rightSpriteFrame = Utils.getSpriteFrame("r" + image + ".png");

        // The sprites are retained here so that unbind can remove them from the batch without
        // losing them; dealloc releases them.
        _leftSprite = CCSprite.spriteWithBatchNode( _screen.multiMenu.batchNode2, leftSpriteFrame.rect).retain();
        _leftSprite.setDisplayFrame( leftSpriteFrame);

        _rightSprite = CCSprite.spriteWithBatchNode( _screen.multiMenu.batchNode2, rightSpriteFrame.rect).retain();
        _rightSprite.setDisplayFrame( rightSpriteFrame);

        // Both sprites are anchored at bottom-right, so the absolute position marks the right end
        // of the text's baseline.
        _leftSprite.anchorPoint = new CGPoint(1.0f, 0.0f);
        _rightSprite.anchorPoint = new CGPoint(1.0f, 0.0f);

        _absolutePos = new CGPoint((int)absolutePos.x, (int)absolutePos.y);

        _leftSprite.position = _absolutePos;
        _rightSprite.position = _absolutePos;
    }

    public override void dealloc()
    {
        _leftSprite.release();
        _rightSprite.release();

        base.dealloc();
    }
    
    /// <summary>
    /// Both sprites go into the shared batch at z 100, which draws them above the slot frames at z
    /// 11.
    /// </summary>
    public override void bind()
    {
        _screen.multiMenu.batchNode2.addChild(_leftSprite, 100);
        _screen.multiMenu.batchNode2.addChild(_rightSprite, 100);
    }
    
    public override void unbind()
    {
        // Passing false to removeChild keeps the sprites' actions and state, so the option can be
        // bound again later.
        _screen.multiMenu.batchNode2.removeChild(_leftSprite, false);
        _screen.multiMenu.batchNode2.removeChild(_rightSprite, false);
    }

    /// <summary>
    /// Moves only the two sprites, with no truncation; the node's own position is left as it is.
    /// </summary>
    public override void offsetPosition(CGPoint pos)
    {
        _leftSprite.position = NSObject.ccpAdd(_absolutePos, pos);
        _rightSprite.position = NSObject.ccpAdd(_absolutePos, pos);

    }

    public void tintTo(ccColor3B color)
    {
        _leftSprite.color = color;
        _rightSprite.color = color;
    }

    public void setOpacity(byte opacity)
    {
        _leftSprite.setOpacity(opacity);
        _rightSprite.setOpacity(opacity);
    }

}

public class MultiMenuCheckboxOption : MultiMenuSingleTextOption
{
    CCSprite            _check;

    CGPoint             _checkOffset;

    SEL                 _getSelector;

    /// <summary>
    /// The checked state is the check sprite's visibility, with no separate flag.
    /// </summary>
    public bool isChecked
    {
        get { return _check.visible; }
        set { setIsChecked(value); }
    }

    public void setIsChecked(bool check)
    {
        _check.visible = check;
    }

    public void setImageCheck(string image, CGPoint pos)
    {
        CCSpriteFrame checkFrame = Utils.getSpriteFrame(image + ".png");

        _check = CCSprite.spriteWithBatchNode( _screen.multiMenu.batchNode2, checkFrame.rect).retain();
        _check.setDisplayFrame( checkFrame);

        // Unlike the text sprites, the check is anchored top-left, at its own offset and not at
        // the option's absolute position.
        _check.anchorPoint = new CGPoint(0.0f, 1.0f);
        _check.visible = true;

        _checkOffset = pos;
        _check.position = pos;

    }

    /// <summary>
    /// Queries the getter on the callback target to set the initial check state. setCall must have
    /// set the target first, and setImageCheck must have created _check.
    /// </summary>
    public void setGetSelector(SEL selector)
    {
        _getSelector = selector;
        _check.visible = ObjectExtensions.boolValue(ObjectRTTID.performSelector(_target, _getSelector));
    }

    public override void dealloc()
    {
        _check.release();
        base.dealloc();
    }

    /// <summary>
    /// Flips the check first and then passes the new state as a boxed bool. The _args given to
    /// setCall is not passed here.
    /// </summary>
    public override void click()
    {
       SoundManager.sharedManager().playSound("gs_click.mp3");

        _check.visible = !_check.visible;
        ObjectRTTID.performSelector(_target, _selector, new object[] { NSNumber.numberWithBool(_check.visible) });
    }

    /// <summary>
    /// The base adds the text sprites first; the check then joins the same batch at the same z.
    /// </summary>
    public override void bind()
    {
        base.bind();

        _screen.multiMenu.batchNode2.addChild(_check, 100);
    }
    
    public override void unbind()
    {
        base.unbind();

        _screen.multiMenu.batchNode2.removeChild(_check, false);
    }

    public override void offsetPosition(CGPoint pos)
    {
        base.offsetPosition(pos);

        _check.position = NSObject.ccpAdd(_checkOffset, pos);
    }
}

public class MultiMenuScreen : NSObject
{
    /// <summary>
    /// Five fixed slots, numbered like the MultiMenu slots that start() binds them to.
    /// </summary>
    MultiMenuOption[]   _options = new MultiMenuOption[5];

    MultiMenu           _multiMenu;

    /// <summary>
    /// The option index treated as back; start() copies it to the menu, and it defaults to the last
    /// slot.
    /// </summary>
    public int          backOption = 4;

    public MultiMenu multiMenu
    {
        get { return _multiMenu; }
    }

    public virtual object initWithMenu(MultiMenu multiMenu)
    {
        if (base.init() != null)
        {
            _multiMenu = multiMenu;
        }

        return this;
    }

    /// <summary>
    /// Releases every entry, so all five options must be set before the screen is torn down.
    /// </summary>
    public override void dealloc()
    {
        for (int i = 0; i < 5; ++i)
        {
            _options[i].release();
        }

        base.dealloc();
    }

    public void setOption(int index, MultiMenuOption option)
    {
        _options[index] = option;
    }

    public MultiMenuOption getOption(int index)
    {
        return _options[index];
    }
    
    /// <summary>
    /// Binds option i to slot i in order, then tells the menu which index is back.
    /// </summary>
    public void start()
    {
        for (int i = 0; i < 5; ++i)
        {
            _multiMenu.bindOption(_options[i], i);
        }

        _multiMenu.backOption = backOption;
    }

    public void end()
    {
    }
}

// TRANSPARENT MENU ITEM

public class TransparentMenuItem : CCMenuItem
{
    CGRect          _rect;
    
    /// <summary>
    /// topLeft is in window coordinates, where 0,0 is the bottom-left corner. Subtracting half the
    /// window size makes it relative to the window centre. Example: with a 1024x768 window,
    /// (100,700) becomes (-412,316).
    /// </summary>
    public virtual object initWithTopLeft(CGPoint topLeft, CGSize size, float rotation, object target, SEL selector)
    {

        // Initialize target with selector
        if (base.initWithTarget(target, selector) != null)
        {
            CGSize winSize = CCDirector.sharedDirector().winSize();

            winSize.width = winSize.width * 0.5f;
            winSize.height = winSize.height * 0.5f;

            CGPoint adjustedPos = NSObject.ccpSub(topLeft, new CGPoint(winSize.width, winSize.height));

            this.position = adjustedPos;
            
            // The origin is placed at the top with a negative height, so the hit box spans from
            // size.height down to zero in the item's local space.
            _rect = new CGRect(CGPoint.Zero.x, CGPoint.Zero.y + size.height, size.width, -size.height);

            this.rotation = rotation;
        }

        return this;
    }
    
    public override CGRect rect() { return _rect; }

    /// <summary>
    /// The invocation's target must be a MultiMenuSlot, as setRect arranges; the slot is told
    /// before the base selection state changes.
    /// </summary>
    public override void selected()
    {
        ((MultiMenuSlot)this.invocation.target()).menuItemSelectionChanged(true);
        base.selected();
    }

    public override void unselected()
    {
        ((MultiMenuSlot)this.invocation.target()).menuItemSelectionChanged(false);
        base.unselected();
    }

}

// MULTI MENU SLOT IMPLEMENTATION

public class MultiMenuSlot : CCNode
{
    /// <summary>
    /// The fraction of the slide the option makes before the slot frame starts to follow it.
    /// </summary>
    const float OFFSET_FOR_BUTTON_MOVEMENT = 0.3f;

    MultiMenu       _multiMenu;

    int             _slotId;

    CGPoint         _posOutsideScreen;
    CGPoint         _posInsideScreen;

    MultiMenuOption _currentMenuOption;

    CCSprite        _leftSprite;
    CCSprite        _rightSprite;
    
    CGPoint         _topLeftPosition;
    
    CGPoint         _absTopLeftPosition;
    CGPoint         _totalOffset;

    TransparentMenuItem _menuItem;

    public CGPoint posInsideScreen
    {
        get { return _posInsideScreen; }
    }

    public CGPoint posOutsideScreen
    {
        get { return _posOutsideScreen; }
    }

    public CGPoint topLeftPos
    {
        get { return _topLeftPosition; }
    }

    /// <summary>
    /// Both positions are truncated to whole numbers. The slot's top-left corner is where the line
    /// from the outside point through the inside point crosses the left or top screen edge.
    /// </summary>
    public virtual object initMultiMenuSlot(int slotId, MultiMenu level, CGPoint outPos, CGPoint inPos)
    {
        if (base.init() != null)
        {
            _multiMenu = level;
            _slotId = slotId;

            _posOutsideScreen = new CGPoint((int)outPos.x, (int)outPos.y);
            _posInsideScreen = new CGPoint((int)inPos.x, (int)inPos.y);

            this.position = _posOutsideScreen;
            
            // Retrieve intersection of line with screen border

            // Line parameters: y = a*x + b
            // y = 0 => x = -b/a
            // x = 0 => y = b
            
            float aFactor = (_posInsideScreen.y - _posOutsideScreen.y) / (_posInsideScreen.x - _posOutsideScreen.x);
            // The two points need different x values, or the slope divides by zero.
            float bFactor = _posInsideScreen.y - aFactor * _posInsideScreen.x;

            // Example: out (-200,100) and in (300,600) give a=1 and b=300, so the corner is
            // (0,300).
            if (_posOutsideScreen.x < 0.0f)
            {
                // Intersect the left side => y = b, x = 0
                _topLeftPosition.x = 0.0f;
                _topLeftPosition.y = (int)bFactor;
            }
            else
            {
                // Intersect the top side => x = (y - b)/a
                _topLeftPosition.y = (int)(768f * Manager.sharedManager().configuration.yiPadToLocal);
                _topLeftPosition.x = (int)((_topLeftPosition.y - bFactor) / aFactor);
            }

            _absTopLeftPosition = _topLeftPosition;

            this.position = _absTopLeftPosition;

            // From here on _topLeftPosition is relative to the outside point, and that relative
            // value is what topLeftPos returns; _absTopLeftPosition keeps the screen position.
            _topLeftPosition = NSObject.ccpSub(_topLeftPosition, _posOutsideScreen);

            // Points from the inside position to the outside position; setMotionFactor scales it,
            // so 0 means in and 1 means out.
            _totalOffset = NSObject.ccpSub(_posOutsideScreen, _posInsideScreen);
        }

        return this;
    }

    /// <summary>
    /// The item's target is this slot, which is what the cast in TransparentMenuItem's selection
    /// handlers relies on.
    /// </summary>
    public void setRect(CGPoint topLeft, CGSize size, float rotation)
    {
        _menuItem = (TransparentMenuItem) new TransparentMenuItem().initWithTopLeft(topLeft, size,
            rotation, this, new SEL("callBackClickOnItem"));

        _multiMenu.menu.addChild(_menuItem);
    }

    /// <summary>
    /// Frame sprites go into batchNode at z 11, below the option sprites in batchNode2 at z 100.
    /// This must run before setMotionFactor or setColor, which use the sprites.
    /// </summary>
    public void setImage(string image)
    {
        CCSpriteFrame leftSpriteFrame  = Utils.getSpriteFrame("l" + image + ".png");
        CCSpriteFrame rightSpriteFrame = Utils.getSpriteFrame("r" + image + ".png");

        _leftSprite = CCSprite.spriteWithBatchNode( _multiMenu.batchNode, leftSpriteFrame.rect);
        _leftSprite.setDisplayFrame( leftSpriteFrame);
        
        _rightSprite = CCSprite.spriteWithBatchNode( _multiMenu.batchNode, rightSpriteFrame.rect);
        _rightSprite.setDisplayFrame( rightSpriteFrame);

        _leftSprite.anchorPoint = new CGPoint(0.0f, 1.0f);
        _rightSprite.anchorPoint = new CGPoint(0.0f, 1.0f);

        _leftSprite.position = _absTopLeftPosition;
        _rightSprite.position = _absTopLeftPosition;

        _multiMenu.batchNode.addChild(_leftSprite, 11);
        _multiMenu.batchNode.addChild(_rightSprite, 11);

    }

    /// <summary>
    /// The option moves with the full factor. The frame holds still up to 0.3, then moves by the
    /// part above 0.3. Example: offset (-500,-500), corner (0,300) and factor 0.5 put the option
    /// offset at (-250,-250) and the frame at (-100,200).
    /// </summary>
    public void setMotionFactor(float factor)
    {
        if (_currentMenuOption != null)
        {
            _currentMenuOption.offsetPosition(NSObject.ccpMult(_totalOffset, factor));
            
            if (factor > OFFSET_FOR_BUTTON_MOVEMENT)
            {
                this.position = NSObject.ccpAdd(_absTopLeftPosition, NSObject.ccpMult(_totalOffset,
                    factor - OFFSET_FOR_BUTTON_MOVEMENT));

            }
            else
            {
                this.position = _absTopLeftPosition;
            }

            this.position = new CGPoint((int)this.position.x, (int)this.position.y);

            _leftSprite.position = this.position;
            _rightSprite.position = this.position;
        }

        // The frame is shown only while an option is bound, and this is updated even when the
        // motion step is skipped.
        _leftSprite.visible = !(_currentMenuOption == null);
        _rightSprite.visible = !(_currentMenuOption == null);
    }

    /// <summary>
    /// The old option is unbound and detached before the new one is attached; null leaves the slot
    /// empty.
    /// </summary>
    public void setWithOption(MultiMenuOption option)
    {
        if (_currentMenuOption!=null)
        {
            _currentMenuOption.unbind();
            this.removeChild(_currentMenuOption, false);
        }

        _currentMenuOption = option;

        if (_currentMenuOption != null)
        {
            this.addChild(_currentMenuOption);
            _currentMenuOption.bind();
        }
    }

    /// <summary>
    /// The slot is always unselected first, so a new selection never stacks on an old one.
    /// </summary>
    public void menuItemSelectionChanged(bool selected)
    {
        _multiMenu.unselectSlot(_slotId);

        if (selected)
            _multiMenu.selectSlot(_slotId);
    }

    public void hide()
    {
        
    }

    /// <summary>
    /// Clicks pass through only when the menu allows slot clicks and an option is bound.
    /// </summary>
    public void callBackClickOnItem(CCMenuItem item)
    {
        if (_multiMenu.canClickSlot && _currentMenuOption != null)
        {    
            _currentMenuOption.click();
        }
    }

    public override void dealloc()
    {
        _menuItem.release();

        base.dealloc();
    }

    public void setColor(ccColor3B color)
    {
        _leftSprite.color = color;
        _rightSprite.color = color;
    }
}

// MULTI MENU PARALLAX IMPLEMENTATION

public class MultiMenuParallax : CCNode
{
    /// <summary>
    /// _timer is the phase of the loop and stays in [0,1) once tick has run.
    /// </summary>
    float           _timer;
    float           _speed;

    NSMutableArray  _sprites;
    NSMutableArray  _spriteInitialPositions;

    CCSprite        _startSprite;
    CCSprite        _targetSprite;

    CGPoint         _startOffset;
    CGPoint         _targetOffset;

    public CGPoint movementOffset
    {
        get { return _targetOffset; }
    }

    public virtual object initWithSpeed(float speed)
    {
        if (base.init() != null)
        {
            _sprites = new NSMutableArray().initWithCapacity(3);
            _spriteInitialPositions = new NSMutableArray().initWithCapacity(3);

            _startSprite = null;
            _targetSprite = null;

            // Example: speed 2 becomes 0.5 phase units per time unit, so the loop lasts 2 units.
            _speed = speed / 4.0f;
            
        }

        return this;
    }

    public override void dealloc()
    {
        _sprites.release();
        _spriteInitialPositions.release();
        base.dealloc();
    }

    /// <summary>
    /// Each sprite's position at the time it is added is kept as its base position for tick.
    /// </summary>
    public void addSprite(CCSprite sprite, bool isStart, bool isTarget)
    {
        // retain sprite in array 
        _sprites.addObject(sprite);
        _spriteInitialPositions.addObject(CPPoint.makePointWithCGP(sprite.position));

        if (isStart)
            _startSprite = sprite;

        if (isTarget)
            _targetSprite = sprite;

        // The offset is recomputed only when this call names the start or target sprite and both
        // are known. Until then it stays zero and tick moves nothing.
        if (_startSprite != null && _targetSprite != null)
        {
            if (isStart || isTarget)
            {
                _targetOffset = NSObject.ccpSub(_startSprite.position, _targetSprite.position);
            }
        }
    }

    public void tick(float delta)
    {
        _timer += delta * _speed;
        // Wraps the phase back into [0,1), so the sprites slide by up to the full offset and then
        // jump back to their base positions.
        _timer = StdC.fmodf(_timer, 1.0f);

        CGPoint delta2 = NSObject.ccpMult(_targetOffset, _timer);
       
        // Update children
        for (int i = 0; i < _sprites.count(); ++i)
        {
            CCSprite sprite = (CCSprite)_sprites.objectAtIndex(i);
            CPPoint p = (CPPoint)_spriteInitialPositions.objectAtIndex(i);
            
            // Every sprite moves by the same amount. As the phase nears 1, the target sprite nears
            // the start sprite's position at the time the offset was computed.
            sprite.position = NSObject.ccpAdd(p.cgpPosition, delta2);

        }
    }
}

// NEWSFEED BUTTON
public class NewsfeedButton : CCNode
{
    CallbackButtonMenuItem  _menuItem;
    CCSprite                _normal;
    CCSprite                _hl;
    CCSprite                _red;
    CCLabel                 _label;

    /// <summary>
    /// Stacks three sprites: the count tab _red, with the label on it, and the _normal and _hl
    /// faces drawn over it. A hit-box item is added to the given menu separately, because it is not
    /// a child of this node.
    /// </summary>
    public virtual object initInMenu(CCMenu menu)
    {
        if (base.init() != null)
        {
            CCSpriteFrame spriteFrame = null;

            // Init Sprites
            spriteFrame = Utils.getSpriteFrame("Newsfeed_button_TAB.png");
            _red = CCSprite.spriteWithSpriteFrame(spriteFrame);
            _red.setDisplayFrame(spriteFrame);

            _red.anchorPoint = CGPoint.Zero;
            // The tab starts half hidden, shifted left by half its width; setUnreadCount slides it
            // out or back.
            _red.position = new CGPoint(-_red.contentSize.width * 0.5f, 0);

            addChild(_red);

            // Position Label
            _label = CCLabel.labelWithString(NSNumber.numberWithInt(0).stringValue(),
                "defaultFont.ttf", 35 * Manager.sharedManager().configuration.yiPadToLocal);

            _label.anchorPoint = new CGPoint(1, 0.5f);
            // Right-anchored 20 scaled units from the tab's right edge, so longer counts grow to
            // the left.
            _label.position = new CGPoint(_red.contentSize.width - 20 * Manager.sharedManager().configuration.yiPadToLocal,
                _red.contentSize.height * 0.5f);

            _red.addChild(_label);

            spriteFrame = Utils.getSpriteFrame("Newsfeed_button.png");
            _normal = CCSprite.spriteWithSpriteFrame(spriteFrame);
            _normal.setDisplayFrame(spriteFrame);
            
            _normal.anchorPoint = CGPoint.Zero;

            addChild(_normal);
            _normal.visible = false;

            spriteFrame = Utils.getSpriteFrame("Newsfeed_button_ON.png");
            _hl = CCSprite.spriteWithSpriteFrame(spriteFrame);
            _hl.setDisplayFrame(spriteFrame);

            _hl.anchorPoint = CGPoint.Zero;

            addChild(_hl);

            // Create menu item
            _menuItem = CallbackButtonMenuItem.callbackButtonMenuItemWithTarget(this,
                new SEL("showNewsfeed"), new SEL("selectItem"));

            // The hit box is twice the face's height; it starts disabled, and show() enables it.
            _menuItem.setRect(CGPoint.Zero, new CGSize(_normal.contentSize.width, _normal.contentSize.height * 2));
            _menuItem.drawArea = false;
            _menuItem.anchorPoint = CGPoint.Zero;
            _menuItem.isEnabled = false;

            menu.addChild(_menuItem, 1);

            // Starts one tab-height below its parent's origin; show() and hide() move it between
            // there and 0.
            this.position = new CGPoint(0, -_red.contentSize.height);
        }

        return this;
    }

    public void showNewsfeed(CCMenuItem item)
    {
        NewsProcessor.sharedNewsProcessor().showNews();
    }

    /// <summary>
    /// While the item is pressed, _normal is shown and _hl hidden; on release they swap back.
    /// </summary>
    public void selectItem(CCMenuItem item)
    {
        _normal.visible = item.isSelected;
        _hl.visible = !item.isSelected;
    }

    /// <summary>
    /// Re-applying the position once a parent is set keeps the menu item's rect in line with the
    /// button.
    /// </summary>
    public override void setParent(CCNode parent)
    {
        base.setParent(parent);
        
        setPosition(this.position);
    }

    /// <summary>
    /// The hit box in the menu follows every position change of this node.
    /// </summary>
    public override void setPosition(CGPoint pos)
    {
        base.setPosition(pos);
        _menuItem.setRect(pos, new CGSize(_normal.contentSize.width, _normal.contentSize.height * 2));
    }

    /// <summary>
    /// Stops any running slide first so the new one starts cleanly. A positive count slides the tab
    /// fully out, and zero or below slides it back to half hidden.
    /// </summary>
    public void setUnreadCount(int count)
    {
        _red.stopAllActions();

        _label.setString(NSNumber.numberWithInt(count).stringValue());

        if (count > 0)
        {
            _red.runAction(CCMoveTo.actionWithDuration(0.4f, new CGPoint(0, 0)));
        }
        else
        {
            _red.runAction(CCMoveTo.actionWithDuration(0.4f, new CGPoint(-_red.contentSize.width * 0.5f, 0)));
        }
    }

    /// <summary>
    /// Enables taps and slides up to the parent's origin over 0.4 s, cancelling any slide still
    /// running.
    /// </summary>
    public void show()
    {
        _menuItem.isEnabled = true;
        this.stopAllActions();
        this.runAction(CCMoveTo.actionWithDuration(0.4f, new CGPoint(0, 0)));
    }

    public void hide()
    {
        _menuItem.isEnabled = false;
        this.stopAllActions();
        this.runAction(CCMoveTo.actionWithDuration(0.4f, new CGPoint(0, -_red.contentSize.height)));
    }
}
