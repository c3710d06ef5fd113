using System;
using System.Collections.Generic;

namespace TowerVersus.AI
{

    /// <summary>
    /// One wave of the breadth-first A* search. Its open list lives in the parent's CoordList at
    /// listIndex, so clearing or appending here changes the parent's storage too.
    /// </summary>
    public class AStarGeneration
    {
        /// <summary>
        /// List of A* coordinates to test upon generation increase
        /// </summary>
        public List<AStarCoord> ToTest { get { return parent.CoordList[listIndex]; } }

        /// <summary>
        /// If the path to the target has been found.
        /// </summary>
        bool pathFound;

        /// <summary>
        /// What iteration this generation represents
        /// </summary>
        int genID;

        /// <summary>
        /// Index in the CoordList in the parent
        /// </summary>
        int listIndex;

        /// <summary>
        /// Pointer to the parent instance, helps with checking if coordinates exist
        /// </summary>
        AStar parent;

        /// <summary>
        /// _listIndex must be a valid index into _parent.CoordList, because ToTest reads it on
        /// every access.
        /// </summary>
        public AStarGeneration(AStar _parent, int _gen, int _listIndex)
        {
            parent = _parent;
            pathFound = false;
            genID = _gen;
            listIndex = _listIndex;
        }

        /// <summary>
        /// Combines this generation with another one
        /// </summary>
        public void Join(AStarGeneration other)
        {
            // Found-state is ORed, so a found path is never lost by joining. The other
            // generation's list is copied, not emptied.
            this.pathFound = this.pathFound || other.pathFound;
            ToTest.AddRange(other.ToTest);
        }

        /// <summary>
        /// Adds a point to this generation
        /// </summary>
        /// <param name="a">Point to add</param>
        public void AddPoint(AStarCoord a)
        {
            ToTest.Add(a);
        }

        public void AddPoint(Microsoft.Xna.Framework.Vector2 v)
        {
            // Relies on the explicit conversion from Vector2 that AStarCoord defines.
            ToTest.Add((AStarCoord)v);
        }

        /// <summary>
        /// Array of the 8 neighboring coordinates
        /// </summary>
        public static AStarCoord[] neighborCoord = { new AStarCoord(-1, -1), new AStarCoord(0, -1), new AStarCoord(1, -1),
                                                     new AStarCoord(-1, 0),  new AStarCoord(1, 0),
                                                     new AStarCoord(-1, 1),  new AStarCoord(0, 1),    new AStarCoord(1, 1)};

        /// <summary>
        /// Roughly 1/sqrt(2), so the diagonal entries of neighborDir are close to unit length.
        /// </summary>
        public static float invSq2 = (float)0.707;

        /// <summary>
        /// Array of the 8 neighboring direction vectors
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2[] neighborDir = { new Microsoft.Xna.Framework.Vector2(invSq2, invSq2), new Microsoft.Xna.Framework.Vector2(0,1), new Microsoft.Xna.Framework.Vector2(-invSq2, invSq2),
                                                     new Microsoft.Xna.Framework.Vector2(1,0), new Microsoft.Xna.Framework.Vector2(-1,0),
                                                     new Microsoft.Xna.Framework.Vector2(invSq2,-invSq2), new Microsoft.Xna.Framework.Vector2(0,-1), new Microsoft.Xna.Framework.Vector2(-invSq2, -invSq2)};


        /// <summary>
        /// Adds all valid neighbors to the ToTest list for this generation
        /// </summary>
        public void AddNeighbors(AStarCoord source)
        {
            for (int i = 0; i < neighborCoord.Length; i++)
            {
                // Each neighborDir entry points opposite its neighborCoord offset, so a stored
                // direction leads back toward the node it was reached from. The second cost is 10
                // times the source's column distance to the nearer side edge. With halfWidth 8 and
                // X = 3, that is min(16 - 1 - 3, 3) = 3, giving 30.
                TryAddToTest(source + neighborCoord[i], neighborDir[i], parent.StarField[source.X, source.Y].targetDist + neighborCoord[i].Length(), 10 * Math.Min(2 * parent.halfWidth - 1 - source.X, source.X));
            }
        }

