/*
 * Container that fans tick, setPosition and setVisible out to its parallax layer children, so one
 * call moves or hides every layer together. Its visit draws nothing, since the layers' sprites are
 * added to sprite batch sheets rather than placed under this node.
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
    public class ParallaxGroupNode : CCNode
    {
        public override void visit()
        {
            /* There's no need to visit the group node. ParallaxNodes/ParallaxMovingObjectNodes are just independent nodes with a fixed position. */
        }

        public void tick(float dt)
        {
            /* Increment/tick each child (usually just animations) */

            foreach (ParallaxNode child in this.children)
            {
                if (child != null)
                {
                    child.tick(dt);
                }
            }
        }

        public override void setPosition(CGPoint pos) { this.setPosition(pos, false, false); }

        public void setPosition(CGPoint pos, bool ignoreX, bool ignoreY)
        {
            foreach (ParallaxAbstractNode child in this.children)
            {
                if (child != null)
                {
                    // Every layer gets the same pos and flags, but each applies its own factor, so
                    // one camera position yields a different offset per layer.
                    child.setPosition(pos, ignoreX, ignoreY);
                }
            }
        }

        public override void setVisible(bool vis)
        {
            // The base call handles this node's own flag; each child is then set explicitly.
            base.setVisible(vis);

            foreach (ParallaxAbstractNode node in this.children)
            {
                if (node != null)
                {
                    node.setVisible(vis);
                }
            }
        }

        public static ParallaxGroupNode node()
        {
            // Factory that creates and initialises a group, casting init's result back to
            // ParallaxGroupNode.
            return (ParallaxGroupNode)new ParallaxGroupNode().init();
        }
    }
}
