/*
 * Static store for the live unit selection, the unit under the cursor and a list of saved
 * selection groups. Picking tests each unit's square of half-side CollisionRadius against a point
 * or rectangle compared directly with GameUnit.Position, so callers pass world coordinates. A unit
 * whose AllowMultipleSelect is false can be selected only alone: a multi-select unit added after
 * it replaces it. Changes to the live selection are reported to Menu.SelectionUpdated, and
 * GameUnit.Destroy calls Remove so destroyed units leave the selection and every saved group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALROVIO
{
    public class SelectionManager
    {
        const int BOXSIZE = 64;
        const int BORDEROFFSET = 32;
        const int TEXTOFFSETX = 32;
        const int TEXTOFFSETY = 32; 


        
        static public Color SELECTIONCOLOR = Color.Orange;


        private static GameUnit m_hoverUnit = null;
        private static List<GameUnit> m_selectedUnits = new List<GameUnit>();
        /// <summary>
        /// Groups are addressed by list position, so dropping an emptied group shifts the index of
        /// every later group down by one.
        /// </summary>
        private static List<List<GameUnit>> m_savedSelection = new  List<List<GameUnit>>();


        static public List<GameUnit> SelectedUnits
        { 
            get { return m_selectedUnits; }            
        }

        static public List<List<GameUnit>> SavedSelection
        {
            get { return m_savedSelection; }
        }


        /// <summary>
        /// Takes the first unit in AllUnits order whose square strictly contains vPos, or null if
        /// there is none. A point exactly on an edge misses.
        /// </summary>
        static public void UpdateHover(Vector2 vPos)
        {
            foreach (GameUnit u in GameUnit.AllUnits)
            {
                m_hoverUnit = null;
                var pos = u.Position;
                var cr = u.CollisionRadius;
                if (vPos.X > pos.X - cr && vPos.X < pos.X+cr && vPos.Y > pos.Y-cr && vPos.Y < pos.Y+cr)
                {
                    m_hoverUnit = u;
                    break;
                }
            }
        }
        /// <summary>
        /// Corners are ordered first, so any drag direction works; a drag from (100,80) to (40,20)
        /// gives a 60x60 rectangle at (40,20). The selection is replaced by the selectable,
        /// non-hostile units whose squares intersect it.
        /// </summary>
        static public void SelectBlock(Vector2 vStart, Vector2 vEnd)
        {
            Vector2 lower = new Vector2((vStart.X < vEnd.X) ? vStart.X : vEnd.X, (vStart.Y < vEnd.Y) ? vStart.Y : vEnd.Y);
            Vector2 upper = new Vector2((vStart.X < vEnd.X) ? vEnd.X : vStart.X, (vStart.Y < vEnd.Y) ? vEnd.Y : vStart.Y);
            
            
            Rectangle selectRect = new Rectangle((int)lower.X,
                (int)lower.Y, (int)(upper.X - lower.X), (int)(upper.Y - lower.Y));
            
            m_selectedUnits.Clear();
            foreach (GameUnit u in GameUnit.AllUnits)
            {
                if (!(u is DALROVIO.GameUnitInterface.IUnitSelectable) || u.Faction == Faction.kHostile)
                {
                    continue;
                }
                var selectRect2 = new Rectangle((int)(u.Position.X - u.CollisionRadius),
                    (int)(u.Position.Y - u.CollisionRadius),
                    (int)(2 * u.CollisionRadius),
                    (int)(2 * u.CollisionRadius));
                if (selectRect.Intersects(selectRect2))
                {                
                    // The first hit is taken whatever its kind. Later hits are added only if they
                    // allow multi-select, and a lone single-select entry is dropped first.
                    // Example: a single-select unit followed by two multi-select units ends as
                    // just the two multi-select units.
                    if (m_selectedUnits.Count == 0)
                    {                        
                        m_selectedUnits.Add(u);
                    }
                    else if (u.AllowMultipleSelect)
                    {                      
                        if (m_selectedUnits.Count == 1 && !m_selectedUnits.First().AllowMultipleSelect)
                        {                            
                            m_selectedUnits.Clear();
                        }                        

                        m_selectedUnits.Add(u);
                    }
                }
            }
            NotifyOnUpdate();
        }
        /// <summary>
        /// The click becomes a 16x16 box, 8 pixels each side of vPos. Every selectable unit it
        /// touches toggles membership, and hostile units are not filtered here. If savedSelection
        /// is true on entry, the first newly added unit clears the selection first; the flag is
        /// reset after any hit. Returns whether any unit was hit.
        /// </summary>
        static public bool ToggleSelection(Vector2 vPos, ref bool savedSelection)
        {
            bool didChange = false;
            int snapSize = 8;
            Rectangle clickRect = new Rectangle((int)vPos.X - snapSize, (int)vPos.Y - snapSize, snapSize * 2, snapSize * 2);
            foreach (GameUnit u in GameUnit.AllUnits)
            {
                if (!(u is DALROVIO.GameUnitInterface.IUnitSelectable))
                {
                    continue;
                }
                var selectRect = new Rectangle((int)(u.Position.X - u.CollisionRadius), (int)(u.Position.Y - u.CollisionRadius), (int)(2 * u.CollisionRadius), (int)(2 * u.CollisionRadius));
                if (clickRect.Intersects(selectRect))
                {
                    didChange = true;

                    // Clearing happens before the membership check, so clicking a selected
                    // single-select unit re-selects it alone rather than deselecting it.
                    if (!u.AllowMultipleSelect || (m_selectedUnits.Count == 1 && !m_selectedUnits.First().AllowMultipleSelect))
                    {
                        m_selectedUnits.Clear();
                    }

                    if (!m_selectedUnits.Contains(u))
                    {

                        if (savedSelection)
                        {
                            m_selectedUnits.Clear();
                        }
                        m_selectedUnits.Add(u);
                    }
                    else 
                    {
                        m_selectedUnits.Remove(u);
                    }

                    savedSelection = false;
                }
            }
            if (didChange)
            {
                NotifyOnUpdate();
            }
            return didChange;
        }

        /// <summary>
        /// Same strict point-in-square test as UpdateHover, but the first unit in AllUnits order is
        /// returned; null if none.
        /// </summary>
        static public GameUnit GetUnitAt(Vector2 vPos)
         {
            GameUnit foundUnit = null;
            foreach (GameUnit u in GameUnit.AllUnits)
            {
                var selectRect = new Rectangle(
                    (int)(u.Position.X - u.CollisionRadius),
                    (int)(u.Position.Y - u.CollisionRadius),
                    (int)(2 * u.CollisionRadius), (int)(2 * u.CollisionRadius));
                if (vPos.X > selectRect.X && vPos.X < selectRect.X + selectRect.Width && vPos.Y > selectRect.Y && vPos.Y < selectRect.Y + selectRect.Height)
                {
                    foundUnit = u;
                    break;
                }
            }
            return foundUnit;
        }
        static public bool IsSelected(GameUnit unit)
        {
            return m_selectedUnits.Contains(unit);            
        }

        static public bool IsHover(GameUnit unit)
        {
            return m_hoverUnit == unit;            
        }
        
        static public void Draw(SpriteBatch spriteBatch, Viewport view, Camera cam, GameTime gameTime)
        {
            
        }

        /// <summary>
        /// Saved groups are cleaned whether or not the unit is selected. Menu is notified only when
        /// the live selection actually changed.
        /// </summary>
        static public void Remove(GameUnit unit)
        {
            RemoveFromSavedSelection(unit);
            if (m_selectedUnits.Contains(unit))
            {
                m_selectedUnits.Remove(unit);
                NotifyOnUpdate();
            }
        }

        /// <summary>
        /// Both save methods take a unit out of other groups before adding it, so a unit sits in at
        /// most one group and at most one group can be emptied here. The emptied group is removed
        /// after the loop because the outer list is being enumerated.
        /// </summary>
        static private void RemoveFromSavedSelection(GameUnit unit) 
        {
            List<GameUnit> emptyUnits = null; 
            foreach (var saveSelection in m_savedSelection)
            {
                if (saveSelection.Contains(unit))
                {
                    saveSelection.Remove(unit);
                    if (saveSelection.Count == 0)
                    {
                        emptyUnits = saveSelection;
                    }
                }
            }
            if (emptyUnits != null)
            {
                m_savedSelection.Remove(emptyUnits);
            }            
        }

        static private void NotifyOnUpdate()
        {
            Menu.SelectionUpdated(m_selectedUnits);
        }

        /// <summary>
        /// Applies SelectBlock's single- and multi-select rules to a given list without hit
        /// testing. The source group itself is not modified.
        /// </summary>
        static private void SetSelection(List<GameUnit> units)
        {
            m_selectedUnits.Clear();
            foreach (GameUnit u in units)
            {
                if (m_selectedUnits.Count == 0)
                {
                    m_selectedUnits.Add(u);
                }
                else if (u.AllowMultipleSelect)
                {
                    if (m_selectedUnits.Count == 1 && !m_selectedUnits.First().AllowMultipleSelect)
                    {
                        
                        m_selectedUnits.Clear();
                    }

                    m_selectedUnits.Add(u);
                }
            }
            NotifyOnUpdate();
        }

        /// <summary>
        /// Index must be within m_savedSelection or the indexer throws ArgumentOutOfRangeException.
        /// Units are moved here from any other group. Existing members that are not in the current
        /// selection stay in the group.
        /// </summary>
        static public void SaveCurrentSelectionToIndex(int index)
        {
            var savedUnits = m_savedSelection[index];
            foreach (GameUnit u in m_selectedUnits)
            {
                // A unit already in the group stays, so the group is never emptied and dropped.
                if (!savedUnits.Contains(u))
                {
                    RemoveFromSavedSelection(u);
                    savedUnits.Add(u);
                }
            }
        }
        /// <summary>
        /// Stores a copy, so later selection changes leave the group intact. Emptied groups are
        /// dropped before the append: with groups [A] and [B,C], saving a selection of A removes
        /// [A], so [B,C] moves to index 0 and the new group lands at index 1.
        /// </summary>
        static public void SaveCurrentSelectionToNew()
        {
            foreach (GameUnit u in m_selectedUnits)
            {
                RemoveFromSavedSelection(u);
            }
            m_savedSelection.Add(new List<GameUnit>(m_selectedUnits));
        }
        /// <summary>
        /// Loads the group through SetSelection's filtering and notifies Menu. The index must be
        /// valid.
        /// </summary>
        static public void SelectSavedIndex(int index)
        {
            var savedUnits = m_savedSelection[index];
            SetSelection(savedUnits);
        }
    }
}
