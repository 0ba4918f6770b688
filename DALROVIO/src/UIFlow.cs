/*
 * Runs UI flows through UIManager, which forwards Update and Draw only to the flow at index 0 and
 * tells flows when they gain or lose focus. UIItemCollection is a flow that passes every call on
 * to its items. MenuTestBox is an item that raises MenuActivated when a single touch lands inside
 * its rectangle. Focus changes disarm each box, so a touch already down when a flow appears does
 * not activate it.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


namespace DALROVIO
{
    public class UIManager
    {
        public enum UIFlowState
        {
            kNoBlock,
            kBlockUpdate
        };

        static UIFlowState s_flowState = UIFlowState.kNoBlock;
        public static UIFlowState GetFlowState() { return s_flowState; }

        static List<UIFlow> s_stack = new List<UIFlow>();
        public static void Update(float dt)
        {
            if (s_stack.Count > 0)
            {
                s_stack[0].Update(dt);
            }
        }

        public static void Draw(SpriteBatch sb)
        {
            if (s_stack.Count > 0)
            {
                s_stack[0].Draw(sb);
            }
        }

        public static void SetUIFlow(UIFlow flow)
        {
            // The current top loses focus and is removed before the new flow is inserted, so the
            // list holds at most one flow.
            if (s_stack.Count > 0)
            {
                s_stack[0].FocusLost();
                s_stack.RemoveAt(0);
            }

            s_stack.Insert(0, flow);
            flow.FocusGained();
        }

        public static void PushUIFlow(UIFlow flow)
        {
            // Same steps as SetUIFlow, so the earlier flow is not kept underneath.
            if (s_stack.Count > 0)
            {
                s_stack[0].FocusLost();
                s_stack.RemoveAt(0);
            }

            s_stack.Insert(0, flow);
            flow.FocusGained();
        }

        public static void PopUIFlow(UIFlow flow)
        {
            // FocusLost is called before removal, even when the flow is not in the list, and no
            // other flow gains focus afterwards.
            flow.FocusLost();
            s_stack.Remove(flow);
        }
    }

    public abstract class UIFlow
    {
        public abstract bool Update(float dt);
        public abstract void Draw(SpriteBatch sb);
        public abstract void FocusLost();
        public abstract void FocusGained();
    }

    public class UIItemCollection : UIFlow
    {

        List<UIItem> m_MenuItems = new List<UIItem>();
        public override bool Update(float dt)
        {
            foreach (UIItem m in m_MenuItems)
            {
                // Items are always passed selected as false, so every box draws in white.
                m.Update(dt, false);
            }
            return true;
        }

        public override void Draw(SpriteBatch sb)
        {
            foreach (UIItem m in m_MenuItems)
            {
                m.Draw(sb, false);
            }
        }

        public void AddMenuItem(UIItem newItem)
        {
            m_MenuItems.Add(newItem);
        }

        public override void FocusGained()
        {
            foreach (UIItem i in m_MenuItems)
            {
                i.FocusGained();
            }
        }

        public override void FocusLost()
        {
            foreach (UIItem i in m_MenuItems)
            {
                i.FocusLost();
            }
        }

        public abstract class UIItem
        {
            public abstract void Update(float dt, bool selected);
            public abstract void Draw(SpriteBatch sb, bool selected);
            public abstract void FocusLost();
            public abstract void FocusGained();
        }

        public class MenuTestBox : UIItem
        {
            public delegate void MenuActivatedHandler(MenuTestBox sender);
            public event MenuActivatedHandler MenuActivated;
            string m_text;
            Rectangle m_rect;
            bool m_initialRelease;
            public MenuTestBox(string text, Rectangle rect)
            {
                m_text = text;
                m_rect = rect;
            }

            public override void Update(float dt, bool selected)
            {
                TouchCollection tc = TouchPanel.GetState();
                // Exactly one touch counts as a press; no touch, or several touches, arms the box.
                bool anyPressed = tc.Count == 1;

                if (anyPressed)
                {
                    // Only an armed box fires, and a touch outside the rectangle leaves it armed.
                    if (m_initialRelease)
                    {
                        Vector2 vPos = tc[0].Position;
                        // The bounds test is strict, so a touch exactly on the border line misses.
                        if (vPos.X > m_rect.X && vPos.X < m_rect.X + m_rect.Width && vPos.Y > m_rect.Y && vPos.Y < m_rect.Y + m_rect.Height)
                        {
                            // Fires once; a held touch must lift before the box fires again.
                            m_initialRelease = false;
                            if (MenuActivated != null)
                                MenuActivated(this);
                            return;
                        }
                    }
                }
                else
                {
                    m_initialRelease = true;
                }
            }

            public override void Draw(SpriteBatch sb, bool selected)
            {
                PrimDraw.DrawRectangle(sb, 5, selected ? Color.Green : Color.White, m_rect);
                // The rectangle's centre point is passed as the text position.
                Vector2 textpos = new Vector2(m_rect.X + m_rect.Width / 2, m_rect.Y + m_rect.Height / 2);
                PrimDraw.DrawText(sb, m_text, textpos, selected ? Color.Green : Color.White);
            }

            public override void FocusLost()
            {
                // Both focus events disarm the box, so it needs a frame without exactly one touch
                // before it can fire.
                m_initialRelease = false;
            }

            public override void FocusGained()
            {
                m_initialRelease = false;
            }
        }



    }
}
