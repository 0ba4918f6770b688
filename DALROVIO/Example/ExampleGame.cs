/*
 * Sets up an 800x600 game whose textures are all painted in code from color functions. It builds a
 * 32x24 tile map from the text rows, registers the order menu items and one UI button, and spawns
 * three soldiers and one hostile unit. Each Update scrolls and clamps the camera from the arrow
 * keys and turns a left press into either a menu click or a selection drag. It saves and recalls
 * groups from N and the number keys, then updates the UI, the menu, the units and the hover point,
 * in that order. The last mouse and key states carry over between frames, so press and release
 * edges can be found.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace DALROVIO.Example
{
    /// <summary>
    /// A short example of a game built on DALROVIO: it does a caller's part and hands the mouse
    /// and keys to the engine. The textures are plain placeholder boxes made here.
    /// </summary>
    public class ExampleGame : Game
    {
        /// <summary>
        /// Every '#' becomes a wall and every other character a floor. The width comes from the
        /// first row and the data is joined row by row, so all rows must be the same length; 32
        /// columns by 24 rows at 32 px gives a 1024x768 world.
        /// </summary>
        static readonly string[] MAP =
        {
            "################################",
            "#...........#..................#",
            "#...........#..................#",
            "#...........#..................#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#.....##....#.........#........#",
            "#.....##....#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#...........#.........#........#",
            "#.....................#........#",
            "#.....................#........#",
            "#.....................#........#",
            "#.....................#........#",
            "#.....................#........#",
            "#.....................#........#",
            "################################",
        };
        /// <summary>
        /// Screen rectangle spanning x 600 to 788 and y 12 to 56. A press inside it starts neither
        /// a menu click nor a selection, so it is left to the UI flow's Home button.
        /// </summary>
        static readonly Rectangle HOMEBUTTON = new Rectangle(600, 12, 188, 44);
        const string HELP = "Drag: select   Click: add or drop   N: new group   1-9: call group   Shift+1-9: save to group";

        GraphicsDeviceManager m_graphics;
        SpriteBatch m_spriteBatch;
        TileMap m_map;
        Camera m_camera;
        /// <summary>
        /// Made at field initialisation, so the More and Back closures in LoadContent both capture
        /// this same instance.
        /// </summary>
        OrderPage m_page = new OrderPage();
        /// <summary>
        /// Both previous states start at their defaults, so on the first frame nothing counts as
        /// already held.
        /// </summary>
        MouseState m_lastMouse;
        KeyboardState m_lastKeys;
        /// <summary>
        /// Kept in world coordinates, so the drag's anchor stays on the map while the camera
        /// scrolls.
        /// </summary>
        Vector2 m_dragStart;
        /// <summary>
        /// True while a press that missed the menu is held; it drives the drag rectangle and the
        /// release handling.
        /// </summary>
        bool m_selecting;
        /// <summary>
        /// Set when CheckMenuClickAt claims the press, so the matching release goes to
        /// MenuReleasedAt instead of selection.
        /// </summary>
        bool m_menuClick;
        /// <summary>
        /// Handed by ref to ToggleSelection; set true after recalling a group and false after a box
        /// selection.
        /// </summary>
        bool m_savedSelection;

        public ExampleGame()
        {
            m_graphics = new GraphicsDeviceManager(this);
            // The HOMEBUTTON, HELP and group text positions assume this 800x600 back buffer.
            m_graphics.PreferredBackBufferWidth = 800;
            m_graphics.PreferredBackBufferHeight = 600;
            Content.RootDirectory = "Content";
        }

        /// <summary>
        /// Fills the pixels row-major, so index i is the pixel at (i % width, i / width); with
        /// width 64, i = 100 is (36, 1).
        /// </summary>
        static Texture2D Paint(GraphicsDevice gd, int width, int height, Func<int, int, Color> pixel)
        {
            Color[] data = new Color[width * height];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = pixel(i % width, i / width);
            }
            Texture2D texture = new Texture2D(gd, width, height);
            texture.SetData(data);
            return texture;
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);
            PrimDraw.Init(GraphicsDevice, Content.Load<SpriteFont>("DefaultFont"));
            // Must run before anything reads Camera.HalfScreen, as the Back anchor and the Home
            // handler below do; for 800x600 it is (400, 300).
            Camera.SetCameraHalfScreen(new Vector2(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height) / 2);
            m_camera = new Camera();

            // Stored id 1 is the floor (palette cell 0), 2 a wall (cell 1).
            int[] data = string.Concat(MAP).Select(c => c == '#' ? 2 : 1).ToArray();
            // Arguments are the tile ids, a 32 px tile size, then the width and height in tiles
            // taken from MAP.
            m_map = new TileMap(data, 32, MAP[0].Length, MAP.Length);
            // A 64x32 palette: columns 0 to 31 are the floor cell and 32 to 63 the wall cell.
            m_map.InitPaletteSource(Paint(GraphicsDevice, 64, 32, (x, y) => x < 32 ? new Color(170, 190, 150) : new Color(90, 70, 60)));

            // A box per frame, a shade per frame, pushed toward each row's heading: east, south,
            // west, north.
            Color[] shades = { new Color(230, 230, 230), new Color(190, 210, 255), new Color(120, 160, 255),
                               new Color(255, 200, 120), new Color(255, 130, 50), Color.Gray, Color.DimGray };
            // Each row's box is offset 4 px from the cell centre; y grows downward, so (0, 4) is
            // south.
            Point[] facing = { new Point(4, 0), new Point(0, 4), new Point(-4, 0), new Point(0, -4) };
            // A 224x128 texture in which x / 32 picks the frame and its shade and y / 32 the
            // heading row. The box is 11x11: in row 0, |x % 32 - 20| < 6 keeps x % 32 from 15 to
            // 25.
            ExampleUnit.s_texture = Paint(GraphicsDevice, 7 * 32, 4 * 32, (x, y) =>
            {
                Point toward = facing[y / 32];
                bool inBox = Math.Abs(x % 32 - 16 - toward.X) < 6 && Math.Abs(y % 32 - 16 - toward.Y) < 6;
                return inBox ? shades[x / 32] : Color.Transparent;
            });

            // Menu icons: Move, Attack, More and Back.
            Color[] icons = { Color.DarkGreen, Color.DarkRed, Color.DarkBlue, Color.DimGray };
            // Four 64 px cells in a 256x64 strip. Each cell keeps pixels 3 to 60 on both axes,
            // leaving a 3 px transparent margin; cell order matches the icon cells 0 to 3 given to
            // the items below.
            Menu.InitTexture(Paint(GraphicsDevice, 4 * 64, 64, (x, y) => x % 64 > 2 && x % 64 < 61 && y > 2 && y < 61 ? icons[x / 64] : Color.Transparent));

            // The arguments are name, execution kind, icon cell and default priority.
            OrderItem move = new OrderItem("Move", MenuItem.ExecutionParam.kOnLocation, 0, 2);
            move.OnLocation = (unit, place) => unit.PushCommand(new MoveCommand(place));
            OrderItem attack = new OrderItem("Attack", MenuItem.ExecutionParam.kOnTarget, 1, 1);
            // A target of the same faction gets no command, though the item still reports success.
            attack.OnTarget = (unit, enemy) =>
            {
                if (enemy.Faction != unit.Faction)
                {
                    unit.PushCommand(new AttackCommand(enemy));
                }
            };
            // The list is static and shared by every Soldier, so these two orders appear for each
            // soldier.
            Soldier.s_orders.Add(move);
            Soldier.s_orders.Add(attack);

            OrderItem more = new OrderItem("More", MenuItem.ExecutionParam.kInstant, 2, 0);
            // More pushes m_page as a new menu layer and Back pops that same layer.
            more.OnInstant = () => Menu.PushMenuLayer(m_page);
            Menu.DefaultMenuLayer.AddDefaultItem(more);
            OrderItem back = new OrderItem("Back", MenuItem.ExecutionParam.kInstant, 3, 0);
            back.OnInstant = () => Menu.PopMenuLayer(m_page);
            // Pins Back to the bottom-left: x is SAFEBORDERX and y is the screen height (600)
            // minus SAFEBORDERY and the item's height.
            back.AnchorPos = new Vector2(Menu.SAFEBORDERX, Camera.HalfScreen.Y * 2 - Menu.SAFEBORDERY - back.Height);
            m_page.Items.Add(back);

            // A UI flow with one button, tapped through the touch-screen stand-in.
            UIItemCollection flow = new UIItemCollection();
            UIItemCollection.MenuTestBox home = new UIItemCollection.MenuTestBox("Home", HOMEBUTTON);
            home.MenuActivated += sender => m_camera.Position = Camera.HalfScreen;
            flow.AddMenuItem(home);
            UIManager.SetUIFlow(flow);

            // The new units are not stored in any field here.
            new Soldier(new Vector2(80, 80));
            new Soldier(new Vector2(120, 96));
            new Soldier(new Vector2(88, 136));
            // Tile (27, 19) is floor, east of the inner wall; its centre is (880, 624).
            new ExampleUnit(Faction.kHostile, new Vector2(27 * 32 + 16, 19 * 32 + 16));
        }

        /// <summary>
        /// True only on the frame a key goes from up to down; this relies on m_lastKeys being
        /// updated at the end of Update.
        /// </summary>
        bool Pressed(KeyboardState keys, Keys key)
        {
            return keys.IsKeyDown(key) && m_lastKeys.IsKeyUp(key);
        }

        protected override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            MouseState mouse = Mouse.GetState();
            KeyboardState keys = Keyboard.GetState();
            Vector2 screen = new Vector2(mouse.X, mouse.Y);
            // While the window is inactive the button counts as up, so the finger is lifted and no
            // press starts.
            bool down = IsActive && mouse.LeftButton == ButtonState.Pressed;
            bool wasDown = m_lastMouse.LeftButton == ButtonState.Pressed;
            TouchPanel.SetFinger(down ? screen : (Vector2?)null);

            Vector2 scroll = Vector2.Zero;
            // Each axis is -1, 0 or 1 and is not normalised, so a diagonal scrolls about 566 px/s
            // instead of 400.
            scroll.X = (keys.IsKeyDown(Keys.Right) ? 1 : 0) - (keys.IsKeyDown(Keys.Left) ? 1 : 0);
            scroll.Y = (keys.IsKeyDown(Keys.Down) ? 1 : 0) - (keys.IsKeyDown(Keys.Up) ? 1 : 0);
            m_camera.Position += scroll * 400 * dt;
            // After moving, the camera is clamped to the map's pixel size, here 1024x768.
            m_camera.ClampPositionToCamera(Vector2.Zero, new Vector2(m_map.MapWidth, m_map.MapHeight) * m_map.TileSize);
            // Computed after the camera has moved, so presses and releases use this frame's view.
            Vector2 world = m_camera.ConvertFromScreenToWorld(screen);

            // On a press edge the menu gets the first look; only a press the menu rejects starts a
            // selection.
            if (down && !wasDown && !HOMEBUTTON.Contains(mouse.X, mouse.Y))
            {
                m_menuClick = Menu.CheckMenuClickAt(screen, GraphicsDevice.Viewport, SelectionManager.SelectedUnits, m_camera);
                m_selecting = !m_menuClick;
                m_dragStart = world;
            }
            else if (!down && wasDown)
            {
                if (m_menuClick)
                {
                    Menu.MenuReleasedAt(screen, GraphicsDevice.Viewport, SelectionManager.SelectedUnits, m_camera);
                }
                else if (m_selecting && Vector2.Distance(m_dragStart, world) < 4)
                {
                    SelectionManager.ToggleSelection(world, ref m_savedSelection);
                }
                else if (m_selecting)
                {
                    SelectionManager.SelectBlock(m_dragStart, world);
                    m_savedSelection = false;
                }
                // Both flags clear on any release, including one that started on the Home button,
                // for which neither was set.
                m_menuClick = false;
                m_selecting = false;
            }
            if (m_selecting)
            {
                // Queued on every frame of the drag and drawn later by DrawDebugPrims in Draw.
                PrimDraw.AddDebugRect(m_dragStart, world, Color.Yellow);
            }

            if (Pressed(keys, Keys.N))
            {
                SelectionManager.SaveCurrentSelectionToNew();
            }
            // D1 to D9 are consecutive Keys values, so D1 + i is key i + 1. Only existing groups
            // react, so N must create a group before its number does anything.
            for (int i = 0; i < 9; i++)
            {
                if (Pressed(keys, Keys.D1 + i) && i < SelectionManager.SavedSelection.Count)
                {
                    if (keys.IsKeyDown(Keys.LeftShift) || keys.IsKeyDown(Keys.RightShift))
                    {
                        SelectionManager.SaveCurrentSelectionToIndex(i);
                    }
                    else
                    {
                        SelectionManager.SelectSavedIndex(i);
                        m_savedSelection = true;
                    }
                }
            }

            // Runs last in Update, so the hover uses this frame's world point.
            UIManager.Update(dt);
            Menu.Update(gameTime);
            GameUnit.UpdateAllUnits(gameTime);
            SelectionManager.UpdateHover(world);

            // Kept for the next frame's edge checks.
            m_lastMouse = mouse;
            m_lastKeys = keys;
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            // The map's batch is ended before DrawAllUnits, which receives the batch outside any
            // Begin.
            m_spriteBatch.Begin();
            m_map.Draw(m_spriteBatch, m_camera, gameTime);
            m_spriteBatch.End();

            GameUnit.DrawAllUnits(m_spriteBatch, GraphicsDevice.Viewport, m_camera, gameTime);

            // The overlay batch is drawn last, so debug shapes, the menu, the UI and the text sit
            // over the map and units.
            m_spriteBatch.Begin();
            PrimDraw.DrawDebugPrims(m_spriteBatch, m_camera);
            Menu.DrawMenuItems(m_spriteBatch, GraphicsDevice.Viewport, m_camera);
            // m_lastMouse was set at the end of this frame's Update, so this is the current
            // pointer.
            Menu.Draw(new Vector2(m_lastMouse.X, m_lastMouse.Y), m_spriteBatch);
            UIManager.Draw(m_spriteBatch);
            PrimDraw.DrawTextScaled(0.4f, m_spriteBatch, HELP, new Vector2(400, 70), Color.White);
            string groups = "Groups:";
            for (int i = 0; i < SelectionManager.SavedSelection.Count; i++)
            {
                // Two groups of 3 and 1 units give "Groups:  1: 3 units  2: 1 units".
                groups += "  " + (i + 1) + ": " + SelectionManager.SavedSelection[i].Count + " units";
            }
            PrimDraw.DrawTextScaled(0.5f, m_spriteBatch, groups, new Vector2(250, 34), Color.White);
            m_spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
