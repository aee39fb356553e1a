/*
 * Maps Core Graphics-style geometry structs, C math, random and time functions, OpenGL-style
 * drawing calls with a modelview matrix stack, and small UIKit-style classes onto XNA types and
 * the Windows Phone runtime. The classes form one chain, StdC then id then NSObject, so every
 * NSObject subclass can call the C helpers, the GL wrappers and the geometry functions without
 * qualifying them. Several static values are shared by all callers: the random generator, the
 * matrix stack and its mode, the localization table, the uncaught-exception handler and the font
 * cache. glMatrixMode decides whether glLoadIdentity resets the stack top or the XNAGlue
 * projection matrix. Localized strings and fonts are loaded the first time they are asked for.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Security.Cryptography;
using System.IO.IsolatedStorage;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Phone;

[DebuggerDisplayAttribute("{x}, {y}")]
[DebuggerStepThroughAttribute]
public struct CGPoint
{
	public float x, y;
	/// <summary>
	/// Never assigned, so it keeps the default value (0, 0).
	/// </summary>
	public static CGPoint Zero;

	public CGPoint(float a, float b) { x = a; y = b; }
	/// <summary>
	/// Copies width into x and height into y, so a size can be used as an offset.
	/// </summary>
	public CGPoint(CGSize s) { x = s.width; y = s.height; }
	public CGPoint(Vector2 p) { x = p.X; y = p.Y; }
	public static CGPoint operator *(CGPoint p, float f) { return new CGPoint(p.x * f, p.y * f); }
}

[DebuggerStepThroughAttribute]
[DebuggerDisplayAttribute("{width}, {height}")]
public struct CGSize
{
	public float width, height;
	public static CGSize Zero;

	public CGSize(float a, float b) { width = a; height = b; }
	public CGSize(Vector2 size) { width = size.X; height = size.Y; }
	public static CGSize operator *(CGSize s, float f) { return new CGSize(s.width * f, s.height * f); }
}

[DebuggerStepThroughAttribute]
[DebuggerDisplayAttribute("{origin.x}, {origin.y} size={size.width}, {size.height}")]
public struct CGRect
{
	public CGPoint origin;
	public CGSize size;
	public static CGRect Zero;

	public CGRect(float x, float y, float w, float h) { origin = new CGPoint(x, y); size = new CGSize(w, h); }
	public CGRect(CGPoint origin, CGSize size) { this.origin = origin; this.size = size; }
}

/// <summary>
/// The debugger view shows the two linear rows and the translation row, the same entries the
/// accessors below expose.
/// </summary>
[DebuggerDisplayAttribute("(({m.M11} {m.M12} {m.M13}) ({m.M21} {m.M22} {m.M23}) ({m.M41} {m.M42} {m.M44}))")]
public struct CGAffineTransform
{
	/// <summary>
	/// Holds the 2D affine transform in XNA's row-vector layout: a, b, c and d sit in the
	/// upper-left 2x2 block and tx, ty in the fourth row.
	/// </summary>
	public Matrix m;

	public CGAffineTransform(Matrix m) { this.m = m; }
	public float tx { get { return m.M41; } }
	public float ty { get { return m.M42; } }
	public float a { get { return m.M11; } }
	public float b { get { return m.M12; } }
	public float c { get { return m.M21; } }
	public float d { get { return m.M22; } }
}

public class StdC
{
	/// <summary>
	/// Always returns the same fixed text, whatever stackLevel is.
	/// </summary>
	static string GetCurrentFunctionInfo(int stackLevel = 1)
	{
		return "(Function name not available in release builds or on WP7)";
	}

	/// <summary>
	/// Under Conditional("TRACE"), calls to these markers are removed from builds without TRACE,
	/// and so is the evaluation of their arguments.
	/// </summary>
	[Conditional("TRACE")]
    public static void _NYI()
	{
	}

	[Conditional("TRACE")]
	public static void _NYI(string message)
	{
	}

	[Conditional("TRACE")]
	public static void _TESTTHIS_()
	{
	}


    public static int abs(int a) { return Math.Abs(a); }
    public static float abs(float a) { return (float)Math.Abs(a); }
    public static float atan2(float y, float x) { return (float)Math.Atan2(y, x); }
    public static float atan2f(float y, float x) { return (float)Math.Atan2(y, x); }
    public static float asinf(float a) { return (float)Math.Asin(a); }
    public static float acosf(float a) { return (float)Math.Acos(a); }
    public static float sqrt(float a) { return (float)Math.Sqrt(a); }
    public static float sqrtf(float a) { return (float)Math.Sqrt(a); }
    public static float sin(float a) { return (float)Math.Sin(a); }
    public static float sinf(float a) { return (float)Math.Sin(a); }
    public static float cos(float a) { return (float)Math.Cos(a); }
    public static float cosf(float a) { return (float)Math.Cos(a); }
    /// <summary>
    /// Exponents of exactly 2 and 3 are computed by plain multiplication, and every other exponent
    /// goes through Math.Pow in double precision.
    /// </summary>
    public static float powf(float x, float y) { if (y == 2) return x * x; else if (y == 3) return x * x * x; else return (float)Math.Pow(x, y); }
    public static float ceil(float a) { return (float)Math.Ceiling(a); }
    public static int floor(float a) { return (int)Math.Floor(a); }
    /// <summary>
    /// If either input is NaN, that NaN is returned. C#'s % keeps the sign of x, so fmodf(-7, 3)
    /// gives -1 and fmodf(7, -3) gives 1. A zero y makes r NaN, which is returned as NaN.
    /// </summary>
    public static float fmodf(float x, float y) { if (float.IsNaN(x)) return x; if (float.IsNaN(y)) return y; float r = x % y; if (float.IsNaN(r)) return float.NaN; if (x > 0 && r < 0) r += Math.Abs(y); else if (x < 0 && r > 0) r -= Math.Abs(y); return r; }
    public static float fabsf(float a) { return Math.Abs(a); }
    public static float fabs(float a) { return Math.Abs(a); }
    public static float fmaxf(float a, float b) { return a > b ? a : b; }
    public static float fminf(float a, float b) { return a < b ? a : b; }
    public static bool isnan(float a) { return float.IsNaN(a); }
    /// <summary>
    /// Reversed bounds are swapped first, so clampf(15, 10, 0) treats the range as 0..10 and
    /// returns 10.
    /// </summary>
    public static float clampf(float value, float min, float max) { if (min > max) { float tmp = min; min = max; max = tmp; } return value < min ? min : (value > max ? max : value); }

	/// <summary>
	/// One generator is shared by every caller, and srandom replaces it so the sequence can be
	/// reproduced from a seed.
	/// </summary>
	static Random randGenerator = new Random();
	public static void srandom(int seed) { randGenerator = new Random(seed); }
	public static int random() { return randGenerator.Next(); }
	/// <summary>
	/// Next() fills bits 0 to 30. Shifting a second draw left by one covers bits 1 to 31, so the
	/// XOR can set every bit of the uint result.
	/// </summary>
	public static uint arc4random() { return (uint)(randGenerator.Next() ^ (randGenerator.Next() << 1)); }

	/// <summary>
	/// Read once when StdC is initialized, then reused by time and gettimeofday.
	/// </summary>
	static TimeSpan timeZoneOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
	/// <summary>
	/// Gives whole seconds from 1970-01-01 to now, counted in local time (UTC plus the stored
	/// offset) and truncated to int. The timeZone argument is not used.
	/// </summary>
	public static int time(object timeZone)
	{
		TimeSpan t = ((DateTime.UtcNow + StdC.timeZoneOffset) - new DateTime(1970, 1, 1));
		int milliseconds = (int)t.TotalSeconds;
		return milliseconds;
	}

	/// <summary>
	/// Writes local time into the ref argument and always returns 0. The timeZone argument is not
	/// used.
	/// </summary>
	public static int gettimeofday(ref DateTime time, object timeZone)
	{
        time = DateTime.UtcNow + StdC.timeZoneOffset;
        return 0;
	}
}

public class id : StdC
{
	/// <summary>
	/// Runs once before the first use of id. Under TRACE it calls InitLogging.
	/// </summary>
	static id()
	{
		InitLogging();
	}

	[Conditional("TRACE")]
    static void InitLogging()
    {
    }

	/// <summary>
	/// Under TRACE it writes the text plus a newline to an attached debugger's log under the
	/// category "NSLog". Without TRACE, calls to it are removed.
	/// </summary>
	[Conditional("TRACE")]
	public static void NSLog(string text)
    {
        Debugger.Log(0, "NSLog", text + "\n");
    }

	[Conditional("TRACE")]
	public static void Log(string text)
	{
	}

    [Conditional("TRACE")]
    public static void LogOnce(string text)
    {
    }
}

public partial class NSObject : id
{
	/// <summary>
	/// The string and the array hold the same twelve characters: the array is for IndexOfAny, the
	/// string for per-character IndexOf.
	/// </summary>
	const string numberChars = "0123456789.-";
	static char[] numberCharsArray = new char[]
    {
        '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '.', '-'
    };
	/// <summary>
	/// Finds the next character that can start a number, takes the longest run of digits, '.' and
	/// '-', parses it with the invariant culture, and moves startIndex past that run. For "{12.5,
	/// -3}", the first call parses "12.5" and leaves startIndex at 5, and the second parses "-3"
	/// and leaves it at 9. When nothing is left, startIndex becomes -1, so every later call returns
	/// 0.
	/// </summary>
	public static float ReadNextFloat(string text, ref int startIndex)
	{
		if (startIndex < 0) return 0;
		startIndex = text.IndexOfAny(numberCharsArray, startIndex);
		if (startIndex < 0) return 0;
		// Numbers must be separated by some character outside the set, because a run such as "1-2"
		// is passed to the parser as one token.
		int count = 0;
		while (startIndex + count < text.Length && numberChars.IndexOf(text[startIndex + count]) >= 0) count++;
		float value = Convert.ToSingle(text.Substring(startIndex, count), System.Globalization.CultureInfo.InvariantCulture);
		startIndex = startIndex + count;
		return value;
	}
	/// <summary>
	/// Takes the first two numbers in the text in order, for example "{3,4}" becomes (3, 4).
	/// Missing numbers come back as 0.
	/// </summary>
	public static CGPoint CGPointFromString(string text)
	{
		int i = 0;
		return new CGPoint(ReadNextFloat(text, ref i), ReadNextFloat(text, ref i));
	}
	public static CGSize CGSizeFromString(string text)
	{
		int i = 0;
		return new CGSize(ReadNextFloat(text, ref i), ReadNextFloat(text, ref i));
	}
	public static CGRect CGRectFromString(string text)
	{
		int i = 0;
		// The four reads run left to right, giving x, y, width and height.
		return new CGRect(ReadNextFloat(text, ref i), ReadNextFloat(text, ref i), ReadNextFloat(text, ref i), ReadNextFloat(text, ref i));
	}
	public static bool CGPointEqualToPoint(CGPoint a, CGPoint b) { return a.x == b.x && a.y == b.y; }
	public static bool CGSizeEqualToSize(CGSize a, CGSize b) { return a.width == b.width && a.height == b.height; }
	public static bool CGRectEqualToRect(CGRect a, CGRect b) {
		return CGPointEqualToPoint(a.origin, b.origin) && CGSizeEqualToSize(a.size, b.size);
	}
	/// <summary>
	/// Min and max allow a negative width or height, and the edges count as inside. For rect (10,
	/// 10, -5, 4), x must be in 5..10 and y in 10..14.
	/// </summary>
	public static bool CGRectContainsPoint(CGRect r, CGPoint p)
	{
		float xMin = Math.Min(r.origin.x, r.origin.x + r.size.width), xMax = Math.Max(r.origin.x, r.origin.x + r.size.width);
		if (p.x < xMin || p.x > xMax) return false;
		float yMin = Math.Min(r.origin.y, r.origin.y + r.size.height), yMax = Math.Max(r.origin.y, r.origin.y + r.size.height);
		if (p.y < yMin || p.y > yMax) return false;
		return true;
	}

	public static CGRect CGRectApplyAffineTransform(CGRect rect, CGAffineTransform transform)
	{
		return new CGRect(0, 0, 0, 0);
	}

	/// <summary>
	/// The point is treated as a row vector with z = 0, so x' = x*a + y*c + tx. Make(1, 0, 0, 1, 5,
	/// 7) moves (2, 3) to (7, 10).
	/// </summary>
	public static CGPoint CGPointApplyAffineTransform(CGPoint point, CGAffineTransform transform)
	{
		Vector3 v = new Vector3(point.x, point.y, 0);
		v = Vector3.Transform(v, transform.m);
		return new CGPoint(v.X, v.Y);
	}

	public static CGAffineTransform CGAffineTransformIdentity { get { return new CGAffineTransform(Matrix.Identity); } }

	/// <summary>
	/// Starts from an all-zero matrix, so M33 and M44 are set to 1 here. All other entries not
	/// named stay zero.
	/// </summary>
	public static CGAffineTransform CGAffineTransformMake(float a, float b, float c, float d, float tx, float ty)
	{
		CGAffineTransform t = new CGAffineTransform();
		t.m.M11 = a;
		t.m.M12 = b;
		t.m.M21 = c;
		t.m.M22 = d;
		t.m.M33 = 1;
		t.m.M41 = tx;
		t.m.M42 = ty;
		t.m.M44 = 1;
		return t;
	}

	/// <summary>
	/// The new matrix is placed on the left, so with XNA row vectors the translation is applied to
	/// a point before m. Rotate and Scale below follow the same order.
	/// </summary>
	public static CGAffineTransform CGAffineTransformTranslate(CGAffineTransform m, float x, float y)
	{
		return new CGAffineTransform(Matrix.CreateTranslation(x, y, 0) * m.m);
	}

	public static CGAffineTransform CGAffineTransformRotate(CGAffineTransform m, float angleInRadians)
	{
        return new CGAffineTransform(Matrix.CreateRotationZ(angleInRadians) * m.m);
	}

	public static CGAffineTransform CGAffineTransformScale(CGAffineTransform m, float x, float y)
	{
		return new CGAffineTransform(Matrix.CreateScale(x, y, 1.0f) * m.m);
	}

	public static CGAffineTransform CGAffineTransformInvert(CGAffineTransform m)
	{
		return new CGAffineTransform(Matrix.Invert(m.m));
	}

	/// <summary>
	/// The product applies m first and then m2 to a point.
	/// </summary>
	public static CGAffineTransform CGAffineTransformConcat(CGAffineTransform m, CGAffineTransform m2)
	{
		return new CGAffineTransform(m.m * m2.m);
	}

	public static void CGAffineToGL(ref CGAffineTransform t, out Matrix m)
	{
		m = t.m;
	}

	public static void glColor4ub(byte r, byte g, byte b, byte a)
	{
	}

	public static void glBlendFunc(int src, int dst)
	{
		gl.BlendFunc(src, dst);
	}


	public static void glPointSize(float a)
	{
	}

	/// <summary>
	/// glEnable and glDisable make the same call and differ only in the flag passed. The
	/// client-state pair below works the same way.
	/// </summary>
	public static void glDisable(int state)
	{
		gl.Enable(state, false);
	}

	public static void glEnable(int state)
	{
		gl.Enable(state, true);
	}

	public static void glEnableClientState(int state)
	{
		gl.EnableClientState(state, true);
	}

	public static void glDisableClientState(int state)
	{
		gl.EnableClientState(state, false);
	}

	public static void glBindTexture(int which, Texture2D texture)
	{
		gl.BindTexture(which, texture);
	}

	public static void glCCQuadPointer(ref ccV3F_C4B_T2F_Quad quad)
	{
		gl.CCQuadPointer(ref quad);
	}
	public static void glDrawArrays(int type, int start, int count)
	{
		gl.DrawArrays(type, start, count);
	}
	public static void glVertexPointer(int components, int type, int stride, float[] data)
	{
		gl.VertexPointer(components, type, stride, data);
	}

	public static void glColorPointer(int components, int type, int stride, byte[] data)
	{
		gl.ColorPointer(components, type, stride, data);
	}

	public static void glTexCoordPointer(int components, int type, int stride, float[] data)
	{
		gl.TexCoordPointer(components, type, stride, data);
	}
	
	public static void glHint(int hint, int value) { }
	public static void glClearDepthf(float depth) { }
	public static void glDepthFunc(int func) { }

	public static void glClearColor(float r, float g, float b, float a)
	{
		gl.ClearColor(r, g, b, a);
	}

	public static void glScissor(float x, float y, float width, float height) {
		gl.Scissor(x, y, width, height);
	}
    public static void glViewport(float x, float y, float width, float height) {
        gl.Viewport(x, y, width, height);
    }

	#region "XNAGl - Direct3D emulation functions"
	/// <summary>
	/// The modelview stack: top indexes the current matrix, so the most it can hold is 12.
	/// </summary>
	internal static Matrix[] stack = new Matrix[12];
	static int top = 0;
	/// <summary>
	/// 121 is the mode glMultMatrixf's check treats as modelview. This initializer runs before the
	/// static constructor below.
	/// </summary>
	static int matrixMode = 121;

	/// <summary>
	/// Sets stack[0] to identity so transforms can start right away.
	/// </summary>
	static NSObject() {
		glLoadIdentity();
	}

	/// <summary>
	/// In modelview mode it resets only the current stack entry. In any other mode it replaces
	/// XNAGlue's projection matrix and raises the flag saying it changed.
	/// </summary>
	public static void glLoadIdentity() 
	{
		if (matrixMode == 121)
	    	stack[top] = Matrix.Identity;
		else {
	    	XNAGlue.projectionMatrixModified = true;
			XNAGlue.projectionMatrix = Matrix.Identity;
		}
	}

	/// <summary>
	/// Translate, rotate, scale and gluLookAt all build a matrix and pass it to glMultMatrixf.
	/// </summary>
	public static void glTranslatef(float x, float y, float z) {
		Matrix m = Matrix.CreateTranslation(x, y, z);
		glMultMatrixf(m);
	}
	/// <summary>
	/// Only the Z axis is used, and x, y and z are not read. The angle is in degrees, so 90 becomes
	/// about 1.5708 radians.
	/// </summary>
	public static void glRotatef(float a, float x, float y, float z) {
		Matrix m = Matrix.CreateRotationZ(a*0.01745329251994329576923690768489f); // degrees to radians
		glMultMatrixf(m);
	}
	public static void glScalef(float x, float y, float z) {
		Matrix m = Matrix.CreateScale(x, y, z);
	    glMultMatrixf(m);
	}
	public static void glMultMatrixf(Matrix m) {
		// Make sure we are in MODELVIEW mode
		NSAssert(matrixMode == 121);
		// The new matrix goes on the left, so it acts on vertices before the current one. After
		// glTranslatef and then glRotatef, a vertex is rotated first and then translated.
		Matrix r = m * stack[top];
		stack[top] = r;
	}

	public static void gluLookAt(
		float eyex, float eyey, float eyez, float atx, float aty, float atz, float upx, float upy, float upz)
	{
		glMultMatrixf(Matrix.CreateLookAt(
			new Vector3(eyex, eyey, eyez),
			new Vector3(atx, aty, atz),
			new Vector3(upx, upy, upz)));
	}

	/// <summary>
	/// The current matrix is copied by value into the next slot, so changes after the push leave
	/// the saved one as it was. The check allows pushes only while top is below 11.
	/// </summary>
	public static void glPushMatrix() {
		NSAssert(matrixMode == 121);
		NSAssert(top >= 0 && top < (stack.Length - 1));
		stack[top+1] = stack[top];
		top = top+1;
	}

	/// <summary>
	/// Only the index moves. The slot it leaves is overwritten by the next push.
	/// </summary>
	public static void glPopMatrix() {
		NSAssert(matrixMode == 121);
		NSAssert(top > 0);
		top = top-1;
	}

	public static Matrix glGetMatrix() {
		NSAssert(matrixMode == 121);
		return stack[top];
	}

	/// <summary>
	/// Counts entries rather than giving an index: it is 1 right after setup.
	/// </summary>
	public static int glGetMatrixStackCurDepth() {
		return top+1;
	}
	/// <summary>
	/// Any value is stored. Every mode other than 121 sends glLoadIdentity to the projection
	/// matrix.
	/// </summary>
	public static void glMatrixMode(int mode) {
		matrixMode = mode;
	}

    public static void glOrthof(float minx, float maxx, float miny, float maxy, float minz, float maxz)
    {
		XNAGlue.glOrthof(minx, maxx, miny, maxy, minz, maxz);
    }

    public static void gluPerspective(float fovDegrees, float aspectRatio, float minz, float maxz)
    {
		XNAGlue.gluPerspective(fovDegrees, aspectRatio, minz, maxz);
    }
	#endregion

	protected const UIInterfaceOrientation
		UIDeviceOrientationPortrait = UIInterfaceOrientation.UIDeviceOrientationPortrait,
		UIDeviceOrientationPortraitUpsideDown = UIInterfaceOrientation.UIDeviceOrientationPortraitUpsideDown,
		UIDeviceOrientationLandscapeLeft = UIInterfaceOrientation.UIDeviceOrientationLandscapeLeft,
		UIDeviceOrientationLandscapeRight = UIInterfaceOrientation.UIDeviceOrientationLandscapeRight;

	protected const UIInterfaceOrientation
		UIInterfaceOrientationPortrait = UIInterfaceOrientation.UIDeviceOrientationPortrait,
		UIInterfaceOrientationPortraitUpsideDown = UIInterfaceOrientation.UIDeviceOrientationPortraitUpsideDown,
		UIInterfaceOrientationLandscapeLeft = UIInterfaceOrientation.UIDeviceOrientationLandscapeLeft,
		UIInterfaceOrientationLandscapeRight = UIInterfaceOrientation.UIDeviceOrientationLandscapeRight;

	public const ccDeviceOrientation
		CCDeviceOrientationLandscapeLeft = ccDeviceOrientation.kCCDeviceOrientationLandscapeLeft,
		CCDeviceOrientationLandscapeRight = ccDeviceOrientation.kCCDeviceOrientationLandscapeRight;

	public const string kEAGLColorFormatRGBA8 = "kEAGLColorFormatRGBA8";
	public const string kEAGLColorFormatRGB565 = "kEAGLColorFormatRGB565";
	public const string GKPlayerAuthenticationDidChangeNotificationName = "GKPlayerAuthenticationDidChangeNotification";
	public const int GKErrorNotSupported = 1478959105, GKErrorInvalidPlayer = 1478959106, GKErrorGameUnrecognized = 1478959107, GKErrorInvalidParameter = 1478959108;
	public const int GKErrorUnknown = 1478959109;

	internal bool _isDisposed = false;
	public virtual object init()
	{
		return this;
	}
	public virtual void dealloc()
	{
	}
	public object zone()
	{
		// no memory zones in managed code, return null
		return null;
	}
	/// <summary>
	/// Returns this same instance, so the "copy" shares all state with the original.
	/// </summary>
	public virtual object copyWithZone(NSZone zone) // copy
	{
		return this;
	}
	public static object allocWithZone(NSZone zone)
	{
		return null;
	}
	/// <summary>
	/// Always 1, whatever calls came before.
	/// </summary>
	public int retainCount { get { return 1; } }
	public const NSComparisonResult NSOrderedAscending = NSComparisonResult.NSOrderedAscending, NSOrderedSame = NSComparisonResult.NSOrderedSame, NSOrderedDescending = NSComparisonResult.NSOrderedDescending;
	public virtual string description()
	{
		return this.GetType().ToString();
	}
	public override string ToString()
	{
		return description();
	}
	public virtual bool isEqual(object other)
	{
		return this.Equals(other);
	}

	public const int NSNotFound = -1;
    public const int UITextAlignmentLeft = -1, UITextAlignmentCenter = 0, UITextAlignmentRight = 1;
    public const uint NSUIntegerMax = UInt32.MaxValue, NSUIntegerMin = UInt32.MinValue;
    public const int NSIntegerMax = Int32.MaxValue, NSIntegerMin = Int32.MinValue;
    public const NSStringEncoding NSUTF8StringEncoding = NSStringEncoding.NSUTF8StringEncoding;
    public const string NSInvalidArgumentException = "NSInvalidArgumentException";
	/// <summary>
	/// All three overloads only break into a debugger when one is attached. Otherwise a failed
	/// check is ignored and execution continues, and the message is never used.
	/// </summary>
	public static void NSAssert(bool condition)
	{
		if (!condition && Debugger.IsAttached)
			Debugger.Break();
	}
	public static void NSAssert(bool condition, string message)
	{
		if (!condition && Debugger.IsAttached)
			Debugger.Break();
	}
	public static void NSAssert(object notNull, string message)
	{
		if (notNull == null && Debugger.IsAttached)
			Debugger.Break();
	}
    /// <summary>
    /// Only one handler is kept: each call to NSSetUncaughtExceptionHandler replaces the previous
    /// one, and null clears it.
    /// </summary>
    static Action<Exception> uncaughtExceptionHandler = null;
    public static void NSSetUncaughtExceptionHandler(Action<Exception> handler)
    {
        uncaughtExceptionHandler = handler;
    }
    internal static void NotifyUncaughtException(Exception exception)
    {
        if (uncaughtExceptionHandler != null)
            uncaughtExceptionHandler(exception);
    }

	static Dictionary<string, string> localizations = null;
	/// <summary>
	/// Parses strings.txt once into the table. If the file text is null, an empty table is stored
	/// so lookups fall back to the key. Each line is split at its first '=', so a value may contain
	/// '='. For "Hello" = "Bonjour"; the key is Hello and the value is Bonjour. A later line with
	/// the same key overwrites an earlier one.
	/// </summary>
	static void ReadLocalizations()
	{
		if (localizations != null) return;
		string allText = NSBundle._readFileAsString(NSBundle.mainBundle().pathForResource("strings", "txt", null));
		if (allText == null)
		{
			localizations = new Dictionary<string, string>();
			return;
		}
		string[] lines = allText.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		localizations = new Dictionary<string, string>(lines.Length);
		foreach (var line_ in lines)
		{
			if (line_.StartsWith("/*")) continue; //   /* comment */
			int equals = line_.IndexOf('=');
			if (equals < 0) continue;
			string key = line_.Substring(0, equals);
			key = key.Trim();
			// strip quotes around the key
			if (key.StartsWith("\"") && key.EndsWith("\"")) key = key.Substring(1, key.Length - 2);
			// A literal backslash followed by n in the file becomes a real newline, in keys and
			// values alike.
			key = key.Replace("\\n", "\n");
			if (key == "") continue;

			string val = line_.Substring(equals + 1);
			val = val.Trim();
			// A single trailing semicolon is removed before the second trim, so space between a
			// closing quote and ';' is also stripped.
			if (val.EndsWith(";")) val = val.Substring(0, val.Length - 1);
			val = val.Trim();
			if (val.StartsWith("\"") && val.EndsWith("\"")) val = val.Substring(1, val.Length - 2);
			val = val.Replace("\\n", "\n");
			localizations[key] = val;
		}
	}
	/// <summary>
	/// The description argument is ignored. An unknown key is returned unchanged, so untranslated
	/// text shows as the key.
	/// </summary>
	public static string NSLocalizedString(string key, string description)
	{
		if (localizations == null) ReadLocalizations();
		if (localizations.ContainsKey(key)) return localizations[key];
		return key;
	}

    public string cocos2dVersion() { return @global.cocos2dVersion(); }

	public virtual void setValue(object value, string property)
	{
		ObjectRTTID.setValue(this, value, property);
	}

	public static SEL NSSelectorFromString(string name)
	{
		return new SEL(name);
	}

	public static string NSStringFromSelector(SEL sel)
	{
		return sel.FullName;
	}
	
	/// <summary>
	/// Searches in a fixed order: the assembly that called this method, then this assembly by full
	/// name, then this assembly's types by short name without namespace. The last step returns the
	/// first match in GetTypes order, and null if nothing matches.
	/// </summary>
	public static Type NSClassFromString(string name) {
		Type t = System.Reflection.Assembly.GetCallingAssembly().GetType(name);
		if (t != null) return t; // first priority is to search the calling assembly - i.e. the app assembly code that calls this function.
		t = System.Reflection.Assembly.GetExecutingAssembly().GetType(name);
		if (t != null) return t; // second priority is object type within this assembly.
		foreach (Type type in System.Reflection.Assembly.GetExecutingAssembly().GetTypes())
			if (type.Name == name) return type; // Objective-C class names carry no namespace.
		return null;
	}

	public static NSMutableArray ccArrayNew(int capacity)
	{
		return NSMutableArray.arrayWithCapacity(capacity);
	}
	public static NSMutableArray<T> ccArrayNew<T>(int capacity) where T : class
	{
		return NSMutableArray<T>.arrayWithCapacity(capacity);
	}
	public static void ccArrayFree<T>(NSArray<T> a) where T : class
	{

	}
	public static void ccArrayDoubleCapacity<T>(NSMutableArray<T> a) where T : class
	{
	}
	public static void ccArrayInsertObjectAtIndex<T>(NSMutableArray<T> a, T o, uint i) where T : class
	{
		a.insertObject(o, (int)i);
	}
	public static void ccArrayRemoveObjectAtIndex<T>(NSMutableArray<T> a, uint i) where T : class
	{
		a.removeObjectAtIndex((int)i);
	}
	public static uint ccArrayGetIndexOfObject<T>(NSMutableArray<T> a, T o) where T : class
	{
		return (uint)a.indexOfObject(o);
	}
	public static void ccArrayRemoveAllObjects<T>(NSMutableArray<T> a) where T : class
	{
		a.removeAllObjects();
	}
	public static bool ccArrayContainsObject<T>(NSMutableArray<T> a, T o) where T : class
	{
		return a.containsObject(o);
	}
	public static void ccArrayAppendObject<T>(NSMutableArray<T> a, T o) where T : class
	{
		a.addObject(o);
	}

	/// <summary>
	/// Angles smaller than this are reported as exactly 0 by ccpAngle.
	/// </summary>
	const float kCGPointEpsilon = 1e-06f;
	public static float ccpLength(CGPoint v)
	{
		return StdC.sqrtf(v.x * v.x + v.y * v.y);
	}
	public static float ccpLengthSQ(CGPoint v)
    {
		return v.x * v.x + v.y * v.y;
	}
	/// <summary>
	/// Divides by the length, so a zero vector gives NaN components, because infinity times 0 is
	/// NaN.
	/// </summary>
	public static CGPoint ccpNormalize(CGPoint v)
	{
		return ccpMult(v, 1.0f / ccpLength(v));
	}
	/// <summary>
	/// alpha 0 gives a and 1 gives b. Values outside 0..1 extrapolate, for example alpha 2 from
	/// (0,0) to (1,1) gives (2,2).
	/// </summary>
	public static CGPoint ccpLerp(CGPoint a, CGPoint b, float alpha)
	{
		return new CGPoint(a.x + alpha * (b.x - a.x), a.y + alpha * (b.y - a.y));
	}
	public static CGPoint ccpAdd(CGPoint a, CGPoint b)
	{
		return new CGPoint(a.x + b.x, a.y + b.y);
	}
	public static CGPoint ccpSub(CGPoint a, CGPoint b)
	{
		return new CGPoint(a.x - b.x, a.y - b.y);
	}
	public static CGPoint ccpMult(CGPoint a, float b)
	{
		return new CGPoint(a.x * b, a.y * b);
	}
	public static float ccpDot(CGPoint a, CGPoint b)
	{
		return a.x * b.x + a.y * b.y;
	}
	public static CGPoint ccpNeg(CGPoint a)
	{
		return new CGPoint(-a.x, -a.y);
	}
	public static CGPoint ccpFromSize(CGSize a)
	{
		return new CGPoint(a.width, a.height);
	}
	/// <summary>
	/// Despite its name, the local holds the angle itself: acos of the dot product of the two unit
	/// vectors, in radians from 0 to pi. (1,0) and (0,1) give about 1.5708.
	/// </summary>
	public static float ccpAngle(CGPoint a, CGPoint b)
	{
		float cosAngle = StdC.acosf(ccpDot(ccpNormalize(a), ccpNormalize(b)));
		if (StdC.fabs(cosAngle) < kCGPointEpsilon) return 0;
		return cosAngle;
	}
	public static void ccDrawLine(CGPoint a, CGPoint b)
	{
	}
	public static void ccDrawPoint(CGPoint a)
	{
	}
	public static void ccDrawPoly(CGPoint[] a, int b, bool c)
	{
	}
}

