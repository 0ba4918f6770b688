/*
 * Plays the ski game frame by frame through MainGameMode.Update in xUnit tests, setting touch, the
 * Back key, tilt and console input before frames and then checking the skier, obstacles, splash
 * screen, stored files and leaderboard. Main's private static state is reached by reflection, and
 * the constructor clears it and deletes the stored HighScore and userName files so each test
 * starts from nothing saved. Console output is captured, and tests count its lines to see
 * vibrations, name prompts and marketplace openings. Parallel runs are switched off because every
 * test shares these globals. Tap, Ski and StartRun give the frame order that menus and collisions
 * need.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using DALROVIO;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Mogade;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ski.Tests
{
    /// <summary>
    /// An obstacle that only reports where it is, so a test can watch the slope scroll.
    /// </summary>
    class Marker : Obstacle
    {
        /// <summary>
        /// The tests keep no list of markers; they rely on the slope moving any marker once it is
        /// constructed.
        /// </summary>
        public Marker(float xPos, float yPos)
            : base(xPos, yPos)
        {
        }

        /// <summary>
        /// Exposes the protected position so assertions can read how far the slope has scrolled it.
        /// </summary>
        public float Y { get { return m_YPos; } }

        /// <summary>
        /// An empty handler, so touching a marker never changes the player.
        /// </summary>
        protected override void OnCollision(Player player) { }
        /// <summary>
        /// The 64 height is why the demo test expects the marker 64 below the y it was given.
        /// </summary>
        protected override int SPRITEWIDTH { get { return 64; } }
        protected override int SPRITEHEIGHT { get { return 64; } }
        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 32; } }
        protected override int DRAWSRCOFFSETX { get { return 0; } }
        protected override int DRAWSRCOFFSETY { get { return 0; } }
        /// <summary>
        /// Collision half extents of 1 keep the marker's box to a few pixels.
        /// </summary>
        protected override int COLLISIONHALFWIDTH { get { return 1; } }
        protected override int COLLISIONHALFHEIGHT { get { return 1; } }
        protected override bool ISFLOOROBJ { get { return true; } }
    }

    /// <summary>
    /// The game's jobs, driven through MainGameMode.Update by the stand-ins' test inputs: a finger
    /// on a button, the Back key and a tilt.
    /// </summary>
    public class SkiTests : IDisposable
    {
        /// <summary>
        /// One 30 fps frame; every helper passes it, so 30 frames make one second and per-second
        /// rates in assertions are frames times DT, e.g. 60 frames is 2 seconds.
        /// </summary>
        const float DT = 1.0f / 30.0f;
        /// <summary>
        /// Screen points of button centres; one point stands for different buttons depending on
        /// which screen is up.
        /// </summary>
        static readonly Vector2 PLAY = new Vector2(240, 662);         // also Restart, Continue and Back
        static readonly Vector2 INSTRUCTIONS = new Vector2(240, 572); // also Main Menu, and High Score after death
        static readonly Vector2 HIGHSCORE = new Vector2(240, 482);
        static readonly Vector2 UNLOCK = new Vector2(240, 392);
        /// <summary>
        /// PREV, NEXT and FINDME sit on the high-score table's row of buttons.
        /// </summary>
        static readonly Vector2 PREV = new Vector2(77, 572);
        static readonly Vector2 NEXT = new Vector2(412, 572);
        static readonly Vector2 FINDME = new Vector2(250, 572);

        /// <summary>
        /// Saved before redirection so Dispose can put the real console back.
        /// </summary>
        TextWriter m_stdout = Console.Out;
        /// <summary>
        /// Receives all console output of one test; ConsoleLines searches it.
        /// </summary>
        StringWriter m_console = new StringWriter();

        /// <summary>
        /// xUnit builds a new instance per test, so this reset runs before every test.
        /// </summary>
        public SkiTests()
        {
            // Waits up to 5 seconds for a dialog left open by an earlier test; the result is
            // ignored, so setup goes on even if it is still showing.
            SpinWait.SpinUntil(() => !Guide.IsVisible, 5000);
            Console.SetOut(m_console);
            // Empty input, so a name prompt gets nothing unless a test supplies a name first.
            Console.SetIn(new StringReader(""));
            TouchPanel.SetFinger(null);
            GamePad.GetState(PlayerIndex.One);
            // Trial mode is on by default because the Unlock button exists only in the trial.
            Guide.SimulateTrialMode = true;
            // Names must match Main's private static fields exactly.
            SetMain("m_MGD_UserName", null);
            SetMain("_client", null);
            SetMain("s_lastScores", null);
            SetMain("s_currentPage", 0);
            SetMain("s_HighScore", 0);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.DeleteFile("HighScore");
                store.DeleteFile("userName");
            }
        }

        public void Dispose()
        {
            Console.SetOut(m_stdout);
        }

        static void SetMain(string field, object value)
        {
            // With a misspelled name GetField returns null and SetValue throws a
            // NullReferenceException, failing the test at setup.
            typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        static object GetMain(string field)
        {
            return typeof(Main).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// Registers the new mode as current and zeroes the tilt so steering from the previous test
        /// does not carry over.
        /// </summary>
        static MainGameMode NewGame()
        {
            MainGameMode game = new MainGameMode();
            GameMode.SetCurrentGameMod(game);
            Accelerometer.SetReading(Vector3.Zero);
            return game;
        }

        /// <summary>
        /// Unlike Ski, leaves whatever the spawner lays down on the slope.
        /// </summary>
        static void Run(MainGameMode game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                game.Update(DT);
            }
        }

        /// <summary>
        /// Skis on with the slope cleared every frame, so that nothing random is in the way.
        /// </summary>
        static void Ski(MainGameMode game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                // Clearing before each update removes anything spawned in the frame before.
                Obstacle.Reset();
                game.Update(DT);
            }
        }

        /// <summary>
        /// A finger lifted for a frame, down for a frame at the position, then lifted again.
        /// </summary>
        static void Tap(MainGameMode game, Vector2 position)
        {
            // Lifting first makes the press a new touch; menu boxes fire only after a release, as
            // the last test shows. A tap always costs three frames, a tenth of a second of play.
            TouchPanel.SetFinger(null);
            game.Update(DT);
            TouchPanel.SetFinger(position);
            game.Update(DT);
            TouchPanel.SetFinger(null);
            game.Update(DT);
        }

        /// <summary>
        /// Starts a run on an empty slope, so that nothing random is in the skier's way.
        /// </summary>
        static MainGameMode StartRun()
        {
            MainGameMode game = NewGame();
            Tap(game, PLAY);
            // Cleared after the tap so obstacles laid out during the demo are gone.
            Obstacle.Reset();
            return game;
        }

        static void HitTree(MainGameMode game)
        {
            game.Update(DT);
            // A tree at the skier's horizontal centre and y of 150 minus 128; the next frame must
            // kill the skier.
            new Tree(Player.Global.CollisionRect.Center.X, 150 - 128);
            game.Update(DT);
            Assert.True(Player.Global.IsDead);
        }

        int ConsoleLines(string start)
        {
            // Splits on '\n' only, so a trailing '\r' stays on the line but does not affect
            // StartsWith.
            return m_console.ToString().Split('\n').Count(line => line.StartsWith(start));
        }

        static string Board
        {
            // Reads Main's private leaderboard key so tests save and query the same board as the
            // game.
            get { return (string)typeof(Main).GetField("LeaderBoardKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>
        /// rank stays 0 unless the callback has run before GetRank returns, which is why tests poll
        /// this with SpinUntil.
        /// </summary>
        static int Rank(string userName)
        {
            int rank = 0;
            Main.MClient.GetRank(Board, userName, LeaderboardScope.Overall, r => rank = r.Data);
            return rank;
        }

        static List<Score> ShownScores()
        {
            // Returns null when no page has been fetched yet, otherwise a list copy of the shown
            // page.
            LeaderboardScores shown = (LeaderboardScores)GetMain("s_lastScores");
            return shown == null ? null : shown.Scores.ToList();
        }

        [Fact]
        public void DemoSlopeScrollsObstaclesUp()
        {
            MainGameMode game = NewGame();
            Marker marker = new Marker(240, 700);

            Run(game, 60);

            // The demo slope scrolls at 150 a second; the marker starts a sprite height lower.
            Assert.Equal(700 + 64 - 150 * 60 * DT, marker.Y, 1);
        }

        [Fact]
        public void StartSplashStaysItsMinimumTimeAndUntilTheContentHasLoaded()
        {
            // The load action blocks on this event, so content counts as still loading until Set.
            ManualResetEvent loaded = new ManualResetEvent(false);
            // Built without running a constructor, so no graphics device is needed.
            Texture2D splash = (Texture2D)RuntimeHelpers.GetUninitializedObject(typeof(Texture2D));
            SplashScreen.Start(splash, () => loaded.WaitOne(), 3.0f);

            // 120 frames are 4 seconds, past the 3 second minimum, yet the splash must stay
            // because loading is blocked.
            for (int i = 0; i < 120; i++)
            {
                SplashScreen.Update(DT);
            }
            Assert.True(SplashScreen.IsActive());

            loaded.Set();
            // Keeps updating until the splash ends, allowing 5 seconds for the load to finish.
            Assert.True(SpinWait.SpinUntil(() => { SplashScreen.Update(DT); return !SplashScreen.IsActive(); }, 5000));

            // Loaded content alone does not end the splash before its 3 seconds.
            SplashScreen.Start(splash, () => { }, 3.0f);
            // Gives the empty load time to finish, so only the minimum time holds the splash.
            Thread.Sleep(100);
            // 85 frames are about 2.83 seconds, under 3; ten more reach about 3.17 seconds.
            for (int i = 0; i < 85; i++)
            {
                SplashScreen.Update(DT);
            }
            Assert.True(SplashScreen.IsActive());
            for (int i = 0; i < 10; i++)
            {
                SplashScreen.Update(DT);
            }
            Assert.False(SplashScreen.IsActive());
        }

        [Fact]
        public void RunStartsOnPlaySpeedsUpUnderTheFingerAndSteersWithTheTilt()
        {
            MainGameMode game = StartRun();
            Player skier = Player.Global;
            Assert.False(skier.IsDemoMode());
            int startX = skier.CollisionRect.X;

            Accelerometer.SetReading(new Vector3(0.3f, 0, 0));
            // A finger anywhere on the slope, here at 240, 400, holds the speed up.
            TouchPanel.SetFinger(new Vector2(240, 400));
            Ski(game, 20);
            // 20 frames held: 300 + 100 * 0.67 ≈ 367.
            Assert.InRange(skier.DownHillSpeed, 300, 500);
            Assert.True(skier.CollisionRect.X > startX + 50);

            TouchPanel.SetFinger(null);
            Accelerometer.SetReading(new Vector3(-0.3f, 0, 0));
            int rightX = skier.CollisionRect.X;
            // 1.5 seconds without a finger: from about 367 at 200 a second it reaches the 200
            // floor in under a second and stays there.
            Ski(game, 45);
            Assert.Equal(200, skier.DownHillSpeed);
            Assert.True(skier.CollisionRect.X < rightX);
        }

        [Fact]
        public void SpeedKeepsItsFloorsAndCeiling()
        {
            MainGameMode game = StartRun();
            Player skier = Player.Global;

            Ski(game, 30);
            // Without a finger the speed sits on its 200 floor.
            Assert.Equal(200, skier.DownHillSpeed);

            // A fresh press adds 100 at once, then 100 a second, up to 500.
            TouchPanel.SetFinger(new Vector2(240, 400));
            Ski(game, 1);
            // 300 + 100 / 30 ≈ 303.33 after one frame.
            Assert.Equal(300 + 100 * DT, skier.DownHillSpeed, 2);
            Ski(game, 40);
            // After 41 frames: 300 + 100 * 41 / 30 ≈ 436.7; after 101 frames the sum would pass
            // 500 and is capped.
            Assert.True(skier.DownHillSpeed < 500);
            Ski(game, 60);
            Assert.Equal(500, skier.DownHillSpeed);

            // Let go, it slows by 200 a second down to 200.
            TouchPanel.SetFinger(null);
            game.Update(DT);
            // 500 - 200 / 30 ≈ 493.33.
            Assert.Equal(500 - 200 * DT, skier.DownHillSpeed, 2);
        }

        [Fact]
        public void SteeringIsFasterOnIceAndStaysOnTheSlope()
        {
            MainGameMode game = StartRun();
            Player skier = Player.Global;
            Accelerometer.SetReading(new Vector3(0.3f, 0, 0));
            // Three frames let the heading settle on the tilt before measuring.
            Run(game, 3);

            // A heading of 0.3 moves 0.3 * 600 a second sideways, two and a half times that on ice.
            int x = skier.CollisionRect.X;
            game.Update(DT);
            // 0.3 * 600 / 30 = 6 pixels a frame; the range allows for the integer rectangle.
            Assert.InRange(skier.CollisionRect.X - x, 5, 7);
            // Ice under the skier; the next frame puts the skier on it, and the frame after is
            // measured at 6 * 2.5 = 15.
            new Ice(skier.CollisionRect.Center.X, 150 - 64);
            game.Update(DT);
            x = skier.CollisionRect.X;
            game.Update(DT);
            Assert.InRange(skier.CollisionRect.X - x, 14, 16);
            // Ice speeds steering but, unlike trees, does not end the run.
            Assert.False(skier.IsDead);

            Ski(game, 40);
            // Held right for 40 frames, the rectangle's left edge stops at 480 - 10 = 470.
            Assert.Equal(480 - 10, skier.CollisionRect.X);
        }

        [Fact]
        public void SpriteColumnFollowsTheHeadingAndHoldsNearItsThreshold()
        {
            MainGameMode game = StartRun();
            // The private sprite column, read after each step.
            FieldInfo column = typeof(Player).GetField("m_drawX", BindingFlags.NonPublic | BindingFlags.Instance);
            // Pairs tilt with expected column: 0.11 keeps the 128 that 0.15 entered, 0.04 keeps
            // 64, 0.02 drops to 0, and -0.3 gives the same 192 as 0.3.
            float[] tilts = { 0.3f, 0.15f, 0.11f, 0.09f, 0.04f, 0.02f, -0.3f };
            int[] columns = { 192, 128, 128, 64, 64, 0, 192 };

            // The heading follows the tilt down to it; a column is kept a little below the
            // heading that enters it.
            for (int i = 0; i < tilts.Length; i++)
            {
                Accelerometer.SetReading(new Vector3(tilts[i], 0, 0));
                Ski(game, 5);
                Assert.Equal(columns[i], column.GetValue(Player.Global));
            }
        }

        [Fact]
        public void TreesSkiersAndDeerEndTheRun()
        {
            // Each factory drops one obstacle at the skier's x on the row the tests use for
            // collisions.
            Func<float, Obstacle>[] obstacles = new Func<float, Obstacle>[]
            {
                x => new Tree(x, 150 - 128),
                x => new Skier(x, 150 - 64),
                x => new Deer(x, 150 - 64, true),
            };
            foreach (Func<float, Obstacle> obstacle in obstacles)
            {
                // A fresh run for each obstacle, since the previous one ended dead.
                MainGameMode game = StartRun();
                game.Update(DT);
                obstacle(Player.Global.CollisionRect.Center.X);
                game.Update(DT);
                Assert.True(Player.Global.IsDead);
            }
        }

        [Fact]
        public void IceSkiersAndDeerComeOnlyPastTheirDistances()
        {
            // The private static list the spawner adds to.
            List<Obstacle> slope = (List<Obstacle>)typeof(Obstacle).GetField("s_obsticles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Dictionary<Type, float> firstSeen = new Dictionary<Type, float>();
            Obstacle.Reset();
            ObjectSpawner.Reset();
            // Emptied so only obstacles spawned inside the loop are counted.
            slope.Clear();

            // The spawner's distance starts at the 500 of slope that Reset lays out.
            for (float distance = 510; distance <= 60000; distance += 10)
            {
                ObjectSpawner.Update(10);
                foreach (Obstacle obstacle in slope)
                {
                    if (!firstSeen.ContainsKey(obstacle.GetType()))
                    {
                        firstSeen[obstacle.GetType()] = distance;
                    }
                }
                // Cleared each step, so a type is recorded at the step that first spawned it.
                slope.Clear();
            }

            Assert.True(firstSeen.ContainsKey(typeof(Tree)));
            Assert.True(firstSeen[typeof(Ice)] > 2000);
            Assert.True(firstSeen[typeof(Skier)] > 4000);
            Assert.True(firstSeen[typeof(Deer)] > 6000);
        }

        [Fact]
        public void DeathVibratesKeepsTheBestScoreAndOffersRestartAndTheMainMenu()
        {
            MainGameMode game = StartRun();
            // A second of skiing at the 200 floor, then the two frames of HitTree.
            Ski(game, 30);
            HitTree(game);

            // Death vibrates exactly once.
            Assert.Equal(1, ConsoleLines("Vibrate"));
            int score = Main.HighScore;
            // About a second at 200 to 300 a second, over ten.
            Assert.InRange(score, 20, 30);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (BinaryReader reader = new BinaryReader(store.OpenFile("HighScore", FileMode.Open)))
            {
                // The file holds the best score as a single Int32.
                Assert.Equal(score, reader.ReadInt32());
            }

            // Restart starts a new run; a lower score leaves the best where it was.
            Tap(game, PLAY);
            Assert.False(Player.Global.IsDead);
            Assert.False(Player.Global.IsDemoMode());
            // This run lasts only HitTree's two frames, so it scores lower than the first.
            HitTree(game);
            Assert.Equal(score, Main.HighScore);

            // Back returns to the main menu.
            GamePad.PressBack();
            game.Update(DT);
            Assert.True(Player.Global.IsDemoMode());
        }

        [Fact]
        public void BackAndLostFocusPauseTheRunUntilContinueAndMainMenuLeavesIt()
        {
            MainGameMode game = StartRun();
            // A marker to watch whether the slope moves while paused.
            Marker marker = new Marker(240, 700);

            GamePad.PressBack();
            game.Update(DT);
            float pausedAt = marker.Y;
            Run(game, 10);
            Assert.Equal(pausedAt, marker.Y);

            // The Play point is Continue on the pause menu; the tap's three frames scroll the
            // marker again.
            Tap(game, PLAY);
            Assert.True(marker.Y < pausedAt);

            // Losing and regaining focus leaves the run paused.
            game.Suspend();
            game.Resume();
            pausedAt = marker.Y;
            Run(game, 10);
            Assert.Equal(pausedAt, marker.Y);

            // The Instructions point is Main Menu on the pause menu.
            Tap(game, INSTRUCTIONS);
            Assert.True(Player.Global.IsDemoMode());
        }

        [Fact]
        public void InstructionsCloseWithTheirBackButtonAndTheBackKey()
        {
            MainGameMode game = NewGame();

            // While the instructions show, the button where Play stands is their Back.
            Tap(game, INSTRUCTIONS);
            // Closes the instructions without starting a run, so the demo still runs.
            Tap(game, PLAY);
            Assert.True(Player.Global.IsDemoMode());

            Tap(game, INSTRUCTIONS);
            GamePad.PressBack();
            game.Update(DT);
            // After the Back key closed them, the Play point is Play again and starts a run.
            Tap(game, PLAY);
            Assert.False(Player.Global.IsDemoMode());
        }

        [Fact]
        public void FirstDeathAsksForTheNameOnceAndEveryDeathSavesItsScore()
        {
            // Supplies the typed name for the prompt, replacing the empty input set up before.
            Console.SetIn(new StringReader("Alice\n"));
            MainGameMode game = StartRun();
            Assert.Equal(0, Rank("Alice"));
            HitTree(game);
            // The save completes asynchronously, so the rank is polled for up to 5 seconds.
            Assert.True(SpinWait.SpinUntil(() => Rank("Alice") == 1, 5000));
            Assert.Equal("Alice", Main.UserName);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamReader reader = new StreamReader(store.OpenFile("userName", FileMode.Open)))
            {
                Assert.Equal("Alice", reader.ReadLine());
            }

            // The stored name saves the new best at once and brings up the player's page.
            Tap(game, PLAY);
            // 60 frames of skiing beat the first run's two frames, giving a new best.
            Ski(game, 60);
            HitTree(game);
            // The page shows the player's own entry, the only score saved.
            Score saved = Assert.Single(ShownScores());
            Assert.Equal("Alice", saved.UserName);
            Assert.Equal(Main.HighScore, saved.Points);
            // The Instructions point is High Score after death; the name was asked only for the
            // first death.
            Tap(game, INSTRUCTIONS);
            Assert.Equal(1, ConsoleLines("Enter your name"));
            Assert.Equal(saved.Points, Assert.Single(ShownScores()).Points);
        }

        [Fact]
        public void ACancelledNameSavesNothingAndIsAskedAgain()
        {
            // With no input the prompt ends without a name, so nothing is stored.
            MainGameMode game = StartRun();
            HitTree(game);
            Assert.True(SpinWait.SpinUntil(() => !Guide.IsVisible, 5000));
            Assert.Null(Main.UserName);

            Tap(game, INSTRUCTIONS);
            // Nothing was saved, so the fetched page is empty.
            Assert.Empty(ShownScores());

            // The first tap closes the table, the second restarts the run.
            Tap(game, PLAY);
            Tap(game, PLAY);
            HitTree(game);
            // With no stored name the next death asks again.
            Assert.Equal(2, ConsoleLines("Enter your name"));
        }

        [Fact]
        public void HighScoreTablePagesFindsThePlayerAndCloses()
        {
            // 25 scores from 999 down to 975, so Skier1 ranks first and Skier25 last.
            for (int i = 1; i <= 25; i++)
            {
                Main.MClient.SaveScore(Board, new Score { UserName = "Skier" + i, Points = 1000 - i }, r => { });
            }
            // Makes the player Skier14, ranked 14th.
            SetMain("m_MGD_UserName", "Skier14");
            MainGameMode game = NewGame();

            Tap(game, HIGHSCORE);
            Assert.Equal("Skier1", ShownScores()[0].UserName);
            // Pages hold ten scores.
            Assert.Equal(10, ShownScores().Count);

            Tap(game, NEXT);
            Tap(game, NEXT);
            Assert.Equal("Skier21", ShownScores()[0].UserName);
            // The third page starts at rank 21 and holds the last five.
            Assert.Equal(5, ShownScores().Count);

            // Past the last page the table stays on it; before the first it stays on the first.
            Tap(game, NEXT);
            Assert.Equal("Skier21", ShownScores()[0].UserName);
            Tap(game, PREV);
            Tap(game, PREV);
            Tap(game, PREV);
            Assert.Equal("Skier1", ShownScores()[0].UserName);

            Tap(game, FINDME);
            // Skier14 is on the page of ranks 11 to 20, so it starts at Skier11.
            Assert.Equal("Skier11", ShownScores()[0].UserName);

            // The first tap closes the table, the second starts a run.
            Tap(game, PLAY);
            Tap(game, PLAY);
            Assert.False(Player.Global.IsDemoMode());
        }

        [Fact]
        public void TrialUnlockOpensTheMarketplaceOnceUntilResumed()
        {
            MainGameMode game = NewGame();
            Tap(game, UNLOCK);
            // A second tap opens nothing more while the first opening stands.
            Tap(game, UNLOCK);
            Assert.Equal(1, ConsoleLines("Marketplace"));

            game.Suspend();
            // Resuming rearms the Unlock button.
            game.Resume();
            Tap(game, UNLOCK);
            Assert.Equal(2, ConsoleLines("Marketplace"));

            // The full game has no Unlock button.
            Guide.SimulateTrialMode = false;
            game = NewGame();
            Tap(game, UNLOCK);
            Assert.Equal(2, ConsoleLines("Marketplace"));
            Assert.True(Player.Global.IsDemoMode());
        }

        [Fact]
        public void BackOnTheMainMenuClosesTheGame()
        {
            using (Main main = new Main())
            {
                bool exiting = false;
                main.Exiting += (sender, args) => exiting = true;
                MainGameMode game = NewGame();

                GamePad.PressBack();
                game.Update(DT);
                // Back is read by the mode's update, but the game only exits when Main's loop runs
                // a tick.
                main.Tick();

                Assert.True(exiting);
            }
        }

        [Fact]
        public void MenuBoxFiresOnlyInsideAndAfterAReleaseSinceFocus()
        {
            int fired = 0;
            // Covers x from 40 to 440 and y from 625 to 700.
            MenuTestBox box = new MenuTestBox("Box", new Rectangle(40, 625, 400, 75));
            box.MenuActivated += sender => fired++;

            TouchPanel.SetFinger(new Vector2(240, 660));
            // A finger already down when watching starts does not fire.
            box.Update(DT, false);
            Assert.Equal(0, fired);

            TouchPanel.SetFinger(null);
            box.Update(DT, false);
            TouchPanel.SetFinger(new Vector2(40, 660));
            box.Update(DT, false);
            // x = 40 is treated as outside the box, 41 as inside.
            Assert.Equal(0, fired);
            TouchPanel.SetFinger(new Vector2(41, 660));
            box.Update(DT, false);
            // The finger was not lifted between 40 and 41; the release two frames earlier is
            // enough to arm the box.
            Assert.Equal(1, fired);
            // Held, it does not fire again.
            box.Update(DT, false);
            Assert.Equal(1, fired);

            // Gaining focus again requires a fresh release before the held finger can fire.
            box.FocusGained();
            box.Update(DT, false);
            Assert.Equal(1, fired);
        }
    }
}
