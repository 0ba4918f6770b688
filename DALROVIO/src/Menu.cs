/*
 * Static menu controller that keeps a stack of pushed layers above one default layer; the top
 * layer is the one drawn, clicked and rebuilt from selections. Pushing or popping starts a slide
 * in s_transition, which Update moves back to zero at four units per second. While the slide runs,
 * DrawMenuItems draws both the incoming and the outgoing layer, and clicks are ignored.
 * Non-instant items are dragged: CheckMenuClickAt starts the drag, Draw shows the icon at the
 * pointer, and MenuReleasedAt runs the item on the unit or world point under the release.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace DALROVIO
{
    public class Menu
    {
        public const int SAFEBORDERX = 32;
        public const int SAFEBORDERY = 32;
        static bool s_dragging = false;

        static DefaultMenuLayer s_defaultLayer = new DefaultMenuLayer();
        static List<MenuLayer> s_menuStack = new List<MenuLayer>();

        static MenuLayer CurrentLayer
        {
            get
            {
                if (s_menuStack.Count == 0)
                    return s_defaultLayer;
                return s_menuStack.Last();
            }
        }

        static MenuLayer s_PoppedLayer = null;
        /// <summary>
        /// The outgoing layer of a slide: the popped layer during a pop, otherwise the layer under
        /// the top, or the default layer when only one is pushed. It is null when the stack is
        /// empty.
        /// </summary>
        static MenuLayer LastLayer
        {
            get
            {
                if (s_PoppedLayer != null)
                    return s_PoppedLayer;

                if (s_menuStack.Count > 0)
                {
                    if (s_menuStack.Count > 1)
                        return s_menuStack[s_menuStack.Count - 2];
                    return s_defaultLayer;
                }
                return null;
            }
        }

        public static DefaultMenuLayer DefaultMenuLayer
        {
            get
            {
                return s_defaultLayer;
            }
        }

        static List<MenuItem> s_menuItems = new List<MenuItem>();
        static List<MenuItem> s_defaultMenuItems = new List<MenuItem>();

        static Texture2D s_texture;

        public static Texture2D MenuTexture
        {
            get { return s_texture; }
        }

        public static MenuItem CurrentItem
        {
            get { return CurrentLayer.CurrentItem; }
        }

        public static void InitTexture(Texture2D texture)
        { s_texture = texture; }

        public static void Update(GameTime gt)
        {
            // The value is positive after a push and negative after a pop; at 4 per second a full
            // slide takes 0.25 s. s_PoppedLayer is cleared only when a pop finishes, so the popped
            // layer can be drawn until then.
            if (s_transition > 0)
            {
                s_transition -= 4 * ((float)gt.ElapsedGameTime.TotalMilliseconds) / 1000;
                if (s_transition <= 0)
                {
                    s_transition = 0;
                }
            }
            else if (s_transition < 0)
            {
                s_transition += 4 * ((float)gt.ElapsedGameTime.TotalMilliseconds) / 1000;
                if (s_transition >= 0)
                {
                    s_transition = 0;
                    s_PoppedLayer = null;
                }
            }
        }

        public static void DrawMenuItems(SpriteBatch spriteBatch, Viewport view, Camera camera)
        {
            foreach (MenuItem item in CurrentLayer.Items)
            {
                // The incoming layer is offset by -s_transition item heights. After a push it
                // starts one height above its anchor and moves down; after a pop it starts one
                // height below and moves up.
                float verticalOffset = -s_transition;
                Vector2 originalPos = item.OffsetPos;
                originalPos.Y = verticalOffset * item.Height;
                item.OffsetPos = originalPos;

                item.Draw(MenuTexture, spriteBatch, item == CurrentLayer.CurrentItem, camera);
            }

            MenuLayer lastLayer = LastLayer;
            if (lastLayer != null && s_transition != 0)
            {
                // The outgoing layer moves the same way, from its anchor to one height away: at
                // transition 0.5 after a push it sits half a height below its anchor.
                float verticalOffset = s_transition >= 0 ? 1 - s_transition : -1 - s_transition;
                foreach (MenuItem item in lastLayer.Items)
                {
                    Vector2 originalPos = item.OffsetPos;
                    originalPos.Y = verticalOffset * item.Height;
                    item.OffsetPos = originalPos;

                    item.Draw(MenuTexture, spriteBatch, item == lastLayer.CurrentItem, camera);
                }
            }
        }

        public static bool CheckMenuClickAt(Microsoft.Xna.Framework.Vector2 clickPosition, Viewport view, List<GameUnit> units, Camera camera)
        {
            bool bSomethingWasClicked = false;

            // Don't mess with clicks while a menu page is transitioning.
            if (s_transition == 0 && !s_dragging)
            {
                foreach (MenuItem item in CurrentLayer.Items)
                {
                    if (item.IsClicked(clickPosition, camera, CurrentLayer))
                    {
                        // Instant items run at once on the given units. Other items become the
                        // layer's current item and start a drag, which MenuReleasedAt completes.
                        if (item.GetExecutionParam() == MenuItem.ExecutionParam.kInstant)
                        {
                            item.ExecuteInstant(units);
                        }
                        else
                        {
                            CurrentLayer.CurrentItem = item;
                            s_dragging = true;
                        }
                        bSomethingWasClicked = true;
                    }
                }
            }
            // Also true for the whole drag, so a press during a drag counts as a menu hit.
            return bSomethingWasClicked || s_dragging;
        }

        public static void MenuReleasedAt(Microsoft.Xna.Framework.Vector2 clickPosition, Viewport view, List<GameUnit> units, Camera camera)
        {
            if (s_dragging)
            {
                Vector2 vWorldPos = camera.ConvertFromScreenToWorld(clickPosition);
                s_dragging = false;
                if (CurrentItem != null)
                {
                    GameUnit u = SelectionManager.GetUnitAt(vWorldPos);
                    // Dispatch depends on the item's mode and always acts on the selected units.
                    // Target-and-location prefers a unit under the point, target-only does nothing
                    // without one, and location always runs.
                    if (CurrentItem.GetExecutionParam() == MenuItem.ExecutionParam.kOnTargetAndLocation)
                    {
                        if (u != null)
                            CurrentItem.ExecuteOnTarget(SelectionManager.SelectedUnits, u);
                        else
                            CurrentItem.ExecuteOnLocation(SelectionManager.SelectedUnits, vWorldPos);
                    }
                    else if (CurrentItem.GetExecutionParam() == MenuItem.ExecutionParam.kOnTarget)
                    {
                        if (u != null)
                            CurrentItem.ExecuteOnTarget(SelectionManager.SelectedUnits, u);
                    }
                    else if (CurrentItem.GetExecutionParam() == MenuItem.ExecutionParam.kOnLocation)
                    {
                        CurrentItem.ExecuteOnLocation(SelectionManager.SelectedUnits, vWorldPos);
                    }
                }
            }
        }

        public static void Draw(Microsoft.Xna.Framework.Vector2 clickPosition, SpriteBatch sb)
        {
            if (s_dragging)
            {
                // The dragged icon is drawn up and to the left of the pointer by the safe-border
                // amounts.
                CurrentItem.DragDraw(sb, clickPosition - new Vector2(Menu.SAFEBORDERX, Menu.SAFEBORDERY));
            }
        }

        public static void SelectionUpdated(List<GameUnit> units)
        {
            // Every layer receives the new selection along with a flag saying whether it is the
            // current top.
            foreach (MenuLayer layer in s_menuStack)
            {
                layer.SelectionUpdated(units, CurrentLayer == layer);
            }
            s_defaultLayer.SelectionUpdated(units, CurrentLayer == s_defaultLayer);
        }

        public static void PushMenuLayer(MenuLayer menuLayer)
        {
            s_menuStack.Add(menuLayer);
            s_transition = 1;
            // A push ends any pop slide, so the popped layer is no longer the outgoing page.
            s_PoppedLayer = null;
        }

        public static void PopMenuLayer(MenuLayer menuLayer)
        {
            // Layers not on the stack are ignored, and removing a layer that is not on top starts
            // no slide.
            if (s_menuStack.Contains(menuLayer))
            {
                menuLayer.OnMenuPoppedOff();
                if (menuLayer == CurrentLayer)
                {
                    s_transition = -1;
                    s_PoppedLayer = menuLayer;
                }
                s_menuStack.Remove(menuLayer);
            }
        }

        static float s_transition = 0;
    }
}
