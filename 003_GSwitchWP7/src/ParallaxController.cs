/*
 * Builds and drives a layered, scrolling backdrop for one of several level themes. initWithName
 * must run first, because it creates the shared sprite sheet that every parallax layer and swish
 * sprite is cut from. One setup method then fills the controller. The default, sunset and night
 * themes each get an opaque backdrop, groups of ParallaxNode layers at two scroll rates, and a
 * static sun. The white theme gets only a scaled white sprite. Every theme also gets two hidden
 * swish sprites. During play, tick and setPosition fan out to the ParallaxAbstractNode and
 * ParallaxGroupNode children, and any active AntiPortal is ticked before they move.
 * storeCheckpointData and restartFromCheckpoint save and reapply the last position and the
 * children's own checkpoint state.
 */
using System;

/// <summary>
/// Z order inside the controller, as the themed setups build it: the opaque backdrop batch sits at
/// -10, the shared sheet at 0 and the sun batch at 1. The 0.25-rate layers sit at 3 and the
/// 0.5-rate layers at 2, because each addChild passes -zModifier and zModifier is -3 or -2. The
/// default theme's ocean is the one layer added directly at -3.
/// </summary>
public class ParallaxController : CCNode
{
    /// <summary>
    /// Last position handed to setPosition, recorded before the children move; storeCheckpointData
    /// copies it into _checkpointPos.
    /// </summary>
    private CGPoint _parallaxPos;
    /// <summary>
    /// Position saved by storeCheckpointData and passed back through setPosition by
    /// restartFromCheckpoint.
    /// </summary>
    private CGPoint _checkpointPos;
    /// <summary>
    /// Shared sheet created in initWithName. Parallax layers, swish sprites and the white sprite
    /// are all built from it, so no setup method can run before initWithName.
    /// </summary>
    private CCSpriteBatchNode _sheet;
    /// <summary>
    /// Holds initWithName's argument until a setup method finishes, which overwrites it with its
    /// own theme name.
    /// </summary>
    private String _name;
    private AntiPortalSprite _bg;
    /// <summary>
    /// Checkpoint wave sprites. Each setup method creates a fresh pair, scaled and hidden, and
    /// callers reach them through swishNode and swishNode2.
    /// </summary>
    private CCSprite _swishNode;
    private CCSprite _swishNode2;
    /// <summary>
    /// Group holding the night theme's top layers so they can be shown, hidden or moved together;
    /// only setupAsNight assigns it.
    /// </summary>
    private ParallaxGroupNode _topSprites;
    /// <summary>
    /// Starts as white in initWithName; this class only stores it and exposes it through
    /// tilemapTintColor.
    /// </summary>
    private ccColor3B _tilemapTintColor;
    public CCSpriteBatchNode sheet { get { return _sheet; } }
    public String name { get { return _name; } }
    public CCSprite swishNode { get { return _swishNode; } }
    public CCSprite swishNode2 { get { return _swishNode2; } }
    public CGPoint parallaxPos { get { return _parallaxPos; } }
    public ccColor3B tilemapTintColor { get { return _tilemapTintColor; } set { _tilemapTintColor = value; } }

    /// <summary>
    /// Picks the sheet texture from the name: "default", "sunset" and "night" map to their own
    /// background images, and any other name falls back to the default image. The sheet is added as
    /// a child at z 0 and the tint starts white. If base.init returns null the fields stay unset,
    /// yet this is still returned.
    /// </summary>
    public virtual Object initWithName(String name)
    {
        if (base.init() != null)
        {
            _name = name;

            String path;
            if (_name.isEqualToString("default"))
            {
                path = Manager.sharedManager().bundle.pathForResource("background", "png");
            }
            else if (_name.isEqualToString("sunset"))
            {
                path = Manager.sharedManager().bundle.pathForResource("backgroundSunset", "png");
            }
            else if (_name.isEqualToString("night"))
            {
                path = Manager.sharedManager().bundle.pathForResource("backgroundNight", "png");
            }
            else
            {
                path = Manager.sharedManager().bundle.pathForResource("background", "png");
            }

            // The shared sheet uses TintSpriteBatchNode. The themed backdrops instead use
            // OpaqueSpriteBatchNode on separate textures, so they form their own batches.
            _sheet = new TintSpriteBatchNode().initWithFile(path, 97).autorelease();
            base.addChild(_sheet, 0);

            _tilemapTintColor = ccColor3B.ccWHITE;
        }
        return this;
    }