        /// <summary>
        /// Adds all valid neighbors assuming occupation. Useful to decide gap heuristic when blocked.
        /// </summary>
        /// <param name="source"></param>
        public void AddNeighborsIgnoreOccupy(AStarCoord source)
        {
            for (int i = 0; i < neighborCoord.Length; i++)
            {
                // Same costs as AddNeighbors, but occupied cells are still accepted.
                TryAddToTestIgnoreOccupy(source + neighborCoord[i], neighborDir[i], parent.StarField[source.X, source.Y].targetDist + neighborCoord[i].Length(), 10 * Math.Min(2 * parent.halfWidth - 1 - source.X, source.X));
            }
        }

        /// <summary>
        /// Adds all valid neighbors only following occupation graph
        /// </summary>
        public void AddNeighborsOnlyOccupy(AStarCoord source)
        {
            for (int i = 0; i < neighborCoord.Length; i++)
            {
                TryAddToTestOnlyOccupy(source + neighborCoord[i], parent.StarField[source.X, source.Y].targetDist + neighborCoord[i].Length(), 10 * Math.Min(2 * parent.halfWidth - 1 - source.X, source.X));
            }
        }

        /// <summary>
        /// Marks a node in the dynamic A* as processed, removing it from ToTest and adding its neighbors
        /// </summary>
        /// <param name="index">Index in ToTest to remove (not a coordinate)</param>
        public void ProcessNode(int index)
        {
            // Marks the node closed for this generation first. Later TryAdd calls then return 1
            // for it instead of queueing it again.
            parent.StarField[ToTest[index].X, ToTest[index].Y].openGenID = genID;
            AStar.MarkChangedCoord(ToTest[index]);
            // Read ToTest[index] before RemoveAt. Neighbors are appended at the end, so index
            // still points at this node.
            this.AddNeighbors(ToTest[index]);
            // Only later elements shift. The backward loop in Iterate has already visited those,
            // so none are skipped.
            ToTest.RemoveAt(index);
        }

        /// <summary>
        /// Iterates this generation once. Returns 0 if the target has been found, 1 on failure to find a path,
        /// and 2 if the search is still in progress.
        /// </summary>
        public int Iterate()
        {

            // The loop starts from the count taken before the loop. Nodes appended during this
            // pass wait for the next Iterate, so each call advances the frontier by exactly one
            // ring.
            for (int i = ToTest.Count - 1; i >= 0; i--)
            {
                ProcessNode(i);   
            }

            // When the list drains on the same pass the target is reached, success wins, because
            // pathFound is checked next.
            if (ToTest.Count == 0 && !pathFound)
            {
                return 1;
            }

            if (pathFound)
            {
                return 0;
            }

                return 2;

        }

