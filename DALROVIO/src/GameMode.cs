/*
 * Holds one process-wide current game mode and forwards per-frame update and draw calls to it.
 * Switching modes suspends the old mode and then resumes the new one. While no mode is set, the
 * forwarding calls do nothing.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DALROVIO
{
	public abstract class GameMode
	{	
		public abstract void Resume();
		public abstract void Suspend();
        public abstract void Update(float dt);
        public abstract void Draw(GraphicsDevice gd,SpriteBatch sb,  float dt);

        private static GameMode m_currentGameMode;

        public static GameMode CurrentGameMode 
		{ get { return m_currentGameMode; } }
		
		/// <summary>
		/// Setting the current mode again is a no-op, so Suspend/Resume never run on the same
		/// instance. The new mode resumes before the field changes, so during Resume,
		/// CurrentGameMode still returns the previous mode.
		/// </summary>
		public static void SetCurrentGameMod( GameMode newGM)
		{
			if( m_currentGameMode==newGM)
				return;
			if(m_currentGameMode!=null)
				m_currentGameMode.Suspend();
			newGM.Resume();
			m_currentGameMode = newGM;
		}
		
		
        public static void UpdateCurrentGame(float dt)
        {
            if (m_currentGameMode != null)
                m_currentGameMode.Update(dt);

        }

        public static void DrawCurrentGame(GraphicsDevice gd,SpriteBatch sb,float dt)
        {
            if (m_currentGameMode != null)
                m_currentGameMode.Draw(gd,sb, dt);
        }
	}
}
