// Stand-in for the cocos2d-iphone 0.99 C# port (not available): CCNode, the base of the scene graph
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace cocos2d
{
	public class CCNode : NSObject
	{
		public const int kCCNodeTagInvalid = -1;
		// Unqualified text-alignment constant some node subclasses pass to CCLabel (Left -1, Center 0, Right 1).
		public const int kCCTextAlignmentCenter = 0;

		// Fields read and written by the engine and by subclasses.
		public CGPoint position_;
		public CGPoint anchorPoint_;
		public CGPoint anchorPointInPixels_;
		public CGSize contentSize_;
		public float rotation_;
		public float scaleX_ = 1.0f;
		public float scaleY_ = 1.0f;
		public bool visible_ = true;
		public bool isRelativeAnchorPoint_ = true;
		public bool isRunning_;
		public NSMutableArray children_ = new NSMutableArray();
		public CCNode parent_;
		public int zOrder_;
		public int tag_ = kCCNodeTagInvalid;
		public object userData_;

		public CCNode()
		{
		}

		public static CCNode node()
		{
			return new CCNode();
		}

		#region Properties (setters dispatch to the virtual setX methods)

		public CGPoint position
		{
			get { return position_; }
			set { setPosition(value); }
		}

		public virtual void setPosition(CGPoint newPosition)
		{
			position_ = newPosition;
		}

		public CGPoint anchorPoint
		{
			get { return anchorPoint_; }
			set { setAnchorPoint(value); }
		}

		public virtual void setAnchorPoint(CGPoint point)
		{
			if (point.x == anchorPoint_.x && point.y == anchorPoint_.y)
			{
				return;
			}
			anchorPoint_ = point;
			anchorPointInPixels_ = new CGPoint(contentSize_.width * anchorPoint_.x, contentSize_.height * anchorPoint_.y);
		}

		public CGPoint anchorPointInPixels
		{
			get { return anchorPointInPixels_; }
		}

		public CGSize contentSize
		{
			get { return contentSize_; }
			set { setContentSize(value); }
		}

		public virtual void setContentSize(CGSize size)
		{
			contentSize_ = size;
			anchorPointInPixels_ = new CGPoint(contentSize_.width * anchorPoint_.x, contentSize_.height * anchorPoint_.y);
		}

		public float rotation
		{
			get { return rotation_; }
			set { setRotation(value); }
		}

		public virtual void setRotation(float newRotation)
		{
			rotation_ = newRotation;
		}

		public float scale
		{
			get { return scaleX_; }
			set { setScale(value); }
		}

		public virtual void setScale(float s)
		{
			scaleX_ = scaleY_ = s;
		}

		public float scaleX
		{
			get { return scaleX_; }
			set { setScaleX(value); }
		}

		public virtual void setScaleX(float newScaleX)
		{
			scaleX_ = newScaleX;
		}

		public float scaleY
		{
			get { return scaleY_; }
			set { setScaleY(value); }
		}

		public virtual void setScaleY(float newScaleY)
		{
			scaleY_ = newScaleY;
		}

		public bool visible
		{
			get { return visible_; }
			set { setVisible(value); }
		}

		public virtual void setVisible(bool v)
		{
			visible_ = v;
		}

		public CCNode parent
		{
			get { return parent_; }
			set { setParent(value); }
		}

		public virtual void setParent(CCNode newParent)
		{
			parent_ = newParent;
		}

		public int zOrder
		{
			get { return zOrder_; }
		}

		public int tag
		{
			get { return tag_; }
			set { tag_ = value; }
		}

		public object userData
		{
			get { return userData_; }
			set { userData_ = value; }
		}

		public bool isRunning
		{
			get { return isRunning_; }
		}

		public NSMutableArray children
		{
			get { return children_; }
		}

		#endregion

		#region Children

		public void addChild(CCNode child)
		{
			addChild(child, child.zOrder_, child.tag_);
		}

		public void addChild(CCNode child, int z)
		{
			addChild(child, z, child.tag_);
		}

		// Callers that hold the child in an object-typed expression.
		public void addChild(object child, int z)
		{
			CCNode node = (CCNode)child;
			addChild(node, z, node.tag_);
		}

		public virtual void addChild(CCNode child, int z, int aTag)
		{
			NSObject.NSAssert(child != null, "Argument must be non-nil");
			NSObject.NSAssert(child.parent_ == null, "child already added. It can't be added again");

			insertChild(child, z);
			child.tag_ = aTag;
			child.setParent(this);
			if (isRunning_)
			{
				child.onEnter();
				child.onEnterTransitionDidFinish();
			}
		}

		// Keeps children_ ordered by z, then by arrival: the new child goes after every child with z <= its own.
		internal void insertChild(CCNode child, int z)
		{
			List<object> items = children_.items;
			int index = items.Count;
			for (int i = 0; i < items.Count; i++)
			{
				if (((CCNode)items[i]).zOrder_ > z)
				{
					index = i;
					break;
				}
			}
			items.Insert(index, child);
			child.zOrder_ = z;
		}

		public virtual void removeChild(CCNode child, bool doCleanup)
		{
			if (child == null)
			{
				return;
			}
			if (children_.items.Contains(child))
			{
				detachChild(child, doCleanup);
			}
		}

		public void removeChildByTag(int aTag, bool doCleanup)
		{
			CCNode child = getChildByTag(aTag);
			if (child != null)
			{
				removeChild(child, doCleanup);
			}
		}

		public virtual void removeAllChildrenWithCleanup(bool doCleanup)
		{
			List<object> items = new List<object>(children_.items);
			children_.items.Clear();
			foreach (object o in items)
			{
				CCNode child = (CCNode)o;
				if (isRunning_)
				{
					child.onExit();
				}
				if (doCleanup)
				{
					child.cleanup();
				}
				child.setParent(null);
			}
		}

		internal void detachChild(CCNode child, bool doCleanup)
		{
			if (isRunning_)
			{
				child.onExit();
			}
			if (doCleanup)
			{
				child.cleanup();
			}
			child.setParent(null);
			children_.items.Remove(child);
		}

		/// <summary>
		/// A tag of kCCNodeTagInvalid is accepted here and matches the first child that was never
		/// given a tag. cocos2d asserts that the tag is valid, here and in removeChildByTag.
		/// </summary>
		public CCNode getChildByTag(int aTag)
		{
			foreach (object o in children_.items)
			{
				CCNode child = (CCNode)o;
				if (child.tag_ == aTag)
				{
					return child;
				}
			}
			return null;
		}

		public virtual void reorderChild(CCNode child, int z)
		{
			NSObject.NSAssert(child != null, "Child must be non-nil");
			children_.items.Remove(child);
			insertChild(child, z);
		}

		#endregion

		#region Life cycle

		public virtual void onEnter()
		{
			foreach (object o in children_.items.ToArray())
			{
				((CCNode)o).onEnter();
			}
			resumeSchedulerAndActions();
			isRunning_ = true;
		}

		public virtual void onEnterTransitionDidFinish()
		{
			foreach (object o in children_.items.ToArray())
			{
				((CCNode)o).onEnterTransitionDidFinish();
			}
		}

		public virtual void onExit()
		{
			pauseSchedulerAndActions();
			isRunning_ = false;
			foreach (object o in children_.items.ToArray())
			{
				((CCNode)o).onExit();
			}
		}

		public virtual void cleanup()
		{
			stopAllActions();
			unscheduleAllSelectors();
			foreach (object o in children_.items.ToArray())
			{
				((CCNode)o).cleanup();
			}
		}

		public void resumeSchedulerAndActions()
		{
			CCScheduler.sharedScheduler().resumeTarget(this);
			CCActionManager.sharedManager().resumeTarget(this);
		}

		public void pauseSchedulerAndActions()
		{
			CCScheduler.sharedScheduler().pauseTarget(this);
			CCActionManager.sharedManager().pauseTarget(this);
		}

		#endregion

		#region Drawing

		public virtual void draw()
		{
		}

		/// <summary>
		/// No grid effect is applied. cocos2d's visit wraps the drawing in the active grid's
		/// beforeDraw and afterDraw.
		/// </summary>
		public virtual void visit()
		{
			if (!visible_)
			{
				return;
			}

			NSObject.glPushMatrix();

			transform();

			List<object> items = children_.items;
			int i = 0;
			for (; i < items.Count; i++)
			{
				CCNode child = (CCNode)items[i];
				if (child.zOrder_ >= 0)
				{
					break;
				}
				child.visit();
			}

			draw();

			for (; i < items.Count; i++)
			{
				((CCNode)items[i]).visit();
			}

			NSObject.glPopMatrix();
		}

		/// <summary>
		/// There is no vertexZ depth and no camera here. cocos2d's transform also translates by
		/// vertexZ and lets the node's camera locate itself.
		/// </summary>
		public virtual void transform()
		{
			bool hasAnchor = anchorPointInPixels_.x != 0 || anchorPointInPixels_.y != 0;

			if (isRelativeAnchorPoint_ && hasAnchor)
			{
				NSObject.glTranslatef(-anchorPointInPixels_.x, -anchorPointInPixels_.y, 0);
			}

			if (hasAnchor)
			{
				NSObject.glTranslatef(position_.x + anchorPointInPixels_.x, position_.y + anchorPointInPixels_.y, 0);
			}
			else if (position_.x != 0 || position_.y != 0)
			{
				NSObject.glTranslatef(position_.x, position_.y, 0);
			}

			if (rotation_ != 0.0f)
			{
				NSObject.glRotatef(-rotation_, 0.0f, 0.0f, 1.0f);
			}

			if (scaleX_ != 1.0f || scaleY_ != 1.0f)
			{
				NSObject.glScalef(scaleX_, scaleY_, 1.0f);
			}

			if (hasAnchor)
			{
				NSObject.glTranslatef(-anchorPointInPixels_.x, -anchorPointInPixels_.y, 0);
			}
		}

		#endregion

		#region Transforms and coordinate conversion

		// Same composition as transform(), as a row-vector matrix (node space -> parent space).
		public CGAffineTransform nodeToParentTransform()
		{
			// The matrix is rebuilt on every call. cocos2d caches it and rebuilds it only when a
			// dirty flag is set.
			Matrix m = Matrix.Identity;
			if (anchorPointInPixels_.x != 0 || anchorPointInPixels_.y != 0)
			{
				m = Matrix.CreateTranslation(-anchorPointInPixels_.x, -anchorPointInPixels_.y, 0);
			}
			if (scaleX_ != 1.0f || scaleY_ != 1.0f)
			{
				m = m * Matrix.CreateScale(scaleX_, scaleY_, 1.0f);
			}
			if (rotation_ != 0.0f)
			{
				m = m * Matrix.CreateRotationZ(-MathHelper.ToRadians(rotation_));
			}
			CGPoint t = position_;
			if (!isRelativeAnchorPoint_)
			{
				t = new CGPoint(t.x + anchorPointInPixels_.x, t.y + anchorPointInPixels_.y);
			}
			m = m * Matrix.CreateTranslation(t.x, t.y, 0);
			return new CGAffineTransform(m);
		}

		public CGAffineTransform nodeToWorldTransform()
		{
			Matrix m = nodeToParentTransform().m;
			for (CCNode p = parent_; p != null; p = p.parent_)
			{
				m = m * p.nodeToParentTransform().m;
			}
			return new CGAffineTransform(m);
		}

		public CGAffineTransform worldToNodeTransform()
		{
			return new CGAffineTransform(Matrix.Invert(nodeToWorldTransform().m));
		}

		public CGPoint convertToNodeSpace(CGPoint worldPoint)
		{
			return NSObject.CGPointApplyAffineTransform(worldPoint, worldToNodeTransform());
		}

		#endregion

		#region Actions

		public CCAction runAction(CCAction action)
		{
			NSObject.NSAssert(action != null, "Argument must be non-nil");
			CCActionManager.sharedManager().addAction(action, this, !isRunning_);
			return action;
		}

		public void stopAllActions()
		{
			CCActionManager.sharedManager().removeAllActionsFromTarget(this);
		}

		public void stopAction(CCAction action)
		{
			CCActionManager.sharedManager().removeAction(action);
		}

		public void stopActionByTag(int aTag)
		{
			CCActionManager.sharedManager().removeActionByTag(aTag, this);
		}

		public CCAction getActionByTag(int aTag)
		{
			return CCActionManager.sharedManager().getActionByTag(aTag, this);
		}

		public int numberOfRunningActions()
		{
			return CCActionManager.sharedManager().numberOfRunningActionsInTarget(this);
		}

		#endregion

		#region Scheduling

		public void schedule(SEL selector)
		{
			schedule(selector, 0);
		}

		public void schedule(SEL selector, float interval)
		{
			NSObject.NSAssert(selector != null, "Argument must be non-nil");
			CCScheduler.sharedScheduler().scheduleSelector(selector, this, interval, !isRunning_);
		}

		public void schedule(string selector)
		{
			schedule(new SEL(selector), 0);
		}

		public void schedule(string selector, float interval)
		{
			schedule(new SEL(selector), interval);
		}

		public void unschedule(SEL selector)
		{
			if (selector == null)
			{
				return;
			}
			CCScheduler.sharedScheduler().unscheduleSelector(selector, this);
		}

		public void unschedule(string selector)
		{
			unschedule(new SEL(selector));
		}

		public void unscheduleAllSelectors()
		{
			CCScheduler.sharedScheduler().unscheduleAllSelectorsForTarget(this);
		}

		#endregion
	}
}
