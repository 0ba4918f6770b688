/*
 * A GameUnit runs one command at a time: PushCommand calls Init, GameUnit.Update calls Update each
 * frame until it returns true, and then calls Exit. CollisionInfo carries a hit result out of
 * GameUnit.Collide.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALROVIO
{
    public class CollisionInfo
    {
        public GameUnit m_collisionTarget = null;
        public Vector2 m_collisionPos = Vector2.Zero;
        public Vector2 m_collisionNormal = Vector2.Zero;
    }


    public abstract class UnitCommand
    {
        /// <summary>
        /// PushCommand compares these values numerically: a higher value replaces a lower one.
        /// </summary>
        public enum Priority 
        {
            kDefaultCommand = 1,
            kAutoCommand = 2,
            kUserCommand = 100,
            kForcedCommand = 1000

        }


        private Priority m_prority; 
        public UnitCommand(Priority priority)
        {
            m_prority = priority;
        }

        virtual public void DebugDraw(SpriteBatch spriteBatch, Camera cam, GameUnit unit, GameTime gameTime) { }

        virtual public void Init(GameUnit unit) { }
            
        abstract public bool Update(GameUnit unit, GameTime gameTime);

        virtual public void Exit(GameUnit unit) { }

        virtual public Priority CommandPriority
        {
            get { return m_prority; }
        }
    }

    /// <summary>
    /// Starts the death animation in Init and marks the unit once that animation completes.
    /// Returning true makes GameUnit.Update call Exit and clear the command, and the unit is
    /// destroyed at the end of the same UpdateAllUnits pass.
    /// </summary>
    public class DieAndDestory : UnitCommand
    {
        public DieAndDestory(Priority priority)
            : base(priority)
        {
        }

        public override void Init(GameUnit unit)
        {
            unit.PlayAnimation(AnimationType.kDie);  
        }

        public override bool Update(GameUnit unit, GameTime gameTime)
        {
            if (unit.CurrentAnimationComplete)
            {
                unit.MarkForDestroy();
                return true;
            }
            return false;
        }
    }
}
