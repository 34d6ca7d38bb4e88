/*
 * Wraps one Ogre scene node that the renderer has attached under its root node, so callers can
 * show, hide, remove or recolour it. Visibility and removal changes ask the shared renderer to
 * redraw, while colour changes go to a callback given at creation.
 */
using RALRAREX.Application.Model.Primitives;
using System;

using Color = RALRAREX.Application.Model.Primitives.Color;

namespace RALRAREX.Application.UI.Window3D
{
    internal class RenderObject : IRenderObject
    {
        private readonly Renderer mRenderer;
        private readonly Action<Color, double> mColorSetter;
        private bool mVisible;

        public RenderObject(Renderer renderer, Mogre.SceneNode node, Action<Color, double> colorSetter)
        {
            mRenderer = renderer;
            mColorSetter = colorSetter;
            mVisible = true;
            Node = node;
        }

        public Mogre.SceneNode Node { get; private set; }
        public object UserObject { get; set; }

        public bool Visible
        {
            get
            {
                return mVisible;
            }
            set
            {
                // Returning early on an unchanged value skips a needless SetVisible call and a
                // queued redraw.
                if (mVisible == value)
                {
                    return;
                }

                mVisible = value;

                Node.SetVisible(mVisible);
                mRenderer.TriggerRedraw();
            }
        }

        public void Remove()
        {
            // The node is detached from its parent and its children are destroyed, but the node
            // itself is not destroyed.
            Node.Parent.RemoveChild(Node);
            Node.RemoveAndDestroyAllChildren();

            mRenderer.TriggerRedraw();
        }

        public void SetColor(Color color, double opacity)
        {
            // With no setter given, this does nothing.
            mColorSetter?.Invoke(color, opacity);
        }
    }
}
