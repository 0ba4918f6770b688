/*
 * Unit tests that drive the engine's static systems: game modes, camera, animation, tile map and
 * routing, units and their commands, fog-of-war counts, selection, the order menu and the UI flow
 * stack. The small classes at the top are test doubles. Rock, Soldier, Countdown, Order, Page,
 * LoggedMode and LoggedFlow fill in the engine's abstract members with fixed numbers, or log each
 * call as a string so a test can assert the exact order of calls. The engine keeps its units,
 * selection, menu stack and UI stack in static fields, so the EngineTests constructor resets them
 * by reflection before each test. Many tests first build a map and call GameUnit.UpdateAllUnits
 * once, because new units only join GameUnit.AllUnits on that call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DALROVIO;
using DALROVIO.GameUnitInterface;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

namespace DALROVIO.Tests
{
    /// <summary>
    /// A unit as a game built on the engine hands one in; it cannot be selected.
    /// </summary>
    class Rock : GameUnit
    {
        /// <summary>
        /// Sets Position after the base constructor has run, so the unit starts at the given world
        /// point.
        /// </summary>
        public Rock(Faction faction, Vector2 position)
            : base(faction)
        {
            Position = position;
        }

        /// <summary>
        /// The command GetDefaultCommand hands back; the command-priority test expects it to start
        /// on its own once the unit is idle.
        /// </summary>
        public UnitCommand DefaultCommand;
        /// <summary>
        /// Feeds AllowMultipleSelect; the sole-select test sets it to false on one Soldier.
        /// </summary>
        public bool MultipleSelect = true;

        /// <summary>
        /// With MaxHp at 100, two hits of 60 kill a unit but one does not, and exactly 100 damage
        /// kills it.
        /// </summary>
        public override float MaxHp { get { return 100; } }
        public override float MovementSpeed { get { return 64; } }
        public override float AttackStrength { get { return 40; } }
        public override float CollisionRadius { get { return 8; } }
        /// <summary>
        /// Together with the 16 by 16 sprite, this fixes the point-picking reach that
        /// UnitUnderAPointAndUnderTheCursor tests around a unit's position.
        /// </summary>
        protected override Vector2 m_rootOffset { get { return new Vector2(8, 16); } }
        protected override int m_spriteWidth { get { return 16; } }
        protected override int m_spriteHeight { get { return 16; } }
        /// <summary>
        /// Reads the public field on every call, so a test can change it after the unit exists.
        /// </summary>
        public override bool AllowMultipleSelect { get { return MultipleSelect; } }
        protected override UnitCommand GetDefaultCommand() { return DefaultCommand; }

        /// <summary>
        /// The die animation's two 100 ms frames are what the dying tests count on: 150 ms does not
        /// finish it, and another 100 ms does.
        /// </summary>
        protected override Animation GetAnimForType(AnimationType type)
        {
            // Dying takes two frames of 100 ms and stops; everything else loops one frame.
            if (type == AnimationType.kDie)
            {
                return new Animation(null, new int[] { 0, 1 }, 100, false, Animation.DirectionSupport.kOneDirection);
            }
            return new Animation(null, new int[] { 0 }, 100, true, Animation.DirectionSupport.kOneDirection);
        }
    }

    /// <summary>
    /// Unlike Rock, a Soldier implements IUnitSelectable and MenuSource, so only Soldiers can be
    /// picked by block or toggle selection and supply order items.
    /// </summary>
    class Soldier : Rock, IUnitSelectable, MenuSource
    {
        /// <summary>
        /// GetMenuItems returns this same list, so items added after the unit is built still show
        /// in the menu.
        /// </summary>
        public List<MenuItem> Items = new List<MenuItem>();

        public Soldier(Faction faction, Vector2 position)
            : base(faction, position)
        {
        }

        public List<MenuItem> GetMenuItems() { return Items; }
    }

    /// <summary>
    /// A unit command that logs init, each update and exit, and reports itself finished after a set
    /// number of updates.
    /// </summary>
    class Countdown : UnitCommand
    {
        /// <summary>
        /// Counts down once per Update; a start value of 2 gives two updates before the command
        /// reports done.
        /// </summary>
        int m_frames;
        public List<string> Log = new List<string>();

        public Countdown(Priority priority, int frames)
            : base(priority)
        {
            m_frames = frames;
        }

        public override void Init(GameUnit unit) { Log.Add("init"); }
        public override void Exit(GameUnit unit) { Log.Add("exit"); }

        public override bool Update(GameUnit unit, GameTime gameTime)
        {
            Log.Add("update");
            // Decrements first, then compares, so a start value of 1 finishes on the first update,
            // and 0 or less also finishes at once.
            return --m_frames <= 0;
        }
    }

    /// <summary>
    /// A menu item whose execution kind is fixed at construction; each Execute method logs the
    /// number of source units plus the location or the target's faction.
    /// </summary>
    class Order : MenuItem
    {
        ExecutionParam m_param;
        public List<string> Log = new List<string>();
        /// <summary>
        /// Runs inside ExecuteInstant, so a test can push or pop a menu layer from within a click.
        /// </summary>
        public Action OnInstant;

        public Order(ExecutionParam param)
        {
            m_param = param;
        }

        /// <summary>
        /// Logs as "count to location", matching the strings that the menu tests build with
        /// Vector2.ToString.
        /// </summary>
        public override bool ExecuteOnLocation(List<GameUnit> sources, Vector2 vLocation)
        {
            Log.Add(sources.Count + " to " + vLocation);
            return true;
        }

        public override bool ExecuteOnTarget(List<GameUnit> sources, GameUnit target)
        {
            Log.Add(sources.Count + " on " + target.Faction);
            return true;
        }

        public override bool ExecuteInstant(List<GameUnit> sources)
        {
            Log.Add("instant");
            if (OnInstant != null)
            {
                OnInstant();
            }
            return true;
        }

        /// <summary>
        /// The menu uses this value to choose the path: instant items run on press, while location
        /// or target items wait for the release.
        /// </summary>
        public override ExecutionParam GetExecutionParam() { return m_param; }
        public override string GetHelpText() { return ""; }
        public override Rectangle SourceRectangle { get { return Rectangle.Empty; } }
        public override int DefaultPriority { get { return 1; } }
    }

    /// <summary>
    /// A minimal menu layer whose items are filled in by the test; PoppedOff records that the menu
    /// called OnMenuPoppedOff.
    /// </summary>
    class Page : MenuLayer
    {
        List<MenuItem> m_items = new List<MenuItem>();
        public bool PoppedOff;

        public void SelectionUpdated(List<GameUnit> units, bool isActiveLayer) { }
        public void OnMenuPoppedOff() { PoppedOff = true; }
        public MenuItem CurrentItem { get; set; }
        public List<MenuItem> Items { get { return m_items; } }
    }

    /// <summary>
    /// Logs each GameMode callback so a test can check which mode was resumed, suspended, updated
    /// or drawn.
    /// </summary>
    class LoggedMode : GameMode
    {
        public List<string> Log = new List<string>();

        public override void Resume() { Log.Add("resume"); }
        public override void Suspend() { Log.Add("suspend"); }
        public override void Update(float dt) { Log.Add("update"); }
        public override void Draw(GraphicsDevice gd, SpriteBatch sb, float dt) { Log.Add("draw"); }
    }

    /// <summary>
    /// Logs each UIFlow callback. Update returns true on every call.
    /// </summary>
    class LoggedFlow : UIFlow
    {
        public List<string> Log = new List<string>();

        public override bool Update(float dt) { Log.Add("update"); return true; }
        public override void Draw(SpriteBatch sb) { Log.Add("draw"); }
        public override void FocusLost() { Log.Add("lost"); }
        public override void FocusGained() { Log.Add("gained"); }
    }

    /// <summary>
    /// The engine's jobs, through its own classes and the tests' own units, items and commands.
    /// </summary>
    public class EngineTests
    {
        /// <summary>
        /// A 10 ms frame, used wherever a test only needs one engine tick.
        /// </summary>
        static readonly GameTime FRAME = Ms(10);

        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and clears the
        /// static engine state that another test may have left behind.
        /// </summary>
        public EngineTests()
        {
            // Units wait in s_newUnits until UpdateAllUnits moves them into s_allUnits, so both
            // lists are replaced.
            SetStatic(typeof(GameUnit), "s_allUnits", new List<GameUnit>());
            SetStatic(typeof(GameUnit), "s_newUnits", new List<GameUnit>());
            SelectionManager.SelectedUnits.Clear();
            SelectionManager.SavedSelection.Clear();
            SetStatic(typeof(SelectionManager), "m_hoverUnit", null);
            // A new default layer drops default items added by other tests, such as the stop and
            // open orders.
            SetStatic(typeof(Menu), "s_defaultLayer", new DefaultMenuLayer());
            SetStatic(typeof(Menu), "s_menuStack", new List<MenuLayer>());
            // Resets the slide state, so no test starts partway through a layer transition.
            SetStatic(typeof(Menu), "s_transition", 0.0f);
            SetStatic(typeof(Menu), "s_dragging", false);
            SetStatic(typeof(Menu), "s_PoppedLayer", null);
            SetStatic(typeof(UIManager), "s_stack", new List<UIFlow>());
            // A 240 by 400 half screen means a 480 by 800 screen, which every camera and menu
            // coordinate below assumes.
            Camera.SetCameraHalfScreen(new Vector2(240, 400));
            // Lifts the touch finger, so a UI test never starts with a press already held.
            TouchPanel.SetFinger(null);
        }

        /// <summary>
        /// Writes a private static field by name; it throws if the field does not exist.
        /// </summary>
        static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        /// <summary>
        /// Builds a GameTime with zero total time and the given elapsed time, which is all the
        /// engine's updates read in these tests.
        /// </summary>
        static GameTime Ms(int milliseconds)
        {
            return new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(milliseconds));
        }

        /// <summary>
        /// Reads the private current-frame index, because Animation exposes only whether it has
        /// finished.
        /// </summary>
        static int Frame(Animation animation)
        {
            return (int)typeof(Animation).GetField("m_currentFrame", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(animation);
        }

        /// <summary>
        /// A map of passable tiles (stored id 1) with blocking ones (stored id 2) where the rows
        /// say '#'.
        /// </summary>
        static TileMap Map(params string[] rows)
        {
            // Flattens the rows in row-major order, so index y * width + x holds the tile at
            // column x, row y.
            int[] data = string.Concat(rows).Select(c => c == '#' ? 2 : 1).ToArray();
            // Tiles are 32 pixels wide. Width comes from the first row and height from the row
            // count, so every row must be as long as the first.
            return new TileMap(data, 32, rows[0].Length, rows.Length);
        }

        /// <summary>
        /// A 16 by 16 open map (512 pixels square). Several tests build it without keeping it, yet
        /// the vision test shows units updating its tiles without the map being passed to them.
        /// </summary>
        static TileMap OpenMap()
        {
            return Map(Enumerable.Repeat(new string('.', 16), 16).ToArray());
        }

        /// <summary>
        /// Masks the tile's flags down to the visibility-count bits, leaving out kExplored and any
        /// other flag.
        /// </summary>
        static uint VisCount(TileMap map, int x, int y)
        {
            return (uint)(map.ReadTileFlag(x, y) & TileMap.TileFlags.kVisCounts);
        }

        [Fact]
        public void GameModesSuspendTheOldResumeTheNewAndRunOnlyTheCurrent()
        {
            LoggedMode first = new LoggedMode();
            LoggedMode second = new LoggedMode();

            GameMode.SetCurrentGameMod(first);
            GameMode.SetCurrentGameMod(second);
            // Setting the mode that is already current does nothing, so the second mode logs only
            // one resume.
            GameMode.SetCurrentGameMod(second);
            GameMode.UpdateCurrentGame(0.1f);
            GameMode.DrawCurrentGame(null, null, 0.1f);

            Assert.Equal(new[] { "resume", "suspend" }, first.Log);
            Assert.Equal(new[] { "resume", "update", "draw" }, second.Log);
        }

        /// <summary>
        /// With the half screen at (240, 400), world = screen + Position − (240, 400), and clamping
        /// keeps Position between area min + half screen and area max − half screen.
        /// </summary>
        [Fact]
        public void CameraConvertsScreenAndWorldAndKeepsTheViewInTheArea()
        {
            Camera camera = new Camera();
            // A new camera starts centred on the half screen, so screen and world coordinates
            // match.
            Assert.Equal(new Vector2(240, 400), camera.Position);

            camera.Position = new Vector2(500, 600);
            // Screen (0, 0) maps to (500 − 240, 600 − 400) = (260, 200) in the world.
            Assert.Equal(new Vector2(260, 200), camera.ConvertFromScreenToWorld(Vector2.Zero));
            Assert.Equal(new Vector2(10, 20), camera.ConvertFromWorldToScreen(new Vector2(270, 220)));

            // In a 640 by 1000 area, x may range from 240 to 400 and y from 400 to 600, so (500,
            // 600) becomes (400, 600).
            camera.ClampPositionToCamera(Vector2.Zero, new Vector2(640, 1000));
            Assert.Equal(new Vector2(400, 600), camera.Position);
            // Both coordinates are below their minimum, so the camera is pulled to (240, 400).
            camera.Position = new Vector2(-50, 10);
            camera.ClampPositionToCamera(Vector2.Zero, new Vector2(640, 1000));
            Assert.Equal(new Vector2(240, 400), camera.Position);
        }

        /// <summary>
        /// Frames advance once more than the frame time (100 ms here) has built up. A looping
        /// animation wraps past its last frame; a one-shot animation stays on its last frame and
        /// then reports complete.
        /// </summary>
        [Fact]
        public void AnimationAdvancesByItsFrameRateAndLoopsOrStopsOnItsLastFrame()
        {
            Animation loop = new Animation(null, new int[] { 0, 1, 2 }, 100, true, Animation.DirectionSupport.kOneDirection);
            // Exactly 100 ms is not enough to leave frame 0; one more millisecond moves it to
            // frame 1.
            loop.Update(Ms(100));
            Assert.Equal(0, Frame(loop));
            loop.Update(Ms(1));
            Assert.Equal(1, Frame(loop));
            // 200 ms more moves it on two frames, past frame 2 and back round to 0, and a looping
            // animation never reports complete.
            loop.Update(Ms(200));
            Assert.Equal(0, Frame(loop));
            Assert.False(loop.IsAnimationComplete());

            // Same setup as Rock's die animation: two frames, 100 ms each, no loop.
            Animation once = new Animation(null, new int[] { 0, 1 }, 100, false, Animation.DirectionSupport.kOneDirection);
            once.Update(Ms(150));
            Assert.Equal(1, Frame(once));
            Assert.False(once.IsAnimationComplete());
            // However much time passes, a one-shot animation holds its last frame, index 1 here.
            once.Update(Ms(500));
            Assert.Equal(1, Frame(once));
            Assert.True(once.IsAnimationComplete());

            // Reset clears the completed state, so the animation can play again.
            once.Reset();
            Assert.False(once.IsAnimationComplete());
        }

        [Fact]
        public void TileMapReadsRowsOfItsOwnWidthAndKeepsFlagsPerTile()
        {
            TileMap map = Map(
                "....#",
                "....#",
                "##..#");
            Assert.Equal(5, map.MapWidth);
            Assert.Equal(3, map.MapHeight);

            // GetTileData returns the stored id minus one: 0 for an open '.' tile and 1 for a '#'
            // tile.
            Assert.Equal(0, map.GetTileData(3, 0));
            Assert.Equal(1, map.GetTileData(4, 0));
            Assert.Equal(1, map.GetTileData(0, 2));
            // Coordinates off the map return -1, both one past the right edge and one past the
            // bottom.
            Assert.Equal(-1, map.GetTileData(5, 0));
            Assert.Equal(-1, map.GetTileData(0, 3));

            map.AddFlagAtTile(4, 2, TileMap.TileFlags.kExplored);
            Assert.True(map.HasFlagAt(4, 2, TileMap.TileFlags.kExplored));
            map.RemoveFlagAtTile(4, 2, TileMap.TileFlags.kExplored);
            Assert.False(map.HasFlagAt(4, 2, TileMap.TileFlags.kExplored));

            // Just past the right or bottom edge is off the map: no flag wraps to the next row.
            map.AddFlagAtTile(5, 0, TileMap.TileFlags.kExplored);
            map.AddVisCountAtTile(0, 3);
            Assert.False(map.HasFlagAt(0, 1, TileMap.TileFlags.kExplored));
            Assert.False(map.HasFlagAt(5, 0, TileMap.TileFlags.kExplored));

            // The visibility count sits beside the explored bit, which it leaves alone.
            map.AddFlagAtTile(1, 1, TileMap.TileFlags.kExplored);
            map.AddVisCountAtTile(1, 1);
            map.AddVisCountAtTile(1, 1);
            map.DecVisCountAtTile(1, 1);
            Assert.Equal(1u, VisCount(map, 1, 1));
            map.DecVisCountAtTile(1, 1);
            Assert.False(map.HasFlagAt(1, 1, TileMap.TileFlags.kVisCounts));
            Assert.True(map.HasFlagAt(1, 1, TileMap.TileFlags.kExplored));

            // Range is a circle cut to the map, with half-open bounds.
            List<TileMap.TileCoord> near = map.GetTilesWithinRange(4, 2, 2);
            // From centre (4, 2) with range 2, only columns 3 and 4 and rows 1 and 2 are kept, in
            // row-major order.
            Assert.Equal(new[] { "3,1", "4,1", "3,2", "4,2" }, near.Select(t => t.X + "," + t.Y));
        }

        [Fact]
        public void TileMapStopsAMovingCircleAtBlockingTilesWithTheirNormal()
        {
            TileMap map = Map(
                "....#",
                "....#",
                "##..#");

            CollisionInfo ci = new CollisionInfo();
            // The circle of radius 8 travels right along row 0 into the '#' column, which starts
            // at x = 128, so the normal points back to the left.
            Assert.True(map.Collide(8, new Vector2(40, 16), new Vector2(140, 16), ref ci));
            Assert.Equal(new Vector2(-1, 0), ci.m_collisionNormal);

            ci = new CollisionInfo();
            // Moving down column 0, the circle meets the '#' tiles of row 2 at y = 64, so the
            // normal points up.
            Assert.True(map.Collide(8, new Vector2(16, 40), new Vector2(16, 90), ref ci));
            Assert.Equal(new Vector2(0, -1), ci.m_collisionNormal);

            // Ending at (100, 40), the circle's edge reaches only x = 108 and y = 48, both inside
            // open tiles, so there is no hit.
            Assert.False(map.Collide(8, new Vector2(40, 16), new Vector2(100, 40), ref ci));
            // Off the map counts as blocking.
            Assert.True(map.Collide(8, new Vector2(40, 16), new Vector2(40, -60), ref ci));
        }

        [Fact]
        public void RouteGoesAroundAWallWaypointByWaypoint()
        {
            TileMap map = Map(
                "..........",
                "....#.....",
                "....#.....",
                "....#.....",
                "....#.....",
                "..........");
            // (40, 80) lies in tile (1, 2), left of the wall in column 4, which fills rows 1 to 4.
            Rock unit = new Rock(Faction.kLocalUser, new Vector2(40, 80));

            // The target (264, 80) lies in tile (8, 2), on the other side of the wall, so a
            // straight line would cross it.
            Route route = map.QueueRouteTo(unit.Position, new Vector2(264, 80), unit);

            Vector2 at = unit.Position;
            int legs = 0;
            while (!route.IsEmpty)
            {
                Vector2 next = route.GetRouteNextPos(map, unit.CollisionRadius);
                // A null CollisionInfo passed by ref is accepted here; the assertion message names
                // the leg that failed.
                CollisionInfo ci = null;
                Assert.False(map.Collide(unit.CollisionRadius, at, next, ref ci), at + " to " + next);
                at = next;
                route.PopCurrentPosition();
                legs++;
            }
            Assert.True(legs >= 2);
            // The walk must end at (264, 72): tile (8, 2)'s top-left corner plus 8 on each axis,
            // not the requested point (264, 80).
            Assert.Equal(new Vector2(8 * 32 + 8, 2 * 32 + 8), at);
        }

        [Fact]
        public void RouteToATargetThatCannotBeReachedIsEmpty()
        {
            TileMap map = Map(
                ".....",
                ".###.",
                ".#.#.",
                ".###.");
            Rock unit = new Rock(Faction.kLocalUser, new Vector2(8, 8));

            // Target (72, 72) is tile (2, 2), which is walled in by '#' on every side, so no route
            // is queued.
            Assert.True(map.QueueRouteTo(unit.Position, new Vector2(72, 72), unit).IsEmpty);
        }

        [Fact]
        public void UnitsJoinRunCommandsTakeDamageDieAndLeave()
        {
            OpenMap();
            Soldier soldier = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            // A new unit is not in AllUnits until the next UpdateAllUnits moves it there.
            Assert.DoesNotContain(soldier, GameUnit.AllUnits);
            GameUnit.UpdateAllUnits(FRAME);
            Assert.Contains(soldier, GameUnit.AllUnits);

            Countdown command = new Countdown(UnitCommand.Priority.kUserCommand, 2);
            Assert.True(soldier.PushCommand(command));
            // A command pushed before a frame gets Init and its first Update in that same frame,
            // so two frames use up a countdown of 2.
            GameUnit.UpdateAllUnits(FRAME);
            GameUnit.UpdateAllUnits(FRAME);
            Assert.Equal(new[] { "init", "update", "update", "exit" }, command.Log);

            // 60 of 100 hit points leaves the unit alive; the second 60 kills it and starts the
            // die animation.
            soldier.ApplyDamage(null, 60);
            Assert.False(soldier.IsDead());
            soldier.ApplyDamage(null, 60);
            Assert.True(soldier.IsDead());
            Assert.Equal(AnimationType.kDie, soldier.CurrentAnimationType);

            // After 150 ms the two-frame die animation is not yet finished, so the unit stays;
            // another 100 ms finishes it and the unit is removed.
            GameUnit.UpdateAllUnits(Ms(150));
            Assert.Contains(soldier, GameUnit.AllUnits);
            GameUnit.UpdateAllUnits(Ms(100));
            Assert.DoesNotContain(soldier, GameUnit.AllUnits);
        }

        [Fact]
        public void CommandsGiveWayOnlyToEqualOrHigherPriorityAndTheDefaultComesWhenIdle()
        {
            OpenMap();
            Rock unit = new Rock(Faction.kLocalUser, new Vector2(40, 40));
            // A user command starts on an idle unit.
            Assert.True(unit.PushCommand(new Countdown(UnitCommand.Priority.kUserCommand, 9)));
            // An auto command cannot replace a running user command.
            Assert.False(unit.PushCommand(new Countdown(UnitCommand.Priority.kAutoCommand, 9)));
            // A command of equal priority replaces the one running.
            Assert.True(unit.PushCommand(new Countdown(UnitCommand.Priority.kUserCommand, 9)));
            // A forced command replaces a user command.
            Assert.True(unit.PushCommand(new Countdown(UnitCommand.Priority.kForcedCommand, 9)));

            Rock auto = new Rock(Faction.kLocalUser, new Vector2(40, 40));
            Assert.True(auto.PushCommand(new Countdown(UnitCommand.Priority.kAutoCommand, 9)));
            // Two auto commands have equal priority, yet the second is refused. Equal priority
            // gives way only between the priority levels tested above.
            Assert.False(auto.PushCommand(new Countdown(UnitCommand.Priority.kAutoCommand, 9)));

            Rock idle = new Rock(Faction.kLocalUser, new Vector2(40, 40));
            Countdown standBy = new Countdown(UnitCommand.Priority.kDefaultCommand, 1);
            idle.DefaultCommand = standBy;
            // With no command pushed, the first frame only initialises the default command; it
            // first updates on the next frame, so the countdown of 1 then ends and exits.
            GameUnit.UpdateAllUnits(FRAME);
            Assert.Equal(new[] { "init" }, standBy.Log);
            GameUnit.UpdateAllUnits(FRAME);
            Assert.Equal(new[] { "init", "update", "exit" }, standBy.Log);

            // A dead unit's die command is forced, and more damage does not start it again.
            idle.ApplyDamage(null, 200);
            // 150 ms into the die animation, the extra 10 damage must not restart it, or 100 ms
            // more would not be enough to remove the unit.
            GameUnit.UpdateAllUnits(Ms(150));
            idle.ApplyDamage(null, 10);
            GameUnit.UpdateAllUnits(Ms(100));
            Assert.DoesNotContain(idle, GameUnit.AllUnits);
        }

        [Fact]
        public void PlayerUnitsKeepTheTilesInViewCountedAsTheyMoveAndLeave()
        {
            TileMap map = OpenMap();
            // Scout starts in tile (2, 2) and guard in tile (8, 2); both are three tiles from (5,
            // 2).
            Soldier scout = new Soldier(Faction.kLocalUser, new Vector2(2 * 32 + 16, 2 * 32 + 16));
            Soldier guard = new Soldier(Faction.kLocalUser, new Vector2(8 * 32 + 16, 2 * 32 + 16));
            // A hostile unit in tile (5, 3) adds no visibility, so tile (5, 2) counts only the two
            // player units.
            new Soldier(Faction.kHostile, new Vector2(5 * 32 + 16, 3 * 32 + 16));
            GameUnit.UpdateAllUnits(FRAME);
            // The count is the number of player units that can see the tile, and any tile seen is
            // also marked explored.
            Assert.Equal(2u, VisCount(map, 5, 2));
            Assert.True(map.HasFlagAt(5, 2, TileMap.TileFlags.kExplored));
            Assert.False(map.HasFlagAt(12, 12, TileMap.TileFlags.kExplored));

            // Moving within a tile changes nothing; moving to another tile moves the view.
            scout.Position += new Vector2(4, 4);
            Assert.Equal(2u, VisCount(map, 5, 2));
            // Setting Position takes effect at once, without an update: the scout's old view is
            // counted down and its new tile's view counted up.
            scout.Position = new Vector2(12 * 32 + 16, 12 * 32 + 16);
            // Only the guard still sees (5, 2). Tile (0, 2) was seen only by the scout, so its
            // count drops to 0 but it stays explored.
            Assert.Equal(1u, VisCount(map, 5, 2));
            Assert.Equal(0u, VisCount(map, 0, 2));
            Assert.True(map.HasFlagAt(0, 2, TileMap.TileFlags.kExplored));
            Assert.Equal(1u, VisCount(map, 12, 12));

            // Destroyed units take back their view on the next update, leaving every count at
            // zero.
            scout.MarkForDestroy();
            guard.MarkForDestroy();
            GameUnit.UpdateAllUnits(FRAME);
            for (int y = 0; y < map.MapHeight; y++)
            {
                for (int x = 0; x < map.MapWidth; x++)
                {
                    Assert.Equal(0u, VisCount(map, x, y));
                }
            }
        }

        [Fact]
        public void UnitsCollideWithAMovingCircleAheadAndRankHostilesAlive()
        {
            OpenMap();
            Rock unit = new Rock(Faction.kLocalUser, new Vector2(100, 100));
            CollisionInfo ci;

            // A radius-4 circle sweeping along y = 100 meets the unit's radius-8 circle from the
            // left, so the target is this unit and the normal is (−1, 0).
            Assert.True(unit.Collide(4, new Vector2(50, 100), new Vector2(150, 100), out ci));
            Assert.Same(unit, ci.m_collisionTarget);
            Assert.Equal(new Vector2(-1, 0), ci.m_collisionNormal);
            // An offset of 13 is more than 8 + 4 = 12, so the sweep passes just clear of the unit.
            Assert.False(unit.Collide(4, new Vector2(50, 113), new Vector2(150, 113), out ci));
            Assert.False(unit.Collide(4, new Vector2(150, 100), new Vector2(200, 100), out ci));
            // A sweep that starts past the unit and moves away misses, and so does a zero-length
            // sweep.
            Assert.False(unit.Collide(4, new Vector2(50, 100), new Vector2(50, 100), out ci));

            Rock friend = new Rock(Faction.kLocalUser, new Vector2(10, 10));
            Rock enemy = new Rock(Faction.kHostile, new Vector2(10, 10));
            // A living hostile ranks 10 and a unit of the same faction ranks 0.
            Assert.Equal(10, unit.GetHostilityRanking(enemy));
            Assert.Equal(0, unit.GetHostilityRanking(friend));
            // 100 damage equals MaxHp, so the enemy dies and its ranking drops to 0.
            enemy.ApplyDamage(unit, 100);
            Assert.Equal(0, unit.GetHostilityRanking(enemy));
        }

        [Fact]
        public void SelectBlockTakesOnlyThePlayersSelectableUnits()
        {
            OpenMap();
            Soldier first = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            Soldier second = new Soldier(Faction.kLocalUser, new Vector2(80, 80));
            new Soldier(Faction.kHostile, new Vector2(60, 60));
            new Rock(Faction.kLocalUser, new Vector2(60, 40));
            Soldier outside = new Soldier(Faction.kLocalUser, new Vector2(300, 300));
            GameUnit.UpdateAllUnits(FRAME);

            // The corners are given in reverse order, yet the block still covers 20 to 100 on both
            // axes.
            SelectionManager.SelectBlock(new Vector2(100, 100), new Vector2(20, 20));

            // The hostile Soldier and the local Rock inside the block are left out, and the
            // selected units keep their creation order.
            Assert.Equal(new GameUnit[] { first, second }, SelectionManager.SelectedUnits);
            Assert.False(SelectionManager.IsSelected(outside));
        }

        [Fact]
        public void AUnitThatSelectsAloneGivesWayToTheOthers()
        {
            OpenMap();
            Soldier hero = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            hero.MultipleSelect = false;
            Soldier trooper = new Soldier(Faction.kLocalUser, new Vector2(80, 80));
            GameUnit.UpdateAllUnits(FRAME);

            // A unit that cannot share the selection is selected alone when it is the only one in
            // the block.
            SelectionManager.SelectBlock(new Vector2(20, 20), new Vector2(60, 60));
            Assert.Equal(new GameUnit[] { hero }, SelectionManager.SelectedUnits);
            // When the block also holds a unit that can share, the sole-select unit is dropped
            // instead.
            SelectionManager.SelectBlock(new Vector2(20, 20), new Vector2(100, 100));
            Assert.Equal(new GameUnit[] { trooper }, SelectionManager.SelectedUnits);

            bool saved = false;
            // Toggling the hero replaces the whole selection with the hero, and toggling the
            // trooper then replaces the hero.
            SelectionManager.ToggleSelection(new Vector2(40, 40), ref saved);
            Assert.Equal(new GameUnit[] { hero }, SelectionManager.SelectedUnits);
            SelectionManager.ToggleSelection(new Vector2(80, 80), ref saved);
            Assert.Equal(new GameUnit[] { trooper }, SelectionManager.SelectedUnits);
        }

        [Fact]
        public void ToggleSelectionAddsAndDropsAndReplacesASavedGroup()
        {
            OpenMap();
            Soldier first = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            Soldier second = new Soldier(Faction.kLocalUser, new Vector2(80, 80));
            GameUnit.UpdateAllUnits(FRAME);
            bool saved = false;

            // (44, 40) is still within the first unit's reach. A hit adds the unit and returns
            // true.
            Assert.True(SelectionManager.ToggleSelection(new Vector2(44, 40), ref saved));
            Assert.True(SelectionManager.ToggleSelection(new Vector2(80, 80), ref saved));
            Assert.Equal(new GameUnit[] { first, second }, SelectionManager.SelectedUnits);
            // Toggling a selected unit takes it out of the selection.
            SelectionManager.ToggleSelection(new Vector2(40, 40), ref saved);
            Assert.Equal(new GameUnit[] { second }, SelectionManager.SelectedUnits);
            // A point with no unit under it returns false and leaves the selection alone.
            Assert.False(SelectionManager.ToggleSelection(new Vector2(200, 200), ref saved));

            // When the selection came from a saved group, a toggle starts a new selection with
            // just that unit and clears the flag.
            saved = true;
            SelectionManager.ToggleSelection(new Vector2(40, 40), ref saved);
            Assert.Equal(new GameUnit[] { first }, SelectionManager.SelectedUnits);
            Assert.False(saved);
        }

        [Fact]
        public void UnitUnderAPointAndUnderTheCursor()
        {
            OpenMap();
            Soldier soldier = new Soldier(Faction.kLocalUser, new Vector2(100, 100));
            GameUnit.UpdateAllUnits(FRAME);

            // One pixel decides a hit: x = 107 picks the unit at x = 100, but x = 108 does not.
            Assert.Same(soldier, SelectionManager.GetUnitAt(new Vector2(107, 100)));
            Assert.Null(SelectionManager.GetUnitAt(new Vector2(108, 100)));

            // UpdateHover stores the unit under the point for IsHover, and a later call over empty
            // ground clears it.
            SelectionManager.UpdateHover(new Vector2(95, 105));
            Assert.True(SelectionManager.IsHover(soldier));
            SelectionManager.UpdateHover(new Vector2(300, 300));
            Assert.False(SelectionManager.IsHover(soldier));
        }

        [Fact]
        public void SavedGroupsHoldEachUnitOnceAndLoseDestroyedUnits()
        {
            OpenMap();
            Soldier first = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            Soldier second = new Soldier(Faction.kLocalUser, new Vector2(80, 80));
            GameUnit.UpdateAllUnits(FRAME);
            bool saved = false;

            // Group 0 starts as both units.
            SelectionManager.SelectBlock(new Vector2(0, 0), new Vector2(100, 100));
            SelectionManager.SaveCurrentSelectionToNew();
            SelectionManager.ToggleSelection(new Vector2(40, 40), ref saved);
            // Saving [second] as a new group takes second out of group 0, so each unit belongs to
            // one group at most.
            SelectionManager.SaveCurrentSelectionToNew();
            Assert.Equal(new GameUnit[] { first }, SelectionManager.SavedSelection[0]);
            Assert.Equal(new GameUnit[] { second }, SelectionManager.SavedSelection[1]);

            // Saving second into the first group empties the second, which is dropped.
            SelectionManager.SaveCurrentSelectionToIndex(0);
            // Moving second into group 0 leaves group 1 empty, and empty groups are removed.
            Assert.Single(SelectionManager.SavedSelection);

            // A block over empty ground clears the selection.
            SelectionManager.SelectBlock(new Vector2(300, 300), new Vector2(400, 400));
            Assert.Empty(SelectionManager.SelectedUnits);
            // Recalling group 0 selects both units, in the group's order.
            SelectionManager.SelectSavedIndex(0);
            Assert.Equal(new GameUnit[] { first, second }, SelectionManager.SelectedUnits);

            // A destroyed unit leaves both the selection and every saved group on the next update.
            first.MarkForDestroy();
            GameUnit.UpdateAllUnits(FRAME);
            Assert.Equal(new GameUnit[] { second }, SelectionManager.SelectedUnits);
            Assert.Equal(new GameUnit[] { second }, SelectionManager.SavedSelection[0]);

            // Saving a group's only unit into that group keeps the group.
            SelectionManager.SaveCurrentSelectionToIndex(0);
            Assert.Equal(new GameUnit[] { second }, SelectionManager.SavedSelection[0]);
        }

        [Fact]
        public void OrderMenuLaysOutItemsRunsInstantOnesAndDragsTheOthersToTheirTarget()
        {
            OpenMap();
            Camera camera = new Camera();
            Order stop = new Order(MenuItem.ExecutionParam.kInstant);
            Menu.DefaultMenuLayer.AddDefaultItem(stop);
            Order move = new Order(MenuItem.ExecutionParam.kOnLocation);
            Order attack = new Order(MenuItem.ExecutionParam.kOnTarget);
            Soldier soldier = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            soldier.Items.Add(move);
            soldier.Items.Add(attack);
            new Soldier(Faction.kHostile, new Vector2(300, 300));
            GameUnit.UpdateAllUnits(FRAME);
            SelectionManager.SelectBlock(new Vector2(0, 0), new Vector2(100, 100));

            // Default items from the bottom left, the selection's from the bottom right.
            Assert.Equal(new Vector2(32, 704), stop.AnchorPos);
            // Selection items fill in from the right: the first item sits at x = 384 and each next
            // one 64 to its left.
            Assert.Equal(new Vector2(384, 704), move.AnchorPos);
            Assert.Equal(new Vector2(320, 704), attack.AnchorPos);

            // (64, 736) is the stop item's anchor plus (32, 32). An instant item runs on the press
            // itself, and the release afterwards does nothing more.
            Assert.True(Menu.CheckMenuClickAt(new Vector2(64, 736), new Viewport(), SelectionManager.SelectedUnits, camera));
            Assert.Equal(new[] { "instant" }, stop.Log);
            Menu.MenuReleasedAt(new Vector2(64, 736), new Viewport(), SelectionManager.SelectedUnits, camera);

            // A location item only becomes the current item on press; nothing runs until the
            // release.
            Assert.True(Menu.CheckMenuClickAt(new Vector2(416, 736), new Viewport(), SelectionManager.SelectedUnits, camera));
            Assert.Same(move, Menu.CurrentItem);
            Assert.Empty(move.Log);
            // Camera Position (250, 400) minus the half screen (240, 400) gives a world offset of
            // (10, 0), so the release at screen (100, 120) becomes world (110, 120).
            camera.Position += new Vector2(10, 0);
            Menu.MenuReleasedAt(new Vector2(100, 120), new Viewport(), SelectionManager.SelectedUnits, camera);
            Assert.Equal(new[] { "1 to " + new Vector2(110, 120) }, move.Log);

            // A press over no item is not used by the menu.
            Assert.False(Menu.CheckMenuClickAt(new Vector2(200, 200), new Viewport(), SelectionManager.SelectedUnits, camera));
        }

        [Fact]
        public void ReleasedOrdersGoToTheUnitOrThePlaceUnderTheRelease()
        {
            OpenMap();
            Camera camera = new Camera();
            Order attack = new Order(MenuItem.ExecutionParam.kOnTarget);
            Order either = new Order(MenuItem.ExecutionParam.kOnTargetAndLocation);
            Soldier soldier = new Soldier(Faction.kLocalUser, new Vector2(40, 40));
            soldier.Items.Add(attack);
            soldier.Items.Add(either);
            new Soldier(Faction.kHostile, new Vector2(300, 300));
            GameUnit.UpdateAllUnits(FRAME);
            SelectionManager.SelectBlock(new Vector2(0, 0), new Vector2(100, 100));
            List<GameUnit> units = SelectionManager.SelectedUnits;

            // The first item, attack, sits at anchor (384, 704). A target-only item released over
            // empty ground runs nothing.
            Menu.CheckMenuClickAt(new Vector2(416, 736), new Viewport(), units, camera);
            Menu.MenuReleasedAt(new Vector2(200, 200), new Viewport(), units, camera);
            Assert.Empty(attack.Log);
            Menu.CheckMenuClickAt(new Vector2(416, 736), new Viewport(), units, camera);
            // The camera has not moved, so screen equals world, and (300, 300) lands on the
            // hostile Soldier.
            Menu.MenuReleasedAt(new Vector2(300, 300), new Viewport(), units, camera);
            Assert.Equal(new[] { "1 on kHostile" }, attack.Log);

            // The second item sits at (320, 704). An item that takes either a target or a location
            // runs on the unit if one is under the release, and on the place otherwise.
            Menu.CheckMenuClickAt(new Vector2(352, 736), new Viewport(), units, camera);
            Menu.MenuReleasedAt(new Vector2(300, 300), new Viewport(), units, camera);
            Menu.CheckMenuClickAt(new Vector2(352, 736), new Viewport(), units, camera);
            Menu.MenuReleasedAt(new Vector2(200, 200), new Viewport(), units, camera);
            Assert.Equal(new[] { "1 on kHostile", "1 to " + new Vector2(200, 200) }, either.Log);
        }

        [Fact]
        public void MenuLayersSlideInAndOutAndBlockClicksMeanwhile()
        {
            Camera camera = new Camera();
            Page page = new Page();
            Order back = new Order(MenuItem.ExecutionParam.kInstant);
            back.AnchorPos = new Vector2(32, 704);
            back.OnInstant = () => Menu.PopMenuLayer(page);
            page.Items.Add(back);
            Order open = new Order(MenuItem.ExecutionParam.kInstant);
            open.OnInstant = () => Menu.PushMenuLayer(page);
            Menu.DefaultMenuLayer.AddDefaultItem(open);
            Vector2 corner = new Vector2(64, 736);
            List<GameUnit> none = new List<GameUnit>();

            // The default item at this corner pushes the page, which starts a slide transition.
            Menu.CheckMenuClickAt(corner, new Viewport(), none, camera);
            // While a layer slides, clicks are refused, even those at 200 ms; by 260 ms the page
            // is in place.
            Assert.False(Menu.CheckMenuClickAt(corner, new Viewport(), none, camera));
            Menu.Update(Ms(200));
            Assert.False(Menu.CheckMenuClickAt(corner, new Viewport(), none, camera));
            Menu.Update(Ms(60));
            Assert.True(Menu.CheckMenuClickAt(corner, new Viewport(), none, camera));
            Assert.Equal(new[] { "instant" }, back.Log);
            // The page's back item pops it from inside its own click, and the menu calls
            // OnMenuPoppedOff on it.
            Assert.True(page.PoppedOff);

            // Popping starts a slide back out, which again refuses clicks until it ends.
            Assert.False(Menu.CheckMenuClickAt(corner, new Viewport(), none, camera));
            // After another 260 ms the default layer is in front again, so the same corner reaches
            // the open item a second time.
            Menu.Update(Ms(260));
            Menu.CheckMenuClickAt(corner, new Viewport(), none, camera);
            Assert.Equal(new[] { "instant", "instant" }, open.Log);
        }

        [Fact]
        public void UIFlowsTakeFocusInTurnAndOnlyTheCurrentOneRuns()
        {
            LoggedFlow first = new LoggedFlow();
            LoggedFlow second = new LoggedFlow();

            // SetUIFlow gives focus to first; pushing second takes focus from first and gives it
            // to second.
            UIManager.SetUIFlow(first);
            UIManager.PushUIFlow(second);
            UIManager.Update(0.1f);
            UIManager.PopUIFlow(second);
            UIManager.Update(0.1f);

            // Only the top flow is updated. After the pop the test expects first to have no second
            // gained and no update logged.
            Assert.Equal(new[] { "gained", "lost" }, first.Log);
            Assert.Equal(new[] { "gained", "update", "lost" }, second.Log);
        }

        [Fact]
        public void UIFlowButtonFiresOnlyAfterAReleaseSinceItGainedFocus()
        {
            int fired = 0;
            UIItemCollection screen = new UIItemCollection();
            UIItemCollection.MenuTestBox button = new UIItemCollection.MenuTestBox("OK", new Rectangle(40, 40, 100, 50));
            button.MenuActivated += sender => fired++;
            screen.AddMenuItem(button);

            // The finger is already down on the button before the flow gains focus, and that press
            // must not count.
            TouchPanel.SetFinger(new Vector2(90, 60));
            UIManager.SetUIFlow(screen);
            UIManager.Update(0.1f);
            Assert.Equal(0, fired);

            TouchPanel.SetFinger(null);
            UIManager.Update(0.1f);
            // (140, 60) is just outside the button: Rectangle(40, 40, 100, 50) covers x from 40 to
            // 139.
            TouchPanel.SetFinger(new Vector2(140, 60));
            UIManager.Update(0.1f);
            Assert.Equal(0, fired);
            // After a release since the flow gained focus, a press inside the button fires it
            // once.
            TouchPanel.SetFinger(new Vector2(90, 60));
            UIManager.Update(0.1f);
            Assert.Equal(1, fired);

            // Setting the same flow again with the finger still down starts the wait for a release
            // over, so the button does not fire.
            UIManager.SetUIFlow(screen);
            UIManager.Update(0.1f);
            Assert.Equal(1, fired);
            // The touch state is static, so the finger is lifted before the test ends.
            TouchPanel.SetFinger(null);
        }
    }
}
