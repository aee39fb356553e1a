using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

// Job menutext: the menu's texts are drawn on their own slots, so a tap on a text chooses that slot.
public class MenuTextTests
{
	static readonly FieldInfo screensField = typeof(MultiMenu).GetField("_screens", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo leftField = typeof(MultiMenuSingleTextOption).GetField("_leftSprite", BindingFlags.NonPublic | BindingFlags.Instance);
	static readonly FieldInfo rightField = typeof(MultiMenuSingleTextOption).GetField("_rightSprite", BindingFlags.NonPublic | BindingFlags.Instance);

	static MultiMenu MainMenu()
	{
		MultiMenu menu = Phone.AtMenu();
		Phone.Tick();
		if (!menu.canClickSlot && !menu.isTransitionning)
			Phone.Tap(400, 240);
		Phone.TickUntil(() => menu.canClickSlot);
		return menu;
	}

	static MultiMenuSlot Slot(MultiMenu menu, int index)
	{
		return menu.children.items.OfType<MultiMenuSlot>().ElementAt(index);
	}

	static MultiMenuSingleTextOption Shown(MultiMenu menu, int index)
	{
		return Slot(menu, index).children.items.OfType<MultiMenuSingleTextOption>().FirstOrDefault();
	}

	// The corners and the middle of the part of a sprite's frame that is drawn, in the game's space.
	static CGPoint[] Drawn(CCSprite sprite)
	{
		float x1 = sprite.offsetPosition_.x, y1 = sprite.offsetPosition_.y;
		float x2 = x1 + sprite.textureRect.size.width, y2 = y1 + sprite.textureRect.size.height;
		CGPoint[] local = { new CGPoint((x1 + x2) / 2, (y1 + y2) / 2), new CGPoint(x1, y1), new CGPoint(x2, y1), new CGPoint(x1, y2), new CGPoint(x2, y2) };
		return local.Select(p => NSObject.CGPointApplyAffineTransform(p, sprite.nodeToWorldTransform())).ToArray();
	}

	static CCSprite Left(MultiMenuSingleTextOption option) { return (CCSprite)leftField.GetValue(option); }
	static CCSprite Right(MultiMenuSingleTextOption option) { return (CCSprite)rightField.GetValue(option); }

	static void TapText(MultiMenu menu, int index)
	{
		CGPoint p = Drawn(Left(Shown(menu, index)))[0];
		Phone.Tap(p.x, p.y);
		Phone.TickUntil(() => menu.canClickSlot);
	}

	[Fact]
	public void TappingATextChoosesItsSlot()
	{
		Savegame.sharedSavegame().isMusicEnabled = true;
		try
		{
			MultiMenu menu = MainMenu();
			MultiMenuScreen[] screens = (MultiMenuScreen[])screensField.GetValue(menu);

			TapText(menu, 3);
			Assert.Same(screens[1].getOption(0), Shown(menu, 0));

			TapText(menu, 0);
			Assert.False(Savegame.sharedSavegame().isMusicEnabled);

			TapText(menu, 4);
			Assert.Same(screens[0].getOption(4), Shown(menu, 4));
		}
		finally
		{
			Savegame.sharedSavegame().isMusicEnabled = true;
			Savegame.sharedSavegame().save();
		}
	}

	// Both halves of every text of every screen, trial and full (they place some texts in other slots), are drawn
	// inside the touch area of the slot that shows them.
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void EveryTextIsDrawnInsideItsSlotsTouchArea(bool trial)
	{
		try
		{
			Guide.SimulateTrialMode = trial;
			GSwitchAppDelegate.notifyCheckForPurchase();
			MultiMenu menu = MainMenu();
			Assert.Equal(trial, Utils.isLite());
			foreach (int screen in new int[] { 0, 1, 2, 3, 5 })
			{
				if (screen != 0)
				{
					menu.callBackTransitionToScreen(NSNumber.numberWithInt(screen));
					Phone.TickUntil(() => menu.canClickSlot);
				}
				for (int i = 0; i < 5; i++)
				{
					MultiMenuSingleTextOption option = Shown(menu, i);
					if (option == null)
						continue;
					TransparentMenuItem[] items = menu.menu.children.items.OfType<TransparentMenuItem>().Where(it => it.invocation.target() == Slot(menu, i)).ToArray();
					foreach (CGPoint p in Drawn(Left(option)).Concat(Drawn(Right(option))))
						Assert.True(items.Any(it => Inside(it, p)), "screen " + screen + " slot " + i + ": text at " + p.x + "," + p.y + " is off its slot");
				}
			}
		}
		finally
		{
			Guide.SimulateTrialMode = true;
			GSwitchAppDelegate.notifyCheckForPurchase();
			GSwitchAppDelegate.checkForPurchase(false);
		}
	}

	// As CCMenu finds the item under a touch.
	static bool Inside(CCMenuItem item, CGPoint p)
	{
		CGRect r = item.rect();
		r.origin = CGPoint.Zero;
		return NSObject.CGRectContainsPoint(r, item.convertToNodeSpace(p));
	}
}
