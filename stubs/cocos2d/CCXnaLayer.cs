// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCXnaLayer, a layer that hosts plain XNA drawing code
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace cocos2d
{
	// Runs like an XNA DrawableGameComponent inside the scene graph: Initialize/LoadContent on first entering
	// the running scene, Update(GameTime) every scheduler tick, Draw(GameTime) when the layer is drawn.
	// Without a graphics device (tests) none of them is called.
	public class CCXnaLayer : CCLayer
	{
		bool initialized_;
		TimeSpan totalTime_;

		public GraphicsDevice GraphicsDevice
		{
			get { return Cocos2DGame.graphicsDevice; }
		}

		public ContentManager Content
		{
			get { return XNAGlue.contentManager; }
		}

		protected virtual void Initialize()
		{
			LoadContent();
		}

		protected virtual void LoadContent()
		{
		}

		protected virtual void Update(GameTime gameTime)
		{
		}

		protected virtual void Draw(GameTime gameTime)
		{
		}

		public override void onEnter()
		{
			base.onEnter();
			if (!initialized_ && GraphicsDevice != null)
			{
				initialized_ = true;
				Initialize();
			}
			schedule(new SEL("xnaUpdate"));
		}

		public override void onExit()
		{
			unschedule(new SEL("xnaUpdate"));
			base.onExit();
		}

		public void xnaUpdate(float dt)
		{
			if (!initialized_)
			{
				return;
			}
			TimeSpan elapsed = TimeSpan.FromSeconds(dt);
			totalTime_ += elapsed;
			Update(new GameTime(totalTime_, elapsed));
		}

		public override void draw()
		{
			if (!initialized_ || GraphicsDevice == null)
			{
				return;
			}
			// XNA drawing (SpriteBatch) leaves its own device states; the engine's drawing expects its own back.
			RasterizerState rasterizerState = GraphicsDevice.RasterizerState;
			BlendState blendState = GraphicsDevice.BlendState;
			DepthStencilState depthStencilState = GraphicsDevice.DepthStencilState;
			SamplerState samplerState = GraphicsDevice.SamplerStates[0];
			Draw(new GameTime(totalTime_, TimeSpan.Zero));
			GraphicsDevice.RasterizerState = rasterizerState;
			GraphicsDevice.BlendState = blendState;
			GraphicsDevice.DepthStencilState = depthStencilState;
			GraphicsDevice.SamplerStates[0] = samplerState;
		}
	}
}
