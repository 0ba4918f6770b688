/*
 * Runs the single game screen: a skier, obstacles and a spawner that advance each frame, with menu
 * overlays for the main menu, pause, restart, instructions and high scores. Update and Draw choose
 * what is active from three flags (m_showHighScore, m_showInstructions, m_paused) together with
 * the player's demo and dead states, checked in a fixed order of precedence. Button handlers flip
 * those flags and move focus between the MenuUIManager instances, and Reset rebuilds the player
 * and clears obstacles and the spawner. The accelerometer callback stores the latest reading in a
 * static field that the static Accelerometer property exposes. When the player dies, the distance
 * travelled becomes a score that is passed to Main.SetScore, which stores a new best locally and
 * submits the score to the leaderboard.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Input;
using Microsoft.Devices.Sensors;
using DALROVIO;


namespace Ski
{
    public class MainGameMode : GameMode
    {

        /// <summary>
        /// Four of the five menus live here; only the one matching the current flag and player
        /// state receives Update each frame.
        /// </summary>
        MenuUIManager m_mainMenu;
        MenuUIManager m_restartMenu;
        MenuUIManager m_pauseMenu;
        MenuUIManager m_instructionMenu;


        /// <summary>
        /// Set once the marketplace has been opened so repeated taps do nothing; Resume clears it
        /// so the button works again after the app returns.
        /// </summary>
        bool m_marketPlace;

        Accelerometer m_accelerometer;
        /// <summary>
        /// Static so the reading can be read through the static Accelerometer property without a
        /// MainGameMode instance; it holds whatever the last sensor callback wrote.
        /// </summary>
        static Vector3 s_accelReading;

        Player m_player;
        Camera m_gameCamera;
        /// <summary>
        /// Accumulates DownHillSpeed * dt while a run is live; scores are (int)distance / 10, so
        /// 1234.7 becomes 1234 and then 123.
        /// </summary>
        float m_distanceTravled;
        /// <summary>
        /// Starts true, so nothing advances until Resume clears it.
        /// </summary>
        bool m_suspended = true;

        bool m_paused;

        //Used to ignore initial buttin release which ocurrs when moving from other menus
        bool m_intialRelease;

        //Put instructions screen here so can render underlying game
        bool m_showInstructions;

        //High scores
        bool m_showHighScore;
        MenuUIManager m_highScoreMenu;


        /// <summary>
        /// Obstacles and the spawner are reset before the player and camera are built, so a new
        /// mode never inherits objects from an earlier one.
        /// </summary>
        public MainGameMode()
        {
            Obstacle.Reset();
            m_player = new Player();
            m_player.OnDeath += new Player.OnDeathHandler(m_player_OnDeath);
            m_gameCamera = new Camera();
            m_distanceTravled = 0.0f;

            m_accelerometer = new Accelerometer();
            // A 20 ms interval asks for about 50 readings per second.
            m_accelerometer.TimeBetweenUpdates = System.TimeSpan.FromMilliseconds( 20 );
            m_accelerometer.CurrentValueChanged += new System.EventHandler<SensorReadingEventArgs<AccelerometerReading>>(m_accelerometer_CurrentValueChanged);
            ObjectSpawner.Reset();

            m_mainMenu = new MenuUIManager();

            // The unlock button exists only in trial mode, so the main menu has three or four
            // items.
            if( Guide.IsTrialMode == true )
            {
                // Main menu buttons stack at y 355, 445, 535 and 625: 75 pixels tall with a 90
                // pixel pitch.
                MenuTestBox buyButton = new MenuTestBox( "Unlock Full Game", new Rectangle( 40, 355, 400, 75 ) );
                buyButton.MenuActivated += new MenuTestBox.MenuActivatedHandler( buyButton_MenuActivated );
                m_mainMenu.AddMenuItem( buyButton );
            }

            MenuTestBox highScore = new MenuTestBox("High Score", new Rectangle(40, 445, 400, 75));
            highScore.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScore_MenuActivated);
            m_mainMenu.AddMenuItem(highScore);

            MenuTestBox instructionsButton = new MenuTestBox("Instructions", new Rectangle(40, 535, 400, 75));
            instructionsButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(instructionsButton_MenuActivated);
            m_mainMenu.AddMenuItem(instructionsButton);

            MenuTestBox playButton = new MenuTestBox("Play", new Rectangle(40, 625, 400, 75));
            playButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(playButton_MenuActivated);
            m_mainMenu.AddMenuItem(playButton);

            m_pauseMenu = new MenuUIManager();
            // Continue sits at the same spot as Play and Restart (y 625), so the bottom slot
            // always moves forward.
            MenuTestBox pauseContinueButton = new MenuTestBox("Continue", new Rectangle(40, 625, 400, 75));
            pauseContinueButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(continueButton_MenuActivated);
            m_pauseMenu.AddMenuItem(pauseContinueButton);
            MenuTestBox pausebackButton = new MenuTestBox("Main Menu", new Rectangle(40, 535, 400, 75));
            pausebackButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(mainmenu_MenuActivated);
            m_pauseMenu.AddMenuItem(pausebackButton);


            m_restartMenu = new MenuUIManager();

            MenuTestBox restartButton = new MenuTestBox("Restart", new Rectangle(40, 625, 400, 75));
            // Restart reuses the Play handler, so restarting is the same Reset plus ExitDemoMode.
            restartButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(playButton_MenuActivated);
            m_restartMenu.AddMenuItem(restartButton);
            MenuTestBox restartHighScore = new MenuTestBox("High Score", new Rectangle(40, 535, 400, 75));
            restartHighScore.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScore_MenuActivated);
            m_restartMenu.AddMenuItem(restartHighScore);

            m_instructionMenu = new MenuUIManager();
            MenuTestBox backButton = new MenuTestBox("Back", new Rectangle(40, 625, 400, 75));
            backButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(backButton_MenuActivated);
            m_instructionMenu.AddMenuItem(backButton);

            m_highScoreMenu = new MenuUIManager();
            MenuTestBox highScoreBackButton = new MenuTestBox("Back", new Rectangle(40, 625, 400, 75));
            highScoreBackButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScorebackButton_MenuActivated);
            m_highScoreMenu.AddMenuItem(highScoreBackButton);
            // Prev, Find Me and Next share one row at y 535, above Back.
            MenuTestBox highScorePrevButton = new MenuTestBox("<-", new Rectangle(40, 535, 75, 75));
            highScorePrevButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScorePrevButton_MenuActivated);
            m_highScoreMenu.AddMenuItem(highScorePrevButton);
            MenuTestBox highScoreNextButton = new MenuTestBox("->", new Rectangle(375, 535, 75, 75));
            highScoreNextButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScoreNextButton_MenuActivated);
            m_highScoreMenu.AddMenuItem(highScoreNextButton);
            MenuTestBox highScoreFindMeButton = new MenuTestBox("Find Me", new Rectangle(150, 535, 200, 75));
            highScoreFindMeButton.MenuActivated += new MenuTestBox.MenuActivatedHandler(highScoreFindMeButton_MenuActivated);
            m_highScoreMenu.AddMenuItem(highScoreFindMeButton);
        }

        /// <summary>
        /// A live run comes back paused rather than running. Demo or dead states come back
        /// unpaused, because they already show a menu.
        /// </summary>
        public override void Resume()
        {
            m_suspended = false;
            m_paused = !m_player.IsDemoMode() && !m_player.IsDead;
            m_intialRelease = false;
            m_accelerometer.Start();
            m_marketPlace = false; //reset

        }

        /// <summary>
        /// Pauses first and marks the mode suspended so Update stops moving the world, then stops
        /// the sensor and lets the player suspend its own state.
        /// </summary>
        public override void Suspend()
        {
            m_paused = true;
            m_intialRelease = false;
            m_suspended = true;
            m_accelerometer.Stop();
            m_player.Suspend();
        }


        public override void Update( float dt )
        {
            // Back is handled in precedence order: close instructions, close high scores, leave
            // pause, exit from the main menu, restart after death, otherwise pause the live run.
            if( GamePad.GetState( PlayerIndex.One ).Buttons.Back == ButtonState.Pressed )
            {
                if( m_showInstructions == true )
                {
                    backButton_MenuActivated( null );
                }
                else if( m_showHighScore == true )
                {
                    highScorebackButton_MenuActivated(null);
                }
                else if( m_paused == true )
                {
                    continueButton_MenuActivated( null );
                }
                else if( m_player.IsDemoMode() == true )
                {
                    // The app exits only when Back is pressed on the main menu.
                    Main.GetMain().Exit();
                }
                else if( m_player.IsDead == true )
                {
                    Reset();
                }
                else
                {
                    m_paused = true;
                }
            }

            // Only one of these menus is updated per frame, so hidden menus never react to
            // touches.
            if (m_showHighScore == true )
            {
                m_highScoreMenu.Update( dt );
            }
            else if( m_showInstructions == true )
            {
                m_instructionMenu.Update( dt );
            }
            else if( m_player.IsDemoMode() == true )
            {
                m_mainMenu.Update( dt );
            }
            else if( m_player.IsDead == true && m_paused == false )
            {
                m_restartMenu.Update( dt );
            }


            // This block runs after the menu chain, so the pause menu can be updated in the same
            // frame as another menu.
            if( m_player.IsDead == true )
            {
                if( m_paused )
                {
                    m_pauseMenu.Update( dt );
                }
            }
            else
            {
                // Demo mode counts as not dead, so the world keeps moving behind the main menu as
                // long as nothing is paused or suspended.
                if (m_suspended == false && m_paused == false)
                {


                    
                    // Distance is added before the player updates, so it uses the speed from the
                    // previous frame.
                    m_distanceTravled += m_player.DownHillSpeed * dt;


                    m_player.Update(dt);
                    Obstacle.UpdateAll(dt, m_player.DownHillSpeed);

                    // The spawner receives the distance covered this frame, not the elapsed time.
                    ObjectSpawner.Update( m_player.DownHillSpeed * dt );



                }
                else if( m_paused == true )
                {
                    m_pauseMenu.Update( dt );
                }

            }
        }

        public override void Draw( GraphicsDevice gd, SpriteBatch sb, float dt )
        {
            // Everything is redrawn from a white clear each frame, and the menus are layered over
            // the world.
            gd.Clear(Color.White);
                    

        
                sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                
                m_player.Draw(sb);
                Obstacle.DrawAll(sb);
                    PrimDraw.DrawDebugPrims( sb, null);

                // The running score appears only during a real run, not on the demo screen or
                // after death.
                if (m_player.IsDemoMode() == false && m_player.IsDead == false)
                {
                    int score = (int)m_distanceTravled / 10;

                    // Main's trial banner covers the top 80 pixels, so the score drops from y 25
                    // to y 100 while the ad is visible.
                    if (Main.AdActive() == true)
                    {
                        PrimDraw.DrawText(sb, score.ToString(), new Vector2(400, 100), Color.Black);
                    }
                    else
                    {
                        PrimDraw.DrawText(sb, score.ToString(), new Vector2(400, 25), Color.Black);
                    }
                }
                       
                sb.End();


                //Menu rendering
                if (m_paused == true || m_player.IsDead == true || m_player.IsDemoMode() == true || m_showInstructions == true || m_showHighScore == true )
                {
                    sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                    PrimDraw.FillScreen( sb, 0.5f);

                    sb.End();

                    // The pause header is skipped under the high score table so the two don't
                    // overlap.
                    if( m_paused == true && m_showHighScore == false)
                    {
                        sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                        PrimDraw.DrawText( sb, "High Score = " + Main.HighScore.ToString(), new Vector2(240, 150), Color.White );

                        if( m_player.IsDemoMode() == false )
                        {
                            m_pauseMenu.Draw( gd, sb, dt );
                        }
                        

                        sb.End();
                    }
                }

                // This chain sets precedence: high scores, then instructions, then the death
                // screen, then the main menu.
                if( m_showHighScore == true )
                {
                    sb.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );

                    Main.DrawHighScore( sb );
                    m_highScoreMenu.Draw( gd, sb, dt );

                    sb.End();
                }
                else if (m_showInstructions == true)
                {
                    sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                    PrimDraw.DrawText( sb, "SKI SKI SKI", new Vector2(240, 150), Color.White );
                    PrimDraw.DrawText( sb, "Tilt to steer", new Vector2(240, 300), Color.White );
                    PrimDraw.DrawText( sb, "Touch screen to go", new Vector2(240, 400), Color.White );
                    PrimDraw.DrawText( sb, "faster", new Vector2(240, 500), Color.White );
                    PrimDraw.DrawText( sb, "galteZa Games", new Vector2(240, 750), Color.White );

                    m_instructionMenu.Draw(gd, sb, dt);

                    sb.End();
                }
                else if (m_player.IsDead == true && m_paused == false)
                {
                    sb.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                    // Uses the same formula as m_player_OnDeath, so the score shown matches the
                    // score that was submitted.
                    int score = (int)m_distanceTravled / 10;
                    PrimDraw.DrawText( sb, "Your Score = " + score, new Vector2(240, 250), Color.White );
                    PrimDraw.DrawText( sb, "High Score = " + Main.HighScore.ToString(), new Vector2(240, 150), Color.White );

                    m_restartMenu.Draw( gd, sb, dt );

                    sb.End();
                }
                else if( m_player.IsDemoMode() == true )
                {
                    sb.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend );

                    m_mainMenu.Draw( gd, sb, dt );

                    PrimDraw.DrawText( sb, "SKI SKI SKI", new Vector2(240, 150), Color.White );
                    // Main.UserName is non-null once a name was loaded from storage at start or
                    // entered at the first score.
                    if( Main.UserName != null )
                    {
                        PrimDraw.DrawText(sb, "Welcome back", new Vector2(240, 250), Color.White);
                        PrimDraw.DrawText( sb, Main.UserName, new Vector2( 240, 300 ), Color.White );
                    }

                    PrimDraw.DrawText( sb, "galteZa Games", new Vector2( 240, 750 ), Color.White );

                    sb.End();
                }
        }

        private void m_accelerometer_CurrentValueChanged(object sender, SensorReadingEventArgs<AccelerometerReading> e)
        {
            // Only the raw acceleration vector is kept, with no smoothing; each callback
            // overwrites it.
            s_accelReading = e.SensorReading.Acceleration;
        }

        public static Vector3 Accelerometer { get { return s_accelReading; } }

        /// <summary>
        /// Reachable from both the main and restart menus, so both lose focus. HighScoreReset
        /// clears the shown table and requests page 1.
        /// </summary>
        void highScore_MenuActivated( MenuTestBox sender )
        {
            Main.HighScoreReset();
            m_showHighScore = true;
            m_mainMenu.FocusLost();
            m_restartMenu.FocusLost();
            m_highScoreMenu.FocusGained();
        }

        void highScorebackButton_MenuActivated( MenuTestBox sender )
        {
            m_showHighScore = false;
            m_highScoreMenu.FocusLost();
        }

        void highScorePrevButton_MenuActivated( MenuTestBox sender )
        {
            // Paging and Find Me go through Main, which owns the leaderboard state and ignores a
            // request while the table is empty.
            Main.HighScorePrev();
        }

        void highScoreNextButton_MenuActivated( MenuTestBox sender )
        {
            Main.HighScoreNext();
        }

        void highScoreFindMeButton_MenuActivated( MenuTestBox sender )
        {
            Main.HighScoreUser();
        }

        /// <summary>
        /// The m_marketPlace guard keeps repeated taps from opening the marketplace again until
        /// Resume resets it.
        /// </summary>
        private void buyButton_MenuActivated( MenuTestBox sender )
        {
            if( m_marketPlace == false )
            {
                Guide.ShowMarketplace( PlayerIndex.One );
                m_marketPlace = true;
            }

        }

        private void instructionsButton_MenuActivated( MenuTestBox sender )
        {
            m_showInstructions = true;
            m_mainMenu.FocusLost();
            m_instructionMenu.FocusGained();
        }

        private void backButton_MenuActivated( MenuTestBox sender )
        {
            m_showInstructions = false;
            m_instructionMenu.FocusLost();
            m_mainMenu.FocusGained();
        }

        /// <summary>
        /// Reset gives a fresh player. Clearing m_paused afterwards lets the demo run behind the
        /// main menu.
        /// </summary>
        private void mainmenu_MenuActivated( MenuTestBox sender )
        {
            Reset();
            m_paused = false;
            m_pauseMenu.FocusLost();
            m_mainMenu.FocusGained();
        }

        /// <summary>
        /// A dead player returns to the restart menu; a live player resumes its own state.
        /// </summary>
        private void continueButton_MenuActivated( MenuTestBox sender )
        {
            m_paused = false;
            m_pauseMenu.FocusLost();
            if( m_player.IsDead == true )
            {
                m_restartMenu.FocusGained();
            }
            else
            {
                m_player.Resume();
            }
        }

        /// <summary>
        /// ExitDemoMode must come after Reset, because Reset replaces m_player with a new instance.
        /// </summary>
        private void playButton_MenuActivated(MenuTestBox sender)
        {
            Reset();
            m_player.ExitDemoMode();
        }

        /// <summary>
        /// Each Reset creates a new Player, so OnDeath has to be subscribed again or deaths would
        /// no longer record scores.
        /// </summary>
        private void Reset()
        {
            m_restartMenu.FocusLost();

            m_distanceTravled = 0.0f;
            Obstacle.Reset();
            ObjectSpawner.Reset();

            m_player = new Player();
            m_player.OnDeath += new Player.OnDeathHandler(m_player_OnDeath);

        }

        private void m_player_OnDeath( Player player )
        {
            // Integer division truncates, so a distance of 59.9 scores 5. SetScore saves it
            // locally only if it beats the stored best, but submits it to the leaderboard either
            // way.
            int score = (int)m_distanceTravled / 10;
            Main.SetScore( score );
        }

    }

   
}
