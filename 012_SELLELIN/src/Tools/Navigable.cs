/*
 * Extension methods that walk an INavigable graph through its navigators, using each navigator's
 * IsVisited flag to avoid revisiting nodes. ItemsDF and ItemsBF yield nodes lazily in depth-first
 * and breadth-first order. IsCycle looks for a node reached again along the current path.
 * IsConnected searches the nodes reachable from the start's successors. ItemsDF, ItemsBF and Find
 * set flags and leave them set, so a later call sees them unless Clean is run first. A flag
 * already set before IsCycle starts counts as a cycle.
 */
using System.Collections.Generic;
using System.Linq;

namespace SELLELIN.Tools
{
    public static class Navigable
    {
        public static void TraverseBF<T>(this INavigable<T> graph, System.Action<T> operation)
        {
            foreach (var value in graph.ItemsBF())
            {
                operation(value);
            }
        }

        public static void TraverseDF<T>(this INavigable<T> graph, System.Action<T> operation)
        {
            foreach (var value in graph.ItemsDF())
            {
                operation(value);
            }
        }

        public static IEnumerable<T> ItemsDF<T>(this INavigable<T> graph)
        {
            var items = new Stack<INavigator<T>>();

            // Flags are set only as enumeration proceeds, so stopping part way leaves the
            // unvisited nodes unflagged.
            items.Push(graph.GetNavigator());

            while (items.Any())
            {
                var nav = items.Pop();
                // A node can be pushed more than once before it is popped, so the flag is checked
                // again when it comes off the stack.
                if (nav.IsVisited)
                {
                    continue;
                }
                nav.IsVisited = true;
                yield return nav.Current;
                // Successors are pushed in reverse so that successor 0 is popped first, which
                // gives left-to-right pre-order.
                for (int i = nav.SuccessorCount - 1; i >= 0; i--)
                {
                    var child = nav.GetSuccessor(i);
                    if (!child.IsVisited)
                    {
                        items.Push(child);
                    }
                }
            }
        }

        public static IEnumerable<T> ItemsBF<T>(this INavigable<T> graph)
        {
            var items = new Queue<INavigator<T>>();

            items.Enqueue(graph.GetNavigator());

            while (items.Any())
            {
                var nav = items.Dequeue();
                // As in ItemsDF, a node queued twice is skipped on its second dequeue.
                if (nav.IsVisited)
                {
                    continue;
                }
                nav.IsVisited = true;
                yield return nav.Current;
                var successors = nav.Successors;
                foreach (var child in successors)
                {
                    if (!child.IsVisited)
                    {
                        items.Enqueue(child);
                    }
                }
            }
        }

        public static bool IsCycle<T>(this INavigable<T> graph)
        {
            var nav = graph.GetNavigator();
            return IsCycle(nav);
        }

        private static bool IsCycle<T>(INavigator<T> nav)
        {
            // Reaching a node already flagged reports a cycle. Flags mark the current path and are
            // cleared as a node is finished; they stay set only along a path that reports a cycle.
            if (nav.IsVisited)
            {
                return true;
            }
            nav.IsVisited = true;
            foreach (var child in nav.Successors)
            {
                if (IsCycle(child))
                {
                    return true;
                }
            }
            nav.IsVisited = false;
            return false;
        }

        public static bool IsConnected<T>(this INavigable<T> graph, T other)
        {
            return graph.IsConnected(node => node.Equals(other));
        }

        public static bool IsConnected<T>(this INavigable<T> graph, System.Func<T, bool> test)
        {
            var nav = graph.GetNavigator();
            // The search starts from the successors, not the start node itself. The start matches
            // only if a path leads back to it.
            return nav.Successors.Any(child => Find(child, test));
        }

        private static bool Find<T>(INavigator<T> nav, System.Func<T, bool> test)
        {
            if (nav.IsVisited)
            {
                return false;
            }
            // The test runs before the node is flagged, so a matching node stays unflagged.
            if (test(nav.Current))
            {
                return true;
            }
            nav.IsVisited = true;
            foreach (var child in nav.Successors)
            {
                if (Find(child, test))
                {
                    return true;
                }
            }
            return false;
        }

        public static void Clean<T>(this INavigator<T> nav)
        {
            // Cleaning spreads only through flagged nodes, so a flagged node that is reachable
            // only through an unflagged one keeps its flag.
            if (!nav.IsVisited) // already clean so far, so stop cleaning
            {
                return;
            }
            nav.IsVisited = false;
            foreach (var child in nav.Successors)
            {
                child.Clean();
            }
        }
    }
}
