// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCSprite, a textured quad drawn alone or by a CCSpriteBatchNode
using System;
using Microsoft.Xna.Framework;

namespace cocos2d
{
	public class CCSprite : CCNode, CCRGBAProtocol
	{
		// read and written by subclasses
		public ccV3F_C4B_T2F_Quad quad_;
		public CGRect rect_;
		public bool dirty_;

		internal CCTexture2D texture_;
		internal bool rectRotated_;
		internal bool flipX_;
		internal bool flipY_;
		internal byte opacity_ = 255;
		internal ccColor3B color_ = ccColor3B.ccWHITE;
		internal ccColor3B colorUnmodified_ = ccColor3B.ccWHITE;
		// offset of the (trimmed) rect inside the untrimmed content, and the frame's offset from its centre
		internal CGPoint offsetPosition_;
		internal CGPoint unflippedOffsetPositionFromCenter_;

		// set while the sprite is drawn by a batch node (quad_ is then in the batch node's space)
		internal CCSpriteBatchNode batchNode_;
		internal uint atlasIndex_;

		public CCSprite()
		{
		}

		#region Creation

		public static CCSprite spriteWithFile(string path)
		{
			return (CCSprite)new CCSprite().initWithFile(path);
		}

		public static CCSprite spriteWithSpriteFrame(CCSpriteFrame frame)
		{
			return (CCSprite)new CCSprite().initWithSpriteFrame(frame);
		}

		public static CCSprite spriteWithSpriteFrameName(string name)
		{
			return (CCSprite)new CCSprite().initWithSpriteFrameName(name);
		}

		public static CCSprite spriteWithBatchNode(CCSpriteBatchNode batchNode, CGRect rect)
		{
			return (CCSprite)new CCSprite().initWithBatchNode(batchNode, rect);
		}

		public override object init()
		{
			base.init();
			dirty_ = false;
			texture_ = null;
			batchNode_ = null;
			opacity_ = 255;
			color_ = colorUnmodified_ = ccColor3B.ccWHITE;
			flipX_ = flipY_ = false;
			anchorPoint = new CGPoint(0.5f, 0.5f);
			offsetPosition_ = CGPoint.Zero;
			unflippedOffsetPositionFromCenter_ = CGPoint.Zero;
			quad_ = new ccV3F_C4B_T2F_Quad();
			updateColor();
			setTextureRect(CGRect.Zero);
			return this;
		}

		// as in cocos2d, the virtual init() runs first (subclasses set their defaults there)
		public virtual object initWithTexture(CCTexture2D texture, CGRect rect)
		{
			init();
			texture_ = texture;
			setTextureRect(rect);
			return this;
		}

		public virtual object initWithTexture(CCTexture2D texture)
		{
			CGRect rect = CGRect.Zero;
			if (texture != null)
				rect.size = texture.contentSize;
			return initWithTexture(texture, rect);
		}

		public virtual object initWithFile(string path)
		{
			return initWithTexture(CCTextureCache.sharedTextureCache().addImage(path));
		}

		public virtual object initWithSpriteFrame(CCSpriteFrame frame)
		{
			// A null frame, which spriteFrameByName gives for an unknown name, yields an empty
			// sprite with no texture here; cocos2d asserts on a null frame instead.
			if (frame == null)
				return initWithTexture(null, CGRect.Zero);
			initWithTexture(frame.texture, frame.rect);
			setDisplayFrame(frame);
			return this;
		}

		public virtual object initWithSpriteFrameName(string name)
		{
			return initWithSpriteFrame(CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(name));
		}

		public virtual object initWithBatchNode(CCSpriteBatchNode batchNode, CGRect rect)
		{
			initWithTexture(batchNode.texture, rect);
			batchNode_ = batchNode;
			return this;
		}

		#endregion

		#region Properties

		public CCTexture2D texture
		{
			get { return texture_; }
		}

		public CGRect textureRect
		{
			get { return rect_; }
		}

		public bool textureRectRotated
		{
			get { return rectRotated_; }
		}

		public ccV3F_C4B_T2F_Quad quad
		{
			get { return quad_; }
		}

		public bool flipX
		{
			get { return flipX_; }
			set
			{
				if (flipX_ != value)
				{
					flipX_ = value;
					setTextureRect(rect_, rectRotated_, contentSize_);
				}
			}
		}

		public bool flipY
		{
			get { return flipY_; }
			set
			{
				if (flipY_ != value)
				{
					flipY_ = value;
					setTextureRect(rect_, rectRotated_, contentSize_);
				}
			}
		}

		#endregion

		#region Frames and texture rect

		public virtual void setDisplayFrame(CCSpriteFrame frame)
		{
			unflippedOffsetPositionFromCenter_ = frame.offset;
			texture_ = frame.texture;
			rectRotated_ = frame.rotated;
			setTextureRect(frame.rect, frame.rotated, frame.originalSize);
		}

		public void setTextureRect(CGRect rect)
		{
			setTextureRect(rect, false, rect.size);
		}

		public void setTextureRect(CGRect rect, bool rotated)
		{
			setTextureRect(rect, rotated, rect.size);
		}

		internal void setTextureRect(CGRect rect, bool rotated, CGSize untrimmedSize)
		{
			rectRotated_ = rotated;
			contentSize = untrimmedSize;
			rect_ = rect;
			updateTextureCoords(rect);

			CGPoint relativeOffset = unflippedOffsetPositionFromCenter_;
			if (flipX_)
				relativeOffset.x = -relativeOffset.x;
			if (flipY_)
				relativeOffset.y = -relativeOffset.y;
			offsetPosition_.x = relativeOffset.x + (contentSize_.width - rect_.size.width) / 2;
			offsetPosition_.y = relativeOffset.y + (contentSize_.height - rect_.size.height) / 2;

			if (batchNode_ != null)
				dirty_ = true;
			else
				updateVertexRect();
		}

