// The other half of AntiPortalSprite: hides the part of the sprite inside the active anti-portal.
namespace GSwitchWP7
{
	public partial class AntiPortalSprite
	{
		// Called after the quad has been computed (batch-node space = screen space for the parallax sheets).
		public void updateForAntiPortal()
		{
			AntiPortal portal = AntiPortal.getActivePortal();
			if (portal == null || batchNode_ == null)
			{
				return;
			}

			float left = quad_.bl.vertices.x;
			float right = quad_.br.vertices.x;
			float width = right - left;
			float minX = portal.screenMinX;
			float maxX = portal.screenMaxX;
			// Nothing to clip when the quad has no width or lies wholly outside the portal's
			// horizontal span; the atlas is then left untouched.
			if (width <= 0 || maxX <= left || minX >= right)
			{
				return;
			}

			if (minX <= left && maxX >= right)
			{
				// The portal covers the whole quad, so all four corners collapse to one point and
				// nothing is drawn.
				quad_.bl.vertices = quad_.br.vertices = quad_.tl.vertices = quad_.tr.vertices = new ccVertex3F(0, 0, 0);
			}
			else if (minX <= left)
			{
				// The texture is cropped by the same fraction the left edge moves, so it is not
				// squashed. Example: left 100, right 200, maxX 130 gives f = 0.3.
				float f = (maxX - left) / width;
				quad_.bl.vertices.x = quad_.tl.vertices.x = maxX;
				quad_.bl.texCoords = lerp(quad_.bl.texCoords, quad_.br.texCoords, f);
				quad_.tl.texCoords = lerp(quad_.tl.texCoords, quad_.tr.texCoords, f);
			}
			else if (maxX >= right)
			{
				float f = (right - minX) / width;
				quad_.br.vertices.x = quad_.tr.vertices.x = minX;
				quad_.br.texCoords = lerp(quad_.br.texCoords, quad_.bl.texCoords, f);
				quad_.tr.texCoords = lerp(quad_.tr.texCoords, quad_.tl.texCoords, f);
			}
			else
			{
				// the portal lies inside the sprite: one quad cannot show both sides
				return;
			}

			batchNode_.textureAtlas.updateQuad(ref quad_, atlasIndex_);
		}

		static ccTex2F lerp(ccTex2F a, ccTex2F b, float f)
		{
			return new ccTex2F(a.u + (b.u - a.u) * f, a.v + (b.v - a.v) * f);
		}
	}
}
