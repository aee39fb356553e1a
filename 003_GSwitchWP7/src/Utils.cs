/*
 * Static game helpers that mostly stand alone: player id lookups, sprite frame lookup with
 * fallbacks, debug line, point and rect drawing, speed-over-distance maths, interpolation and
 * pixel snapping, MD5 hashing, popup scale animations and framed-button sizing. The md5 helper
 * feeds every score and purchase hash, and each AdjustFramedButtonWidth overload ends in the
 * CGSize one. Trial state sits in the shared _isTrialMode field, which isLite returns and isFull
 * negates.
 */
using System.Text;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Tasks;//browser
using Microsoft.Phone.Shell; //m.bar
using Microsoft.Xna.Framework.Media; //mp


public partial class Utils : NSObject
{
	
	/// <summary>
	/// Added on both sides of the text, so a button is at least the text width plus 50.
	/// </summary>
	public const float LocalizedButtonPadding = 25f;
	/// <summary>
	/// Only read here, through isLite; being internal, other code in the assembly can set it.
	/// </summary>
	internal static bool _isTrialMode;
	
	/// <summary>
	/// Any Players value other than the four colours gives "None".
	/// </summary>
	public static string playerIdToString (Players type)
	{
		
		#region region_26
			if (type == Players.kPlayerRed) {
							return "Red";
			}
		#endregion

		#region region_27
			if (type == Players.kPlayerGreen) {
							return "Green";
			}
		#endregion

		#region region_28
			if (type == Players.kPlayerYellow) {
							return "Yellow";
			}
		#endregion

		#region region_29
			if (type == Players.kPlayerBlue) {
							return "Blue";
			}
		#endregion
					return "None";
	}
	
	/// <summary>
	/// Unmatched values fall through to black.
	/// </summary>
	public static ccColor3B playerIdToColor (Players type)
	{
		
		#region region_34
			if (type == Players.kPlayerRed) {
									return ccColor3B.ccRED;
			}
		#endregion

		#region region_35
			if (type == Players.kPlayerGreen) {
									return ccColor3B.ccGREEN;
			}
		#endregion

		#region region_36
			if (type == Players.kPlayerYellow) {
									return ccColor3B.ccYELLOW;
			}
		#endregion

		#region region_37
			if (type == Players.kPlayerBlue) {
									return ccColor3B.ccBLUE;
			}
		#endregion
								return ccColor3B.ccBLACK;
	}
	
	public static CCSpriteFrame getSpriteFrame (string frame)
	{
		// A name without ".png" gets the suffix added before lookup, so "foo" and "foo.png" find
		// the same cached frame.
		CCSpriteFrame sprite = ((NSString.hasSuffix (frame, ".png")) ? (CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName (frame)) : (CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName ((frame + ".png"))));
		
		#region region_79
			// A missing frame falls back to two stock frames in turn; the result is still null if
			// neither is in the cache.
			if (sprite == null) {
				sprite = CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName ("CreamySingle.png");
				
				if (sprite == null) {
					sprite = CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName ("CRLightCubeGray.png");
				}
			}
		#endregion
		return sprite;
	}
	
	/// <summary>
	/// Draws only a straight line from start to target, with no head, in the opaque given colour.
	/// </summary>
	public static void drawArrowAt (CGPoint startPos, CGPoint target, ccColor3B color)
	{
		NSObject.glColor4ub (color.r, color.g, color.b, 255);
		NSObject.ccDrawLine (startPos, target);
	}
	
	public static void drawPointAt (CGPoint pos, float size, ccColor3B color)
	{
		NSObject.glColor4ub (color.r, color.g, color.b, 255);
		// The point size is multiplied by iPadToLocal, so callers pass sizes on the iPad scale.
		NSObject.glPointSize ((size * Manager.sharedManager ().configuration.iPadToLocal));
		NSObject.ccDrawPoint (pos);
	}
	
