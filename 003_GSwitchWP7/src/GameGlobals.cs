// The game's own macros and constants (the other part of `global` is the glue's GlobalMacros.cs).

public static partial class global
{
	static Configuration config { get { return Manager.sharedManager().configuration; } }

	public static float IPADTOLOCAL { get { return config.iPadToLocal; } }

	public static NSNumber NSN_F(float value)
	{
		return NSNumber.numberWithFloat(value);
	}

	public static NSNumber NSN_I(int value)
	{
		return NSNumber.numberWithInt(value);
	}

	public static CPPoint CPP(NSNumber x, NSNumber y)
	{
		return CPPoint.makePoint(x, y);
	}

	public static int SET_MUTABLE_NUMBER(MutableInt number, int value)
	{
		number.value = value;
		return value;
	}

	public static bool IS_BETWEEN(float value, float min, float max)
	{
		return value >= min && value <= max;
	}

	// Player and pursuit guys (local pixels, per second where a speed)
	public static float PLAYER_BASE_SPEED_Y { get { return 1000f * IPADTOLOCAL; } }
	public static float PLAYER_BASE_ACCEL_X { get { return 10f * IPADTOLOCAL; } }
	public static float PLAYER_SPRITE_OFFSET { get { return 8f * IPADTOLOCAL; } }
	public static float CHASE_GUY_OFFSET_Y { get { return 6f * IPADTOLOCAL; } }
	public static float PG_DISTANCE_TO_SWITCH { get { return 150f * IPADTOLOCAL; } }
	public static float MIN_OFFSET_TO_CAM_POS { get { return 40f * IPADTOLOCAL; } }

	// Sonic boom
	public static CGPoint SB_OFFSET { get { return new CGPoint(12f * IPADTOLOCAL, 0f); } }
	public const byte OPACITY_SOUND_THRESHOLD = 100;

	// Parallax sun colours
	public static ccColor3B SUNSET_COLOR { get { return new ccColor3B(255, 160, 80); } }
	public static ccColor3B NIGHT_COLOR { get { return new ccColor3B(150, 170, 255); } }

	// Menus and popups
	public static float _MENU_FONT_SIZE { get { return 24f * config.positionScaleFactor; } }
	public static float CONVERSION_FACTOR { get { return IPADTOLOCAL; } }
	public static ccColor3B NORMAL_COLOR { get { return new ccColor3B(0x99, 0xFB, 0xFF); } }
	public static ccColor3B HIGHLIGHT_COLOR { get { return new ccColor3B(0xEF, 0xFF, 0xE1); } }
	public static float OFFSET_DUE_TO_ASPECT { get { return (768f * IPADTOLOCAL - CCDirector.sharedDirector().winSize().height) * 0.5f; } }

	// Practice coverflow strip
	public static float FRAME_WIDTH { get { return 297f * IPADTOLOCAL; } }
	public static float FRAME_HEIGHT { get { return 178f * IPADTOLOCAL; } }
	public static float SPACE_BETWEEN_IMAGES { get { return 54f * IPADTOLOCAL; } }
	public static float START_X { get { return 408f * IPADTOLOCAL; } }
	public static float START_Y_LEFT { get { return 215f * IPADTOLOCAL; } }
	public static float START_Y_RIGHT { get { return 215f * IPADTOLOCAL; } }
	public static float MAX_DEPTH { get { return 100f * IPADTOLOCAL; } }
	public const float Y_PERSPECTIVE_VALUE = 0f;
	public const float MOVE_DURATION = 0.3f;

	// Chapter 2 comic: the middle grid bar sits below the top row of panels (15 + 334 iPad px)
	public static float MID_GRID_BAR_HEIGHT_V2 { get { return 349f * config.iPadToLocalWP7Adjusted; } }

	// Achievement popup: slide in 0.3 s, stay 1.5 s, slide out 0.3 s
	public const float TOTAL_TIME = 2.1f;

	// Seconds of play before a review may be asked for
	public const double SESSION_DURATION = 600;

	// Leaderboard ids (LeaderboardsScreen reads Run 0, Endless 1, Rescue 2)
	public const string CHAPTER1_LEADERBOARD = "0";
	public const string ENDLESS_MODE_LEADERBOARD = "1";
	public const string CHAPTER2_LEADERBOARD = "2";
}