public class UIView : NSObject
{
	protected CGRect bounds_;

	public UIView() { }
    /// <summary>
    /// The rect sits at the origin with the given size.
    /// </summary>
    public UIView(CGSize size) { bounds_ = new CGRect(CGPoint.Zero, size); }

    public UIView(CGRect rect) { bounds_ = rect; }

    /// <summary>
    /// Static, so there is one touch delegate for all views, and setTouchDelegate checks that it is
    /// set only once.
    /// </summary>
    public static UITouchDelegate touchDelegate = null;
    internal void setTouchDelegate(UITouchDelegate touchDelegate)
    {
        NSObject.NSAssert(UIView.touchDelegate == null);
        UIView.touchDelegate = touchDelegate;
    }

	internal object superview()
	{
		throw new NotImplementedException();
	}

	public void removeFromSuperview()
	{
		// views are not kept in a hierarchy: nothing to remove from
	}

	public CGRect bounds() { return bounds_; }
}

public class UIWebView
{
    public UIWebView() { }
}

public class UIViewController : NSObject
{
    public UIView view;

    public void dismissModalViewControllerAnimated(bool p)
    {
        // no modal view controllers are presented: nothing to dismiss
    }
}

public class UINavigationController : NSObject
{

}

public class UIApplication : NSObject
{
	/// <summary>
	/// Built when the class is first used, and sharedApplication returns this same object every
	/// time. _game and _delegate are static and are not set in this class.
	/// </summary>
	static UIApplication instance = new UIApplication();
	internal static Game _game;
    internal static UIApplicationDelegate _delegate;
	UIInterfaceOrientation statusBarOrientation_;

