/*
 * Defines the example's units, their commands and their menu items. ExampleUnit fixes the stats
 * and maps each animation type to frame columns of the shared texture that ExampleGame paints;
 * Soldier adds the player's side and offers one static order list to the menu. MoveCommand walks a
 * route queued on TileMap.WorldMap, and AttackCommand builds on it, re-routing until the enemy is
 * in range and then striking on a half-second cooldown. OrderItem runs the delegate matching its
 * execution kind for each selected unit, and OrderPage is a bare menu layer holding its own items.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DALROVIO.GameUnitInterface;

namespace DALROVIO.Example
{
    /// <summary>
    /// A unit of the example; a click selects it, whatever its side. Its texture holds seven 32x32
    /// frames (idle, two of movement, two of attack, two of dying) in a row, and a row for each of
    /// four headings.
    /// </summary>
    public class ExampleUnit : GameUnit, IUnitSelectable
    {
        /// <summary>
        /// Must be set before GetAnimForType is first called, since every Animation built here uses
        /// it; ExampleGame sets it in LoadContent.
        /// </summary>
        public static Texture2D s_texture;

        public ExampleUnit(Faction faction, Vector2 position)
            : base(faction)
        {
            Position = position;
        }

        public override float MaxHp { get { return 100; } }
        /// <summary>
        /// In pixels per second, multiplied by frame time in Step: 3 tiles of 32 px each second.
        /// </summary>
        public override float MovementSpeed { get { return 96; } }
        public override float AttackStrength { get { return 20; } }
        public override float CollisionRadius { get { return 12; } }
        public override float AttackRange { get { return 40; } }
        /// <summary>
        /// The centre of a 32x32 frame.
        /// </summary>
        protected override Vector2 m_rootOffset { get { return new Vector2(16, 16); } }
        protected override int m_spriteWidth { get { return 32; } }
        protected override int m_spriteHeight { get { return 32; } }

        /// <summary>
        /// The numbers are frame columns in the seven-frame row; the default branch covers idle and
        /// any other type with frame 0.
        /// </summary>
        protected override Animation GetAnimForType(AnimationType type)
        {
            switch (type)
            {
                case AnimationType.kMovement:
                    return new Animation(s_texture, new int[] { 1, 2 }, 150, true, Animation.DirectionSupport.kFourDirections);
                case AnimationType.kAttack:
                    return new Animation(s_texture, new int[] { 3, 4 }, 200, true, Animation.DirectionSupport.kFourDirections);
                case AnimationType.kDie:
                    return new Animation(s_texture, new int[] { 5, 6 }, 400, false, Animation.DirectionSupport.kFourDirections);
                default:
                    return new Animation(s_texture, new int[] { 0 }, 1000, true, Animation.DirectionSupport.kFourDirections);
            }
        }
    }

    /// <summary>
    /// The player's unit: it offers the orders.
    /// </summary>
    public class Soldier : ExampleUnit, MenuSource
    {
        /// <summary>
        /// Static, so every Soldier shares one list; GetMenuItems returns this instance itself, so
        /// a change to it reaches all soldiers.
        /// </summary>
        public static List<MenuItem> s_orders = new List<MenuItem>();

        public Soldier(Vector2 position)
            : base(Faction.kLocalUser, position)
        {
        }

        public List<MenuItem> GetMenuItems()
        {
            return s_orders;
        }
    }

    /// <summary>
    /// Walks the unit along a route to a place, facing where it goes.
    /// </summary>
    public class MoveCommand : UnitCommand
    {
        /// <summary>
        /// Set in Init, which must run before Update reads it.
        /// </summary>
        protected Route m_route;
        /// <summary>
        /// Protected so AttackCommand can retarget it.
        /// </summary>
        protected Vector2 m_target;

        public MoveCommand(Vector2 target)
            : base(Priority.kUserCommand)
        {
            m_target = target;
        }

        /// <summary>
        /// Atan2 lies in -π to π; dividing by 2π, adding 1 and taking % 1 maps it to 0 up to 1.
        /// East gives 0, (0, 1) gives 0.25, west gives 0.5 and (0, -1) gives 0.75, matching the
        /// texture rows east, south, west, north.
        /// </summary>
        public static float Heading(Vector2 direction)
        {
            return (float)((Math.Atan2(direction.Y, direction.X) / (2 * Math.PI) + 1) % 1);
        }

        public override void Init(GameUnit unit)
        {
            m_route = TileMap.WorldMap.QueueRouteTo(unit.Position, m_target, unit);
        }

        public override bool Update(GameUnit unit, GameTime gameTime)
        {
            // Returns true once the route is used up and false while still walking.
            if (m_route.IsEmpty)
            {
                unit.PlayAnimation(AnimationType.kIdle);
                return true;
            }
            Step(unit, gameTime);
            return false;
        }

        protected void Step(GameUnit unit, GameTime gameTime)
        {
            unit.PlayAnimation(AnimationType.kMovement);
            Vector2 toNext = m_route.GetRouteNextPos(TileMap.WorldMap, unit.CollisionRadius) - unit.Position;
            // At 96 px/s and a 1/60 s frame, the step is 1.6 px.
            float step = unit.MovementSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
            // A waypoint within this frame's step is snapped onto and popped; the heading is left
            // unchanged on that frame and the rest of the step is dropped.
            if (toNext.Length() <= step)
            {
                unit.Position += toNext;
                m_route.PopCurrentPosition();
            }
            else
            {
                // The heading is taken before normalising; Heading needs only the direction.
                unit.HeadingNormalized = Heading(toNext);
                toNext.Normalize();
                unit.Position += toNext * step;
            }
        }

        public override void DebugDraw(SpriteBatch spriteBatch, Camera cam, GameUnit unit, GameTime gameTime)
        {
            m_route.DebugDrawRoute(spriteBatch, cam);
        }
    }

    /// <summary>
    /// Goes into range of the target and attacks it twice a second until it is dead.
    /// </summary>
    public class AttackCommand : MoveCommand
    {
        GameUnit m_enemy;
        float m_coolDown;

        public AttackCommand(GameUnit enemy)
            : base(enemy.Position)
        {
            m_enemy = enemy;
        }

        public override bool Update(GameUnit unit, GameTime gameTime)
        {
            if (m_enemy.IsDead())
            {
                unit.PlayAnimation(AnimationType.kIdle);
                return true;
            }

            Vector2 toEnemy = m_enemy.Position - unit.Position;
            // Out of the 40 px range the unit keeps walking. When the route runs out and the enemy
            // has moved, it re-routes to the enemy's current position, and it gives up when no
            // route comes back.
            if (toEnemy.Length() > unit.AttackRange)
            {
                if (m_route.IsEmpty)
                {
                    m_target = m_enemy.Position;
                    Init(unit);
                    if (m_route.IsEmpty)
                    {
                        return true;
                    }
                }
                Step(unit, gameTime);
                return false;
            }

            unit.PlayAnimation(AnimationType.kAttack);
            unit.HeadingNormalized = Heading(toEnemy);
            // The cooldown starts at 0, so the first strike lands on the first frame in range,
            // then one every 0.5 s; it counts down only while in range.
            m_coolDown -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_coolDown <= 0)
            {
                unit.CreateAttack(m_enemy, this);
                m_coolDown = 0.5f;
            }
            return false;
        }
    }

    /// <summary>
    /// A menu item that hands its order to each selected unit. Its icon is a cell of the menu
    /// texture, with its name written over it.
    /// </summary>
    public class OrderItem : MenuItem
    {
        string m_name;
        ExecutionParam m_param;
        int m_cell;
        int m_priority;

        /// <summary>
        /// ExampleGame sets only the delegate that matches the item's ExecutionParam.
        /// </summary>
        public Action OnInstant;
        public Action<GameUnit, Vector2> OnLocation;
        public Action<GameUnit, GameUnit> OnTarget;

        public OrderItem(string name, ExecutionParam param, int cell, int priority)
        {
            m_name = name;
            m_param = param;
            m_cell = cell;
            m_priority = priority;
        }

        /// <summary>
        /// The sources are ignored; instant items act on the menu, not on units.
        /// </summary>
        public override bool ExecuteInstant(List<GameUnit> sources)
        {
            OnInstant();
            return true;
        }

        /// <summary>
        /// Every selected unit gets the same location, so all of them route to one point.
        /// </summary>
        public override bool ExecuteOnLocation(List<GameUnit> sources, Vector2 vLocation)
        {
            foreach (GameUnit unit in sources)
            {
                OnLocation(unit, vLocation);
            }
            return true;
        }

        public override bool ExecuteOnTarget(List<GameUnit> sources, GameUnit target)
        {
            foreach (GameUnit unit in sources)
            {
                OnTarget(unit, target);
            }
            return true;
        }

        public override ExecutionParam GetExecutionParam() { return m_param; }
        public override string GetHelpText() { return m_name; }
        /// <summary>
        /// The cell picks a 64x64 square of the menu strip: cell 2 starts at x 128.
        /// </summary>
        public override Rectangle SourceRectangle { get { return new Rectangle(m_cell * 64, 0, 64, 64); } }
        public override int DefaultPriority { get { return m_priority; } }

        protected override bool DrawExtra(SpriteBatch sb, Texture2D texture, Rectangle target, Rectangle source, bool selected, Camera camera)
        {
            sb.Draw(texture, target, source, Color.White);
            // The name is written at the target rectangle's centre point, over the icon.
            PrimDraw.DrawTextScaled(0.5f, sb, m_name, new Vector2(target.Center.X, target.Center.Y), Color.White);
            return true;
        }
    }

    /// <summary>
    /// The second menu layer, with items of its own.
    /// </summary>
    public class OrderPage : MenuLayer
    {
        List<MenuItem> m_items = new List<MenuItem>();

        public MenuItem CurrentItem { get; set; }
        public List<MenuItem> Items { get { return m_items; } }
        /// <summary>
        /// Both handlers are empty, so the layer does nothing when the selection changes or when it
        /// is popped.
        /// </summary>
        public void SelectionUpdated(List<GameUnit> units, bool isActiveLayer) { }
        public void OnMenuPoppedOff() { }
    }
}
