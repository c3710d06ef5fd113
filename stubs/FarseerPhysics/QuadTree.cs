// Stand-in for Farseer Physics 3 (see World.cs): QuadTree<T> and its Element<T>. A cell keeps its
// elements until it holds more than maxBucket and may still split (maxDepth levels below the top);
// then it splits into four quarters and hands each element whose span fits wholly in one down to it.
// An element stays in the cell it was added to until it is removed and added again, or the tree is
// reconstructed. A query visits the cells its box meets and reports the elements whose spans meet it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
    public class Element<T>
    {
        public T Value;
        public AABB Span;

        // The cell holding the element, if any.
        internal QuadTree<T> Parent;

        public Element(T value, AABB span)
        {
            Value = value;
            Span = span;
        }
    }

    public class QuadTree<T>
    {
        private readonly AABB span;
        private readonly int maxBucket;
        private readonly int maxDepth;
        private readonly List<Element<T>> nodes = new List<Element<T>>();
        private QuadTree<T>[] subTrees;

        public QuadTree(AABB span, int maxbucket, int maxdepth)
        {
            this.span = span;
            maxBucket = maxbucket;
            maxDepth = maxdepth;
        }

        public void AddNode(Element<T> node)
        {
            if (subTrees != null)
            {
                foreach (QuadTree<T> subTree in subTrees)
                {
                    if (subTree.span.Holds(ref node.Span))
                    {
                        subTree.AddNode(node);
                        return;
                    }
                }
            }
            nodes.Add(node);
            node.Parent = this;
            if (subTrees == null && nodes.Count > maxBucket && maxDepth > 0)
            {
                Partition();
            }
        }

        public void RemoveNode(Element<T> node)
        {
            if (node.Parent != null)
            {
                node.Parent.nodes.Remove(node);
                node.Parent = null;
            }
        }

        /// <summary>
        /// Calls back for each element whose span meets searchR, until the callback answers false.
        /// </summary>
        public void QueryAABB(Func<Element<T>, bool> callback, ref AABB searchR)
        {
            Stack<QuadTree<T>> cells = new Stack<QuadTree<T>>();
            cells.Push(this);
            while (cells.Count > 0)
            {
                QuadTree<T> cell = cells.Pop();
                foreach (Element<T> node in cell.nodes)
                {
                    if (node.Span.Overlaps(ref searchR) && !callback(node))
                    {
                        return;
                    }
                }
                if (cell.subTrees != null)
                {
                    foreach (QuadTree<T> subTree in cell.subTrees)
                    {
                        if (subTree.span.Overlaps(ref searchR))
                        {
                            cells.Push(subTree);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds every element again, each by its current span.
        /// </summary>
        public void Reconstruct()
        {
            List<Element<T>> all = new List<Element<T>>();
            Collect(all);
            Clear();
            foreach (Element<T> node in all)
            {
                AddNode(node);
            }
        }

        public void Clear()
        {
            foreach (Element<T> node in nodes)
            {
                node.Parent = null;
            }
            nodes.Clear();
            if (subTrees != null)
            {
                foreach (QuadTree<T> subTree in subTrees)
                {
                    subTree.Clear();
                }
                subTrees = null;
            }
        }

        private void Partition()
        {
            Vector2 min = span.LowerBound, centre = span.Center, max = span.UpperBound;
            subTrees = new QuadTree<T>[]
            {
                new QuadTree<T>(new AABB(min, centre), maxBucket, maxDepth - 1),
                new QuadTree<T>(new AABB(new Vector2(centre.X, min.Y), new Vector2(max.X, centre.Y)), maxBucket, maxDepth - 1),
                new QuadTree<T>(new AABB(new Vector2(min.X, centre.Y), new Vector2(centre.X, max.Y)), maxBucket, maxDepth - 1),
                new QuadTree<T>(new AABB(centre, max), maxBucket, maxDepth - 1)
            };
            List<Element<T>> held = new List<Element<T>>(nodes);
            nodes.Clear();
            foreach (Element<T> node in held)
            {
                AddNode(node);
            }
        }

        private void Collect(List<Element<T>> all)
        {
            all.AddRange(nodes);
            if (subTrees != null)
            {
                foreach (QuadTree<T> subTree in subTrees)
                {
                    subTree.Collect(all);
                }
            }
        }
    }
}
