/*
 * Finds a walkable tile path from a source tile to a target tile and reduces it to a short list of
 * waypoints a unit can move along. ComputeRoute runs a best-first search through ComputeNode and
 * AddNode over shared open and closed node lists. It then follows parent links back from the
 * target and keeps only waypoints between which the map reports a clear sweep. Waypoints are
 * stored target first and source side last, so GetRouteNextPos reads the list's end and
 * PopCurrentPosition removes it as each one is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DALROVIO
{
    public class Route
    {
        /// <summary>
        /// A search node: tile coordinates, the node it was reached from, and MvCost, the summed
        /// step cost from the source (10 per straight step, 14 per diagonal).
        /// </summary>
        class TileNode
        {
            public int X;
            public int Y;

            public TileNode parentNode;
            public int MvCost;

            public TileNode(int x, int y, TileNode parent, int cost)
            {
                this.X = x;
                this.Y = y;
                this.parentNode = parent;
                this.MvCost = cost;
            }
        }

        int m_srcX;
        int m_trgX;
        int m_srcY;
        int m_trgY;

        /// <summary>
        /// Waypoints ordered target first, with the next one to reach last; null until ComputeRoute
        /// finds a path.
        /// </summary>
        List<TileNode> m_nodePath;

        public Route(int srcx, int srcy, int targetx, int targety)
        {
            this.m_srcX = srcx;
            this.m_srcY = srcy;
            this.m_trgX = targetx;
            this.m_trgY = targety;
        }

        public bool IsReady { get { return true; } }
        /// <summary>
        /// Also true on a new Route whose search found no path, because m_nodePath is then never
        /// assigned.
        /// </summary>
        public bool IsEmpty { get { return this.m_nodePath == null || this.m_nodePath.Count == 0;  } }

        /// <summary>
        /// Needs a non-empty route, so check IsEmpty first; Last() throws on an empty list. The
        /// position is the tile's top-left corner plus the radius on each axis, e.g. tile (3, 2)
        /// with 32-pixel tiles and radius 10 gives (106, 74).
        /// </summary>
        public Vector2 GetRouteNextPos(TileMap map, float collisionRadius)
        {
            TileNode nextPosNode = this.m_nodePath.Last();
            return new Vector2(nextPosNode.X * map.TileSize + collisionRadius, nextPosNode.Y * map.TileSize + collisionRadius);
        }

        /// <summary>
        /// Drops the waypoint GetRouteNextPos returns, which advances toward the target; does
        /// nothing before a route exists.
        /// </summary>
        public void PopCurrentPosition()
        {
            if (this.m_nodePath != null)
            {
                this.m_nodePath.Remove(this.m_nodePath.Last());
            }
        }

        /// <summary>
        /// Walking parent links from the found node back to the root makes nodePath run from target
        /// to source; a failed search yields an empty chain and leaves m_nodePath untouched.
        /// </summary>
        public void ComputeRoute(TileMap map, float collisionRadius)
        {
            List<TileNode> openNodes = new List<TileNode>();
            List<TileNode> closedNodes = new List<TileNode>();
            TileNode root = new TileNode(this.m_srcX, this.m_srcY, null, 0);
            openNodes.Add(root);
            TileNode foundNode = this.ComputeNode(map, collisionRadius, root, openNodes, closedNodes);

            List<TileNode> nodePath = new List<TileNode>();
            while (foundNode != null)
            {
                nodePath.Add(foundNode);
                foundNode = foundNode.parentNode;
            }

            if (nodePath.Count > 0)
            {
                this.m_nodePath = new List<TileNode>();

                TileNode pathTileTrg = nodePath.First();
                Vector2 vecTrgPos = new Vector2(pathTileTrg.X * map.TileSize + collisionRadius, pathTileTrg.Y * map.TileSize + collisionRadius);
                TileNode lastClear = pathTileTrg;
                // Each node is kept as the anchor until a sweep from the anchor to a later node
                // collides. Then the anchor is emitted and the last node the sweep reached becomes
                // the new anchor, or that later node when it is the anchor's next step, so every
                // leg between waypoints is clear. The 1.5x radius keeps a margin from walls.
                foreach (TileNode testPath in nodePath)
                {
                    Vector2 vecTestPos = new Vector2(testPath.X * map.TileSize + collisionRadius, testPath.Y * map.TileSize + collisionRadius);
                    CollisionInfo ci = null;
                    // The anchor is not tested against itself. ci stays null, so Collide reports
                    // only whether the sweep hits and builds no collision details.
                    if (testPath != pathTileTrg && map.Collide(collisionRadius * 1.5f, vecTrgPos, vecTestPos, ref ci))
                    {
                        this.m_nodePath.Add(pathTileTrg);
                        pathTileTrg = lastClear != pathTileTrg ? lastClear : testPath;
                        vecTrgPos = new Vector2(pathTileTrg.X * map.TileSize + collisionRadius, pathTileTrg.Y * map.TileSize + collisionRadius);
                    }
                    lastClear = testPath;
                }

                // The last anchor is appended and becomes the first waypoint GetRouteNextPos
                // returns; the source tile is only included if it became an anchor.
                this.m_nodePath.Add(pathTileTrg);
            }
        }

        /// <summary>
        /// Expands srcNode, then recurses into the open node with the lowest estimate until the
        /// target is taken from the open list (returned) or nothing is open (null). Each expansion
        /// adds one call level, so recursion depth grows with the number of tiles visited.
        /// </summary>
        TileNode ComputeNode(
            TileMap map,
            float collisionRadius,
            TileNode srcNode,
            List<TileNode> openNodes,
            List<TileNode> closedNodes)
        {
            // remove this node from open
            openNodes.Remove(srcNode);

            // add this node to closed
            closedNodes.Add(srcNode);

            if (this.m_trgX == srcNode.X && this.m_trgY == srcNode.Y)
            {
                return srcNode;
            }

            // add the surrounding nodes
            TileNode left = AddNode(map, collisionRadius, srcNode, srcNode.X - 1, srcNode.Y, 10, openNodes, closedNodes);
            TileNode right = AddNode(map, collisionRadius, srcNode, srcNode.X + 1, srcNode.Y, 10, openNodes, closedNodes);
            TileNode up = AddNode(map, collisionRadius, srcNode, srcNode.X, srcNode.Y - 1, 10, openNodes, closedNodes);
            TileNode down = AddNode(map, collisionRadius, srcNode, srcNode.X, srcNode.Y + 1, 10, openNodes, closedNodes);

            // A diagonal is tried only when AddNode accepted both orthogonal tiles beside it, so
            // the path never cuts a blocked corner. AddNode also returns null for closed tiles, so
            // a diagonal is skipped as well when either of those neighbours is already closed.
            if (up != null && left != null)
            {
                AddNode(map, collisionRadius, srcNode, srcNode.X - 1, srcNode.Y - 1, 14, openNodes, closedNodes);
            }
            if (up != null && right != null)
            {
                AddNode(map, collisionRadius, srcNode, srcNode.X + 1, srcNode.Y - 1, 14, openNodes, closedNodes);
            }
            if (down != null && left != null)
            {
                AddNode(map, collisionRadius, srcNode, srcNode.X - 1, srcNode.Y + 1, 14, openNodes, closedNodes);
            }
            if (down != null && right != null)
            {
                AddNode(map, collisionRadius, srcNode, srcNode.X + 1, srcNode.Y + 1, 14, openNodes, closedNodes);
            }

            // find the open node with the best cost
            TileNode bestNode = null;
            // Score is the cost so far plus 10 times the Manhattan distance to the target, e.g.
            // MvCost 24 with the target 3 across and 1 down scores 24 + 40 = 64. Strict < keeps
            // the earliest-added node on ties.
            int bestCost = -1;
            foreach (TileNode node in openNodes)
            {
                int nodeCost = node.MvCost + 10 * (Math.Abs(this.m_trgX - node.X) + Math.Abs(this.m_trgY - node.Y));
                if (bestNode == null || nodeCost < bestCost)
                {
                    bestNode = node;
                    bestCost = nodeCost;
                }
            }

            if (bestNode != null)
            {
                return this.ComputeNode(map, collisionRadius, bestNode, openNodes, closedNodes);
            }

            return null;
        }

        TileNode AddNode(
            TileMap map,
            float collisionRadius,
            TileNode srcNode,
            int x, int y,
            int movementCost,
            List<TileNode> openNodes,
            List<TileNode> closedNodes)
        {
            // Bounds the search: a tile whose Manhattan distance to the target exceeds five times
            // the source-to-target distance is refused. E.g. source (0, 0) and target (4, 2) give
            // 6, so tiles more than 30 from the target are pruned.
            int initialMvCost = Math.Abs(this.m_srcX - this.m_trgX) + Math.Abs(this.m_srcY - this.m_trgY);
            int newMvCost = Math.Abs(x - this.m_trgX) + Math.Abs(y - this.m_trgY);
            if (newMvCost > 5 * initialMvCost)
            {
                return null;
            }

            TileNode nodeToAdd = null;


            // can only go on non-blocked tiles
            Vector2 vecTestPos = new Vector2(x * map.TileSize + collisionRadius, y * map.TileSize + collisionRadius);
            // The unit's circle is placed on this tile the same way GetRouteNextPos places it, and
            // must not overlap any blocking tile.
            if (map.GetCollisionOverlap(vecTestPos, collisionRadius, null))
                return null; // can't calculate path, we cannot go on this node

            // check that it's not on the closed list
            if (this.GetNode(x, y, closedNodes) != null)
                return null;

            // check to see if the node already exists on the open list
            nodeToAdd = this.GetNode(x, y, openNodes);
            if (nodeToAdd == null)
            {
                nodeToAdd = new TileNode(x, y, srcNode, srcNode.MvCost + movementCost);
                openNodes.Add(nodeToAdd);
            }
            else if (nodeToAdd.MvCost > srcNode.MvCost + movementCost)
            {
                nodeToAdd.parentNode = srcNode;
                nodeToAdd.MvCost = srcNode.MvCost + movementCost;
            }


            return nodeToAdd;
        }

        TileNode GetNode(int x, int y, List<TileNode> list)
        {
            TileNode foundNode = null;
            foreach (TileNode node in list)
            {
                if (node.X == x && node.Y == y)
                {
                    foundNode = node;
                    break;
                }
            }

            return foundNode;
        }

        /// <summary>
        /// Draws black lines between consecutive waypoints. It uses tile centres rather than the
        /// radius offset used for movement, and takes the tile size from TileMap.WorldMap instead
        /// of the map the route was computed on.
        /// </summary>
        public void DebugDrawRoute(SpriteBatch sb, Camera cam)
        {
            if (this.m_nodePath != null)
            {
                int tileSize = TileMap.WorldMap.TileSize;
                TileNode lastNode = null;
                foreach (TileNode node in this.m_nodePath)
                {
                    if (lastNode != null)
                    {
                        PrimDraw.DrawLine(
                            sb,
                            1.0f,
                            Color.Black,
                            cam.ConvertFromWorldToScreen(new Vector2(tileSize * lastNode.X + tileSize / 2, tileSize * lastNode.Y + tileSize / 2)),
                            cam.ConvertFromWorldToScreen(new Vector2(tileSize * node.X + tileSize / 2, tileSize * node.Y + tileSize / 2)));
                    }
                    lastNode = node;

                }
            }
        }
    }
}
