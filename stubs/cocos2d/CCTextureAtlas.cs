// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCTextureAtlas, quads of one texture drawn in one call
using System;
using Microsoft.Xna.Framework.Graphics;

namespace cocos2d
{
	public class CCTextureAtlas : NSObject
	{
		CCTexture2D texture_;
		internal ccV3F_C4B_T2F_Quad[] quads_ = new ccV3F_C4B_T2F_Quad[0];
		internal uint totalQuads_;

		VertexPositionColorTexture[] vertices_;
		short[] indices_;

		public CCTexture2D texture { get { return texture_; } }

		public CCTextureAtlas initWithTexture(CCTexture2D texture, uint capacity)
		{
			texture_ = texture;
			quads_ = new ccV3F_C4B_T2F_Quad[capacity];
			totalQuads_ = 0;
			return this;
		}

		void ensureCapacity(uint n)
		{
			if (n > quads_.Length)
				Array.Resize(ref quads_, (int)Math.Max(n, quads_.Length * 2));
		}

		public void updateQuad(ref ccV3F_C4B_T2F_Quad quad, uint index)
		{
			// Grows the array as needed, so an index past capacity works here, where
			// cocos2d-iphone asserts that the index is below capacity.
			ensureCapacity(index + 1);
			quads_[index] = quad;
			totalQuads_ = Math.Max(index + 1, totalQuads_);
		}

		public void insertQuad(ref ccV3F_C4B_T2F_Quad quad, uint index)
		{
			// The array grows and an index past the end is clamped to it, while cocos2d-iphone
			// asserts that the index is below capacity.
			ensureCapacity(totalQuads_ + 1);
			if (index > totalQuads_)
				index = totalQuads_;
			Array.Copy(quads_, index, quads_, index + 1, totalQuads_ - index);
			quads_[index] = quad;
			totalQuads_++;
		}

		public void removeAllQuads()
		{
			totalQuads_ = 0;
		}

		public void resizeCapacity(uint n)
		{
			Array.Resize(ref quads_, (int)n);
			totalQuads_ = Math.Min(totalQuads_, n);
		}

		public void setQuadColor(uint index, ccColor4B color)
		{
			quads_[index].bl.colors = color;
			quads_[index].br.colors = color;
			quads_[index].tl.colors = color;
			quads_[index].tr.colors = color;
		}

		public void setQuadTexCoords(uint index, ccTex2F tl, ccTex2F tr, ccTex2F bl, ccTex2F br)
		{
			quads_[index].tl.texCoords = tl;
			quads_[index].tr.texCoords = tr;
			quads_[index].bl.texCoords = bl;
			quads_[index].br.texCoords = br;
		}

		public void drawQuads()
		{
			drawNumberOfQuads(totalQuads_);
		}

		// one indexed triangle strip, quads joined by degenerate triangles; nothing without a graphics device
		public void drawNumberOfQuads(uint n)
		{
			n = Math.Min(n, (uint)quads_.Length);
			if (n == 0 || Cocos2DGame.graphicsDevice == null || texture_ == null)
				return;
			int vertexCount = (int)n * 4;
			int indexCount = (int)n * 6 - 2;
			if (vertices_ == null || vertices_.Length < vertexCount)
			{
				vertices_ = new VertexPositionColorTexture[vertexCount];
				indices_ = new short[indexCount];
			}
			int k = 0;
			for (int i = 0; i < n; i++)
			{
				vertices_[i * 4 + 0] = gl.FromCCVertex(ref quads_[i].bl);
				vertices_[i * 4 + 1] = gl.FromCCVertex(ref quads_[i].tl);
				vertices_[i * 4 + 2] = gl.FromCCVertex(ref quads_[i].br);
				vertices_[i * 4 + 3] = gl.FromCCVertex(ref quads_[i].tr);
				if (i > 0)
				{
					indices_[k++] = (short)(i * 4 - 1);
					indices_[k++] = (short)(i * 4);
				}
				indices_[k++] = (short)(i * 4);
				indices_[k++] = (short)(i * 4 + 1);
				indices_[k++] = (short)(i * 4 + 2);
				indices_[k++] = (short)(i * 4 + 3);
			}
			texture_.bind();
			gl.DrawIndexedTriangleStrip(vertices_, vertexCount, indices_, indexCount);
		}
	}
}
