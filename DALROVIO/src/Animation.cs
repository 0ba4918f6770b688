/*
 * Plays a frame-by-frame sprite animation from one sheet texture. Update advances the current
 * frame from elapsed game time, and Draw picks that frame's cell and a direction row from a
 * normalized heading. Reset rewinds to the first frame, and IsAnimationComplete reports when a
 * non-looping run has reached its last frame and held it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace DALROVIO
{
    public class Animation
    {
        /// <summary>
        /// Each value is the number of direction rows stacked under every frame row in the sheet;
        /// Draw multiplies sprite height by it.
        /// </summary>
        public enum DirectionSupport
        {
            kOneDirection = 1,
            kFourDirections = 4,
            kEightDirections = 8
        }

        int[] m_framdata;
        int m_frameRate;
        bool m_loop;
        Texture2D m_texture;

        int m_currentFrame;
        int m_currentFrameTime;

        DirectionSupport m_dirSupport;

        public Animation(Texture2D texture, int[] framedata, int framerateMs, bool loop, DirectionSupport directionSupport)
        {
            m_framdata = framedata;
            m_frameRate = framerateMs;
            m_loop = loop;
            m_texture = texture;
            m_dirSupport = directionSupport;
        }

        public void Reset()
        {
            m_currentFrame = 0;
            m_currentFrameTime = 0;
        }

        public void Update(GameTime gameTime)
        {
            m_currentFrameTime += (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            // The test is strict and spare time carries over, so one long tick can skip frames:
            // with rate 100 and time 250, the loop advances two frames and leaves 50.
            while (m_currentFrameTime > m_frameRate)
            {
                if (m_currentFrame + 1 >= m_framdata.Length)
                {
                    if (m_loop)
                    {
                        m_currentFrame = 0;
                        m_currentFrameTime -= m_frameRate;
                    }
                    else
                    {
                        // Pinning the time to exactly frameRate ends the while loop and is the
                        // state IsAnimationComplete checks for.
                        m_currentFrame = m_framdata.Length - 1;
                        m_currentFrameTime = m_frameRate;
                    }
                }
                else
                {
                    m_currentFrame++;
                    m_currentFrameTime -= m_frameRate;
                }
            }
        }

        public bool IsAnimationComplete()
        {
            if (!m_loop && m_currentFrame >= m_framdata.Length - 1 && m_currentFrameTime >= m_frameRate)
            {
                return true;
            }
            return false;
        }

        public void Draw(SpriteBatch spriteBatch, Rectangle target, float headingNormailzed, Color color, int spriteWidth, int spriteHeight, float sort)
        {
            Rectangle source = new Rectangle();
            int spriteRowFrameCount = m_texture.Width / spriteWidth;
            int dirSupport = (int)m_dirSupport;

            // On a sheet four sprites wide, cell 6 is column 2 in frame row 1, and each frame row
            // is spriteHeight times the direction count tall.
            source.X = (m_framdata[m_currentFrame] % spriteRowFrameCount) * spriteWidth;
            source.Width = spriteWidth;

            source.Y = (m_framdata[m_currentFrame] / spriteRowFrameCount) * (spriteHeight*dirSupport);
            source.Height = spriteHeight;

            // theta is half of one direction's share of the 0..1 heading. Headings up to theta or
            // above 1-theta use row 0; other headings add a row for each boundary passed. With
            // four directions, theta is 0.125 and heading 0.5 gives row 2; with one direction, no
            // heading adds a row.
            float theta = 1.0f / (dirSupport * 2);
            if (headingNormailzed > theta && headingNormailzed <= 1 - theta)
            {
                for (float normal = theta; normal < 1.0f; normal+=(2*theta))
                {
                    if (headingNormailzed > normal)
                    {
                        source.Y += spriteHeight;
                    }
                }
            }
            spriteBatch.Draw(m_texture, target, source, color, 0, Vector2.Zero, SpriteEffects.None, sort);
        }
    }
}
