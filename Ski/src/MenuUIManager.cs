/*
 * Keeps menu items in the order they were added and forwards each frame's Update and Draw, plus
 * focus changes, to all of them. It always passes selected as false, so every item draws white.
 * Each item polls touch itself, so one finger can hit-test against every item in the same frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Ski
{
    public class MenuUIManager
    {
        /// <summary>
        /// No method removes items, so the list only grows for the life of the manager.
        /// </summary>
        List<MenuUI> m_MenuItems = new List<MenuUI>();
       

        public void AddMenuItem(MenuUI newItem)
        {
            m_MenuItems.Add(newItem);
        }

        public void Update(float dt)
        {
            foreach (MenuUI menu in m_MenuItems)
            {
                menu.Update(dt, false);
            }
        }

        public void FocusGained()
        {
            foreach (MenuUI menu in m_MenuItems)
            {
                menu.FocusGained();
            }
        }

        public void FocusLost()
        {
            foreach (MenuUI menu in m_MenuItems)
            {
                menu.FocusLost();
            }
        }

        public void Draw(GraphicsDevice gd, SpriteBatch sb, float dt)
        {
            foreach (MenuUI menu in m_MenuItems)
            {
                menu.Draw(gd, sb, dt, false);
            }
        }
       

    }
}