    public UIApplicationDelegate @delegate() { return _delegate; }

    public static UIApplication sharedApplication() { return instance; }

    public UIInterfaceOrientation statusBarOrientation { get { return statusBarOrientation_; } }
	public void setStatusBarOrientation(UIInterfaceOrientation deviceOrientation, bool animated = false) { statusBarOrientation_ = deviceOrientation; }

    /// <summary>
    /// The device orientation is cast by its numeric value to the matching interface orientation.
    /// </summary>
    public void setStatusBarOrientation(ccDeviceOrientation deviceOrientation, bool animated=false) { setStatusBarOrientation((UIInterfaceOrientation)deviceOrientation, animated); }

    /// <summary>
    /// Hands the URL string to the phone's web browser task and reports true without checking the
    /// result.
    /// </summary>
    public bool openURL(NSURL nsurl)
    {
        string url = nsurl.url;
        var task = new Microsoft.Phone.Tasks.WebBrowserTask { URL = url };
        task.Show();
        return true;
    }

    internal CGRect statusBarFrame()
    {
		return new CGRect(0,0,0,0);
    }

    /// <summary>
    /// Ends the app through the stored XNA Game, so _game must be set before this is called.
    /// </summary>
    public void exitApplication()
    {
        _game.Exit();
    }
}