        /// <summary>
        /// Runs the entirity of the generation
        /// </summary>
        /// <returns>Returns 0 on successful path and 1 on failure</returns>
        public int FullGeneration()
        {

            // The Iterate result is ignored. The loop runs until ToTest is empty, even after
            // pathFound becomes true.
            while (ToTest.Count > 0)
            {
                this.Iterate();
            }

            if (pathFound)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Reduces Generation memory to 0
        /// </summary>
        public void Destroy()
        {
            // Clears the list shared with parent.CoordList[listIndex].
            ToTest.Clear();
        }

        /// <summary>
        /// Tries to add a point to this generation. Returns 0 on success, 1 if already processed, 2 if occupied,
        /// and 3 if it hits the target, 4 if out of bounds, and 5 if greedy search is greedier
        /// </summary>
        /// <param name="toAdd">Point to be added</param>
        /// <param name="lengthToTarget">Distance from Source to start of ray minus distance to end of ray in world space</param>
        /// <param name="lengthToSource">Distance from Source to start of ray in world space</param>
        public int TryAddToTest(AStarCoord toAdd, Microsoft.Xna.Framework.Vector2 dir, int lengthToTarget, int lengthToSource)
        {
            // Leaving the grid past either side edge counts as reaching the target. Both bounds
            // checks must come before StarField is indexed.
            if (toAdd.X < 0 || toAdd.X >= parent.halfWidth * 2)
            {
                pathFound = true;
                return 3;
            }

            // Leaving through the top or bottom is just rejected.
            if (toAdd.Y < 0 || toAdd.Y >= parent.halfHeight * 2)
            {
                return 4;
            }

            AStarNode temp = parent.StarField[toAdd.X, toAdd.Y];

            if (parent.StarField[toAdd.X, toAdd.Y].openGenID == this.genID)
            {
                    return 1;
            }

            if (temp.occupy)
            {
                return 2;
            }

            //2 must be >= for the lengthtarget issue.

            if (lengthToTarget + lengthToSource >= temp.totalDist && temp.genID == genID)
            {
                // Only applies to nodes already reached in this generation. Equal totals are
                // rejected too, so the first route found wins ties.
                return 5;
            }

            // A node already reached this generation is not queued again. Its costs and direction
            // are only overwritten, which keeps duplicates out of ToTest.
            if (temp.genID < genID)
            {
                ToTest.Add(toAdd);
            }

            temp.targetDist = lengthToTarget;
            temp.sourceDist = lengthToSource;
            temp.totalDist = lengthToSource + lengthToTarget;
            temp.direction = dir;
            temp.genID = genID;
            // The updated node must be written back into StarField for the change to be kept.
            parent.StarField[toAdd.X, toAdd.Y] = temp;

            AStar.MarkChangedCoord(toAdd);
            return 0;
        }

        /// <summary>
        /// Tries to add a point to this generation. Returns 0 on success, 1 if already processed
        /// and 3 if it hits the target, 4 if out of bounds, and 5 is a shorter path presently exists.
        /// </summary>
        /// <param name="toAdd">Point to be added</param>
        /// <param name="lengthToTarget">Distance from Source to start of ray minus distance to end of ray in world space</param>
        /// <param name="lengthToSource">Distance from Source to start of ray in world space</param>
        public int TryAddToTestIgnoreOccupy(AStarCoord toAdd, Microsoft.Xna.Framework.Vector2 dir, int lengthToTarget, int lengthToSource)
        {
            // Same rules as TryAddToTest, but with no occupy check, so blocked cells can be
            // entered.
            if (toAdd.X < 0 || toAdd.X >= parent.halfWidth * 2)
            {
                pathFound = true;
                return 3;
            }

            if (toAdd.Y < 0 || toAdd.Y >= parent.halfHeight * 2)
            {
                return 4;
            }

            AStarNode temp = parent.StarField[toAdd.X, toAdd.Y];

            if (parent.StarField[toAdd.X, toAdd.Y].openGenID == this.genID)
            {
                return 1;
            }

            //2 must be >= for the lengthtarget issue.

            if (lengthToTarget + lengthToSource >= temp.totalDist && temp.genID == genID)
            {
                return 5;
            }

            if (temp.genID < genID)
            {
                ToTest.Add(toAdd);
            }

            temp.targetDist = lengthToTarget;
            temp.sourceDist = lengthToSource;
            temp.totalDist = lengthToSource + lengthToTarget;
            temp.direction = dir;
            temp.genID = genID;
            parent.StarField[toAdd.X, toAdd.Y] = temp;

            AStar.MarkChangedCoord(toAdd);
            return 0;
        }

        /// <summary>
        /// Tries to add a point to this generation. Returns 0 on success, 1 if already processed,
        /// 3 if it hits the target, 4 if out of bounds, and 5 is a shorter path presently exists.
        /// </summary>
        /// <param name="toAdd">Point to be added</param>
        /// <param name="lengthToTarget">Distance from Source to start of ray minus distance to end of ray in world space</param>
        /// <param name="lengthToSource">Distance from Source to start of ray in world space</param>
        public int TryAddToTestOnlyOccupy(AStarCoord toAdd, int lengthToTarget, int lengthToSource)
        {
            if (toAdd.X < 0 || toAdd.X >= parent.halfWidth * 2)
            {
                pathFound = true;
                return 3;
            }

            if (toAdd.Y < 0 || toAdd.Y >= parent.halfHeight * 2)
            {
                return 4;
            }

            // Unlike the other two, this never updates or writes back the node. Only the queue
            // grows, and nothing is marked changed.
            AStarNode temp = parent.StarField[toAdd.X, toAdd.Y];

            if (parent.StarField[toAdd.X, toAdd.Y].openGenID == this.genID)
            {
                return 1;
            }

            //2 must be >= for the lengthtarget issue.

            if (lengthToTarget + lengthToSource >= temp.totalDist && this.genID == temp.genID)
            {
                return 5;
            }

            if (temp.genID < genID)
            {
                ToTest.Add(toAdd);
            }

            return 0;
        }
    }
}
