/*
 * Turns downhill distance into new obstacles. ObjectSpawner adds up the distance and first ages
 * the active SpawnBlocks. It then lets each spawner roll for a spawn: trees always, ice after 2000
 * units, skiers after 4000 and deer after 6000. Each spawner checks SpawnBlock.CanSpawn before it
 * creates an obstacle. Tree, Deer and Skier obstacles register new SpawnBlocks that keep later
 * spawns away from them for a set distance. All state is static and shared, so Reset must run
 * before a new run starts.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Ski
{
    class ObjectSpawner
    {
        static float s_totalDist = 0;
        static float s_InitPos = 0;
        
        public static void Update(float distanceTraveled)
        {
            // The total grows even on zero or negative steps, but only positive steps age blocks
            // or spawn anything.
            s_totalDist += distanceTraveled;
            if( distanceTraveled > 0)
            {
                // Blocks are aged before the spawners run, so a block that runs out on this step
                // no longer blocks this step's spawns.
                SpawnBlock.UpdateAll(distanceTraveled);

                TreeSpawner.Update(distanceTraveled, s_InitPos);

                if (s_totalDist > 2000.0f)
                    IceSpawner.Update(distanceTraveled, s_InitPos);

                if (s_totalDist > 6000.0f)
                    DeerSpawner.Update(distanceTraveled, s_InitPos);

                if (s_totalDist > 4000.0f)
                    SkierSpawner.Update(distanceTraveled, s_InitPos);

            }
        }

        public static void Reset()
        {
            s_totalDist = 0;
            s_InitPos = 0;

            SpawnBlock.Reset();
            TreeSpawner.Reset();
            DeerSpawner.Reset();
            SkierSpawner.Reset();
            IceSpawner.Reset();


            // Pre-fills the slope by running 50 steps of 10 units with the spawn y moving from 300
            // to 790. The total only reaches 500 units, so the pre-fill produces trees only.
            for (int p = 300; p < 800; p += 10)
            {
                s_InitPos = p;
                Update(10);
            }

            // Once the pre-fill is done, all later spawns appear at y 800.
            s_InitPos = 800f;
        
        }
    }

    #region SpawnBlock

    /// <summary>
    /// A temporary zone that refuses spawns. Each instance adds itself to a shared list when it is
    /// built and stays there until the distance it was given has been travelled.
    /// </summary>
    abstract class SpawnBlock
    {       
        static List<SpawnBlock> s_blockList = new List<SpawnBlock>();
        float m_blockOutDist = 0;
       
        public SpawnBlock(float dist)
        {
            m_blockOutDist = dist;
            s_blockList.Add(this);
        }

        public virtual bool Update(float distanceTraveled)
        {

            m_blockOutDist -= distanceTraveled;

            // Returns true while distance remains. For example, a block of 20 units that has
            // travelled 10 units per step stops blocking on the second step.
            bool blockSpawn = (m_blockOutDist > 0);
         
            return blockSpawn;
        }

        /// <summary>
        /// Returns true only if no active block objects. An empty list allows every spawn.
        /// </summary>
        public static bool CanSpawn(Type spawnType, int xPos, int width)
        {
            bool blockSpawn = true;

            foreach (SpawnBlock block in s_blockList)
            {
                if (block.BlockSpawn(spawnType, xPos, width))
                {
                    blockSpawn = false;
                    break;
                }
            }

            return blockSpawn;
        }

        public static void UpdateAll(float distanceTraveled)
        {
            // Expired blocks are collected first and removed afterwards, because removing from
            // s_blockList inside its own foreach would throw.
            List<SpawnBlock> killList = new List<SpawnBlock>();

            foreach (SpawnBlock block in s_blockList)
            {
                if( block.Update(distanceTraveled) == false )
                    killList.Add(block);
            }

            foreach (SpawnBlock block in killList)
            {
                s_blockList.Remove(block);
            }
        }

        public static void Reset()
        {
            s_blockList.Clear();
        }

        public abstract bool BlockSpawn(Type spawnType, int xPos, int width);
    }
    class SpawnBlockAll : SpawnBlock
    {
        int m_blockX;
        int m_blockWidth;

        public SpawnBlockAll(float dist, int x, int width)
            : base(dist)
        {
            m_blockX = x;
            m_blockWidth = width;
        }

        /// <summary>
        /// Ignores the spawn type and refuses any position whose horizontal distance from m_blockX
        /// is less than the two widths added together. For a tree block at x 100 with width 32, a
        /// width-0 spawn at x 120 (distance 20) is refused, and one at x 140 (distance 40) is
        /// allowed.
        /// </summary>
        public override bool  BlockSpawn(Type spawnType, int xPos, int width)
    {
	        int delta;
		    if (m_blockX > xPos) 
            {
                delta = m_blockX - xPos;
            }
            else
            {
                delta = xPos - m_blockX;
            }

			return ( delta < width + m_blockWidth);
    }
    }

    #endregion SpawnBlock

    #region SPAWN TYPES

    class TreeSpawner
    {
        static Random s_Random = new Random();

        static float s_ramp = 75.0f;
        public static void Reset()
        {
            s_ramp = 75.0f;
        }

        public static void Update(float distanceTraveled, float yPos)
        {
            // drawDist is roughly the distance travelled per tree. It starts at 125, never drops
            // below 50, and uses the ramp value from before this step's decrease.
            float drawDist = 50 + s_ramp;

            if (drawDist < 50)
                drawDist = 50;

            // The ramp falls by 0.0025 per unit travelled, so it reaches 0 after 30000 units and
            // drawDist then stays at 50.
            s_ramp = s_ramp - (distanceTraveled*0.0025f);

            float distanceToPass = 1.0f / drawDist;

            // This works out to drawDist divided by distanceTraveled, giving a spawn chance of 1
            // in odd per step. At drawDist 125 and a step of 10 the chance is 1 in 12. If the step
            // is longer than drawDist, odd is 0, Next(0) returns 0, and a tree is attempted on
            // every step.
            int odd = (int)((1.0f / ((distanceTraveled * distanceToPass) / 1.0f)));

            int random = s_Random.Next(odd);
            if (random == 0)
            {
                // Candidate positions are whole numbers from 0 to 479, and they are checked with
                // width 0.
                int xPos = s_Random.Next(480);

                if (SpawnBlock.CanSpawn(typeof(Tree), xPos, 0))
                {
                    new Tree(xPos, yPos);
                }
            }
        }
    }

    class IceSpawner
    {
        static Random s_Random = new Random();
        /// <summary>
        /// Ice alternates between two phases. In the spawning phase it lays a patch around
        /// s_spawnX. In the other phase s_spawnAmount counts down a cooldown before a roll for a
        /// new patch.
        /// </summary>
        static bool s_spawning = false;
        static float s_spawnAmount = 0.0f;

        static int s_spawnX = 0;

        public static void Update(float distanceTraveled, float yPos)
        {
            if (s_spawning)
            {
                s_spawnAmount += distanceTraveled;
                // A patch ends after more than 400 units. Leaving s_spawnAmount at 400 forces at
                // least 400 units of cooldown before the next patch can start.
                if (s_spawnAmount > 400)
                {
                    s_spawnAmount = 400;
                    s_spawning = false;
                }
                else
                {
                    // Inside a patch the chance per step is about 1 in (40 / step); for a step of
                    // 10 that is 1 in 4. Each piece is offset from the patch centre by between
                    // -120 and 119.
                    int odd = (int)((1.0f / ((distanceTraveled * 0.025f) / 1.0f)));

                    int random = s_Random.Next(odd);
                    if (random == 0)
                    {
                        int randomX = s_Random.Next(240) - 120;

                        if (SpawnBlock.CanSpawn(typeof(Ice), s_spawnX + randomX, 0))
                        {
                            new Ice(s_spawnX + randomX, yPos);
                        }
                    }
                }
            }
            else
            {
                // The comparison is >= rather than >, so after Reset (amount 0) the first step
                // only counts down and does not roll.
                if (s_spawnAmount >= 0)
                {
                    s_spawnAmount -= distanceTraveled;
                }
                else
                {
                    // Starts a patch with a chance of about 1 in (1000 / step); for a step of 10
                    // that is 1 in 100. The patch centre is placed between 240 and 479.
                    int odd = (int)((1.0f / ((distanceTraveled * 0.001f) / 1.0f)));

                    int random = s_Random.Next(odd);
                    if (random == 0)
                    {
                        s_spawnAmount = 0;
                        s_spawning = true;

                        s_spawnX = 240 + s_Random.Next(240);
                    }
                }
            }
        }

        public static void Reset()
        {
            s_spawning = false;
            s_spawnAmount = 0.0f;
            s_spawnX = 0;
        }
    }
    class DeerSpawner
    {
        static Random s_Random = new Random();

        static float s_ramp = 600.0f;
        public static void Reset()
        {
            s_ramp = 600.0f;
        }

        public static void Update(float distanceTraveled, float yPos)
        {
            // drawDist starts at 600 and falls 0.0025 per unit to a floor of 300. For a step of 10
            // that gives a chance of 1 in 60, and later 1 in 30.
            float drawDist = s_ramp;
            if (drawDist < 300)
                drawDist = 300;

            s_ramp = s_ramp - (distanceTraveled * 0.0025f);

            float distanceToPass = 1.0f / drawDist;

            int odd = (int)((1.0f / ((distanceTraveled * distanceToPass) / 1.0f)));

            int random = s_Random.Next(odd);
            if (random == 0)
            {
                // A deer moving right starts between 0 and 119 units left of x 0. A deer moving
                // left starts the same distance beyond x 800. The CanSpawn check uses the
                // unshifted offset.
                bool right = (s_Random.Next(2) == 0) ? true : false;
                int xPos = s_Random.Next(120);

                if (SpawnBlock.CanSpawn(typeof(Deer), xPos, 0))
                {
                    new Deer(right ? -xPos : 800+xPos, yPos, right);
                }
            }
        }

    }

    class SkierSpawner
    {
        static Random s_Random = new Random();

        static float s_ramp = 1200.0f;
        public static void Reset()
        {
            s_ramp = 1200.0f;
        }

        public static void Update(float distanceTraveled, float yPos)
        {
            // drawDist starts at 1200 and falls to a floor of 800, so for a step of 10 the chance
            // rises from 1 in 120 to 1 in 80.
            float drawDist = s_ramp;
            if (drawDist < 800)
                drawDist = 800;

            s_ramp = s_ramp - (distanceTraveled * 0.0025f);

            float distanceToPass = 1.0f/ drawDist;

            int odd = (int)((1.0f / ((distanceTraveled*distanceToPass) / 1.0f)));

            int random = s_Random.Next(odd);
            if (random == 0)
            {
                int xPos = s_Random.Next(480);

                if (SpawnBlock.CanSpawn(typeof(Skier), xPos, 0))
                {
                    new Skier(xPos, yPos);
                }
            }
        }

    }

    #endregion SPAWN TYPES        
}