public class UIWindow : UIView
{
    public UIWindow initWithFrame(CGSize frame)
    {
        bounds_ = new CGRect(CGPoint.Zero, frame);
		return this;
    }

    public bool hidden { get { return false; } set { } }

    public void addSubview(UIView view)
    {
    }

    public void makeKeyAndVisible()
    {
    }
}

public class UIScreen : NSObject
{
	static UIScreen _mainScreen = new UIScreen();

	UIScreen() { }
	/// <summary>
	/// Reads XNAGlue.ScreenSize on each access. scale below is always 1, so points and pixels are
	/// the same.
	/// </summary>
	public CGSize bounds { get {
		return XNAGlue.ScreenSize;
		} }

    public float scale() { return 1; }

	public static UIScreen mainScreen() { return _mainScreen; }
}

public class UIAccelerometer : NSObject
{
	static UIAccelerometer instance = new UIAccelerometer();

	public static UIAccelerometer sharedAccelerometer() { return instance; }

	public float updateInterval { get; set; }

	public void setDelegate(UIAccelerometerDelegate a)
	{
	}

}

public class UIFont : NSObject
{
	/// <summary>
	/// Both caches use the same key. fontIsDebugFont records whether that key was filled by the
	/// fallback font.
	/// </summary>
	static Dictionary<string,SpriteFont> fontCache = new Dictionary<string,SpriteFont>();
    static Dictionary<string, bool> fontIsDebugFont = new Dictionary<string, bool>();

