/*
 * The controllable skier. Constructing one makes it Player.Global, which obstacles test against.
 * It starts in demo mode: Update, Draw and deaths do nothing, and DownHillSpeed reports 150. After
 * ExitDemoMode, each Update reads horizontal tilt and touch. Touch raises downhill speed, tilt
 * steers a heading, and the heading moves the player sideways. Update then refreshes the collision
 * box, engine pitch and sprite frame. Init must run before construction for the looping sound to
 * exist.
 */
using System;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Ski
{
    class Player
    {
        /// <summary>
        /// The player starts centred in the 480-wide play area.
        /// </summary>
        private float m_XPos = (480.0f/2.0f);
        private float m_YPos = 150.0f;
        private float m_XHeading = 0f;

        const int SPRITEWIDTH = 64;
        const int SPRITEHEIGHT = 64;
        const int DRAWOFFSETX = 32;
        const int DRAWOFFSETY = 48;
        int m_drawY = 0;
        int m_drawX = 0;

        const float SPEED = 600.0f;
        const float ACCEL = 20.0f;
        const float MINSPEED = 200f;
        const float MAXSPEED = 500f;
        const float SPEEDACEL = 100f;
        const float SPEEDDECEL = 200f;
        float m_downhillSpeed = MINSPEED;
        /// <summary>
        /// True means the finger was up on the previous update, so the next press gets the one-time
        /// boost.
        /// </summary>
        bool m_touchRelease = true;
        bool m_isOnIce = false;

        public delegate void OnDeathHandler(Player sender);
        public event OnDeathHandler OnDeath;
        bool m_isDead  = false;

        static Player s_global = null;
        private static Texture2D s_SRCTexture = null;
        public static void Init(Texture2D texutre, SoundEffect soundEffect)  
        {
            s_SRCTexture = texutre;
            s_soundEffect = soundEffect;
        }
        public static Player Global
        {
            get { return s_global; }
        }

        static SoundEffect s_soundEffect = null;
        SoundEffectInstance m_sound = null;

        bool m_demoMode = true;
        public Player()
        {
            s_global = this;
            m_downhillSpeed = MINSPEED;

            if (s_soundEffect != null)
            {
                m_sound = s_soundEffect.CreateInstance();
                m_sound.IsLooped = true;
            }
        }

        Rectangle m_collisionRect = new Rectangle();
        public void Update(float dt)
        {
            if( m_demoMode )
                return;

            if (m_isDead)
                return;

            float xAcel = MainGameMode.Accelerometer.X;

            TouchCollection touches = TouchPanel.GetState();
            bool touchDown = touches.Count > 0;

            float speedMin = MINSPEED;

            if (touchDown)
            {
                // A new press adds 100 at once and holding adds 100 per second, with a floor of
                // 300 while held. Releasing lowers speed by 200 per second to a floor of 200. From
                // the 500 cap, speed returns to 200 about 1.5 s after release.
                if (m_touchRelease)
                    m_downhillSpeed += SPEEDACEL;
                
                m_downhillSpeed += dt * SPEEDACEL;
                speedMin = MINSPEED * 1.5f;

                m_touchRelease = false;
            }
            else
            {
                m_touchRelease = true;
                m_downhillSpeed -= dt * SPEEDDECEL;
            }

            if (m_downhillSpeed < speedMin)
                m_downhillSpeed = speedMin;
            else if (m_downhillSpeed > MAXSPEED)
                m_downhillSpeed = MAXSPEED;

            // Movement uses the heading from the previous update, because the heading is updated
            // below. A heading of 0.5 at dt 1/30 moves 10 units, or 25 units on ice.
            if (m_isOnIce)
                m_XPos += m_XHeading * dt * SPEED * 2.5f; 
            else
                m_XPos += m_XHeading * dt * SPEED; 

            m_isOnIce = false;


            if (m_XPos <= 0)
                m_XPos = 0;
            else if (m_XPos >= 480)
                m_XPos = 480;

            // The heading turns toward the tilt at 20 times the tilt per second, and it is capped
            // at the tilt value. With a tilt of 0.3 it climbs by 0.3 * 20 * dt each update until
            // it reaches 0.3.
            m_XHeading += xAcel * dt * ACCEL;              
            if (xAcel > 0.0f)
            {
                if (m_XHeading > xAcel)
                    m_XHeading = xAcel;
            }
            else
            {
                if (m_XHeading < xAcel)
                    m_XHeading = xAcel;
            }

            // The collision box is 20 by 20 and centred on the player.
            m_collisionRect.X = (int)m_XPos-10;
            m_collisionRect.Y = (int)m_YPos-10;
            m_collisionRect.Width = 20;
            m_collisionRect.Height = 20;

            if (m_sound != null)
            {
                m_sound.Pitch = -Math.Abs(m_XHeading);
            }

            // The sprite row shows speed: 0 up to 300, 64 above 300, and 128 above 400.
            if (m_downhillSpeed > 400)
            {
                m_drawY = 128;
            }
            else if (m_downhillSpeed > 300)
            {
                m_drawY = 64;
            }
            else
            {
                m_drawY = 0;
            }

            float absHeading = Math.Abs(m_XHeading);
            // The sprite column shows how sharply the player turns. Each column has a lower
            // threshold for staying than for entering, so the frame does not flicker. At 0.19 the
            // player stays in column 192 if already there, but enters only 128 if not.
            if (absHeading > 0.2f || (m_drawX == 192 && absHeading > 0.18f))
            {
                m_drawX = 192;
            }
            else if (absHeading > 0.12f || (m_drawX == 128 && absHeading > 0.1f))
            {
                m_drawX = 128;
            }
            else if (absHeading > 0.05f || (m_drawX == 64 && absHeading > 0.03f))
            {
                m_drawX = 64;
            }
            else
            {
                m_drawX = 0;
            }
        }

        public void Draw(SpriteBatch batch)
        {
            if( m_demoMode )
                return;

            Rectangle sourceRect = new Rectangle(m_drawX, m_drawY, SPRITEWIDTH, SPRITEHEIGHT);
            Rectangle destRect = new Rectangle((int)m_XPos - DRAWOFFSETX, (int)m_YPos - DRAWOFFSETY, SPRITEWIDTH, SPRITEHEIGHT);

            float layerDepth = 1.0f - (m_YPos / 900f);   // max y in game coords
            if (layerDepth < 0)
                layerDepth = 0;
            else if (layerDepth > 1)
                layerDepth = 1;

            bool flipX = (m_XHeading < 0) ? true : false;
            batch.Draw(s_SRCTexture, destRect, sourceRect, Color.White, 0,
                        Vector2.Zero, (flipX) ? SpriteEffects.FlipHorizontally : SpriteEffects.None, layerDepth);
        }
        public void SetOnIce()
        {
            m_isOnIce = true;
        }
        public void SetIsDead()
        {
            // In demo mode collisions have no effect.
            if (IsDemoMode())
                return;

            // The vibration and the OnDeath event happen only on the first death. Later calls only
            // zero the speed and pause the sound again.
            if (m_isDead == false)
            {
                VibrateController.Default.Start(TimeSpan.FromMilliseconds(500));

                if (OnDeath != null)
                {
                    OnDeath(this);
                }
            }

            m_isDead = true;
            m_downhillSpeed = 0f;

            if (m_sound != null)
            {
                m_sound.Pause();
            }
        }

        public void Suspend()
        {
            if (m_sound != null)
            {
                m_sound.Pause();
            }
        }
        public void Resume()
        {
            // Sound resumes only outside demo mode.
            if (!IsDemoMode())
            {
                if (m_sound != null)
                {
                    m_sound.Play();
                }
            }
        }

        public void ExitDemoMode()
        {
            m_demoMode = false;
        }

        public bool IsDemoMode()
        {
            return m_demoMode;
        }

        public bool IsDead
        {
            get { return m_isDead; }
        }

        public Rectangle CollisionRect
        {
            get { return m_collisionRect; }
        }
        public float DownHillSpeed
        {
            get
            {
                // Demo mode reports a fixed 150 so that scrolling continues while m_downhillSpeed
                // is unused.
                if (m_demoMode )
                    return 150f;
                else
                    return m_downhillSpeed;
            }
        }
        public bool IsAirBorne
        {
            get { return false; }
        }
    }
}
