/*
 * Tiles one sprite frame horizontally inside a shared sprite batch node so that a parallax layer
 * appears to scroll without end. Each initWithData overload first runs the base factor setup, then
 * initParallaxNodeCommon creates the leftmost sprite from the frame, then sets _width, and only
 * after that calls createSprites, which needs _width to decide how many copies to add. All copies
 * are laid out from the left sprite by updateRightSpritePos. When the layer moves, positionChanged
 * places the left sprite using the remainder of the scroll offset modulo _width and re-lays out
 * the rest.
 */
using Microsoft.Phone.Info;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;


namespace Performance_Tests.Nodes
{
    public class ParallaxNode : ParallaxAbstractNode
    {
        /// <summary>
        /// Also element 0 of _sprites; every other tile is positioned relative to it.
        /// </summary>
        private CCSprite _leftSprite;
        private NSArray _sprites;
        private float _width;
        private CGPoint _startPos;
        private bool _isAnimated;

        public float nodeWidth { get { return _width; } }

        /// <summary>
        /// Starts at index 1 because createSprites adds the left sprite first; tile i is placed at
        /// the left sprite's x plus _width times i, truncated to a whole unit, on the same y.
        /// </summary>
        public void updateRightSpritePos()
        {
            CGPoint rightSpritePos = _leftSprite.position;

            for (int count = _sprites.count(), i = 1; i < count; ++i)
            {
                CCSprite child = (CCSprite)_sprites.objectAtIndex(i);

                rightSpritePos.x = (int)(_leftSprite.position.x + _width * i);
                rightSpritePos.y = _leftSprite.position.y;
                child.position = rightSpritePos;
            }
        }

        /// <summary>
        /// Frames whose area is below the square of this value always get a plain CCSprite,
        /// whatever allowAntiPortal says.
        /// </summary>
        private static float MIN_SPRITE_SIZE_TO_BE_ANTI_PORTAL
        {
            get
            {
                return 75f * Manager.sharedManager().configuration.iPadToLocal;
            }
        }

        /// <summary>
        /// Returns the loaded frame so that createSprites can build the other tiles from it.
        /// </summary>
        public virtual object initParallaxNodeCommon(string imageFilename, CGPoint startPos, bool allowAntiPortal)
        {
            /* Load the image */
            CCSpriteFrame frame = Utils.getSpriteFrame(imageFilename);
            frame.texture.setAliasTexParameters();

            /* Decide the anchorpoint of the image */

            if (frame.originalSize.width * frame.originalSize.height < MIN_SPRITE_SIZE_TO_BE_ANTI_PORTAL * MIN_SPRITE_SIZE_TO_BE_ANTI_PORTAL || !allowAntiPortal)
            {
                // A plain sprite is used when the frame is small or anti-portal sprites are not
                // allowed; otherwise an AntiPortalSprite is used.
                _leftSprite = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
            }
            else
            {
                _leftSprite = (CCSprite)new AntiPortalSprite().initWithBatchNode(_sheet, frame.rect);
            }

            _leftSprite.setDisplayFrame(frame);

            // An x anchor of 0 makes position.x the tile's left edge, which the spacing by _width
            // relies on.
            _leftSprite.anchorPoint = new CGPoint(0, _leftSprite.anchorPoint.y);
            _sheet.addChild(_leftSprite);

            _leftSprite.position = new CGPoint((int)startPos.x, (int)startPos.y);
            _startPos = _leftSprite.position;

            _isAnimated = false;

            _correctY = (int)startPos.y;

            return frame;
        }