	public SpriteFont _SpriteFont { get { return sprite; } }

	SpriteFont sprite;
	internal string name;
	internal float size;

	/// <summary>
	/// Loads the font if it is not yet cached, then is true only when a real font, not the
	/// fallback, is cached under the key. With no content manager, nothing is cached and the result
	/// is false.
	/// </summary>
	static bool FontExists(string name, float size)
	{
        // The key is the name without ".ttf", the size rounded to a whole number, and "pt".
        // ("Arial.ttf", 11.6f) becomes "Arial12pt". Math.Round rounds halves to even, so 12.5
        // becomes 12.
        string forcedName = name.Replace(".ttf", "") + (int)Math.Round(size) + "pt";
        if (!fontCache.ContainsKey(forcedName))
        {
            // If the font hasn't been cached yet, load it into memory
		    GetFont(name, size);
        }

        // Return whether or not this font isn't a debug font
        return fontCache.ContainsKey(forcedName) && !fontIsDebugFont[forcedName];
	}

	static SpriteFont GetFont(string name, float size)
	{
		string forcedName = name.Replace(".ttf", "") + (int)Math.Round(size) + "pt";
		if (fontCache.ContainsKey(forcedName)) return fontCache[forcedName];
		// Returns before anything is cached, so a later call retries once a content manager
		// exists.
		if (XNAGlue.contentManager == null) return null; // no graphics device (tests): no font, sizes are estimated
        SpriteFont f = null;
        bool isDebugFont = false;
        try
        {
		    f = XNAGlue.contentManager.Load<SpriteFont>(forcedName);
        }
        catch (Exception)
        {
            f = XNAGlue.contentManager.Load<SpriteFont>("DebugFont");
            isDebugFont = true;
        }
        fontCache[forcedName] = f;
        fontIsDebugFont[forcedName] = isDebugFont;
		return f;
	}