	/// <summary>
	/// pos is the centre, so size is halved into corner offsets: pos (10,10) and size (4,2) give
	/// corners (8,9), (8,11), (12,11), (12,9).
	/// </summary>
	public static void drawRectAt (CGPoint pos, CGSize size, ccColor3B color)
	{
		size.width *= 0.5f;
		size.height *= 0.5f;
		var vertices = new CGPoint[] {new CGPoint (pos.x - size.width, pos.y - size.height), new CGPoint (pos.x - size.width, pos.y + size.height), new CGPoint (pos.x + size.width, pos.y + size.height), new CGPoint (pos.x + size.width, pos.y - size.height)};
		NSObject.glColor4ub (color.r, color.g, color.b, 255);
		NSObject.ccDrawPoly (vertices, 4, true);
	}
	
	public static int dumpHierarchy (CCNode node)
	{
		var a = internaldumpHierarchy (node);
		return a;
	}
	
	public static bool isRetinaDisplay ()
	{
		return  false;
	}
	
	/// <summary>
	/// Solves u² − speed·u − accel·(x − startX) = 0 with T as the square root of the discriminant,
	/// returning (speed + T)/2 when that exceeds speed and (speed − T)/2 otherwise. With speed 2,
	/// accel 1 and x − startX = 2, T ≈ 3.464 and the result is ≈ 2.732; at x == startX, T = 2 and
	/// the result is 0.
	/// </summary>
	public static float calcSpeedAtX (float x, float startX, float speed, float accel)
	{
		float S = 1f;
		float V = -speed;
		float A = -accel * (x - startX);
		float T = StdC.sqrt (((V * V) - ((4f * S) * A)));
		
		#region region_95
			// A negative discriminant makes the root NaN, and that case returns 0.
			if (StdC.isnan (T)) {
							return  0f;
			}
		#endregion
		float speedResult = ((-V + T)) / ((2f * S));
		
		#region region_96
			if (speedResult > speed) {
							return speedResult;
			}
		#endregion
					return ((-V - T)) / ((2f * S));
	}
	
	/// <summary>
	/// Same quadratic as calcSpeedAtX, but it always takes the (speed + T)/2 root and has no NaN
	/// check.
	/// </summary>
	public static float regressSpeedFromX (float x, float startX, float speed, float accel)
	{
		float S = 1f;
		float V = -speed;
		float A = -accel * (x - startX);
		float T = StdC.sqrt (((V * V) - ((4f * S) * A)));
		return ((-V + T)) / ((2f * S));
	}
	
	public static float calcAcceleratorBoost (float startSpeed)
	{
		// Both the cutoff and the base boost are scaled from iPad units by iPadToLocal.
		float x1 = 1200.0f * Manager.sharedManager ().configuration.iPadToLocal;
		float y1 = 80.0f * Manager.sharedManager ().configuration.iPadToLocal;
		
		#region region_104
			// Speeds above the cutoff are treated as the cutoff, so the boost never falls below
			// its value there; the recursion goes one level deep because x1 is not greater than
			// itself. With iPadToLocal 1, a speed of 400 gives 60 and a speed of 2000 gives 20.
			if (startSpeed > x1) {
							return calcAcceleratorBoost (x1);
			}
		#endregion
					return -0.05f * startSpeed + y1;
	}
	
	public static float cosineLerp (float start, float end, float factor)
	{
		// mu2 = (1 − cos(π·factor))/2 maps factor 0, 0.5 and 1 to 0, 0.5 and 1, easing in and out
		// near the ends.
		float mu2 = ((1f - StdC.cos (factor * 3.14159274f))) / 2f;
		return ((start * ((1f - mu2)) + end * mu2));
	}
	
	public static float lerp (float start, float end, float factor)
	{
		return ((end - start) * factor + start);
	}
	
	public static float containedLerp (float start, float end, float factor)
	{
		
		#region region_114
			// factor is clamped to the 0..1 range, unlike in lerp, which extrapolates.
			if (factor < 0f) {
							return start;
			}
		#endregion
		
		#region region_115
			if (factor > 1f) {
							return end;
			}
		#endregion
					return ((end - start) * factor + start);
	}
	
