/*
 * Defines the per-frame contract that menu elements implement (update, draw, focus changes) and
 * one touch-driven element. MenuTestBox polls the touch panel itself on every Update, hit-tests
 * its rectangle and raises MenuActivated. Draw outlines that rectangle and writes its label, in
 * green when the caller passes selected and in white otherwise.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using DALROVIO;

namespace Ski
{
    public abstract class MenuUI
    {
        /// <summary>
        /// The selected flag lets a container mark one item; MenuTestBox ignores it here and uses
        /// it only when drawing.
        /// </summary>
        public abstract void Update(float dt, bool selected);
        public abstract void Draw(GraphicsDevice gd, SpriteBatch sb, float dt, bool selected);
        public abstract void FocusLost();
        public abstract void FocusGained();
    }

    /// <summary>
    /// A tappable box. It only fires after the finger has been lifted at least once since creation,
    /// the last focus change or its last firing, so the tap that opened the menu cannot also
    /// activate an item, and a held finger fires it once.
    /// </summary>
    public class MenuTestBox : MenuUI
    {
        string m_text;
        Rectangle m_rect;

        /// <summary>
        /// Starts false, so a finger that is already down when the box is created cannot fire it.
        /// Any frame without exactly one touch sets it back to true.
        /// </summary>
        bool m_initialRelease = false;

        public delegate void MenuActivatedHandler(MenuTestBox sender);
        public event MenuActivatedHandler MenuActivated;

        public MenuTestBox(string text, Rectangle rect)
        {
            m_text = text;
            m_rect = rect;
        }
        public override void Update(float dt, bool selected)
        {
            TouchCollection touches = TouchPanel.GetState();
            // Only exactly one touch counts as down. Zero touches, or two or more, are treated as
            // a release and re-arm the box.
            bool touchDown = (touches.Count == 1);

            if( touchDown )
            {
                if (m_initialRelease)
                {
                    Vector2 pos = touches[0].Position;
                    // The comparisons are strict, so a touch lying exactly on the border misses
                    // the box.
                    if (pos.X > m_rect.X && pos.X < m_rect.X + m_rect.Width &&
                        pos.Y > m_rect.Y && pos.Y < m_rect.Y + m_rect.Height)
                    {
                        // With no handler attached, the box stays armed and nothing happens.
                        if (MenuActivated != null)
                        {
                            // The box is disarmed before the handler runs, so a finger that stays
                            // down cannot fire it again until it is lifted.
                            m_initialRelease = false;
                            MenuActivated(this);
                            return;
                        }
                    }
                }
            }
            else
            {
                m_initialRelease = true;
            }
        }
        public override void Draw(GraphicsDevice gd, SpriteBatch sb, float dt, bool selected)
        {
            // The outline is drawn 5 units thick, and the label is given the rectangle's centre
            // point.
            PrimDraw.DrawRectangle(sb, 5f, ( selected ) ? Color.Green : Color.White, m_rect);
            Vector2 pos = new Vector2(m_rect.X + m_rect.Width/2, m_rect.Y + m_rect.Height/2);
            PrimDraw.DrawText(sb, m_text, pos, ( selected ) ? Color.Green : Color.White);
        }
        public override void FocusLost()
        {
            m_initialRelease = false;
        }
        public override void FocusGained()
        {
            m_initialRelease = false;
        }
    }
}
