using DALROVIO;
using Microsoft.Xna.Framework;
using Ski;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ski.Tests
{
    /// <summary>
    /// An obstacle that only reports where it is, so a test can watch the slope scroll.
    /// </summary>
    class Marker : Obstacle
    {
        public Marker(float xPos, float yPos)
            : base(xPos, yPos)
        {
        }

        public float Y { get { return m_YPos; } }

        protected override void OnCollision(Player player) { }
        protected override int SPRITEWIDTH { get { return 64; } }
        protected override int SPRITEHEIGHT { get { return 64; } }
        protected override int DRAWOFFSETX { get { return 32; } }
        protected override int DRAWOFFSETY { get { return 32; } }
        protected override int DRAWSRCOFFSETX { get { return 0; } }
        protected override int DRAWSRCOFFSETY { get { return 0; } }
        protected override int COLLISIONHALFWIDTH { get { return 1; } }
        protected override int COLLISIONHALFHEIGHT { get { return 1; } }
        protected override bool ISFLOOROBJ { get { return true; } }
    }

    public class SkiTests
    {
        const float DT = 1.0f / 30.0f;

        static MainGameMode NewGame()
        {
            MainGameMode game = new MainGameMode();
            GameMode.SetCurrentGameMod(game);
            return game;
        }

        static void Run(MainGameMode game, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                game.Update(DT);
            }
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
    }
}
