using System.Collections.Generic;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Directions a navigator can move in.
    /// </summary>
    public enum TraversalDirection
    {
        OUTBOUND,
        INBOUND,
        INBOUND_AND_OUTBOUND
    }

    /// <summary>
    /// A graph that hands out a navigator placed on its start node.
    /// </summary>
    public interface INavigable<T>
    {
        INavigator<T> GetNavigator();
    }

    /// <summary>
    /// A cursor on a node of a graph: its value, its predecessors and successors, and a visited flag
    /// used by the walks in Navigable.
    /// </summary>
    public interface INavigator<T>
    {
        bool IsVisited { get; set; }
        T Current { get; }
        TraversalDirection SupportedTraversalDirection { get; }
        int PredecessorCount { get; }
        INavigator<T> GetPredecessor(int index);
        IEnumerable<INavigator<T>> Predecessors { get; }
        void MoveBackward(int index);
        int SuccessorCount { get; }
        INavigator<T> GetSuccessor(int index);
        IEnumerable<INavigator<T>> Successors { get; }
        void MoveForward(int index);
    }
}
