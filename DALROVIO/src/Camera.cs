/*
 * Maps between screen and world coordinates for a view whose Position is the world point at the
 * screen centre. The half-screen size is static and shared by every Camera, so SetCameraHalfScreen
 * must run before one is constructed. A new camera starts at that offset, which puts world origin
 * at the screen's top-left.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using DALROVIO;

namespace DALROVIO
{
    public class Camera
    {
        Vector2 m_vPos;
        public Vector2 Position
        {
            get
            {
                return m_vPos;
            }
            set
            {
                m_vPos = value;
            }
        }

        /// <summary>
        /// Keeps the visible rectangle within min..max; the max checks run last, so a view larger
        /// than the area lines up with max.
        /// </summary>
        public void ClampPositionToCamera(Vector2 min, Vector2 max)
        {
            if (m_vPos.X - s_screenOffset.X < min.X)
                m_vPos.X = s_screenOffset.X + min.X;
            if (m_vPos.Y - s_screenOffset.Y < min.Y)
                m_vPos.Y = s_screenOffset.Y + min.Y;

            if (m_vPos.X + s_screenOffset.X > max.X)
                m_vPos.X = max.X - s_screenOffset.X;
            if (m_vPos.Y + s_screenOffset.Y > max.Y)
                m_vPos.Y = max.Y - s_screenOffset.Y;
        }

        static Vector2 s_screenOffset = Vector2.Zero;
        public static void SetCameraHalfScreen(Vector2 sOffSet)
        { s_screenOffset = sOffSet; }
        public static Vector2 HalfScreen { get { return s_screenOffset; } }

        public Camera()
        {
            m_vPos = s_screenOffset;
        }

        public Vector2 ConvertFromScreenToWorld(Vector2 vScreenPos)
        {
            Vector2 vWorldPos = vScreenPos + m_vPos - s_screenOffset;
            return vWorldPos;
        }

        public Vector2 ConvertFromWorldToScreen(Vector2 vWorldPos)
        {
            // With Position (500,300) and half-screen (400,240), world (500,300) maps to screen
            // (400,240).
            Vector2 vScreenPos = vWorldPos - m_vPos + s_screenOffset;
            return vScreenPos;
        }
    }
}
