/*
 * Base type for map units: it tracks health, position, heading, the current animation and one
 * active command per unit. The constructor queues each new unit in a static pending list, and
 * UpdateAllUnits moves pending units into the live list at the start of its next pass, so a unit
 * created mid-update is first visited on the following frame. Each pass advances every unit's
 * animation and command and hands the heavy-update flag to one unit in round-robin order. It then
 * destroys the units whose command marked them. The Position setter keeps tile visibility counts
 * on the world map balanced through EnterTile and ExitTile, and Destroy releases the last entry.
 * DrawAllUnits draws every live unit inside one back-to-front sprite batch.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALROVIO
{
    public abstract class GameUnit
    {
        /// <summary>
        /// Live units that update and draw iterate. It is changed only outside those loops, through
        /// the pending list and the deferred destroy pass.
        /// </summary>
        private static List<GameUnit> s_allUnits = new List<GameUnit>();
        /// <summary>
        /// Units created since the last update pass. Queuing them here lets a unit be constructed
        /// while s_allUnits is being enumerated, for example from a command's Update, without
        /// throwing InvalidOperationException for modifying a list during foreach.
        /// </summary>
        private static List<GameUnit> s_newUnits = new List<GameUnit>();
        /// <summary>
        /// Counts UpdateAllUnits calls and picks which unit receives allowHeavyUpdate. Overflow
        /// wraps, which only shifts the rotation.
        /// </summary>
        private static uint s_updateCount = 0;

        protected float m_HP;
        private UnitCommand m_command;
        protected Animation m_currentAnim;
        protected AnimationType m_currentAnimationType;
        private Vector2 m_position = new Vector2();
        private float m_headingNormalized;
        /// <summary>
        /// Set by MarkForDestroy. The unit stays in s_allUnits until the end of the current
        /// UpdateAllUnits pass.
        /// </summary>
        private bool m_markedForDestroy;
        /// <summary>
        /// Stays false until the Position setter first sees a tile change. It guards ExitTile so
        /// that the first placement does not decrement visibility counts that were never
        /// incremented.
        /// </summary>
        private bool m_hadFirstPosUpdate;
        /// <summary>
        /// Milliseconds the health bar stays visible after a hover. DrawHealthBar counts it down
        /// and clamps it at zero.
        /// </summary>
        private int m_healthDisplayTimer = 0;
        readonly private Faction m_faction;        
        
        public abstract float MaxHp { get; }
        public abstract float MovementSpeed { get; }
        public abstract float AttackStrength { get; }
        public abstract float CollisionRadius { get; }
        /// <summary>
        /// Subtracted from the unit's screen position to give the sprite's top-left corner. Its Y
        /// also places the health bar 3 pixels above the sprite's top edge.
        /// </summary>
        protected abstract Vector2 m_rootOffset { get; }
        protected abstract int m_spriteWidth { get; }
        protected abstract int m_spriteHeight { get; }

        protected abstract Animation GetAnimForType(AnimationType type);

        /// <summary>
        /// MaxHp and GetAnimForType (through PlayAnimation) are called here, before any derived
        /// constructor body has run, so overrides must not rely on state that derived constructors
        /// set.
        /// </summary>
        public GameUnit(Faction faction)
        {
            m_faction = faction;
            m_HP = MaxHp;
            s_newUnits.Add(this);
            PlayAnimation(AnimationType.kIdle); 
        }
        public static List<GameUnit> AllUnits
        {
            get { return s_allUnits; }
        }
        /// <summary>
        /// BackToFront sorting uses the layer depth each unit computes in Draw, so the order of the
        /// list does not decide which sprite overlaps which. Command DebugDraw calls land inside
        /// this same batch.
        /// </summary>
        public static void DrawAllUnits(SpriteBatch sb, Viewport view, Camera cam, GameTime gameTime)
        {
            sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (GameUnit u in s_allUnits)
            {
                u.Draw(sb, view, cam, gameTime);
            }
            sb.End();
        }
        public static void UpdateAllUnits(GameTime gameTime)
        {
            List<GameUnit> toBeDestroyed = new List<GameUnit>();
            {
                foreach (GameUnit u in s_newUnits)
                    s_allUnits.Add(u);
                s_newUnits.Clear();
            }

            {
                uint index = 0;
                // Example: with 5 live units and s_updateCount at 12, updateIndex is 12 % 5 = 2,
                // so the third unit gets the heavy update on this pass. The count check avoids a
                // modulo by zero when no units exist.
                uint updateIndex = s_allUnits.Count > 0 ? s_updateCount % (uint)s_allUnits.Count : 0;
                foreach (GameUnit u in s_allUnits)
                {
                    u.Update(gameTime, index == updateIndex );
                    // Destroy removes the unit from s_allUnits, so it is deferred to a separate
                    // loop after enumeration ends.
                    if (u.IsDestroyed())
                        toBeDestroyed.Add(u);
                    ++index;
                }

                foreach (GameUnit u in toBeDestroyed)
                    u.Destroy();
                ++s_updateCount;
            }
        }
        
        
        public Faction Faction
        { 
            get 
            {
                return m_faction;
            }
        }
        
        /// <summary>
        /// Accepts the command when none is active, when its priority is higher, or when the
        /// priorities are equal and not kAutoCommand. A lower priority, or an auto command arriving
        /// on an auto command, is rejected and the method returns false. Replacing calls Init on
        /// the new command but not Exit on the old one. Example: an active kUserCommand (100)
        /// rejects a kAutoCommand (2), and is replaced by the kForcedCommand (1000) from
        /// ApplyDamage.
        /// </summary>
        public bool PushCommand(UnitCommand command)
        {
            bool replaceCurrent = false;
            if (m_command == null)
            {
                replaceCurrent = true;
            }
            else if (command.CommandPriority > m_command.CommandPriority)
            {
                replaceCurrent = true;
            }
            else if (command.CommandPriority == m_command.CommandPriority)
            {
                if (command.CommandPriority == UnitCommand.Priority.kAutoCommand)
                    replaceCurrent = false;
                else
                    replaceCurrent = true;
            }
            if (replaceCurrent)
            {
                m_command = command;
                m_command.Init(this);
                return true;
            }
            return false;
        }

        public bool IsDead()
        {
            return m_HP <= 0;
        }

        public bool IsDestroyed()
        {
            return m_markedForDestroy;
        }
        public void MarkForDestroy()
        {
            m_markedForDestroy = true;
        }
        /// <summary>
        /// Finds the current tile and releases this unit's visibility footprint there, then drops
        /// the unit from the live list and from the selection and saved groups. Only UpdateAllUnits
        /// calls it, after its iteration ends.
        /// </summary>
        private void Destroy()
        {
            int _x, _y;
            
            TileMap.WorldMap.ConvertToTilePosition(Position, out _x, out _y);
            if (m_hadFirstPosUpdate) ExitTile(_x, _y);
            s_allUnits.Remove(this);

            SelectionManager.Remove(this);
        }

        /// <summary>
        /// HP is clamped at zero. The die command is pushed only on the transition from alive to
        /// dead, so further hits on a dead unit do not restart it. Example: HP 5 and damage 8 give
        /// -3, which is clamped to 0; the unit was alive before, so DieAndDestory is pushed.
        /// </summary>
        public void ApplyDamage(GameUnit source, float damage)
        {
            bool wasDeadAlready = IsDead();
            m_HP -= damage;
            if (m_HP < 0) m_HP = 0;
            if (!wasDeadAlready && IsDead())
            {
                // kForcedCommand outranks every other priority, so it replaces whatever the unit
                // was doing.
                PushCommand(new DieAndDestory(UnitCommand.Priority.kForcedCommand));
            }
                
        }
        public Vector2 Position 
        {
            get { return m_position; }
            // Tile bookkeeping happens only when the tile changes: the old tile is exited (skipped
            // before the first placement) and then the new one is entered. Without a world map
            // only the position changes and m_hadFirstPosUpdate stays false, so the first tile
            // change after a map exists enters without exiting.
            set 
            {
                if (TileMap.WorldMap != null)
                {
                    int old_x, old_y;
                    TileMap.WorldMap.ConvertToTilePosition(Position, out old_x, out old_y);
                    m_position = value;
                    int new_x, new_y;
                    TileMap.WorldMap.ConvertToTilePosition(Position, out new_x, out new_y);
                    // An assignment that stays in the same tile as the previous position registers
                    // nothing, even the first one, until the unit leaves that tile.
                    if (new_x != old_x || new_y != old_y)
                    {
                        if (m_hadFirstPosUpdate)
                            ExitTile(old_x, old_y);
                        EnterTile(new_x, new_y);
                        m_hadFirstPosUpdate = true;
                    }
                }
                else
                {
                    m_position = value; 
                }
            }
        }

        public float HeadingNormalized
        { 
            get { return m_headingNormalized; }
            set { m_headingNormalized = value; }
        }

        public AnimationType CurrentAnimationType
        {
            get { return m_currentAnimationType; }
        }

        public bool CurrentAnimationComplete
        {
            get { return (m_currentAnim != null && m_currentAnim.IsAnimationComplete()); }
        }

        /// <summary>
        /// A new animation object is fetched only when the type changes, so replaying the current
        /// type keeps its progress; ResetCurrentAnimation restarts it. The method returns true in
        /// every case.
        /// </summary>
        public bool PlayAnimation(AnimationType type)
        {
            if (m_currentAnimationType != type)
            {
                m_currentAnim = GetAnimForType(type); 
            }
            m_currentAnimationType = type;
            return true;
        }

        public void ResetCurrentAnimation()
        {
           m_currentAnim.Reset();
        }

        /// <summary>
        /// Units of the local user are drawn in white in every case. Any other faction is tinted
        /// red and drawn only on a tile that has the kVisCounts flag. DebugDraw runs before the
        /// visibility test, so it shows even for hidden units.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Viewport view, Camera cam, GameTime gameTime)
        {            
            if (m_command != null)
            {
                m_command.DebugDraw(spriteBatch, cam, this, gameTime);
            }
            
            bool bDraw = false;
            Color c = Color.White;
            if (Faction == Faction.kLocalUser)
            {
                bDraw = true;
            }
            else
            {
                int _x, _y;
                TileMap.WorldMap.ConvertToTilePosition(Position, out _x, out _y);
                bDraw = TileMap.WorldMap.HasFlagAt(_x, _y, TileMap.TileFlags.kVisCounts);
                c = Color.Red;
            }
            
            if (bDraw)
            {               
                Vector2 screenPos = cam.ConvertFromWorldToScreen(Position) - m_rootOffset;
                Rectangle rect = new Rectangle((int)screenPos.X, (int)screenPos.Y, m_spriteWidth, m_spriteHeight);
                // Maps the foot Y (screen Y plus root offset) from -view.Height..view.Height onto
                // 1..0 layer depth, so a lower unit sorts in front. With height 600 and foot at
                // 300: (600 - 300) / 1200 = 0.25.
                float sort = (view.Height - screenPos.Y - m_rootOffset.Y) / (2.0f * view.Height);
                if (SelectionManager.IsSelected(this) && !IsDead())
                {
                    var unitScreenPosition= cam.ConvertFromWorldToScreen(Position);
                    // The square is centred on the unit's screen position with a side of twice
                    // CollisionRadius, whatever the sprite size. The cast binds before the
                    // multiply, so a radius of 7.6 gives a side of 7 * 2 = 14.
                    Rectangle selectionRect = new Rectangle(
                        (int) unitScreenPosition.X - (int)CollisionRadius, 
                        (int) unitScreenPosition.Y - (int)CollisionRadius,
                        (int)CollisionRadius * 2,
                        (int)CollisionRadius * 2);

                    PrimDraw.DrawRectangle(spriteBatch, 2.0f, SelectionManager.SELECTIONCOLOR, selectionRect);
                }
                    

                m_currentAnim.Draw(spriteBatch, rect, m_headingNormalized, c, m_spriteWidth, m_spriteHeight, sort);                
                ExtraDraw(spriteBatch, view, cam, sort);
                DrawHealthBar(spriteBatch, cam, gameTime);
            }             
        }
        protected virtual void ExtraDraw(SpriteBatch spriteBatch, Viewport view, Camera cam, float sort)
        {
        }
        /// <summary>
        /// The bar shows while the unit is selected and alive, or while the hover timer is
        /// positive. Each hovered frame resets the timer to 1000 ms, so the bar lingers about one
        /// second after the hover ends. The timer runs down only in frames where Draw reaches its
        /// visible branch.
        /// </summary>
        private void DrawHealthBar(SpriteBatch spriteBatch, Camera cam, GameTime gameTime)
        {
            m_healthDisplayTimer -= (int)gameTime.ElapsedGameTime.TotalMilliseconds;
            m_healthDisplayTimer = m_healthDisplayTimer < 0 ? 0 : m_healthDisplayTimer;

            bool bDraw = SelectionManager.IsSelected(this) && !IsDead();
            if (!bDraw)
            {
                if (SelectionManager.IsHover(this))
                {
                    m_healthDisplayTimer = 1 * 1000;
                }

                if (m_healthDisplayTimer > 0)
                {
                    bDraw = true;
                }
            }
            

            if (bDraw) 
            {
                // Example: HP 30 of MaxHp 120 with CollisionRadius 20 gives a bar 20 pixels wide,
                // centred on the unit, with 5 green and 15 red pixels. At full health the red
                // segment is skipped.
                float healthPercentage = m_HP / MaxHp;

                float lineSize = CollisionRadius;
                
                Vector2 lineOfset = new Vector2(lineSize/2.0f, m_rootOffset.Y + 3);
                
                Vector2 greenLineStart = cam.ConvertFromWorldToScreen(Position) - lineOfset;          
                Vector2 greenLineEnd = greenLineStart + new Vector2(lineSize * healthPercentage, 0);
                PrimDraw.DrawLine(spriteBatch, 5.0f, Color.Green, greenLineStart, greenLineEnd);

                Vector2 redLineEnd = greenLineStart + new Vector2(lineSize, 0);
                Vector2 redLineStart = greenLineStart + new Vector2(lineSize * healthPercentage, 0);
                if (healthPercentage < 1.0f)
                {                    
                    PrimDraw.DrawLine(spriteBatch, 5.0f, Color.Red, redLineStart, redLineEnd);
                }


            }

        }

        /// <summary>
        /// The animation advances before the command, so a command checking
        /// CurrentAnimationComplete sees this frame's state. When the command's Update returns
        /// true, Exit is called and the slot is cleared; a default command is requested on the next
        /// Update, not this one. allowHeavyUpdate is there for overrides.
        /// </summary>
        public virtual void Update(GameTime gameTime, bool allowHeavyUpdate)
        {            
            m_currentAnim.Update(gameTime);
            if (m_command != null)
            {
                if (m_command.Update(this, gameTime))
                {
                    m_command.Exit(this);
                    m_command = null;
                }
            }
            else
            {
                UnitCommand cmd = GetDefaultCommand();
                if (cmd != null)
                {
                    PushCommand(cmd);
                }
            }
        }

        /// <summary>
        /// Tests a circle of the given radius moving from vStartPos to vEndPos against this unit's
        /// circle. It returns false for a zero-length move, and when the unit lies behind the start
        /// along the movement direction (negative dot product). On a hit, ci holds the point from
        /// IntersectLineCircle and a normal pointing from this unit's centre toward that point.
        /// </summary>
        public bool Collide(float radius , Vector2 vStartPos, Vector2 vEndPos, out CollisionInfo ci)
        {
            ci = null;
            if (vStartPos == vEndPos)
            {
                return false;
            }
            else
            {
                Vector2 vMovementDir = vEndPos - vStartPos;
                Vector2 vToTargetDir = Position - vStartPos;
                vMovementDir.Normalize();
                vToTargetDir.Normalize();
                if (Vector2.Dot(vMovementDir, vToTargetDir) < 0)
                {
                    return false;
                }

                bool bCollided = false;

                Vector2 ip;
                bool bInter = IntersectLineCircle(Position, radius + CollisionRadius, vStartPos, vEndPos, out ip);
                if (bInter)
                {
                    ci = new CollisionInfo();
                    ci.m_collisionTarget = this;
                    ci.m_collisionPos = ip;
                    ci.m_collisionNormal = ci.m_collisionPos - Position;
                    ci.m_collisionNormal.Normalize();
                    bCollided = true;
                }
                return bCollided;
            }
        }

        /// <summary>
        /// Gives this unit's own HostilityRanking (10 unless overridden) for a living target of
        /// another faction. Allies and dead targets give 0.
        /// </summary>
        public int GetHostilityRanking(GameUnit target)
        {
            if (target.Faction != Faction && !target.IsDead())
            {
                return HostilityRanking;
            }
            return 0;
        }

        public virtual void CreateAttack(GameUnit target, UnitCommand command)
        {
            target.ApplyDamage(this, AttackStrength);
        }


        /// <summary>
        /// Solves |start + t*dir - centre|^2 = r^2 with dir normalised: a is the centre's
        /// projection onto the ray, b is r^2 minus the squared distance to the centre, and recip is
        /// dir's squared length. A start inside the circle counts as a hit. Otherwise the nearer
        /// root must fall in 0 &lt;= t &lt; segment length. Both hit paths set outIp to the line
        /// start. Example: centre (10,0), r 3, segment (0,0) to (20,0) give a=10, b=-91,
        /// discriminant 9, roots 7 and 13; t=7 is a hit.
        /// </summary>
        private bool IntersectLineCircle(Vector2 vOrginCircle, float r, Vector2 vtLineStart, Vector2 vtLineEnd, out Vector2 outIp)
        {
            outIp = Vector2.Zero;           

            Vector2 distToCircle = vOrginCircle - vtLineStart;
            if (distToCircle.Length() < r)
            {
                outIp = vtLineStart;
                return true;
            }

            Vector2 RayDir = vtLineEnd - vtLineStart;
            float RayLength = RayDir.Length();
            RayDir.Normalize();

            float a = distToCircle.X * RayDir.X + RayDir.Y * distToCircle.Y;
            float b = r * r - (distToCircle.X * distToCircle.X + distToCircle.Y * distToCircle.Y);

            float recip = RayDir.X * RayDir.X + RayDir.Y * RayDir.Y;

            // A zero discriminant (tangent) counts as a miss, as does a negative one.
            if (a * a + recip * b <= 0f)
                return false;

            float det = (float)Math.Sqrt(a * a + recip * b);

            float time = (a - det) / recip;
            float time2 = (a + det) / recip;
            float t = time < time2 ? time : time2;
            if (t < RayLength && t >= 0)
            {
                outIp = vtLineStart;
                return true;
            }            

            return false;
        }

        virtual public float AttackRange
        {
            get
            {
                return 0;
            }
        }

        virtual protected bool ForceAlignToTile
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Range passed to GetTilesWithinRange around the unit's tile when it adds or releases
        /// visibility.
        /// </summary>
        virtual public int ViewRange
        {
            get
            {
                return 6;
            }
        }

        virtual protected int HostilityRanking
        {
            get
            {
                return 10;
            }
        }

        virtual protected UnitCommand GetDefaultCommand()
        {
            return null;
        }

        virtual public bool AllowMultipleSelect
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Decrements the visibility count on each tile within ViewRange of the old tile, mirroring
        /// EnterTile's increments. Only units of the local user contribute.
        /// </summary>
        virtual protected void ExitTile(int oldTilePosX, int oldTilePosY)
        {
            if (this.Faction == Faction.kLocalUser)
            {
                List<TileMap.TileCoord> testTiles = TileMap.WorldMap.GetTilesWithinRange(oldTilePosX, oldTilePosY, ViewRange);
                foreach (var tile in testTiles)
                {
                    TileMap.WorldMap.DecVisCountAtTile(tile.X, tile.Y);
                }
            }
        }
        /// <summary>
        /// Besides raising the visibility count, this sets kExplored on each tile in range.
        /// ExitTile does not clear that flag, so explored tiles stay marked after the unit leaves.
        /// </summary>
        virtual protected void EnterTile(int newTilePosX, int newTilePosY)
        {
            if (this.Faction == Faction.kLocalUser)
            {
                List<TileMap.TileCoord> testTiles = TileMap.WorldMap.GetTilesWithinRange(newTilePosX, newTilePosY, ViewRange);
                foreach (var tile in testTiles)
                {
                    TileMap.WorldMap.AddFlagAtTile(tile.X, tile.Y, TileMap.TileFlags.kExplored);
                    TileMap.WorldMap.AddVisCountAtTile(tile.X, tile.Y);
                }
            }
        }
    }
}