	public static CGPoint transformToPixelPosition (CGPoint pos, CGSize size)
	{
		// Adding ±0.5 and casting to int rounds half away from zero.
		var transformDelta = new CGPoint (((pos.x < 0f) ? (-0.5f) : (0.5f)), ((pos.y < 0f) ? (-0.5f) : (0.5f)));
		var outPos = new CGPoint ((int)((pos.x + transformDelta.x)), (int)((pos.y + transformDelta.y)));
		// Odd widths or heights shift the result by half a pixel: pos (-2.6, 3.4) with size (5,4)
		// rounds to (-3, 3) and returns (-2.5, 3).
		var sizeDelta = new CGPoint (((((int)size.width % 2) == 1) ? (0.5f) : (0f)), ((((int)size.height % 2) == 1) ? (0.5f) : (0f)));
		return new CGPoint ((outPos.x + sizeDelta.x), (outPos.y + sizeDelta.y));
	}
	
	public static float getCurrentGameVersion ()
	{
		return 0.91f;
	}
	
	public static string getBundleVersion ()
	{
		return NSBundle.mainBundle ().infoDictionary ().objectForKey ("CFBundleVersion");
	}
	
	/// <summary>
	/// Scales to 1 over 0.3 s with an overshoot ease, and the caller's action runs only after the
	/// scale ends.
	/// </summary>
	public static void addPopupInAnimation (CCNode node, CCAction action)
	{
		SoundManager.sharedManager ().playSound ("gs_popupAppear.mp3", false);
		var scaleUp = CCEaseBackOut.actionWithAction (CCScaleTo.actionWithDuration (0.3f, 1f));
		node.runAction (CCSequence.actions(scaleUp, action, null));
	}
	
	/// <summary>
	/// Mirror of the popup-in animation: it shrinks to 0 with the back-in ease and then runs the
	/// action.
	/// </summary>
	public static void addPopupOutAnimation (CCNode node, CCAction action)
	{
		SoundManager.sharedManager ().playSound ("gs_popupDisappear.mp3", false);
		var scaleDown = CCEaseBackIn.actionWithAction (CCScaleTo.actionWithDuration (0.3f, 0f));
		node.runAction (CCSequence.actions(scaleDown, action, null));
	}
	
	public static string machineModel ()
	{
		return "Windows Phone";
	}

	public static string md5 (string str)
	{
		Encoding enc = new UTF8Encoding();

		string md5 = MD5Core.GetHashString (str, enc);
		return md5;
	}
	
	public static string md5Data (NSData data)
	{
		string md5 = MD5Core.GetHashString (data._bytes);
		return md5;
	}
	
	/// <summary>
	/// Hashes the "%f" text of the score and then hashes that digest again inside a salted string,
	/// so any check must format the score the same way.
	/// </summary>
	public static string obfuscateScore (float score)
	{
		string totalScore = NSString.stringWithFormat( "%f", score );
    string scoreMd5 = md5(totalScore);
    string retVal = md5( NSString.stringWithFormat( "(sh)--- SCORE_SALT_PLACEHOLDER --- (sh) %@", scoreMd5 ) );
    return retVal;
	}
	
	/// <summary>
	/// The checkpoint is hashed on its own, and both digests go into the salted string, separated
	/// by a space.
	/// </summary>
	public static string obfuscateScore (float score, int checkpoint)
	{
		string totalScore = NSString.stringWithFormat( "%f", score );
    string scoreMd5 = md5(totalScore);
    string checkpointStr = NSString.stringWithFormat( "%d", checkpoint );
    string checkpointMd5 = md5(checkpointStr);
    string retVal = md5( NSString.stringWithFormat( "(sh)--- SCORE_SALT_PLACEHOLDER --- (sh) %@ %@", scoreMd5, checkpointMd5 ) );
    return retVal;
	}
	
	public static string obfuscatePurchases (NSDictionary purchases)
	{
		// The hash depends on the exact text that description() produces for the dictionary.
		string shit = ((NSObject)purchases).description();
		string temp = md5( shit );
		string retVal = md5( NSString.stringWithFormat( "(sh)--- SCORE_SALT_PLACEHOLDER --- (sh) %@", temp ) );
    return retVal;
	}
	
	public static CGRect transformRectToUICoords (CGRect cocosRect)
	{
		
		#region region_193
			// In retina mode the size is halved and truncated to whole units, and a rect centred
			// on the origin is returned, dropping the input origin. A 101x60 rect becomes
			// (-25,-15,50,30); otherwise the rect comes back unchanged.
			if (((GSwitchAppDelegate)((UIApplication.sharedApplication ().@delegate ())))
				    .isRetinaMode) {
				var size = new CGSize ((int)((cocosRect.size.width * 0.5f)), (int)((cocosRect.size.height * 0.5f)));
				var rect = new CGRect ((int)((-size.width * 0.5f)), (int)((-size.height * 0.5f)), (size.width), (size.height));
				return rect;
			}
		#endregion
				return cocosRect;
	}
	
