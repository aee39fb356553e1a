/*
 * A scrollable high-score layer in which each added entry is a row sprite in a shared batch node,
 * plus rank, name and score labels, stacked downward from the layer origin. Dragging moves the
 * layer vertically and records a per-frame speed. After release, draw keeps moving the layer by
 * that speed with decay and eases it back inside the min/max band. Every movement calls
 * updateVisibility, which hides nodes outside that band. The batch node is tagged -1, while entry
 * labels use their row index as tag, and clear and updateVisibility tell them apart by that sign.
 */
using System;
using cocos2d;

public class List : CCLayer
{
	public virtual object initWithHSScene(HighScoresScene scene)
	{
		if(base.init()!=null)
		{
			items=0;
			dragging=false;
            _hsScene = scene;
			
			string file=Manager.sharedManager().bundle.pathForResource("HighScoresScreen","png");
			_bNode= (new CCSpriteBatchNode()).initWithFile(file, 10);
			_bNode.tag=-1;
			addChild(_bNode);
		}
		return this;
	}
	
	public override void dealloc ()
	{
		_bNode.release();
		base.dealloc ();
	}
	
	int items;
	/// <summary>
	/// Upper and lower edges of the visible band; node positions are shifted by the layer's y
	/// before being compared with them.
	/// </summary>
	public float max,min;
	bool dragging;
	/// <summary>
	/// Sum of all row heights, used in draw to limit how far the list may scroll up.
	/// </summary>
	float height;
	
	CGPoint speed;
    HighScoresScene _hsScene;
    CCSpriteBatchNode _bNode;

	/// <summary>
	/// A node counts as visible when its y, widened by hh on both sides, touches the band. For
	/// example, with max 400, layer y 0 and hh 50, a node at y 440 is still shown, because 440 - 50
	/// = 390 is not above 400.
	/// </summary>
	public bool shouldPosBeVisible(CGPoint pos,float hh)
	{
		if(pos.y + position.y - hh > max || pos.y + hh + position.y < min)
		{
			return false;
		}
		return true;
	}
	
	public bool shouldBeVisible(CCNode node)
	{
		return shouldPosBeVisible(node.position,node.contentSize.height);
	}

	public void addItemWithName(String name,int score,int rank,bool highLighted)
	{
		CCSpriteFrame sf=Utils.getSpriteFrame("HighScoresRow.png");
		CCSprite sprite=CCSprite.spriteWithBatchNode(_bNode, sf.rect);
		sprite.anchorPoint=new CGPoint(0.5f,0);
		// Bottom-centre anchor plus this position puts row i between -(i+1) and -i row heights, so
		// row 0 spans from -h up to the layer origin.
		sprite.position=new CGPoint(0,-1 * (items+1) * sprite.contentSize.height);
		sprite.visible=shouldBeVisible(sprite);
		sprite.tag=items;	
		sprite.texture.setAntiAliasTexParameters();		
		_bNode.addChild(sprite);

		// Labels sit at the row's vertical middle, -(i+0.5) heights. The rank ends at a scaled
		// inset from the row's left edge, the name starts 38 units after it, and the score ends
		// 595 units further.
		CGPoint left=new CGPoint(-sprite.contentSize.width * 0.5f + Wait.ldl(172),-1 * (items+0.5f) * sprite.contentSize.height);

		CGPoint right=left;
		right.x+=Wait.ldl(38);
		
		CCLabel rankLabel=CCLabel.labelWithString(NSString.stringWithFormat("%d",rank),"defaultFont",30 *  Manager.sharedManager().configuration.iPadToLocal);
	
		rankLabel.anchorPoint=new CGPoint(1,0.5f);		
		rankLabel.position=left;
		rankLabel.color=new ccColor3B(20,66,149);
		rankLabel.visible=shouldBeVisible (rankLabel);
		rankLabel.tag=items;
		rankLabel.texture.setAntiAliasTexParameters();
		addChild(rankLabel,1);	

		CCLabel nameLabel=CCLabel.labelWithString(name,"defaultFont",30 *  Manager.sharedManager().configuration.iPadToLocal);
		
		
		nameLabel.anchorPoint=new CGPoint(0,0.5f);		
		nameLabel.position=right;
		nameLabel.color=new ccColor3B(20,66,149);
		nameLabel.visible=shouldBeVisible (nameLabel);
		nameLabel.tag=items;
		nameLabel.texture.setAntiAliasTexParameters();				
		addChild(nameLabel,1);
		
		right.x+=Wait.ldl(595);
		
		CCLabel scoreLabel=CCLabel.labelWithString(NSString.stringWithFormat("%d",score),"defaultFont",30 *  Manager.sharedManager().configuration.iPadToLocal);
		
		scoreLabel.anchorPoint=new CGPoint(1,0.5f);
		scoreLabel.position=right;
		scoreLabel.color=new ccColor3B(20,66,149);
		scoreLabel.visible=shouldBeVisible (scoreLabel);
		scoreLabel.tag=items;
		scoreLabel.texture.setAntiAliasTexParameters();				
		addChild(scoreLabel,1);

		items++;
		height+=sprite.contentSize.height;
	}
	
