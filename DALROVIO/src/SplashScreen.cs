/*
 * Shows a full-screen texture while a loading delegate runs on a background thread. The splash
 * stays up until the minimum time has run out and the thread has finished. Update polls that pair
 * of conditions each frame, and clearing the texture ends IsActive and Draw.
 */
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;

namespace DALROVIO
{
    public class SplashScreen
    {
        private static Thread s_loadingthread = null;
        private static Texture2D s_texture = null;
        private static float s_minTime = 0;

        public static bool IsActive()
        {
            return s_texture != null;
        }
        /// <summary>
        /// The thread starts at once. minTime uses the same units as the dt values later passed to
        /// Update.
        /// </summary>
        public static void Start(Texture2D texture, ThreadStart startFn, float minTime)
        {
            s_texture = texture;
            s_loadingthread = new Thread(startFn);
            s_loadingthread.Start();

            s_minTime = minTime;

        }

        /// <summary>
        /// Join(0) polls the thread without blocking. The texture is cleared only once the minimum
        /// time has gone below zero and the thread has ended.
        /// </summary>
        public static void Update(float dt)
        {
            if (s_loadingthread != null)
            {
                s_minTime -= dt;
                if (s_minTime < 0)
                {
                    if (s_loadingthread.Join(0))
                    {
                        s_texture = null;
                    }
                }
            }
        }

        /// <summary>
        /// Opens its own sprite batch, so it must be called outside any other Begin/End pair. The
        /// texture is stretched to the viewport.
        /// </summary>
        public static void Draw(GraphicsDevice gd,SpriteBatch sb)
        {
            if (s_texture != null)
            {
                sb.Begin();
                sb.Draw(s_texture, new Rectangle(0, 0, gd.Viewport.Width, gd.Viewport.Height), Color.White);
                sb.End();
            }
        }
    }
}