	/// <summary>
	/// Without a loaded font the size is estimated from the text length, so callers always get a
	/// size.
	/// </summary>
	public static CGSize MeasureString(string text, string fontName, float fontSize)
	{
		var font = GetFont(fontName, fontSize);
		if (font == null) return EstimateSize(text, fontSize);
		return new CGSize(font.MeasureString(text));
	}

	/// <summary>
	/// The returned font may hold a null sprite when no content manager exists. Measuring then uses
	/// the estimate.
	/// </summary>
	public static UIFont fontWithName(string name, float size)
	{
        var f2 = GetFont(name, size);
        var f = new UIFont { sprite = f2, name = name, size = size };
		return f;
	}

	public CGSize sizeWithText(string text)
	{
		if (sprite == null) return EstimateSize(text, size);
		return new CGSize(sprite.MeasureString(text));
	}

	/// <summary>
	/// Each character is taken as half the font size wide, and the line as one font size tall:
	/// "Hello" at size 20 gives 50 by 20.
	/// </summary>
	static CGSize EstimateSize(string text, float fontSize)
	{
		return new CGSize(text.Length * fontSize * 0.5f, fontSize);
	}
}

public static class UIFontExtensions
{
	/// <summary>
	/// Extension method, so any string can be measured with text.sizeWithFont(font). It delegates
	/// to UIFont.sizeWithText, which includes the estimate fallback.
	/// </summary>
	public static CGSize sizeWithFont(this string text, UIFont font)
	{
		return font.sizeWithText(text);
	}
}