	public static bool isPlayingExternalMusic ()
	{
		// GameHasControl is false while the user's own music is playing, so this returns true in
		// that case.
		return !MediaPlayer.GameHasControl;
	}
	
	public static string gameModeToString (GameMode gameMode)
	{
		// Modes not matched below keep "invalid".
		var modestr = "invalid";
		
		if (gameMode == GameMode.kStoryMode) {
			modestr = "story";
		} else if (gameMode == GameMode.kPracticeMode) {
			modestr = "practice";
		} else if (gameMode == GameMode.kCreditsMode) {
			modestr = "credits";
		} else if (gameMode == GameMode.kMultiplayerMode) {
			modestr = "multiplayer";
		} else if (gameMode == GameMode.kEndlessMode) {
			modestr = "endless";
		}
		return modestr;
	}

	public static string getWiFiIPAddress ()
	{
		return null;
	}
	
	public static ConnectionType getConnectionType ()
	{
		return ConnectionType.kConnectionTypeNone;
	}
	
	public static CGSize winSizeInPixels ()
	{
		return CCDirector.sharedDirector ().winSize ();
	}
	
	public static CGPoint computeOffsetIfOddSize (CGSize size, CGPoint anchorPoint)
	{
		// Yields the negative fractional remainder of the anchor offset: width 33 at anchor 0.5
		// gives 16.5 mod 2 = 0.5, so the x offset is -0.5.
		var localOffsetX = StdC.fmodf ((size.width * anchorPoint.x), 2f);
		var localOffsetY = StdC.fmodf ((size.height * anchorPoint.y), 2f);
		return new CGPoint (-localOffsetX, -localOffsetY);
	}

	public static float ccpSquareDistanceBetween (CGPoint p1, CGPoint p2)
	{
		var deltaX = ((p2.x - p1.x));
		var deltaY = ((p2.y - p1.y));
		// Squared distance, with no square root, for comparing distances.
		return ((deltaX * deltaX + deltaY * deltaY));
	}
	
	public static string getBuildNumber ()
	{
		string buildName = NSString.stringWithFormat ("?");
		string tempVersion = NSBundle.mainBundle ().infoDictionary ().objectForKey ("CFBundleShortVersionString");
		string tempBuild = NSBundle.mainBundle ().infoDictionary ().objectForKey ("CFBundleVersion");
		string buildDate = NSBundle.mainBundle ().infoDictionary ().objectForKey ("CFBuildDate");
		// Produces "v<short version>-<build> ? <build date>", and the middle field is always "?".
		return NSString.stringWithFormat ("v%@-%@ %@ %@", new object[]{tempVersion, tempBuild, buildName, buildDate});
	}
	
	public static bool isLite ()
	{
		return _isTrialMode;
	}
	
	public static bool isFull ()
	{
		return !(isLite ());
	}
	
	public static CGSize AdjustFramedButtonWidth (CGSize minWidth, CCLabel label)
	{
		// The label's fontDimensions serve as the text size.
		var textWidth = label.fontDimensions;
		return AdjustFramedButtonWidth (minWidth, textWidth);
	}
	
	public static CGSize AdjustFramedButtonWidth (CGSize minWidth, string text, string fontName, float fontSize)
	{
		var textWidth = UIFont.MeasureString (text, fontName, fontSize);
		return AdjustFramedButtonWidth (minWidth, textWidth);
	}
	
	public static CGSize AdjustFramedButtonWidth (CGSize minWidth, CGSize textWidth)
	{
		// Example: text 120 wide gives 170, below a 200 minimum, so 200 is used; text 180 wide
		// gives 230. The height is always the minimum's height.
		var newWidth = ((float)(textWidth.width + LocalizedButtonPadding * 2));
		
		#region region_242
			if (newWidth < minWidth.width) {
							return new CGSize (minWidth.width, minWidth.height);
			}
		#endregion
				return new CGSize (newWidth, minWidth.height);
	}
}
