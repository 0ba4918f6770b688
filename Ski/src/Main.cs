#region Using Statements
using System.Net.NetworkInformation;
using System;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using DALROVIO;
using Mogade;
using Mogade.WindowsPhone;
#endregion


namespace Ski
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Main : Microsoft.Xna.Framework.Game
    {
        static Main s_game = null;
        GraphicsDeviceManager m_graphics;
        SpriteBatch m_spriteBatch;
        const int RecPerPage = 10;
        const string GameKey = "YOUR_MOGADE_GAME_KEY";

        /// <summary>
        /// It's very important to keep this a secret.
        /// </summary>
        const string Secret = "YOUR_MOGADE_SECRET";

        /// <summary>
        /// Just to make reading the code easier, we've setup some variables. 
        /// </summary>
        const string LeaderBoardKey = "YOUR_LEADERBOARD_KEY";

        static int s_currentPage = 0;
        

        static string m_MGD_UserName = null;
        static string s_scoreState = "Initializing...";

        static IMogadeClient _client;
        static LeaderboardScores s_lastScores;

        static Microsoft.Advertising.Mobile.Xna.AdGameComponent s_adGameComponent;
        const string AD_APPLICATIONID = "YOUR_AD_APPLICATION_ID";
        const string AD_UNITID = "YOUR_AD_UNIT_ID";

        static Microsoft.Advertising.Mobile.Xna.DrawableAd s_bannerAd;

        public static Main GetMain()
        {
            return s_game;
        }

        
        public static IMogadeClient MClient
        {
            get
            {
                if( _client == null )
                {
                    _client = CreateClient();
                }

                return _client;
            }
        }

        private static IMogadeClient CreateClient()
        {
            MogadeConfiguration.Configuration( c =>
            {
                c.UsingUniqueIdStrategy( UniqueIdStrategy.MacAddress );
            } );
            _client = MogadeClient.Initialize( GameKey, Secret );
            if( NetworkInterface.GetIsNetworkAvailable() )
            {
                _client.LogApplicationStart();
            }
            return _client;
        }

        private static void ScoreResponseHandler( Response<SavedScore> r )
        {
            if( r.Success == false )
            {
                s_scoreState = "Error: Connection problem.";
                return;
            }

            s_scoreState = "Score Saved.";
            // Straight to the player's page: HighScoreUser waits on a shown table, and the save
            // may have cleared it.
            MClient.GetRank( LeaderBoardKey, m_MGD_UserName, LeaderboardScope.Overall, UserRank );
        }

        static void OverallScoresRetrieved( Response<LeaderboardScores> r )
        {
            if ( r.Success == false )
            {
                s_lastScores = null;
                s_scoreState = "Error: Connection problem.";
                return;
            }

            if( r.Data.Scores.Count == 0 && s_currentPage != r.Data.Page )
            {
                MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, s_currentPage, RecPerPage, OverallScoresRetrieved );
                return;
            }

            s_lastScores = r.Data;
            s_currentPage = r.Data.Page;
        }     

        static void ProcessUserNameAndUpdateScore(IAsyncResult result)
        {
            if (result.IsCompleted == true)
            {
                m_MGD_UserName = Guide.EndShowKeyboardInput(result);

                if ((m_MGD_UserName != null) && (result.AsyncState is Int32))
                {
                    using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        using (var stream = userStore.OpenFile(@"userName", System.IO.FileMode.Create))
                        {
                            using (var sw = new System.IO.StreamWriter(stream))
                            {
                                sw.Write(m_MGD_UserName);
                            }
                        }
                    }

                    var score = new Score { UserName = m_MGD_UserName, Points = (Int32)result.AsyncState };
                    Main.MClient.SaveScore(Main.LeaderBoardKey, score, r => ScoreResponseHandler(r));
                }
            }
            else
            {
                s_scoreState = "Error: Connection problem.";
            }
        }


        

        public static string UserName
        {
            get
            {
                return m_MGD_UserName;
            }
        }

        public static void DrawHighScore( SpriteBatch sb )
        {
            Int32 Ypos = 125;

            PrimDraw.DrawTextScaled(0.5f, sb, "   RANK       NAME            SCORE   ", new Vector2( 240, Ypos ), Color.White );
            Ypos += 30;
            PrimDraw.DrawTextScaled( 0.5f, sb, "-------- -------------------- --------", new Vector2( 240, Ypos ), Color.White );
            Ypos += 30;
            Int32 Rank = 0;

            if( s_lastScores != null && s_lastScores.Scores != null )
            {
                Rank = ( s_lastScores.Page - 1 ) * RecPerPage + 1;
                String text;

                foreach( var score in s_lastScores.Scores )
	            {
                    text =  string.Format( "{0,8} {1,-20} {2,-8}",  Rank, score.UserName, score.Points );

                    if (score.UserName == m_MGD_UserName)
                    {
                        PrimDraw.DrawTextScaled(0.5f, sb, text, new Vector2(240, Ypos), Color.Green);
                    }
                    else
                    {
                        PrimDraw.DrawTextScaled(0.5f, sb, text, new Vector2(240, Ypos), Color.White);
                    }

                    Ypos += 30;
                    Rank += 1;
	            }
            }
            else
            {
                PrimDraw.DrawTextScaled( 0.5f, sb, s_scoreState, new Vector2( 240, Ypos ), Color.White );
            }
        }

        public static void HighScoreNext() // This stuff does not quite fit in MainGameMode since it involves updating static variables and using Mogade
        {
            if( s_lastScores != null )
            {
                s_lastScores = null;
                s_scoreState = "Loading...";
                MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, s_currentPage + 1, RecPerPage, r => OverallScoresRetrieved( r ) );
            }
        }

        /// <summary>
        /// Go to previous high score page
        /// </summary>
        public static void HighScorePrev()
        {
            if( s_lastScores != null )
            {
                s_scoreState = "Loading...";
                s_lastScores = null;
                if( s_currentPage > 1 )
                {
                    MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, s_currentPage - 1, RecPerPage, r => OverallScoresRetrieved( r ) );
                }
                else
                {
                    MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, 1, RecPerPage, r => OverallScoresRetrieved( r ) );
                }
            }
        }

        /// <summary>
        /// Go to page for current player
        /// </summary>
        public static void HighScoreUser()
        {
            if( s_lastScores != null ) {
                if( m_MGD_UserName != null ) {
                    s_scoreState = "Loading...";
                    s_lastScores = null;
                    MClient.GetRank( LeaderBoardKey, m_MGD_UserName, LeaderboardScope.Overall, r => UserRank( r ) );
                }
            }
        }

        /// <summary>
        /// Go to first page of high score
        /// </summary>
        public static void HighScoreReset()
        {
            s_scoreState = "Loading...";
            s_lastScores = null;
            MClient.GetLeaderboard(LeaderBoardKey, LeaderboardScope.Overall, 1, RecPerPage, r => OverallScoresRetrieved( r ) );
        }

        /// <summary>
        /// Get page for current user
        /// </summary>
        /// <param name="r"></param>
        static void UserRank( Response<int> r )
        {
            if( r.Success == false )
            {
                s_scoreState = "Error: Connection problem.";
                return;
            }

            Int32 userRank = ( r.Data - 1 ) / RecPerPage + 1;
            MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, userRank, RecPerPage, rr => OverallScoresRetrieved( rr ) );
        }

        public static bool AdActive()
        {
            return ( s_bannerAd != null && s_bannerAd.Visible == true );
        }

        static int s_HighScore = 0;
        public static void SetScore( Int32 newScore )
        {
            if( newScore > s_HighScore )
            {
                s_HighScore = newScore;
                using( IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication() )
                {
                    using( var stream = userStore.OpenFile( @"HighScore", System.IO.FileMode.Create ) )
                    {
                        using( var writer = new System.IO.BinaryWriter( stream ) )
                        {
                            writer.Write( s_HighScore );
                        }
                    }
                }
            }

            if (m_MGD_UserName == null)
            {
                if( Guide.IsVisible == false )
                {
                    AsyncCallback resultCallback = ProcessUserNameAndUpdateScore;
                    Guide.BeginShowKeyboardInput( Microsoft.Xna.Framework.PlayerIndex.One, "Enter your name", "This is your display name for your high score.", "", resultCallback, newScore );
                }
            }
            else
            {
                var score = new Score { UserName = m_MGD_UserName, Points = newScore };
                s_lastScores = null;
                s_scoreState = "Saving New Score...";
                MClient.SaveScore( LeaderBoardKey, score, r => ScoreResponseHandler( r ) );
            }
        }

        public static int HighScore { get { return s_HighScore; } }

        public Main()
        {
            s_game = this;
            m_graphics = new GraphicsDeviceManager(this);
            m_graphics.PreferredBackBufferHeight = 800;
            m_graphics.PreferredBackBufferWidth = 480;
            
            Content.RootDirectory = "Content";

            Microsoft.Advertising.Mobile.Xna.AdGameComponent.Initialize(this, AD_APPLICATIONID);
            s_adGameComponent = Microsoft.Advertising.Mobile.Xna.AdGameComponent.Current;
            Components.Add(s_adGameComponent);

            // Framerate differs between platforms.
            TargetElapsedTime = TimeSpan.FromTicks(333333);
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            using( var userStore = IsolatedStorageFile.GetUserStoreForApplication() )
            {
                if( userStore.FileExists( "HighScore" ) )
                {
                    try
                    {
                        using( var stream = userStore.OpenFile( @"HighScore", System.IO.FileMode.Open ) )
                        {
                            using( var reader = new System.IO.BinaryReader( stream ) )
                            {
                                s_HighScore = reader.ReadInt32();
                            }
                        }
                    }
                    catch( Exception e )
                    {
                    }
                }
            }


            Vector2 ScreenDimentions = new Vector2();
            ScreenDimentions.X = GraphicsDevice.Viewport.Width / 2;
            ScreenDimentions.Y = GraphicsDevice.Viewport.Height / 2;
            Camera.SetCameraHalfScreen(ScreenDimentions);

            GameMode.SetCurrentGameMod(new MainGameMode());

            // Banner is 80 pixels high and as wide as the screen. For a list of the supported sizes and the ad control size, see http://go.microsoft.com/fwlink/?LinkId=206974.
            if (Guide.IsTrialMode == true) 
            {
                s_bannerAd = s_adGameComponent.CreateAd(AD_UNITID, new Rectangle(0, 0, GraphicsDevice.Viewport.Bounds.Width, 80 ));
                // You can, optionally, use the BorderEnabled property to specify whether the author and advertisement should be outlined with a black border.  
                // This can be useful if your game presents a light background, where the white text can prove hard to read.
                s_bannerAd.BorderEnabled = true;
            }



            base.Initialize();

            using( IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication() )
            {
                if( userStore.FileExists( "userName" ) )
                {
                    using( var stream = userStore.OpenFile( @"userName", System.IO.FileMode.Open ) )
                    {
                        using( var sr = new System.IO.StreamReader( stream ) )
                        {
                            m_MGD_UserName = sr.ReadLine();
                        }
                    }
                }
            }

            MClient.GetLeaderboard( LeaderBoardKey, LeaderboardScope.Overall, 1, RecPerPage, r => OverallScoresRetrieved( r ) );
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            m_spriteBatch = new SpriteBatch(GraphicsDevice);

#if !DEBUG // Show splash screen for release of the game. In debug this it too annoying
            DALROVIO.SplashScreen.Start( Content.Load<Texture2D>( "SkiSplash" ), DoLoadContent, 3.0f );
#else
            DoLoadContent();
#endif
        }

        private void DoLoadContent() //Things that might take time
        {
            PrimDraw.Init(GraphicsDevice, Content.Load<SpriteFont>("DefaultFont"));

            Texture2D PlayerTex = Content.Load<Texture2D>("player");
            SoundEffect PlayerHitRockSFX = null;
            Player.Init(PlayerTex, PlayerHitRockSFX);

            Texture2D TreeAtlantTexture = Content.Load<Texture2D>("obstacles");
            Obstacle.Init(TreeAtlantTexture);
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            float dt = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            if( DALROVIO.SplashScreen.IsActive() == false )
            {
                GameMode.UpdateCurrentGame( dt ); 
            }
            else
            {
                DALROVIO.SplashScreen.Update( dt );
            }
            
                    


            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
           

            if( DALROVIO.SplashScreen.IsActive() == false )
            {
                float dt = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                GameMode.DrawCurrentGame( GraphicsDevice, m_spriteBatch, dt );
            }
            else
            {
                DALROVIO.SplashScreen.Draw( GraphicsDevice, m_spriteBatch );
            }

            base.Draw(gameTime);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            if( GameMode.CurrentGameMode != null )
            {
                GameMode.CurrentGameMode.Suspend();
            }
            base.OnDeactivated(sender, args);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            if( GameMode.CurrentGameMode != null )
            {
                GameMode.CurrentGameMode.Resume();
            }
            base.OnActivated(sender, args);
        }
    }

 

}