		// quad in the sprite's own space
		void updateVertexRect()
		{
			float x1 = offsetPosition_.x;
			float y1 = offsetPosition_.y;
			float x2 = x1 + rect_.size.width;
			float y2 = y1 + rect_.size.height;
			quad_.bl.vertices = new ccVertex3F(x1, y1, 0);
			quad_.br.vertices = new ccVertex3F(x2, y1, 0);
			quad_.tl.vertices = new ccVertex3F(x1, y2, 0);
			quad_.tr.vertices = new ccVertex3F(x2, y2, 0);
		}

		public void updateTextureCoords(CGRect rect)
		{
			if (texture_ == null || texture_.pixelsWide == 0 || texture_.pixelsHigh == 0)
				return;
			float atlasWidth = texture_.pixelsWide;
			float atlasHeight = texture_.pixelsHigh;
			float left, right, top, bottom, tmp;

			if (rectRotated_)
			{
				left = rect.origin.x / atlasWidth;
				right = left + rect.size.height / atlasWidth;
				top = rect.origin.y / atlasHeight;
				bottom = top + rect.size.width / atlasHeight;
				if (flipX_) { tmp = top; top = bottom; bottom = tmp; }
				if (flipY_) { tmp = left; left = right; right = tmp; }
				quad_.bl.texCoords = new ccTex2F(left, top);
				quad_.br.texCoords = new ccTex2F(left, bottom);
				quad_.tl.texCoords = new ccTex2F(right, top);
				quad_.tr.texCoords = new ccTex2F(right, bottom);
			}
			else
			{
				left = rect.origin.x / atlasWidth;
				right = left + rect.size.width / atlasWidth;
				top = rect.origin.y / atlasHeight;
				bottom = top + rect.size.height / atlasHeight;
				if (flipX_) { tmp = left; left = right; right = tmp; }
				if (flipY_) { tmp = top; top = bottom; bottom = tmp; }
				quad_.bl.texCoords = new ccTex2F(left, bottom);
				quad_.br.texCoords = new ccTex2F(right, bottom);
				quad_.tl.texCoords = new ccTex2F(left, top);
				quad_.tr.texCoords = new ccTex2F(right, top);
			}
		}

		#endregion

		#region Colour and opacity (CCRGBAProtocol)

		public byte opacity
		{
			get { return opacity_; }
			set { setOpacity(value); }
		}

		public ccColor3B color
		{
			get { return colorUnmodified_; }
			set { setColor(value); }
		}

		public virtual void setOpacity(byte anOpacity)
		{
			opacity_ = anOpacity;
			setColorWithOpacity(colorUnmodified_);
		}

		public virtual void setColor(ccColor3B color3)
		{
			setColorWithOpacity(color3);
		}

		// textures carry premultiplied alpha: the colour is scaled by the opacity
		void setColorWithOpacity(ccColor3B color3)
		{
			colorUnmodified_ = color3;
			// The colour is always scaled here, whatever the texture: white at opacity 128 becomes
			// 128, 128, 128, since 255 * 128 / 255 = 128; cocos2d scales it only when
			// opacityModifyRGB is on.
			color_ = new ccColor3B(color3.r * opacity_ / 255, color3.g * opacity_ / 255, color3.b * opacity_ / 255);
			updateColor();
		}

		void updateColor()
		{
			ccColor4B color4 = new ccColor4B(color_.r, color_.g, color_.b, opacity_);
			quad_.bl.colors = color4;
			quad_.br.colors = color4;
			quad_.tl.colors = color4;
			quad_.tr.colors = color4;
		}

		#endregion

		#region Drawing

		// batch mode: the quad in the batch node's space, written to the batch node's atlas
		public virtual void updateTransform()
		{
			if (batchNode_ == null)
				return;
			Matrix m = nodeToParentTransform().m;
			for (CCNode p = parent_; p != null && p != batchNode_; p = p.parent_)
				m = m * p.nodeToParentTransform().m;

			float x1 = offsetPosition_.x;
			float y1 = offsetPosition_.y;
			float x2 = x1 + rect_.size.width;
			float y2 = y1 + rect_.size.height;
			quad_.bl.vertices = toVertex(Vector2.Transform(new Vector2(x1, y1), m));
			quad_.br.vertices = toVertex(Vector2.Transform(new Vector2(x2, y1), m));
			quad_.tl.vertices = toVertex(Vector2.Transform(new Vector2(x1, y2), m));
			quad_.tr.vertices = toVertex(Vector2.Transform(new Vector2(x2, y2), m));

			batchNode_.textureAtlas.updateQuad(ref quad_, atlasIndex_);
			dirty_ = false;
		}

		static ccVertex3F toVertex(Vector2 v)
		{
			return new ccVertex3F(v.X, v.Y, 0);
		}

		// drawn alone (visited by a plain parent); nothing without a graphics device
		public override void draw()
		{
			if (batchNode_ != null)
			{
				// A sprite last placed by a batch node leaves batch mode here and gets its
				// own-space quad back; cocos2d instead asserts that a sprite rendered by a batch
				// node is never drawn alone.
				batchNode_ = null;
				updateVertexRect();
			}
			if (Cocos2DGame.graphicsDevice == null)
				return;
			if (texture_ != null)
				texture_.bind();
			else
				NSObject.glBindTexture(gl.GL_TEXTURE_2D, null);
			NSObject.glCCQuadPointer(ref quad_);
			NSObject.glDrawArrays(gl.GL_TRIANGLE_STRIP, 0, 4);
		}

		#endregion
	}
}
