/*
 * Obstacles that scroll up the screen, each drawn from a region of one shared texture. Each
 * instance adds itself to a static list when it is built. UpdateAll moves every obstacle, removes
 * the ones that have fully left the top of the screen and tests each one against Player.Global's
 * collision rectangle. OnCollision in each subclass then either kills the player or marks them as
 * on ice. Init must supply the texture before DrawAll runs, and a Player must exist before
 * UpdateAll runs. Subclasses describe their sprite, draw offsets and hitbox through abstract
 * properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Ski
{
    internal abstract class Obstacle
    {
        protected float m_XPos;
        protected float m_YPos;
        protected bool m_markedForRemoval = false;

        private static List<Obstacle> s_obsticles = new List<Obstacle>();
        protected static Texture2D s_SRCTexture = null;

        public static void Init(Texture2D texutre) 
        {
            s_SRCTexture = texutre; 
        }

        public Obstacle(float xpos, float yPos)
        {
            s_obsticles.Add(this);

            // The spawn y is shifted down by the sprite height so that the new obstacle starts
            // below the spawn line.
            m_YPos = yPos + SPRITEHEIGHT;
            m_XPos = xpos;
        }
        public static void Reset()
        {
            s_obsticles.Clear();
        }

        public static void DrawAll(SpriteBatch batch)
        {
            foreach (Obstacle obj in s_obsticles)
            {
                obj.Draw(batch);
            }
        }

        /// <summary>
        /// Obstacles marked during the loop are removed after it, because removing from s_obsticles
        /// inside its own foreach would throw.
        /// </summary>
        public static void UpdateAll(float dt, float scrollSpeed)
        {
            List<Obstacle> removeList = new List<Obstacle>();

            foreach (Obstacle obj in s_obsticles)
            {
                obj.Update(dt, scrollSpeed);
                if (obj.m_markedForRemoval)
                {
                    removeList.Add(obj);
                }
            }

            foreach (Obstacle obj in removeList)
            {
                s_obsticles.Remove(obj);
            }
        }

        protected virtual void Update(float dt, float scrollSpeed)
        {
            // caluate collision rect
            m_YPos -= dt * scrollSpeed;

            // m_YPos + SPRITEHEIGHT - DRAWOFFSETY is the bottom edge of the drawn sprite, so
            // removal waits until the whole sprite is above the screen. For a tree that means 128
            // - 96, so y at or below -32.
            if (m_YPos + (SPRITEHEIGHT - DRAWOFFSETY) <= 0)
            {
                m_markedForRemoval = true;
            }

            // The hitbox is centred on the obstacle's position. For a tree it is 32 wide and 20
            // high.
            Rectangle collRect = new Rectangle((int)m_XPos - COLLISIONHALFWIDTH, (int)m_YPos - COLLISIONHALFHEIGHT,
                                                COLLISIONHALFWIDTH*2, COLLISIONHALFHEIGHT*2);

            // The test runs on every frame the boxes overlap, so OnCollision can fire on many
            // frames in a row.
            if (collRect.Intersects(Player.Global.CollisionRect))
            {
                OnCollision(Player.Global);
            }
        }
        private void Draw(SpriteBatch batch)
        {
            Rectangle sourceRect = new Rectangle(DRAWSRCOFFSETX, DRAWSRCOFFSETY, SPRITEWIDTH, SPRITEHEIGHT);
            Rectangle destRect = new Rectangle((int)m_XPos - DRAWOFFSETX, (int)m_YPos - DRAWOFFSETY, SPRITEWIDTH, SPRITEHEIGHT);

            float layerDepth=1;

            if (ISFLOOROBJ == false)
            {
                // Depth falls as y grows, clamped to the range 0 to 1. At y 450 it is 0.5. Floor
                // objects keep depth 1 at every y.
                layerDepth = 1.0f - (m_YPos / 900f);   // max y in game coords
                if (layerDepth < 0)
                    layerDepth = 0;
                else if (layerDepth > 1)
                    layerDepth = 1;
            }

            batch.Draw(s_SRCTexture, destRect, sourceRect, Color.White, 0,
                    Vector2.Zero,
                    ( FLIPX ) ? SpriteEffects.FlipHorizontally : SpriteEffects.None, layerDepth);
        }

        // derived class specification
        protected abstract void OnCollision(Player player);

        protected abstract int SPRITEWIDTH { get; }
        protected abstract int SPRITEHEIGHT { get; }

        protected abstract int DRAWOFFSETX { get; }     // the difference between collision center point and draw spot
        protected abstract int DRAWOFFSETY { get; }

        protected abstract int DRAWSRCOFFSETX { get; }  // the offset in the src texture
        protected abstract int DRAWSRCOFFSETY { get; }

        protected abstract int COLLISIONHALFWIDTH { get; }
        protected abstract int COLLISIONHALFHEIGHT { get; }

        protected virtual bool FLIPX { get { return false; } }
        protected abstract bool ISFLOOROBJ { get; }
       
    }
    internal class Tree : Obstacle
    {        
        public Tree(float xpos, float yPos)
            : base(xpos, yPos)
        {
            // Blocks spawns within 16 units either side of the tree plus the candidate's width,
            // for the next 20 units of travel.
            new SpawnBlockAll(COLLISIONHALFHEIGHT*2, (int)xpos, (COLLISIONHALFWIDTH*2));
        }
        protected override void OnCollision(Player player)
        {
            player.SetIsDead();
        }

        protected override int SPRITEWIDTH { get { return 64; } } 
        protected override int SPRITEHEIGHT { get { return 128; } }

        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 96; } }

        protected override int DRAWSRCOFFSETX { get { return 0; } }
        protected override int DRAWSRCOFFSETY { get { return 0; } }

        protected override int COLLISIONHALFWIDTH { get { return 16; } }
        protected override int COLLISIONHALFHEIGHT { get { return 10; } }

        protected override bool ISFLOOROBJ { get { return false; } }
    }

    internal class Deer : Obstacle
    { 
        float m_animationFrameTime = 0;
        int m_animFrame = 0;
        const float MOVEMENTRATE = 200;
        static int[] ANIMX = new int[] { 128, 192 };

        bool m_moveRight;

        public Deer(float xpos, float yPos,bool moveRight)
            : base(xpos, yPos)
        {
            m_moveRight = moveRight;
            // The block is centred at x 240 with width 240, so every width-0 spawn from x 1 to 479
            // is refused for the next 16 units.
            new SpawnBlockAll(COLLISIONHALFHEIGHT*2, 240, (240));
        }

        protected override void Update(float dt, float scrollSpeed)
        {

            if (m_moveRight)
            {
                m_XPos +=  dt * MOVEMENTRATE; 
            }
            else
            {
                m_XPos -= dt * MOVEMENTRATE; 
            }

            m_animationFrameTime = m_animationFrameTime + dt;
            // Switches between the two frames three times a second. At 0.4 s, (int)1.2 % 2 gives
            // 1, so the source x is 192.
            m_animFrame = ( (int)(m_animationFrameTime*3) % 2);
            // Horizontal movement is applied before base.Update, so the hitbox uses the new x.
            base.Update(dt, scrollSpeed);
        }

        protected override void OnCollision(Player player)
        {
            player.SetIsDead();
        }

        protected override int SPRITEWIDTH { get { return 64; } }
        protected override int SPRITEHEIGHT { get { return 64; } }

        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 56; } }

        protected override int DRAWSRCOFFSETX { get { return ANIMX[m_animFrame]; } }
        protected override int DRAWSRCOFFSETY { get { return 0; } }

        protected override int COLLISIONHALFWIDTH { get { return 24; } }
        protected override int COLLISIONHALFHEIGHT { get { return 8; } }
        protected override bool ISFLOOROBJ { get { return false; } }

        protected override bool FLIPX { get { return m_moveRight; } }
    }

    internal class Ice : Obstacle
    {
        public Ice(float xpos, float yPos)
            : base(xpos, yPos)
        {
        }
        protected override void OnCollision(Player player)
        {
            // This only sets a flag, and Player clears that flag on every update. Ice therefore
            // affects the player only while the overlap continues.
            player.SetOnIce();
        }

        protected override int SPRITEWIDTH { get { return 64; } }
        protected override int SPRITEHEIGHT { get { return 64; } }

        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 32; } }

        protected override int DRAWSRCOFFSETX { get { return 64; } }
        protected override int DRAWSRCOFFSETY { get { return 0; } }

        protected override int COLLISIONHALFWIDTH { get { return 32; } }
        protected override int COLLISIONHALFHEIGHT { get { return 32; } }

        protected override bool ISFLOOROBJ { get { return true; } }
    }

    internal class Skier : Obstacle
    {
        static Random s_Random = new Random();
        float m_Xmove = 0;
        const float MOVEMENTRATE = 50;

        public Skier(float xpos, float yPos)
            : base(xpos, yPos)
        {
            // Blocks spawns near the skier for 80 units of travel, with a half-width of 48.
            new SpawnBlockAll(COLLISIONHALFHEIGHT*10, (int)xpos, (COLLISIONHALFWIDTH*2));
            // The skier drifts sideways at a whole-number speed between -25 and 24 units per
            // second.
            m_Xmove = (s_Random.Next(50) - 25);
        }
        protected override void Update(float dt, float scrollSpeed)
        {
            // The skier moves down at 50 units per second, against the scroll, so it leaves the
            // screen more slowly than still obstacles.
            m_YPos += dt * MOVEMENTRATE;
            m_XPos += m_Xmove  * dt;

            base.Update(dt, scrollSpeed);
        }
        protected override void OnCollision(Player player)
        {
            player.SetIsDead();
        }

        protected override int SPRITEWIDTH { get { return 64; } }
        protected override int SPRITEHEIGHT { get { return 64; } }

        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 56; } }

        protected override int DRAWSRCOFFSETX { get { return 0; } }
        protected override int DRAWSRCOFFSETY { get { return 256; } }

        protected override int COLLISIONHALFWIDTH { get { return 24; } }
        protected override int COLLISIONHALFHEIGHT { get { return 8; } }
        protected override bool ISFLOOROBJ { get { return false; } }

        protected override bool FLIPX { get { return false; } }
    }
}
