/*
 * Base for a 64-by-64 menu button. Subclasses supply its sprite rectangle, help text, default
 * priority and its action when run instantly, on a unit or on a world point. Its position is an
 * anchor set by layout plus an offset used for slide animation. ComputeScreenSpace turns that
 * position into screen coordinates, which both hit-testing and drawing use.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


namespace DALROVIO
{
    public abstract class MenuItem
    {
        const int MENUITEMSIZE = 64;

        int m_width = MENUITEMSIZE;
        int m_height = MENUITEMSIZE;
        /// <summary>
        /// When false, Pos is a world position and is converted through the camera.
        /// </summary>
        public bool ScreenSpace = true;

        Vector2 m_AnchorPos;
        public Vector2 AnchorPos
        {
            get { return m_AnchorPos; }
            set { m_AnchorPos = value; }
        }
        Vector2 m_OffsetPos;
        public Vector2 OffsetPos
        {
            get { return m_OffsetPos; }
            set { m_OffsetPos = value; }
        }
        public Vector2 Pos { get { return m_AnchorPos + m_OffsetPos; } }
        public int Width { get { return m_width; } }
        public int Height { get { return m_height; } }

        public Vector2 ComputeScreenSpace(Camera camera)
        {
            Vector2 vTestPos = Pos;
            if (!ScreenSpace)
            {
                vTestPos = camera.ConvertFromWorldToScreen(vTestPos);
                // World-placed items are kept no further left than the left safe border.
                if (vTestPos.X < Menu.SAFEBORDERX)
                    vTestPos.X = Menu.SAFEBORDERX;
            }
            return vTestPos;
        }

        public bool IsClicked(Vector2 vClickPos, Camera camera, MenuLayer menuLayer)
        {
            Vector2 vTestPos = ComputeScreenSpace(camera);
            // Edges are excluded: for an item at (704,384), a click at x 704 misses and one at x
            // 705 hits.
            return vClickPos.Y > vTestPos.Y
                    && vClickPos.Y < vTestPos.Y + Height
                    && vClickPos.X > vTestPos.X
                    && vClickPos.X < vTestPos.X + Width;
        }

        public abstract bool ExecuteOnLocation(List<GameUnit> sources, Vector2 vLocation);
        public abstract bool ExecuteOnTarget(List<GameUnit> sources, GameUnit target);
        public abstract bool ExecuteInstant(List<GameUnit> sources);

        public enum ExecutionParam
        {
            kInstant,
            kOnLocation,
            kOnTarget,
            kOnTargetAndLocation
        }

        public abstract ExecutionParam GetExecutionParam();
        public abstract string GetHelpText();
        public abstract Rectangle SourceRectangle
        {
            get;
        }
        public void DragDraw(SpriteBatch sb, Vector2 screenPos)
        {
            Rectangle targetRect = new Rectangle((int)screenPos.X, (int)screenPos.Y, Width, Height);
            // Uses the same layer depth, 0.99, as the normal item draw.
            sb.Draw(Menu.MenuTexture, targetRect, SourceRectangle, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.99f);
        }

        public void Draw(Texture2D texture, SpriteBatch sb, bool selected, Camera camera)
        {
            Vector2 screenSpace = ComputeScreenSpace(camera);
            Rectangle target = new Rectangle((int)screenSpace.X, (int)screenSpace.Y, Width, Height);
            Rectangle source = SourceRectangle;

            // A subclass can draw itself in DrawExtra and return true to skip the default sprite
            // draw; the selection outline is drawn in either case.
            if (!DrawExtra(sb, texture, target, source, selected, camera))
            {
                sb.Draw(texture, target, source, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.99f);
            }
            if (selected)
            {
                // The outline grows by one pixel on each side, so (704,384,64,64) becomes
                // (703,383,66,66).
                target.X -= 1;
                target.Y -= 1;
                target.Width += 2;
                target.Height += 2;

                PrimDraw.DrawRectangle(sb, 4, Color.Aqua, target);
            }
        }

        protected virtual bool DrawExtra(SpriteBatch sb, Texture2D texture, Rectangle target, Rectangle source, bool selected, Camera camera)
        {
            return false;
        }

        /// <summary>
        /// DefaultMenuLayer makes the item with the highest positive value current when the
        /// selection changes.
        /// </summary>
        public abstract int DefaultPriority { get; }
    }
}
