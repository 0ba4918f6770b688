/*
 * Bottom menu bar used when no other layer is pushed. Fixed default items sit at the left, and
 * items gathered from selected units sit at the right. SelectionUpdated rebuilds the unit items,
 * chooses the current item and sets every item's anchor position; AddDefaultItem reruns it for the
 * present selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DALROVIO
{
    public class DefaultMenuLayer : MenuLayer
    {

        MenuItem m_currentItem;
        public MenuItem CurrentItem
        {
            get { return m_currentItem; }
            set { m_currentItem = value; }
        }

        /// <summary>
        /// Builds a new list on each call with default items first, so adding to the result does
        /// not change the layer.
        /// </summary>
        public List<MenuItem> Items
        {
            get
            {
                List<MenuItem> combined = new List<MenuItem>();
                combined.AddRange(m_defaultMenuItems);
                combined.AddRange(m_menuItems);
                return combined;
            }
        }
        List<MenuItem> m_menuItems = new List<MenuItem>();
        List<MenuItem> m_defaultMenuItems = new List<MenuItem>();

        public void SelectionUpdated(List<GameUnit> units, bool isActiveLayer)
        {
            if (!isActiveLayer)
                return;

            MenuItem currentMenuItem = m_currentItem;

            m_menuItems.Clear();
            // A default item stays current across selection changes; any other current item is
            // dropped here and may be restored below.
            if (!m_defaultMenuItems.Contains(m_currentItem))
                m_currentItem = null;

            int highestPriority = 0;

            foreach (GameUnit unit in units)
            {
                MenuSource sourceUnit = unit as MenuSource;
                if (sourceUnit != null)
                {
                    List<MenuItem> ItemsFromUnit = sourceUnit.GetMenuItems();

                    foreach (MenuItem item in ItemsFromUnit)
                    {
                        if (!m_menuItems.Contains(item))
                        {
                            m_menuItems.Add(item);

                            // Because the test is strict and starts from 0, items with
                            // DefaultPriority 0 or lower are never picked automatically; the
                            // highest wins unless a default item is current.
                            if (item.DefaultPriority > highestPriority)
                            {
                                if (!m_defaultMenuItems.Contains(m_currentItem))
                                    m_currentItem = item;
                                highestPriority = item.DefaultPriority;
                            }
                            if (item == currentMenuItem)
                            {
                                m_currentItem = item;
                                // If a unit still offers the previously current item, that item
                                // wins, and MaxValue stops any later item from replacing it.
                                highestPriority = Int32.MaxValue;
                            }
                        }
                    }
                }
            }

            // Items are bottom-aligned at screen height minus the border. On 800x480, baseY is 448
            // and a 64-tall item's anchor Y is 384. Unit items are laid out leftward from x 768,
            // so the first one's anchor X is 704.
            int offsetX = Menu.SAFEBORDERX;  int baseY = ((int)Camera.HalfScreen.Y)*2 - Menu.SAFEBORDERY;

            foreach (MenuItem i in m_defaultMenuItems)
            {
                i.AnchorPos = new Microsoft.Xna.Framework.Vector2(offsetX, baseY - i.Height);
                offsetX += i.Width;
            }

            offsetX = ((int)Camera.HalfScreen.X) * 2 - Menu.SAFEBORDERX;
            foreach (MenuItem i in m_menuItems)
            {
                i.AnchorPos = new Microsoft.Xna.Framework.Vector2(offsetX - i.Width, baseY - i.Height);
                offsetX -= i.Width;
            }
        }


        public void AddDefaultItem(MenuItem item)
        {
            m_defaultMenuItems.Add(item);
            SelectionUpdated(SelectionManager.SelectedUnits, true);
        }

        public void PopSelection(MenuItem selection)
        {
            if (selection == m_currentItem)
                m_currentItem = null;
        }

        public void OnMenuPoppedOff()
        { }
    }
}