    /// <summary>
    /// Multiplied into factor by each themed setup, so every ParallaxNode coordinate and fifth
    /// argument shrinks by just under one percent. For example, with iPadToLocal at 1, 455 * factor
    /// becomes about 450.93. Values built from iPadToLocal directly are not scaled by it: the
    /// backdrop y, the default ocean y and the sun position.
    /// </summary>
    private static float WP7_VERTICAL_SCALEFACTOR
    {
        get
        {
            return 0.9910526f;
        }
    }

    /// <summary>
    /// Builds the default theme. In debug mode it returns at once, so only the empty sheet from
    /// initWithName remains and swishNode and swishNode2 stay null. Nothing here removes existing
    /// children, so calling it after another setup stacks a second set of layers. It ends by
    /// setting _name to "default", whatever name initWithName was given.
    /// </summary>
    public void setupAsDefault()
    {
        if (Manager.sharedManager().debugMode)
        {
            return;
        }

        // Halving the window size gives its centre; only the halved width is used below, as the
        // backdrop's x.
        CGSize size = CCDirector.sharedDirector().winSize();
        size.width /= 2;
        size.height /= 2;

        // factor converts iPad-layout coordinates to the local layout and is reduced further by
        // WP7_VERTICAL_SCALEFACTOR. yOffset is applied only to the backdrop sprite, not to any
        // parallax layer.
        float factor = Manager.sharedManager().configuration.iPadToLocal;

        float yMod = 0.0f;
        float yOffset = 0.0f;

        // [Hack]
        yOffset = -31.5f;

        // WP7 [Hack]: Shrink the screen a little bit because the PC's aspect ratio is different
        factor *= WP7_VERTICAL_SCALEFACTOR;

        // [bg4 - static background color]
        CCSpriteFrame frame = Utils.getSpriteFrame("background4.png");
        String path = Manager.sharedManager().bundle.pathForResource("opaque", "png");

        // The backdrop gets its own texture and batch node, separate from _sheet, and is added at
        // z -10 below everything else in the controller.
        CCSpriteBatchNode batchNode = new OpaqueSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sprite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
        sprite.setDisplayFrame(frame);

        // These two must be set for the opaque-cme class to be effective
        this.addChild(batchNode, -10);
        batchNode.addChild(sprite, -10);
        // Alias filtering on the frame's texture turns off smoothing when the texture is sampled,
        // so scaled pixels are not blended.
        frame.texture.setAliasTexParameters();

        CGPoint pos;
        // y is 475 * iPadToLocal - 31.5; with iPadToLocal at 1 the backdrop centre sits at (half
        // the window width, 443.5).
        pos = new CGPoint(size.width, 475 * Manager.sharedManager().configuration.iPadToLocal + yOffset);
        sprite.position = pos;

        // [bg3 - ocean]
        yMod = 0.0f;
        // The ocean scrolls at rate 0.25 and sits at z -3, below the sheet. Its y of 230 *
        // iPadToLocal is not shrunk by the WP7 factor, and unlike the ship and planet layers it
        // gets no fifth argument.
        this.addChild(new ParallaxNode().initWithData(0.25f,
            "background3.png",
            new CGPoint(0, 230 * Manager.sharedManager().configuration.iPadToLocal + yMod),
            this._sheet).autorelease(), -3);

        // Top ----------------------------------------------
        float parallaxMod = 0.25f;
        // Every addChild below passes -zModifier, so these seven top ships land at z 3. All of
        // them share rate 0.25 and the fifth argument 455 * factor.
        int zModifier = -3;
        yMod = 0;

        // Ship 0
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "back_ship_0.png",
            new CGPoint(37 * factor, 668 * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Ship 1
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "back_ship_1.png",
            new CGPoint(185 * factor, 639 * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Ship 2
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "back_ship_4.png",
            new CGPoint(92 * factor, 676.5f * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Ship 3
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "backShip_2.png",
            new CGPoint(431 * factor, 667.5f * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Ship 4
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "backShip_3.png",
            new CGPoint(344.5f * factor, 667f * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);


        // Ship 5
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "backShip_3.png",
            new CGPoint(132.5f * factor, 667f * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Ship 6
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "back_ship_4.png",
            new CGPoint(392 * factor, 676.5f * factor + yMod),
            this._sheet,
            455 * factor).autorelease(), -zModifier);

        // Bottom ----------------------------------------------
        parallaxMod = 0.5f;
        // The eleven planets and the eight front ships after them all use rate 0.5 and z 2,
        // because neither value changes again. Planets pass 669 * factor and front ships pass 893
        // * factor.
        zModifier = -2;
        yMod = 0;

        // Planet 0
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_0.png",
            new CGPoint(0 * factor, 74.9f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 1
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_1.png",
            new CGPoint(51.2f * factor, 237.2f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 2
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_2.png",
            new CGPoint(545.25f * factor, 214.75f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 3
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_3.png",
            new CGPoint(177.65f * factor, 203.75f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 4
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_4.png",
            new CGPoint(292.65f * factor, 347f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 5
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_5.png",
            new CGPoint(319.35f * factor, 176.65f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 6
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_6.png",
            new CGPoint(411 * factor, 265.75f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 7
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_7.png",
            new CGPoint(443 * factor, 195.25f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 8
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_8.png",
            new CGPoint(517.8f * factor, 158.9f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 9
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_9.png",
            new CGPoint(597.9f * factor, 188.75f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Planet 10
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "bg2_10.png",
            new CGPoint(615.65f * factor, 252.75f * factor + yMod),
            this._sheet,
            669 * factor).autorelease(), -zModifier);

        // Front ship ----------------------------------------------
        yMod = 0;
        // frontShip_1.png is used twice in this group, at x 768.5 and 448.5 before scaling.
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_0.png",
            new CGPoint(353.5f * factor, 640 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_1.png",
            new CGPoint(768.5f * factor, 675.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_2.png",
            new CGPoint(491 * factor, 656 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_3.png",
            new CGPoint(813 * factor, 639 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_4.png",
            new CGPoint(534 * factor, 625 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_5.png",
            new CGPoint(562.5f * factor, 571 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip_1.png",
            new CGPoint(448.5f * factor, 675.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "frontShip2.png",
            new CGPoint(132.5f * factor, 656.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);


        // "Water" Swish during checkpoint animations
        yMod = 0;
        // The swish sprites are cut from _sheet and added at z 1 inside it. The bottom-centre
        // anchor means whatever position a caller sets is where the wave's base sits. Scale 1.7
        // enlarges the frame, and both sprites start hidden.
        frame = Utils.getSpriteFrame("checkPointWave");

        _swishNode = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode.scale = 1.7f;
        _sheet.addChild(_swishNode, 1);
        _swishNode.visible = false;

        // Same frame and settings as the first swish sprite, so the two can be placed
        // independently.
        _swishNode2 = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode2.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode2.scale = 1.7f;
        _sheet.addChild(_swishNode2, 1);
        _swishNode2.visible = false;


        // [Sun] - static
        frame = Utils.getSpriteFrame("sun.png");
        path = Manager.sharedManager().bundle.pathForResource("backgroundSun", "png");

        // The sun has its own batch node on the backgroundSun texture. At z 1 it draws above the
        // sheet at 0 and below the parallax layers at 2 and 3.
        CCSpriteBatchNode sunBatchNode = new CCSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sunSprite = CCSprite.spriteWithBatchNode(sunBatchNode, frame.rect);

        // The position is (218, 280) * iPadToLocal, then 17 is added to x without scaling; with
        // iPadToLocal at 1 the sun sits at (235, 280). Opacity 200 out of 255 leaves it slightly
        // see-through.
        pos = NSObject.ccpMult(new CGPoint(218, 280), Manager.sharedManager().configuration.iPadToLocal);
        pos.x += 17;

        sunSprite.position = pos;
        sunSprite.scale = 1.21f;
        sunSprite.opacity = 200;
        this.addChild(sunBatchNode, 1);
        sunBatchNode.addChild(sunSprite);
        frame.texture.setAliasTexParameters();

        _name = "default";
    }

    /// <summary>
    /// Builds the sunset theme with the same structure as setupAsDefault: an opaque backdrop on the
    /// opaqueSunset texture, four groups of ParallaxNode layers, two swish sprites and a tinted
    /// sun. In debug mode it returns before anything is added. It ends by setting _name to
    /// "sunset".
    /// </summary>
    public void setupAsSunsetAllowAntiPortal(bool allowAntiPortal)
    {
        if (Manager.sharedManager().debugMode)
        {
            return;
        }

        // Only the halved width is used, as the backdrop's centre x.
        CGSize size = CCDirector.sharedDirector().winSize();
        size.width /= 2;
        size.height /= 2;

        float factor = Manager.sharedManager().configuration.iPadToLocal;

        float yMod = 0.0f;
        float yOffset = 0.0f;

        // [Hack]
        yOffset = -31.5f;

        // WP7 [Hack]: Shrink the screen a little bit because the PC's aspect ratio is different
        factor *= WP7_VERTICAL_SCALEFACTOR;

        // [bg4 - static background color]
        CCSpriteFrame frame = Utils.getSpriteFrame("sunset_background4.png");
        String path = Manager.sharedManager().bundle.pathForResource("opaqueSunset", "png");

        CCSpriteBatchNode batchNode = new OpaqueSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sprite;
        
        if(allowAntiPortal)
		{
			sprite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
		}
		else
		{
            sprite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
		}
        sprite.setDisplayFrame(frame);

        // These two must be set for the opaque-class to be effective
        this.addChild(batchNode, -10);
        batchNode.addChild(sprite, -10);
        frame.texture.setAliasTexParameters();

        CGPoint pos;
        // Backdrop y is 485 * iPadToLocal - 31.5, ten units above the default theme's value before
        // the offset; at iPadToLocal 1 that is 453.5.
        pos = new CGPoint(size.width, 485 * Manager.sharedManager().configuration.iPadToLocal + yOffset);
        sprite.position = pos;

        // Back bottom -----------------------------
        float parallaxMod = 0.25f;
        // Eleven back-bottom layers at rate 0.25 and z 3 pass 348 * factor. The five top layers
        // after them keep the same rate and z and pass 459 * factor; sunset_topBack__07.png is
        // placed twice.
        int zModifier = -3;
        yMod = 0;

        // 01
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__26.png",
            new CGPoint(0 * factor, 153.5f * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

        
        // 02
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__25.png",
            new CGPoint(0 * factor, 207.5f * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		// 03
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__23.png",
            new CGPoint(268 * factor, 210 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);


        // 04
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__20.png",
            new CGPoint(146 * factor, 219.5f * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		//05
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__18.png",
            new CGPoint(230.95f * factor, 229 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		// 06
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__16.png",
            new CGPoint(29 * factor, 232 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		// 07
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__14.png",
            new CGPoint(92.05f * factor, 233.5f * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

        // 08
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__11.png",
            new CGPoint(309.95f * factor, 239 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		
        // 09
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__08.png",
            new CGPoint(35 * factor, 281 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		// 10
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__05.png",
            new CGPoint(211.95f * factor, 266.5f * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

 		// 11
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_backBottom__02.png",
            new CGPoint(146 * factor, 298 * factor + yMod),
            this._sheet,
            348 * factor).autorelease(), -zModifier);

        // Top ----------------------------------------------
        yMod = 0;

        // 01
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topBack__01.png",
            new CGPoint(37 * factor, 639 * factor + yMod),
            this._sheet,
            459 * factor).autorelease(), -zModifier);

        // 02
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topBack__03.png",
            new CGPoint(185 * factor, 639 * factor + yMod),
            this._sheet,
            459 * factor).autorelease(), -zModifier);

        // 03
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topBack__07.png",
            new CGPoint(132 * factor, 639 * factor + yMod),
            this._sheet,
            459 * factor).autorelease(), -zModifier);

        // 04
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topBack__07.png",
            new CGPoint(344.5f * factor, 639 * factor + yMod),
            this._sheet,
            459 * factor).autorelease(), -zModifier);

        // 05
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topBack__05.png",
            new CGPoint(431 * factor, 639 * factor + yMod),
            this._sheet,
            459 * factor).autorelease(), -zModifier);

        // Bottom ----------------------------------------------
        parallaxMod = 0.5f;
        // Thirteen front-bottom layers at rate 0.5 and z 2 pass 666 * factor. The three front-top
        // layers that follow keep that rate and z and pass 893 * factor.
        zModifier = -2;
        yMod = 0;

        // 01

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__03.png",
            new CGPoint(291 * factor, 219.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

        // 02

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__06.png",
            new CGPoint(408 * factor, 192.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

        // 03

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__08.png",
            new CGPoint(50 * factor, 163.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

        // 04

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__12.png",
            new CGPoint(595 * factor, 141 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

		// 05 

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__14.png",
            new CGPoint(115 * factor, 130 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

        // 06 

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__16.png",
            new CGPoint(173 * factor, 130 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

		// 07

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__18.png",
            new CGPoint(444 * factor, 121.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 08

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__19.png",
            new CGPoint(239 * factor, 116.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 09

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__20.png",
            new CGPoint(319 * factor, 103 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 10

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__21.png",
            new CGPoint(501 * factor, 84.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 11

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__22.png",
            new CGPoint(0 * factor, 78 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 12

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__23.png",
            new CGPoint(156 * factor, 67 * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

 		// 13

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_frontBottom__24.png",
            new CGPoint(648 * factor, 53.5f * factor + yMod),
            this._sheet,
            666 * factor).autorelease(), -zModifier);

        // Front ship ----------------------------------------------
        yMod = 0;
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topFront_01.png",
            new CGPoint(132.5f * factor, 640 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topFront_02.png",
            new CGPoint(378 * factor, 639 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "sunset_topFront_03.png",
            new CGPoint(583.45f * factor, 562 * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        // "Water" Swish during checkpoint animations
        yMod = 0;
        // Same pair of hidden swish sprites as in setupAsDefault, created fresh for this theme.
        frame = Utils.getSpriteFrame("checkPointWave");

        _swishNode = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode.scale = 1.7f;
        _sheet.addChild(_swishNode, 1);
        _swishNode.visible = false;

        _swishNode2 = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode2.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode2.scale = 1.7f;
        _sheet.addChild(_swishNode2, 1);
        _swishNode2.visible = false;

        // [Sun] - static
        frame = Utils.getSpriteFrame("sun.png");
        path = Manager.sharedManager().bundle.pathForResource("backgroundSun", "png");

        CCSpriteBatchNode sunBatchNode = new CCSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sunSprite = CCSprite.spriteWithBatchNode(sunBatchNode, frame.rect);

        // The sun sits at (345, 307) * iPadToLocal with an unscaled 27 added to x; with
        // iPadToLocal at 1 that is (372, 307).
        pos = NSObject.ccpMult(new CGPoint(345, 307), Manager.sharedManager().configuration.iPadToLocal);
        pos.x += 27;

        sunSprite.position = pos;
        sunSprite.scale = 1.21f;
        sunSprite.opacity = 200;
        // Tinted with the global sunset colour, whereas the default theme leaves the sun untinted.
        sunSprite.color = @global.SUNSET_COLOR;
        this.addChild(sunBatchNode, 1);
        sunBatchNode.addChild(sunSprite);
        frame.texture.setAliasTexParameters();

        _name = "sunset";
    }

    /// <summary>
    /// Builds the sunset theme with allowAntiPortal set to true.
    /// </summary>
    public void setupAsSunset()
    {
        this.setupAsSunsetAllowAntiPortal(true);
    }

    /// <summary>
    /// Builds the sunset theme with allowAntiPortal set to false.
    /// </summary>
    public void setupAsSunsetEnding()
    {
        this.setupAsSunsetAllowAntiPortal(false);
    }

    /// <summary>
    /// Builds the night theme. It is the only setup that creates _topSprites, which showTopSprites,
    /// hideTopSprites and setTopSpritePos rely on. In debug mode it returns before anything is
    /// added, so _topSprites stays unassigned. It ends by setting _name to "night".
    /// </summary>
    public void setupAsNight()
    {
        if (Manager.sharedManager().debugMode)
        {
            return;
        }

        // Only the halved width is used, as the backdrop's centre x.
        CGSize size = CCDirector.sharedDirector().winSize();
        size.width /= 2;
        size.height /= 2;

        float factor = Manager.sharedManager().configuration.iPadToLocal;

        float yMod = 0.0f;
        float yOffset = 0.0f;

        // [Hack]
        yOffset = -31.5f;

        // WP7 [Hack]: Shrink the screen a little bit because the PC's aspect ratio is different
        factor *= WP7_VERTICAL_SCALEFACTOR;

        CCSpriteFrame frame = Utils.getSpriteFrame("night_BG.png");
        String path = Manager.sharedManager().bundle.pathForResource("opaqueNight", "png");

        CCSpriteBatchNode batchNode = new OpaqueSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sprite = CCSprite.spriteWithBatchNode(batchNode, frame.rect);
        sprite.setDisplayFrame(frame);

        // These two must be set for the opaque-class to be effective
        this.addChild(batchNode, -10);
        batchNode.addChild(sprite, -10);
        frame.texture.setAliasTexParameters();

        CGPoint pos;
        // 478 * iPadToLocal - 31.5 gives 446.5 at iPadToLocal 1.
        pos = new CGPoint(size.width, 478 * Manager.sharedManager().configuration.iPadToLocal + yOffset);
        sprite.position = pos;

        // Back mountains
        yMod = -3;
        // Eight back-mountain layers at rate 0.25 and z 3 pass 349 * factor. Each is lowered by
        // yMod -3, which is added after scaling and so is not multiplied by factor.
        float parallaxMod = 0.25f;
        var zModifier = -3;

        // 01

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__16.png",
            new CGPoint(0f * factor, 160f * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 02

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__15.png",
            new CGPoint(270f * factor, 218.5f * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 03

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__13.png",
            new CGPoint(176 * factor, 240 * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 04

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__12.png",
            new CGPoint(92 * factor, 240 * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 05

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__11.png",
            new CGPoint(309f * factor, 249 * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 06

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__08.png",
            new CGPoint(30f * factor, 258.5f * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 07

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__05.png",
            new CGPoint(215f * factor, 299 * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);

        // 08

        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomBack__02.png",
            new CGPoint(153f * factor, 307.5f * factor + yMod),
            this._sheet,
            349 * factor).autorelease(), -zModifier);


        // Top stars ----------------------------------------------
        // These are saved for easy cycling of day/night
        yMod = 0;
        // _topSprites is added to this controller without a z. The five top-star layers here and
        // the four top-front layers later go into the group instead of into this. tick and
        // setPosition reach them through the group's own methods, but the checkpoint methods only
        // call into ParallaxAbstractNode children.
        _topSprites = ParallaxGroupNode.node();
        this.addChild(_topSprites);

        // 01
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topBack__01.png",
            new CGPoint(33 * factor, 639 * factor + yMod),
            this._sheet,
            462 * factor).autorelease(), -zModifier);

        // 02
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topBack__03.png",
            new CGPoint(182 * factor, 639 * factor + yMod),
            this._sheet,
            462 * factor).autorelease(), -zModifier);

        // 03
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topBack__05.png",
            new CGPoint(428 * factor, 639 * factor + yMod),
            this._sheet,
            462 * factor).autorelease(), -zModifier);


        // 04
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topBack__09.png",
            new CGPoint(343 * factor, 639 * factor + yMod),
            this._sheet,
            462 * factor).autorelease(), -zModifier);

        // 05
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topBack__11.png",
            new CGPoint(132 * factor, 639 * factor + yMod),
            this._sheet,
            462 * factor).autorelease(), -zModifier);



        // Bottom ----------------------------------------------
        parallaxMod = 0.5f;
        // Ten front-bottom layers at rate 0.5 and z 2 pass 659 * factor, each lowered one unit by
        // yMod -1. The later top-front layers reuse rate 0.5, but their z of 2 orders them only
        // among the group's children, not against this controller's.
        zModifier = -2;
        yMod = -1;

        // 01
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__19.png",
            new CGPoint(0 * factor, 52.5f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 02
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__18.png",
            new CGPoint(0 * factor, 130f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 03 BIG TOP PEAK
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__17.png",
            new CGPoint(509 * factor, 141.5f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 04
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__16.png",
            new CGPoint(325 * factor, 153.5f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 05
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__14.png",
            new CGPoint(452 * factor, 174f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 06
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__12.png",
            new CGPoint(122 * factor, 181.5f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 07
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__11.png",
            new CGPoint(592 * factor, 191f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 08
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__08.png",
            new CGPoint(50f * factor, 214 * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 09
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__05.png",
            new CGPoint(409f * factor, 245.5f * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);

        // 10
        this.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_bottomFront__02.png",
            new CGPoint(289 * factor, 347 * factor + yMod),
            this._sheet,
            659 * factor).autorelease(), -zModifier);


        // Top front ----------------------------------------------
        yMod = 0;

        // 01
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topFront__02.png",
            new CGPoint(354 * factor, 630.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        // 02
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topFront__03.png",
            new CGPoint(538 * factor, 594.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

		// 03
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topFront__01.png",
            new CGPoint(162.5f * factor, 655.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        // 04
        _topSprites.addChild(new ParallaxNode().initWithData(parallaxMod,
            "night_topFront__04.png",
            new CGPoint(750 * factor, 630.5f * factor + yMod),
            this._sheet,
            893 * factor).autorelease(), -zModifier);

        // "Water" Swish during checkpoint animations
        yMod = 0;
        // Same pair of hidden swish sprites as the other themes, created fresh here.
        frame = Utils.getSpriteFrame("checkPointWave");

        _swishNode = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode.scale = 1.7f;
        _sheet.addChild(_swishNode, 1);
        _swishNode.visible = false;

        _swishNode2 = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        _swishNode2.anchorPoint = new CGPoint(0.5f, 0.0f);
        _swishNode2.scale = 1.7f;
        _sheet.addChild(_swishNode2, 1);
        _swishNode2.visible = false;

        // [Sun] - static
        frame = Utils.getSpriteFrame("sun.png");
        path = Manager.sharedManager().bundle.pathForResource("backgroundSun", "png");

        CCSpriteBatchNode sunBatchNode = new CCSpriteBatchNode().initWithFile(path, 2).autorelease();
        CCSprite sunSprite = CCSprite.spriteWithBatchNode(sunBatchNode, frame.rect);

        // The sun sits at (522, 265) * iPadToLocal, then x + 35 and y - 10 are applied unscaled;
        // with iPadToLocal at 1 that is (557, 255), tinted below with the global night colour.
        pos = NSObject.ccpMult(new CGPoint(522, 265), Manager.sharedManager().configuration.iPadToLocal);
        pos.x += 35;
        pos.y -= 10;

        sunSprite.position = pos;
        sunSprite.scale = 1.21f;
        sunSprite.opacity = 200;
        sunSprite.color = @global.NIGHT_COLOR;
        this.addChild(sunBatchNode, 1);
        sunBatchNode.addChild(sunSprite);
        frame.texture.setAliasTexParameters();

        this._name = "night";
    }


    /// <summary>
    /// Builds a plain white theme: one white.png frame from _sheet, centred on the window at z -10
    /// inside the sheet and scaled 80 times in both axes, plus the two hidden swish sprites. No
    /// opaque backdrop, parallax layers or sun are added, _topSprites stays unassigned, and neither
    /// factor nor iPadToLocal is used. In debug mode it returns before anything is added.
    /// </summary>
    public void setupAsWhite()
    {
        if (Manager.sharedManager().debugMode)
        {
            return;
        }

        CCSpriteFrame frame = null;
        CGSize size = CCDirector.sharedDirector().winSize();
        size.width /= 2;
        size.height /= 2;

        frame = Utils.getSpriteFrame("white.png");

        CCSprite sprite = CCSprite.spriteWithBatchNode(this._sheet, frame.rect);
        this._sheet.addChild(sprite, -10);

        CGPoint pos;
        pos = new CGPoint(size.width, size.height);
        sprite.position = pos;

        sprite.scale = 80;

        // "Water" Swish during checkpoint animations
        frame = Utils.getSpriteFrame("checkPointWave");

        this._swishNode = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        this._swishNode.anchorPoint = new CGPoint(0.5f, 0.0f);
        this._swishNode.scale = 1.7f;
        this._sheet.addChild(_swishNode, 1);
        this._swishNode.visible = false;

        this._swishNode2 = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
        this._swishNode2.anchorPoint = new CGPoint(0.5f, 0.0f);
        this._swishNode2.scale = 1.7f;
        this._sheet.addChild(_swishNode2, 1);
        this._swishNode2.visible = false;

        this._name = "white";
    }

    /// <summary>
    /// Forwards dt to every direct child that is a ParallaxAbstractNode or a ParallaxGroupNode;
    /// other children are skipped. Because of the else-if, a child matching the first type is never
    /// ticked again as the second. Nested layers inside _topSprites are reached only if the group's
    /// own tick forwards to them.
    /// </summary>
    public void tick(float dt)
    {
        foreach (CCNode node in this.children)
        {
            if (node is ParallaxAbstractNode)
            {
                ((ParallaxAbstractNode)node).tick(dt);
            }
            else if (node is ParallaxGroupNode)
            {
                ((ParallaxGroupNode)node).tick(dt);
            }
        }
    }

    /// <summary>
    /// Moving the controller means moving its parallax children, not itself. This path never calls
    /// the base setter, so the controller's own node position is left as it was, and both axes are
    /// applied to the children.
    /// </summary>
    public override void setPosition(CGPoint pos)
    {
        this.setPosition(pos, false, false);
    }

    /// <summary>
    /// Ticks any active AntiPortal first, then records pos and hands it, with ignoreX and ignoreY
    /// unchanged, to each parallax child. The flags are not read here; they only pass through to
    /// the children.
    /// </summary>
    public void setPosition(CGPoint pos, bool ignoreX, bool ignoreY)
    {
        // Make sure parallax updates after the portal, since setposition
        // on the parallax controller is called before the portal tick

        AntiPortal portal = AntiPortal.getActivePortal();

        // If we have a portal in view, update it first (in cases where its
        // moving too fast and it glitches out partially)
        if(portal != null)
        {
            portal.tick(0);
        }

        // Update positions after the portal is updated
        _parallaxPos = pos;
        // _parallaxPos is updated before the loop, so a later storeCheckpointData snapshots this
        // call's position even though children update one by one.
        foreach (CCNode node in this.children)
        {
            if (node is ParallaxAbstractNode)
            {
                ((ParallaxAbstractNode)node).setPosition(pos, ignoreX, ignoreY);
            }
            if (node is ParallaxGroupNode)
            {
                ((ParallaxGroupNode)node).setPosition(pos, ignoreX, ignoreY);
            }
        }
    }

    /// <summary>
    /// Snapshots the last position given to setPosition and asks each ParallaxAbstractNode child to
    /// store its own checkpoint state. ParallaxGroupNode children such as _topSprites are not
    /// visited by this loop.
    /// </summary>
    public void storeCheckpointData()
    {
        this._checkpointPos = this._parallaxPos;
        foreach (CCNode node in this.children)
        {
            if (node is ParallaxAbstractNode)
            {
                ((ParallaxAbstractNode)node).storeCheckpointData();
            }
        }
    }

    /// <summary>
    /// Restores each ParallaxAbstractNode child first and only then reapplies the saved position,
    /// so the restored state is in place before the children are moved. The setPosition call goes
    /// through the override, so it also ticks any active AntiPortal and updates ParallaxGroupNode
    /// children. If storeCheckpointData never ran, _checkpointPos still holds the field's initial
    /// default.
    /// </summary>
    public void restartFromCheckpoint()
    {
        foreach (CCNode node in this.children)
        {
            if (node is ParallaxAbstractNode)
            {
                ((ParallaxAbstractNode)node).restartFromCheckpoint();
            }
        }
        this.setPosition(_checkpointPos);
    }

    /// <summary>
    /// Requires setupAsNight to have run outside debug mode, because only it assigns _topSprites.
    /// </summary>
    public void showTopSprites()
    {
        this._topSprites.visible = true;
    }

    /// <summary>
    /// Same precondition as showTopSprites; hiding the group hides all nine top layers at once.
    /// </summary>
    public void hideTopSprites()
    {
        this._topSprites.visible = false;
    }

    /// <summary>
    /// Moves the whole top group through ParallaxGroupNode.setPosition. It has the same
    /// precondition as showTopSprites.
    /// </summary>
    public void setTopSpritePos(CGPoint pos)
    {
        this._topSprites.setPosition(pos);
    }
}
