/*
 * Holds a grid of tile ids, per-tile visibility and explored flags, and a palette texture, and
 * answers drawing, collision and pathfinding queries over them. Ids are stored row-major (index y
 * * width + x) and read through GetTileData, whose -1 for out-of-map cells makes them block like
 * walls. GetCollisionOverlap tests a unit's square footprint by sampling points at tile-size
 * steps, Collide repeats that along a segment, and QueueRouteTo hands the map to a Route that uses
 * both. Each flag entry packs a visibility counter in its low 16 bits beside an explored bit, and
 * Draw uses them to hide, dim or fully light tiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace DALROVIO
{
    public class TileMap
    {
        public struct TileCoord
        {
            public int X;
            public int Y;
            public TileCoord(int x, int y) { this.X = x; this.Y = y; }
        }

        /// <summary>
        /// A blocking tile together with the pixel sample point that hit it; Collide derives its
        /// normal from ColPos.
        /// </summary>
        public struct TileCoordAndCollision
        {
            public int X;
            public int Y;
            public Vector2 ColPos;
            public TileCoordAndCollision(int x, int y, Vector2 collisionPos) { this.X = x; this.Y = y; this.ColPos = collisionPos; }
        }

        /// <summary>
        /// kVisCounts masks the low 16 bits, which AddVisCountAtTile and DecVisCountAtTile use as a
        /// counter; kExplored is a separate bit above them.
        /// </summary>
        [Flags]
        public enum TileFlags : uint
        {
            kNone = 0,
            kVisCounts = 65535,
            kExplored = 1 << 16,
        }

        Texture2D m_paletteSource;
        int[] m_tileData;
        TileFlags[] m_tileFlags;
        int m_tileSize;
        int m_mapHeight;
        int m_mapWidth;

        /// <summary>
        /// Every TileMap constructor overwrites this, so it names the most recently built map;
        /// Route.DebugDrawRoute reads it.
        /// </summary>
        static TileMap s_worldMap;
        public static TileMap WorldMap { get { return s_worldMap; } }

        /// <summary>
        /// data should hold mapWidth * mapHeight ids in row-major order; the flag array is sized
        /// from data.Length and starts all clear.
        /// </summary>
        public TileMap(int[] data, int tilesize, int mapWidth, int mapHeight)
        {
            this.m_tileSize = tilesize;
            this.m_mapHeight = mapHeight;
            this.m_mapWidth = mapWidth;
            this.m_tileData = data;
            this.m_tileFlags = new TileFlags[data.Length];
            s_worldMap = this;
        }

        public int MapWidth { get { return this.m_mapWidth; } }
        public int MapHeight { get { return this.m_mapHeight; } }
        public int TileSize { get { return this.m_tileSize; } }


        public void InitPaletteSource(Texture2D texture)
        {
            m_paletteSource = texture;
        }

        public void ConvertToTilePosition(Vector2 vWorldPos, out int x, out int y)
        {
            x = (int)(vWorldPos.X / this.m_tileSize);
            y = (int)(vWorldPos.Y / this.m_tileSize);
        }

        public int GetTileData(int x, int y)
        {
            int tileId = -1;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                tileId = this.m_tileData[y * this.m_mapWidth + x] - 1; // -1 cuz tiled has +1 for some reason
            }
            return tileId;
        }

        /// <summary>
        /// Visits every tile on each call. Unexplored tiles are skipped; explored ones are grey
        /// while their visibility counter is zero and white while it is non-zero.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch, Camera cam, GameTime gameTime)
        {
            Vector2 vDrawOffset = cam.Position - Camera.HalfScreen;

            for (int x = 0; x < this.m_mapWidth; ++x)
            {
                for (int y = 0; y < this.m_mapHeight; ++y)
                {
                    if (this.HasFlagAt(x, y, TileFlags.kExplored))
                    {
                        Color color = Color.Gray;
                        if (HasFlagAt(x, y, TileFlags.kVisCounts))
                        {
                            color = Color.White;
                        }

                        DrawTileAt(GetTileData(x, y), cam.ConvertFromWorldToScreen(new Vector2(x * this.m_tileSize, y * this.m_tileSize)), spriteBatch, color);
                    }
                }
            }
        }

        /// <summary>
        /// The palette is a grid of tileSize squares read row by row. E.g. a 256-pixel-wide palette
        /// with 32-pixel tiles holds 8 per row, so id 19 is row 2, column 3, with its source
        /// rectangle at (96, 64). Negative ids draw nothing.
        /// </summary>
        void DrawTileAt(int tileId, Vector2 pos, SpriteBatch spriteBatch, Color color)
        {
            if (tileId >= 0)
            {
                int splitWidth = this.m_paletteSource.Width / this.m_tileSize;
                int row = tileId / splitWidth;
                int col = tileId % splitWidth;

                Rectangle dst = new Rectangle((int)pos.X, (int)pos.Y, this.m_tileSize, this.m_tileSize);
                Rectangle src = new Rectangle(col * this.m_tileSize, row * this.m_tileSize, this.m_tileSize, this.m_tileSize);

                spriteBatch.Draw(this.m_paletteSource, dst, src, color);
            }
        }

        int GetTileDataAtPos(Vector2 pos)
        {
            int tileId = -1;

            int x = (int)pos.X;
            int y = (int)pos.Y;

            int fractionalX = x % this.m_tileSize;
            int fractionalY = y % this.m_tileSize;

            if (fractionalX >= 0 && fractionalX <= this.m_mapWidth && fractionalY >= 0 && fractionalY <= this.m_mapHeight)
            {
                tileId = this.m_tileData[fractionalY * this.m_mapWidth + fractionalX];
            }

            return tileId;
        }

        /// <summary>
        /// Only id 0 is walkable. Through GetTileData that means a stored value of 1, while a
        /// stored 0 and out-of-map cells (both -1) block.
        /// </summary>
        public bool CanCollideWithTileId(int tileId)
        {
            // 0 means no collision
            return tileId != 0;
        }


        /// <summary>
        /// Samples the start point and then every tileSize pixels toward vEndPos, stopping at the
        /// first overlap, and tests vEndPos itself if nothing hit. With equal start and end the
        /// length is 0, so only vEndPos is tested.
        /// </summary>
        public bool Collide(float radius, Vector2 vStartPos, Vector2 vEndPos, ref CollisionInfo ci)
        {
            Vector2 vTest = (vEndPos - vStartPos);
            float length = vTest.Length();
            vTest.Normalize();

            List<TileCoordAndCollision> tileList = new List<TileCoordAndCollision>();

            bool bFound = false;
            float scanDistance = 0.0f;
            while (!bFound && scanDistance < length)
            {
                bFound = this.GetCollisionOverlap(vStartPos + vTest * scanDistance, radius, tileList);
                scanDistance += this.m_tileSize;
            }

            if (!bFound)
            {
                bFound = this.GetCollisionOverlap(vEndPos, radius, tileList);
            }

            if (bFound)
            {
                // Details are built only when the caller passes a non-null ci, and the object
                // passed in is replaced rather than filled.
                if (ci != null)
                {
                    // fill out ci
                    TileCoordAndCollision firstCol = tileList.First();
                    ci = new CollisionInfo();
                    ci.m_collisionPos = vStartPos;

                    // get the tilemap position of the source
                    ci.m_collisionNormal = vStartPos - firstCol.ColPos;

                    // normalise the collision... only take the greatest direction and go that way
                    if (Math.Abs(ci.m_collisionNormal.X) > Math.Abs(ci.m_collisionNormal.Y))
                    {
                        // The normal points from the hit sample back toward vStartPos along the
                        // dominant axis. E.g. start (100, 50) and hit (120, 52) give (-20, -2),
                        // then (-1, 0); equal magnitudes pick the Y axis.
                        ci.m_collisionNormal = new Vector2(ci.m_collisionNormal.X, 0);
                    }
                    else
                    {
                        ci.m_collisionNormal = new Vector2(0, ci.m_collisionNormal.Y);
                    }
                    ci.m_collisionNormal.Normalize();
                }
                return true;
            }

            return false;
        }


        /// <summary>
        /// Samples the square from -radius to +radius around vPos on each axis in tileSize steps,
        /// forcing one last sample exactly on the far edge. It stops at the first blocking sample,
        /// so at most one tile is added per call. E.g. centre x 100, radius 20, 32-pixel tiles:
        /// samples x = 80, 112, then 120.
        /// </summary>
        public bool GetCollisionOverlap(Vector2 vPos, float radius, List<TileCoordAndCollision> list)
        {
            bool bFound = false;

            int yScan = (int)(vPos.Y - radius);
            while (!bFound && yScan <= (int)(vPos.Y + radius))
            {
                int xScan = (int)(vPos.X - radius);
                while (!bFound && xScan <= (int)(vPos.X + radius))
                {
                    int tilePosX, tilePosY;
                    this.ConvertToTilePosition(new Vector2(xScan, yScan), out tilePosX, out tilePosY);

                    if (this.CanCollideWithTileId(this.GetTileData(tilePosX, tilePosY)))
                    {
                        bFound = true;
                        if (list != null)
                        {
                            this.AddUniqueTileToList(new TileCoordAndCollision(tilePosX, tilePosY, new Vector2(xScan, yScan)), list);
                        }
                    }

                    // include the outer ring
                    if (!bFound && xScan + this.m_tileSize >= ((int)(vPos.X + radius)) && xScan != (int)(vPos.X + radius))
                        xScan = (int)(vPos.X + radius - this.m_tileSize);

                    // After the jump above, this step lands exactly on the far edge; once xScan
                    // equals that edge, the next step ends the loop.
                    xScan += this.m_tileSize;
                }

                // include the outer ring
                if (!bFound && yScan + this.m_tileSize >= ((int)(vPos.Y + radius)) && yScan != (int)(vPos.Y + radius))
                    yScan = (int)(vPos.Y + radius - this.m_tileSize);

                yScan += this.m_tileSize;
            }

            return bFound;
        }

        /// <summary>
        /// Keeps one entry per tile coordinate, the earliest sample point winning, and reports
        /// whether newTile was added.
        /// </summary>
        bool AddUniqueTileToList(TileCoordAndCollision newTile, List<TileCoordAndCollision> tileList)
        {
            bool bAdd = true;
            foreach (TileCoordAndCollision tile in tileList)
            {
                if (tile.X == newTile.X && tile.Y == newTile.Y)
                {
                    bAdd = false;
                    break;
                }
            }

            if (bAdd)
            {
                tileList.Add(newTile);
            }
            return bAdd;
        }

        /// <summary>
        /// Converts both pixel positions to tiles by truncating and then dividing (x 70.9 with
        /// 32-pixel tiles gives 70 / 32 = 2), then computes the route at once with the unit's
        /// collision radius. The result can be empty, so callers check IsEmpty.
        /// </summary>
        public Route QueueRouteTo(Vector2 srcPos, Vector2 targetPos, GameUnit unit)
        {
            Route route = new Route((int)srcPos.X / this.m_tileSize, (int)srcPos.Y / this.m_tileSize, (int)targetPos.X / this.m_tileSize, (int)targetPos.Y / this.m_tileSize);
            route.ComputeRoute(this, unit.CollisionRadius);
            return route;
        }

        /// <summary>
        /// The index is used only after the bounds check, so out-of-map tiles read as kNone; the
        /// add, remove and count methods below ignore them the same way.
        /// </summary>
        public TileFlags ReadTileFlag(int x, int y)
        {
            int index = y * this.m_mapWidth + x;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                return this.m_tileFlags[index];
            }

            return TileFlags.kNone;
        }

        public void AddFlagAtTile(int x, int y, TileFlags flag)
        {
            int index = y * this.m_mapWidth + x;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                this.m_tileFlags[index] = this.m_tileFlags[index] | flag;
            }
        }

        public void RemoveFlagAtTile(int x, int y, TileFlags flag)
        {
            int index = y * this.m_mapWidth + x;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                this.m_tileFlags[index] &= ~flag;
            }
        }

        public bool HasFlagAt(int x, int y, TileFlags flag)
        {
            int index = y * this.m_mapWidth + x;
            return x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight && ((this.m_tileFlags[index] & flag) != TileFlags.kNone);
        }

        /// <summary>
        /// Adding 1 to the whole value raises the counter in the low 16 bits, leaving kExplored
        /// unchanged for counts below 65535.
        /// </summary>
        public void AddVisCountAtTile(int x, int y)
        {
            int index = y * this.m_mapWidth + x;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                this.m_tileFlags[index] += 1;
            }
        }

        public void DecVisCountAtTile(int x, int y)
        {
            int index = y * this.m_mapWidth + x;
            if (x >= 0 && x < this.m_mapWidth && y >= 0 && y < this.m_mapHeight)
            {
                this.m_tileFlags[index] -= 1;
            }
        }

        /// <summary>
        /// Collects in-map tiles whose distance from (x, y) is strictly below radius. The
        /// upper-exclusive loops lose nothing, because the tiles at exactly radius away are
        /// excluded anyway. E.g. radius 2 gives the centre, its 4 neighbours and its 4 diagonals
        /// (about 1.41 away), 9 tiles before clipping.
        /// </summary>
        public List<TileCoord> GetTilesWithinRange(int x, int y, int radius)
        {
            List<TileCoord> coords = new List<TileCoord>();
            for (int yRange = y - radius; yRange < y + radius; ++yRange)
            {
                if (yRange >= 0 && yRange < this.MapHeight)
                {
                    for (int xRange = x - radius; xRange < x + radius; ++xRange)
                    {
                        if (xRange >= 0 && xRange < this.MapWidth)
                        {
                            Vector2 delta = new Vector2(x - xRange, y - yRange);
                            if (delta.Length() < radius)
                            {
                                coords.Add(new TileCoord(xRange, yRange));
                            }
                        }
                    }
                }
            }

            return coords;
        }

    }
}
