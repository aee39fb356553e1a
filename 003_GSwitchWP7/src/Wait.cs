/*
 * A loading indicator node made of a spinner sprite above a "Fetching data" label, both centred
 * horizontally and shifted down by the aspect offset. Showing the node restarts an endless spin of
 * one full turn per second, and hiding it stops the spin. Colour and opacity set on the node are
 * pushed to every child and read back from the first child. The static ldl and lccp helpers scale
 * design lengths by the configuration's iPadToLocal factor.
 */
using System;
using cocos2d;

public class Wait : CCNode, CCRGBAProtocol
{
	internal static float ldl(float var)
	{
		return var * Manager.sharedManager().configuration.iPadToLocal;
	}
	
	internal static CGPoint lccp(float x,float y)
	{
		return new CGPoint(ldl (x),ldl(y));
	}
	CCSprite _sprite;
	
	public static new Wait node()
	{
		return (Wait)new Wait().init();
	}
	
	public override object init ()
	{
		if(base.init() !=null)
		{
			String file=Manager.sharedManager().bundle.pathForResource("HighScoresLoading","png");
			_sprite=CCSprite.spriteWithFile(file);
			_sprite.texture.setAntiAliasTexParameters();
			_sprite.anchorPoint=new CGPoint(0.5f,0.5f);
			// Tag 1 is how setVisible finds the spinner again.
			_sprite.tag=1;
			
			float height=ldl(60);
			height-=@global.OFFSET_DUE_TO_ASPECT;			
			_sprite.position=new CGPoint(0,height);

			height=ldl(-120);
			height-=@global.OFFSET_DUE_TO_ASPECT;
			
			CCLabel label=CCLabel.labelWithString("Fetching data . . .","defaultFont.ttf",26 *  Manager.sharedManager().configuration.iPadToLocal);
			label.position=new CGPoint(0, height);
			addChild(label);
			
			addChild(_sprite);
			visible=true;
		}
		return this;
	}
	override public void setVisible(bool vis)
	{
		base.setVisible (vis);
		CCNode spinner=getChildByTag (1);
		if(vis)
		{
			spinner.rotation=0;
			spinner.runAction(CCRepeatForever.actionWithAction(CCRotateBy.actionWithDuration(1,-360)));
		}
		else
		{
			spinner.stopAllActions();
		}
	}
	public void setColor(ccColor3B color)
	{
		foreach(CCNode node in children_)
		{
			CCRGBAProtocol prot=(CCRGBAProtocol)node;
			prot.setColor(color);
		}
	}
	
	public ccColor3B color
	{
		// Index 0 is the label, because it is added before the sprite.
		get {CCRGBAProtocol prot=(CCRGBAProtocol)children_.objectAtIndex(0);return prot.color;}
	}
	
	public byte opacity
	{
		get {CCRGBAProtocol prot=(CCRGBAProtocol)children_.objectAtIndex(0);return prot.opacity;}
	}
	
	public void setOpacity(Byte opacity)
	{
		foreach(CCNode node in children_)
		{
			CCRGBAProtocol prot=(CCRGBAProtocol)node;
			prot.setOpacity(opacity);
		}
	}
	public void setScaleFactor(float scale)
	{
		_sprite.scale=scale;
	}
}