	public void clear()
    {
        // Nodes are removed in a second pass so children is not changed while it is being
        // enumerated; the batch node (tag -1) is kept.
        NSMutableArray remove = NSMutableArray.arrayWithCapacity(children.count());
		foreach (CCNode node in children)
		{
			if(node.tag >= 0)
			{
                remove.addObject(node);
			}
		}
        foreach (CCNode node in remove)
        {
            this.removeChild(node, true);
        }
        // Row sprites belong to the batch node rather than to this layer, so they are removed
        // here.
        _bNode.removeAllChildrenWithCleanup(true);
		items = 0;
		height = 0;
	}
	public void updateVisibility()
	{
		foreach (CCNode node in children)
		{
			if(node.tag >= 0)
			{
				node.visible=shouldBeVisible (node);
			}
			else
			{
				// The batch node's row sprites are tested at positions relative to the layer by
				// adding the batch node's own offset.
				foreach(CCNode sub in node.children)
				{
					sub.visible=shouldPosBeVisible(NSObject.ccpAdd(node.position,sub.position),sub.contentSize.height);	
				}
			}
		}
	}
	public override bool ccTouchBegan (UITouch touch,UIEvent _event)
	{
		return true;
	}
	
	public override void ccTouchMoved (UITouch touch, UIEvent _event)
	{
		// The first move of a drag only sets dragging and does not scroll.
		if(!dragging)
		{
			dragging=true;
		}
		else
		{
			// Despite the names, prev is the touch's current location and current its previous
			// one, so prev.y - current.y is this move's upward delta in GL space.
			CGPoint prev=CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view()));
			CGPoint current=CCDirector.sharedDirector().convertToGL(touch.previousLocationInView(touch.view()));
	
			position=new CGPoint(position.x,position.y + (prev.y - current.y) );		
			updateVisibility();

			// Zeroing x keeps the stored momentum purely vertical.
			current.x=prev.x=0;
			
			speed=NSObject.ccpSub(prev,current);
		}
	}
	public override void ccTouchEnded (UITouch touch, UIEvent _event)
	{
		dragging=false;
	}

	public override void draw ()
	{
		if(!dragging)
		{
			// Momentum after release: each frame adds speed and scales it by 0.7, so a speed of 10
			// gives steps of 10, 7 and 4.9, until its squared length is 0.1 or less.
			if(NSObject.ccpLengthSQ(speed)>0.1f)
			{
				position=NSObject.ccpAdd(position,speed);
				speed.y*=0.7f;
				updateVisibility ();
			}
			// If the layer is higher than height + min, the last row's bottom has risen above min.
			// The layer then moves back 30% of the overshoot per frame and momentum stops; an
			// overshoot of 100 moves 30 and leaves 70.
			if(position.y - height - min > 0.1f)
			{
				updateVisibility ();
				position=new CGPoint(position.x,position.y-((position.y- height-min)*0.3f));				
				speed=CGPoint.Zero;
			}
			// If the layer's y is below max, the top row's upper edge is below the band top, so
			// the layer eases upward by 30% of the gap.
			if(max - position.y > 0.1f)
			{
				updateVisibility ();
				position=new CGPoint(position.x,position.y + ((max - position.y)*0.3f));		
				speed=CGPoint.Zero;
			}
		}
		base.draw ();
	}
	
}
