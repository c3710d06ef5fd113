/*
 * Keeps a grid of path nodes centred on the play field, marks towers and fences into it as
 * occupied cells, and spreads distance searches outward from goal towers to decide whether creeps
 * still have a route. Adding or removing a tower flood-fills the cells within its radius and
 * records which cells it newly blocked. It then starts one combined search from all goal towers
 * again. Searches run as generations in ActiveGenerations: Iterate advances each one a step and
 * updates pathExists from its result until the generation's frontier is empty. GetCoord and
 * GetCenter convert between world positions and grid indices by shifting through halfCoord.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace TowerVersus.AI
{
    public class AStar
    {
        // A* coordinate vars
        public AStarNode[,] StarField { get; set; }
        /// <summary>
        /// Goal towers whose surroundings start every distance search. CheckGoalTowers casts each
        /// entry to MainTower, so entries must be MainTower instances.
        /// </summary>
        public List<TowerBase> mainTowers;
        public List<AStarCoord> changedCoords;
        public int halfWidth;
        public int halfHeight;
        public AStarCoord halfCoord;
        public float widthFactor;
        public float heightFactor;
        /// <summary>
        /// Id given to the next search. It is written into genID and openGenID of the nodes a
        /// search touches, and it is advanced after each goal search is queued, so a new search's
        /// marks differ from the previous one's.
        /// </summary>
        public int nextGenID;
        /// <summary>
        /// Set by Iterate from generation results: 0 gives true and 1 gives false. It starts true.
        /// </summary>
        public bool pathExists;

        public List<AStarGeneration> ActiveGenerations;
        /// <summary>
        /// Ring of reusable coordinate lists, one per slot. nextList is the slot handed to the next
        /// new generation.
        /// </summary>
        public List<AStarCoord>[] CoordList;
        protected int nextList;

        public AStar()
        {
            // Grid extent in tiles on each side of the centre: horizontally 1/basicSize,
            // vertically the vertical size over basicSize. Both are rounded up so the grid covers
            // the whole span; for example, a factor of 7.2 gives halfWidth 8 and 16 columns.
            widthFactor = 1f / Tower.basicSize;
            heightFactor = Trunk.Inst.GetVertSize() / Tower.basicSize;
            halfWidth = (int)Math.Ceiling(widthFactor);
            halfHeight = (int)Math.Ceiling(heightFactor);
            halfCoord = new AStarCoord(halfWidth, halfHeight);
            // The constructor never allocates nodes and writes their fields straight into the
            // array, so nodes are values. Each one starts with an unreached distance
            // (int.MaxValue) and no generation (-1).
            StarField = new AStarNode[halfWidth * 2, halfHeight * 2];
            for (int i = 0; i < halfWidth * 2; i++) {
                for (int j = 0; j < halfHeight * 2; j++) {
                    StarField[i, j].totalDist = int.MaxValue;
                    StarField[i, j].genID = -1;
                    StarField[i, j].openGenID = -1;
                }
            }
            ActiveGenerations = new List<AStarGeneration>(40);
            // A List created with capacity 40 reports Capacity 40, so there are 40 slots, each
            // with room for 1000 coordinates.
            CoordList = new List<AStarCoord>[ActiveGenerations.Capacity];
            for (int i = 0; i < CoordList.Length; i++) {
                CoordList[i] = new List<AStarCoord>(1000);
            }
            mainTowers = new List<TowerBase>(5);
            nextGenID = 0;
            pathExists = true;

            nextList = 0;
        }
        public void DebugDraw() {
        }
        //Place a tower on the map
        public void AddTower(TowerBase t) {
            // A cell is blocked when its centre lies within the tower radius plus a quarter tile.
            float testRadius = t.Radius + (Tower.basicSize / 4f);
            AStarGeneration newGen = new AStarGeneration(this, nextGenID, nextList);
            // Each generation takes the current slot. Advancing the slot gives the next generation
            // a different one until the ring wraps.
            IterateToNextList();
            newGen.ToTest.Add(GetCoord(t.Position));
            AStarNode makeNode;
            int i = 0;
            // i stays 0, so the head of ToTest is always examined and removed and the loop works
            // as a queue. A cell outside the radius is dropped without queuing its neighbours,
            // which keeps the fill inside the radius.
            while (i < newGen.ToTest.Count) {
                if (Vector2.Distance(GetCenter(newGen.ToTest[i]), t.Position) <= testRadius) {
                    makeNode = StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y];
                    // Only cells that were free before are recorded, so RemoveTower frees exactly
                    // the cells this tower changed from free to occupied.
                    if (!makeNode.occupy) {
                        t.blockedNodes.Add(newGen.ToTest[i]);
                    }
                    makeNode.occupy = true;
                    // makeNode is a copy of the array element, so it must be written back for
                    // occupy to take effect.
                    StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y] = makeNode;
                    MarkChangedCoord(newGen.ToTest[i]);
                    StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y].openGenID = nextGenID;
                    newGen.AddNeighborsOnlyOccupy(newGen.ToTest[i]);
                    newGen.ToTest.RemoveAt(i);
                } else {
                    newGen.ToTest.RemoveAt(i);
                }
            }
            newGen.Destroy();
            // Blocked cells can cut routes, so the goal searches are started again.
            CheckGoalTowers();
        }
        //Goal Towers are towers that placing on mean game over so we need to check the map when we place it
        public void AddGoalTower(TowerBase t) {
            // The Contains check keeps a tower from being listed twice, but a repeated call still
            // queues another search.
            if (!mainTowers.Contains(t)) {
                mainTowers.Add(t);
            }
            ActiveGenerations.Add(CheckGoalTower(t));
            nextGenID++;
        }

        public void CheckGoalTowers() {
            AStarGeneration allGens = new AStarGeneration(this, nextGenID, nextList);
            // The frontiers of all goal towers are merged into one generation that shares
            // nextGenID, so a single search spreads from every goal at once.
            foreach (MainTower mt in mainTowers) {
                allGens.Join(CheckGoalTower(mt));
            }
            ActiveGenerations.Add(allGens);
            nextGenID++;
            IterateToNextList();
        }
        private void IterateToNextList() {
            nextList++;
            // Wraps after the last slot: with 40 slots, slot 39 is followed by slot 0.
            if (nextList >= CoordList.Length) {
                nextList = 0;
            }
        }
        public AStarGeneration CheckGoalTower(TowerBase t) {
            // Goal cells use a half-tile margin, which is wider than the quarter tile used by
            // AddTower.
            float testRadius = t.Radius + (Tower.basicSize / 2f);
            AStarGeneration newGen = new AStarGeneration(this, nextGenID, nextList);
            IterateToNextList();
            // gen collects the first cells found outside the radius and is returned as the
            // frontier the search starts from. newGen only drives the fill of the goal area.
            AStarGeneration gen = new AStarGeneration(this, nextGenID, nextList);
            IterateToNextList();
            newGen.ToTest.Add(GetCoord(t.Position));
            while (newGen.ToTest.Count > 0) {
                AStarNode testNode;
                for (int i = 0; i < newGen.ToTest.Count; i++) {
                    // Cells inside the radius become occupied targets with distance 0 and no
                    // direction.
                    if (Vector2.Distance(GetCenter(newGen.ToTest[i]), t.Position) <= testRadius) {
                        testNode = StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y];
                        if (!testNode.occupy) {
                            t.blockedNodes.Add(newGen.ToTest[i]);
                        }
                        testNode.direction = Vector2.Zero;
                        testNode.occupy = true;
                        testNode.targetDist = 0;
                        testNode.genID = nextGenID;
                        StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y] = testNode;
                        MarkChangedCoord(newGen.ToTest[i]);
                        StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y].openGenID = nextGenID;
                        newGen.AddNeighborsIgnoreOccupy(newGen.ToTest[i]);
                        newGen.ToTest.RemoveAt(i);
                        // Stepping i back after RemoveAt stops the next entry from being skipped.
                        // The outer while repeats for neighbours appended during the pass.
                        i--;
                    } else {
                        gen.ToTest.Add(newGen.ToTest[i]);
                        newGen.ToTest.RemoveAt(i);
                        i--;
                    }
                }
            }
            newGen.Destroy();
            return gen;
        }
        public void RemoveTower(TowerBase t) {
            // Frees only the cells this tower recorded when it was placed, then starts the goal
            // searches again on the changed map.
            foreach (AStarCoord ac in t.blockedNodes) {
                StarField[ac.X, ac.Y].occupy = false;
                MarkChangedCoord(ac);
            }
            if (t is MainTower) {
                mainTowers.Remove(t);
            }
            CheckGoalTowers();
        }
        public void FinishGenerations() {
            // Runs every queued search to completion in one call.
            while (ActiveGenerations.Count > 0) {
                Iterate();
            }
        }
        /// <summary>
        /// This handles the iteration on the moving towers
        /// When it finds a path, we know there is a path available, otherwise, call it game over
        /// </summary>
        public void Iterate() {
            int res;
            // Walks backwards so that RemoveAt(i) does not shift entries still to be visited. The
            // lowest-index generation that reports 0 or 1 sets pathExists last; any other result
            // leaves it unchanged.
            for (int i = ActiveGenerations.Count - 1; i >= 0; i--) {
                res = ActiveGenerations[i].Iterate();
                if (res == 0) {
                    pathExists = true;
                } else if(res == 1) {
                    pathExists = false;
                }
                // A generation is finished once its frontier is empty.
                if (ActiveGenerations[i].ToTest.Count == 0) {
                    ActiveGenerations[i].Destroy();
                    ActiveGenerations.RemoveAt(i);
                }
            }
        }

        public bool ExistsInMap(AStarCoord asCoord) {
            return asCoord.X >= 0 && asCoord.X < halfWidth * 2 && asCoord.Y >= 0 && asCoord.Y < halfHeight * 2;
        }
        /// <summary>
        /// Returns a unit vector pointing back toward the grid from an off-map coordinate. For
        /// example, X = -1 with Y in range gives (1, 0), and (-1, -1) gives about (0.707, 0.707).
        /// For an in-map coordinate the vector passed to Normalize stays zero, so call this only
        /// for coordinates that fail ExistsInMap.
        /// </summary>
        public Vector2 CourseCorrection(AStarCoord asCoord) {
            Vector2 returnVec = Vector2.Zero;
            if (asCoord.X < 0) {
                returnVec.X = 1;
            } else if (asCoord.X >= halfWidth * 2) {
                returnVec.X = -1;
            }
            if (asCoord.Y < 0) {
                returnVec.Y = 1;
            } else if (asCoord.Y >= halfHeight * 2) {
                returnVec.Y = -1;
            }
            return Vector2.Normalize(returnVec);
        }
        public AStarTile GetCreepDirection(Vector2 actualCoord) {
            AStarCoord centerPoint = GetCoordOffCenter(actualCoord);
            return new AStarTile(centerPoint, this);
        }
        /// <summary>
        /// Converts the position and then adds halfCoord. GetCenter undoes both steps, so centred
        /// world positions map into the index range 0 to 2*half - 1 that ExistsInMap accepts.
        /// </summary>
        public AStarCoord GetCoord(Vector2 actualCoord) {
            AStarCoord retVal;
            retVal = (AStarCoord)actualCoord;
            retVal += halfCoord;
            return retVal;
        }
        public AStarCoord GetCoordOffCenter(Vector2 actualCoord) {
            AStarCoord retVal;
            // Moves the position back half a tile on each axis before converting it.
            retVal = (AStarCoord)(actualCoord - new Vector2(Tower.basicSize / 2f, Tower.basicSize / 2f));
            retVal += halfCoord;
            return retVal;
        }
        public Vector2 GetCenter(AStarCoord input) {
            return (Vector2)(input - halfCoord);
        }
        public Vector2 GetCenter(int i, int j) {
            return GetCenter(new AStarCoord(i, j));
        }

        public void AddFence(Tower tower, Tower t, TowerFence tf) {
            // Fence cells lie in a band along the segment from t to tower, extending t's radius
            // plus half a tile to each side of it. The fill starts at the segment's midpoint.
            float testRadius = t.Radius + (Tower.basicSize / 2f);
            Vector2 fenceVector = tower.Position - t.Position;
            Vector2 unitFenceVector = Vector2.Normalize(fenceVector);
            Vector2 unitNormalVector = new Vector2(-unitFenceVector.Y, unitFenceVector.X);
            AStarGeneration newGen = new AStarGeneration(this, nextGenID, nextList);
            IterateToNextList();
            newGen.ToTest.Add(GetCoord((t.Position + tower.Position) / 2f));
            AStarNode makeNode;
            int i = 0;
            while (i < newGen.ToTest.Count) {
                if (CheckFence(fenceVector, unitFenceVector, unitNormalVector, GetCenter(newGen.ToTest[i]) - t.Position, testRadius, null)) {
                    makeNode = StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y];
                    if (!makeNode.occupy) {
                        tf.blockedNodes.Add(newGen.ToTest[i]);
                    }
                    makeNode.occupy = true;
                    StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y] = makeNode;
                    MarkChangedCoord(newGen.ToTest[i]);
                    StarField[newGen.ToTest[i].X, newGen.ToTest[i].Y].openGenID = nextGenID;
                    newGen.AddNeighborsOnlyOccupy(newGen.ToTest[i]);
                    newGen.ToTest.RemoveAt(i);
                } else {
                    newGen.ToTest.RemoveAt(i);
                }
            }
            newGen.Destroy();
        }
        /// <summary>
        /// Projects localPos, measured from t, onto the fence direction and onto its normal. With
        /// alive null, a point counts if it lies between the two ends and within testRadius of the
        /// line. For example, ends (0,0) and (10,0), point (5,2) and radius 3 give dist 5, inside
        /// [0,10], and dist2 2 &lt; 3, so the result is true. With alive set, a basicSize stretch
        /// at each end is excluded.
        /// </summary>
        private static bool CheckFence(Vector2 f, Vector2 unitF, Vector2 unitN, Vector2 localPos, float testRadius, TowerBase alive) {
            float dist = Vector2.Dot(localPos, unitF);
            float dist2 = Math.Abs(Vector2.Dot(localPos, unitN));
            if (alive == null) {
                if (dist >= 0 && dist <= f.Length() && dist2 < testRadius) {
                    return true;
                }
            } else {
                if (dist >= Tower.basicSize && dist <= f.Length() - Tower.basicSize && dist2 < testRadius) {
                    return true;
                }
            }
            return false;
        }
        public void RemoveFence(TowerFence towerFence) {
            foreach (AStarCoord ac in towerFence.blockedNodes) {
                StarField[ac.X, ac.Y].occupy = false;
                MarkChangedCoord(ac);
            }
        }
        public static void MarkChangedCoord(AStarCoord toMark) {
        }
    }
}
