using System;
using System.Collections.Generic;
using System.Windows;

namespace Welletec.Pilot.DocumentComparer.DataStructures
{
    /// <summary>
    /// An axis-aligned search range given by two opposite corners, edges included.
    /// </summary>
    public class Rectangle
    {
        public Rectangle(Point topLeft, Point bottomRight)
        {
            Left = Math.Min(topLeft.X, bottomRight.X);
            Right = Math.Max(topLeft.X, bottomRight.X);
            Top = Math.Min(topLeft.Y, bottomRight.Y);
            Bottom = Math.Max(topLeft.Y, bottomRight.Y);
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }

        public bool Contains(Point point)
        {
            return point.X >= Left && point.X <= Right && point.Y >= Top && point.Y <= Bottom;
        }
    }

    /// <summary>
    /// A point quad tree: each node holds one point and splits the plane around it into four
    /// quarters, so it needs no bounds given beforehand. Insertion order shapes the tree; points
    /// inserted in sorted order make it deep.
    /// </summary>
    public class QuadTree<T>
    {
        private Node _root;

        public int Count { get; private set; }

        public void Insert(Point point, T value)
        {
            var node = new Node(point, value);
            Count++;
            if (_root == null)
            {
                _root = node;
                return;
            }

            var current = _root;
            while (true)
            {
                var quarter = current.QuarterOf(point);
                if (current.Children[quarter] == null)
                {
                    current.Children[quarter] = node;
                    return;
                }

                current = current.Children[quarter];
            }
        }

        /// <summary>
        /// Every point inside the range (edges included) with its value, in no particular order.
        /// </summary>
        public IEnumerable<Tuple<Point, T>> RangeSearch(Rectangle range)
        {
            var found = new List<Tuple<Point, T>>();
            if (_root == null)
                return found;

            var stack = new Stack<Node>();
            stack.Push(_root);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                if (range.Contains(node.Point))
                    found.Add(Tuple.Create(node.Point, node.Value));

                // Quarters: 0 left-top, 1 right-top, 2 left-bottom, 3 right-bottom of the node;
                // points equal to the node's x or y go right or bottom.
                var goLeft = range.Left < node.Point.X;
                var goRight = range.Right >= node.Point.X;
                var goTop = range.Top < node.Point.Y;
                var goBottom = range.Bottom >= node.Point.Y;
                PushIf(stack, node.Children[0], goLeft && goTop);
                PushIf(stack, node.Children[1], goRight && goTop);
                PushIf(stack, node.Children[2], goLeft && goBottom);
                PushIf(stack, node.Children[3], goRight && goBottom);
            }

            return found;
        }

        private static void PushIf(Stack<Node> stack, Node node, bool condition)
        {
            if (condition && node != null)
                stack.Push(node);
        }

        private class Node
        {
            public Node(Point point, T value)
            {
                Point = point;
                Value = value;
            }

            public Point Point { get; }

            public T Value { get; }

            public Node[] Children { get; } = new Node[4];

            public int QuarterOf(Point point)
            {
                return (point.X < Point.X ? 0 : 1) + (point.Y < Point.Y ? 0 : 2);
            }
        }
    }
}
