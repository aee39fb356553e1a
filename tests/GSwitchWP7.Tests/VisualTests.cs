/*
 * Checks on-screen geometry by mapping local points through nodeToWorldTransform and comparing
 * them within 2 units. It compares the chapter 1 comic's black covers with their panels' clip
 * rects, and a popup's title bar and button frames with their labels and touch areas. Menu
 * navigation, reflection and taps come from the StoryTests helpers, and Dispose returns to the
 * main menu as StoryTests does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// What the comic and the popups put on screen lines up with what they stand for.
public class VisualTests : IDisposable
{
	static CGPoint World(CCNode node, float x, float y)
	{
		// Includes every parent's position, scale and rotation, so points in different nodes can
		// be compared directly.
		return NSObject.CGPointApplyAffineTransform(new CGPoint(x, y), node.nodeToWorldTransform());
	}

	static void Near(CGPoint expected, CGPoint actual, string what)
	{
		// Each axis may differ by up to 2: expected (100, 50) accepts (101.5, 48) but not (103,
		// 50).
		Assert.True(Math.Abs(expected.x - actual.x) <= 2 && Math.Abs(expected.y - actual.y) <= 2,
			$"{what}: expected ({expected.x}, {expected.y}), got ({actual.x}, {actual.y})");
	}

	// A framed sprite draws its tiles around its own origin.
	static CGPoint FrameCentre(FramedSprite frame)
	{
		return World(frame, 0, 0);
	}

	static CGPoint LabelCentre(CCNode label)
	{
		return World(label, label.contentSize.width * 0.5f, label.contentSize.height * 0.5f);
	}

	// The comic's black covers are one-pixel sprites scaled to their panels: each covers its panel's clip box, no more.
	[Fact]
	public void ComicCoversEachPanelExactly()
	{
		// -1 makes slot 0 of the trial menu start the chapter at its comic.
		StoryTests.SavedProgress(-1);
		MultiMenu menu = StoryTests.Menu(true);
		StoryTests.TapSlot(menu, 0);
		Phone.TickUntil(() => StoryTests.Scene is GSwitchWP7.Chapter1Cutscene);
		CCScene comic = StoryTests.Scene;
		NSMutableArray squares = (NSMutableArray)StoryTests.Field(comic, "_squares");
		NSMutableArray blacks = (NSMutableArray)StoryTests.Field(comic, "_sceneBlacks");
		Assert.Equal(3, squares.count());
		for (int i = 0; i < squares.count(); i++)
		{
			ComicSquare square = (ComicSquare)squares.objectAtIndex(i);
			CCSprite black = (CCSprite)blacks.objectAtIndex(i);
			CGRect r = square.rect;
			// The panel rect is read with its origin at the top left and y going down by its
			// height. For a rect at (10, 300) of size 200x100, the black must span (10, 200) to
			// (210, 300) in the panel's space.
			Near(World(square, r.origin.x, r.origin.y - r.size.height), World(black, 0, 0), "panel " + i + " bottom left");
			Near(World(square, r.origin.x + r.size.width, r.origin.y), World(black, black.contentSize.width, black.contentSize.height), "panel " + i + " top right");
		}
	}

	// OPTIONS, RESET SCORES: the title bar sits behind the title, each button's frame behind its label and over its touch area.
	[Fact]
	public void PopupFramesSitBehindTheirLabelsAndTouchAreas()
	{
		MultiMenu menu = StoryTests.Menu(true);
		StoryTests.TapSlot(menu, 3);
		Phone.TickUntil(() => menu.canClickSlot);
		StoryTests.TapSlot(menu, 2);
		Phone.TickUntil(() => menu.children.items.OfType<Popup>().Any());
		Popup popup = menu.children.items.OfType<Popup>().Single();
		// Lets the popup scale in before anything is measured.
		Phone.Tick(30);

		List<CCNode> bgChildren = popup.bg.children.items.Cast<CCNode>().ToList();
		FramedSprite titleBar = bgChildren.OfType<FramedSprite>().First();
		// The title label is taken to be the background child right after the first framed sprite.
		Near(LabelCentre(bgChildren[bgChildren.IndexOf(titleBar) + 1]), FrameCentre(titleBar), "title bar");

		// Leaving out absorb items makes items[i] line up with buttons[i] by index.
		List<CCMenuItem> items = popup.menu.children.items.OfType<CCMenuItem>().Where(i => !(i is AbsorbMenuItem)).ToList();
		List<PopupButton> buttons = popup.buttons.items.Cast<PopupButton>().ToList();
		Assert.Equal(2, buttons.Count);
		for (int i = 0; i < buttons.Count; i++)
		{
			CCNode button = (CCNode)StoryTests.Field(buttons[i], "_highlightNode");
			CGRect r = items[i].rect();
			CGPoint touch = World(items[i], r.size.width * 0.5f, r.size.height * 0.5f);
			// Tags 0 and 1 are the button's two frames, and tag 2 is its label.
			foreach (int tag in new[] { 0, 1 })
			{
				FramedSprite frame = (FramedSprite)button.getChildByTag(tag);
				Near(touch, FrameCentre(frame), "button " + i + " frame " + tag);
				Near(LabelCentre(button.getChildByTag(2)), FrameCentre(frame), "button " + i + " label over frame " + tag);
			}
		}
		// Closes the popup through the button whose selector is scaleFinished.
		StoryTests.TapItem(items[buttons.FindIndex(b => b.description.selector.Equals(new SEL("scaleFinished")))]);
		Phone.TickUntil(() => !menu.children.items.OfType<Popup>().Any());
	}

	public void Dispose()
	{
		StoryTests.Leave();
	}
}
