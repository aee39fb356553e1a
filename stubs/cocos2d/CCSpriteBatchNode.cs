// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCSpriteBatchNode, draws its sprite descendants from one texture atlas
using System.Collections.Generic;

namespace cocos2d
{
	public class CCSpriteBatchNode : CCNode
	{
		const uint defaultCapacity = 29;

		CCTextureAtlas textureAtlas_;

		public CCSpriteBatchNode()
		{
		}

		public CCTextureAtlas textureAtlas
		{
			get { return textureAtlas_; }
		}

		public CCTexture2D texture
		{
			get { return textureAtlas_ != null ? textureAtlas_.texture : null; }
		}

		public static CCSpriteBatchNode batchNodeWithTexture(CCTexture2D texture, uint capacity)
		{
			return new CCSpriteBatchNode().initWithTexture(texture, capacity);
		}

		public CCSpriteBatchNode initWithTexture(CCTexture2D texture, uint capacity)
		{
			textureAtlas_ = new CCTextureAtlas().initWithTexture(texture, capacity == 0 ? defaultCapacity : capacity);
			return this;
		}

		public CCSpriteBatchNode initWithFile(string path, uint capacity)
		{
			return initWithTexture(CCTextureCache.sharedTextureCache().addImage(path), capacity);
		}

		public CCSpriteBatchNode initWithFile(string path, int capacity)
		{
			return initWithFile(path, (uint)capacity);
		}

		// the children are not visited: draw() puts every visible sprite descendant in the atlas
		public override void visit()
		{
			if (!visible_)
				return;
			NSObject.glPushMatrix();
			transform();
			draw();
			NSObject.glPopMatrix();
		}

		public override void draw()
		{
			if (textureAtlas_ == null)
				return;
			uint count = 0;
			addQuads(this, ref count);
			textureAtlas_.drawNumberOfQuads(count);
		}

		// children with z < 0 before their parent, the others after it, as cocos2d orders the atlas
		void addQuads(CCNode node, ref uint count)
		{
			List<object> items = node.children_.items;
			int i = 0;
			for (; i < items.Count && ((CCNode)items[i]).zOrder_ < 0; i++)
				addSprite((CCNode)items[i], ref count);
			if (node != this)
				addQuad(node, ref count);
			for (; i < items.Count; i++)
				addSprite((CCNode)items[i], ref count);
		}

		void addSprite(CCNode node, ref uint count)
		{
			if (!node.visible_)
				return;
			if (node.children_.items.Count == 0)
				addQuad(node, ref count);
			else
				addQuads(node, ref count);
		}

		void addQuad(CCNode node, ref uint count)
		{
			CCSprite sprite = node as CCSprite;
			if (sprite == null)
				return;
			sprite.batchNode_ = this;
			sprite.atlasIndex_ = count++;
			sprite.updateTransform();
		}
	}
}