        /// <summary>
        /// _width must already be set. The tile count is the window width divided by _width, plus
        /// two, truncated.
        /// </summary>
        public void createSprites(CCSpriteFrame frame, bool allowAntiPortal)
        {
            NSMutableArray temporalArray = NSMutableArray.array();
            temporalArray.addObject(_leftSprite);

            CGSize wSize = CCDirector.sharedDirector().winSize();
            int spritesToSpawn = (int)(wSize.width / _width + 2);

            /* Check to see if the last sprite is visible. */

            float currentMaxWidth = _leftSprite.position.x + _leftSprite.contentSize.width;
            float surplusWidth = _leftSprite.position.x + _width * (spritesToSpawn - 1);

            // The count is reduced while the last tile would start more than a screen past the
            // left sprite's right edge. For example, with content width 100, _width 300 and a
            // window 480 wide: the first count is 3 (from 3.6), 100+480 < 600 lowers it to 2, and
            // 580 < 300 is false, so it stops there.
            while (currentMaxWidth + wSize.width < surplusWidth)
            {
                spritesToSpawn--;
                surplusWidth = _leftSprite.position.x + _width * (spritesToSpawn - 1);
            }

            /* Create "spritesToSpawn" sprites */

            for (int i = 1; i < spritesToSpawn; ++i)
            {
                /* Decide the anchorpoint of the image */

                CCSprite image = null;

                if (frame.originalSize.width * frame.originalSize.height < MIN_SPRITE_SIZE_TO_BE_ANTI_PORTAL * MIN_SPRITE_SIZE_TO_BE_ANTI_PORTAL || !allowAntiPortal)
                {
                    image = CCSprite.spriteWithBatchNode(_sheet, frame.rect);
                }
                else
                {
                    image = (CCSprite)new AntiPortalSprite().initWithBatchNode(_sheet, frame.rect);
                }

                image.setDisplayFrame(frame);

                image.anchorPoint = new CGPoint(0, image.anchorPoint.y);

                temporalArray.addObject(image);

                _sheet.addChild(image);
            }

            _sprites = new NSArray().initWithArray(temporalArray);
            updateRightSpritePos();
        }

        public virtual object initWithData(float factor, string imageFilename, CGPoint startPos, CCSpriteBatchNode sheet, float newWidth, bool allowAntiPortal)
        {
            if (base.initParallaxNodeWithFactor(factor, sheet) != null)
            {
                CCSpriteFrame baseFrame = (CCSpriteFrame)this.initParallaxNodeCommon(imageFilename, startPos, allowAntiPortal);

                // Tiles overlap by about two pixels here and by one pixel in the overload below.
                _width = newWidth - 2;

                this.createSprites(baseFrame, allowAntiPortal);
            }

            return this;
        }

        public virtual object initWithData(float factor, string imageFilename, CGPoint startPos, CCSpriteBatchNode sheet)
        {
            return this.initWithData(factor, imageFilename, startPos, sheet, true);
        }

        public virtual object initWithData(float factor, string imageFilename, CGPoint startPos, CCSpriteBatchNode sheet, bool allowAntiPortal)
        {
            if (base.initParallaxNodeWithFactor(factor, sheet) != null)
            {
                CCSpriteFrame baseFrame = (CCSpriteFrame)this.initParallaxNodeCommon(imageFilename, startPos, allowAntiPortal);

                _width = _leftSprite.contentSize.width - 1;
                
                this.createSprites(baseFrame, allowAntiPortal);
            }

            return this;
        }

        public virtual object initWithData(float factor, string imageFilename, CGPoint startPos, CCSpriteBatchNode sheet, float newWidth)
        {
            return this.initWithData(factor, imageFilename, startPos, sheet, newWidth, true);
        }

        public override void dealloc()
        {
            _sprites.release();
            base.dealloc();
        }

        public override void positionChanged()
        {
            /* Recalculate the left sprite. */

            float resta = StdC.fmodf(_realPos.x, _width);
            // For example, with _width 199 and _realPos.x 450 the remainder is 52, so a start x of
            // 0 puts the left sprite at -52.
            _leftSprite.position = new CGPoint((int)(_startPos.x - resta), _startPos.y + _realPos.y);

            /* Reset sprite if it has been visibly passed */

            if (_leftSprite.position.x < -_leftSprite.contentSize.width)
            {
                // For example, with a start x of -190, content width 200 and a remainder of 52,
                // the left sprite lands at -242, past -200, so it moves right by _width to -43.
                _leftSprite.position = new CGPoint((int)(_leftSprite.position.x + _width), _leftSprite.position.y);
            }

            this.updateRightSpritePos();
        }

        /// <summary>
        /// foreach casts every tile to AntiPortalSprite, so every tile must be one; the node has to
        /// be built with allowAntiPortal and a frame big enough for that.
        /// </summary>
        public void playAnimation(AnimationDefinition animation)
        {
            _isAnimated = true;

            foreach (AntiPortalSprite child in _sprites)
            {
                child.playAnimation(animation);
            }
        }

        /// <summary>
        /// Tiles only receive ticks after playAnimation has set _isAnimated.
        /// </summary>
        public override void tick(float dt)
        {
            if (_isAnimated)
            {
                foreach (AntiPortalSprite child in _sprites)
                {
                    child.tick(dt);
                }
            }
        }

        public override void setVisible(bool vis)
        {
            base.setVisible(vis);
            _leftSprite.visible = vis;

            foreach (CCSprite child in _sprites)
            {
                child.visible = vis;
            }
        }
    }
}
