using System.Collections.Generic;

namespace Keysight.SA.Data
{
    /// <summary>One change that can be undone and redone.</summary>
    public interface IUndoRedoUnit
    {
        string Name { get; }
        void Undo();
        void Redo();
    }

    /// <summary>A labelled group of units undone and redone together.</summary>
    public interface IUndoRedoItem
    {
        string Label { get; }
        List<IUndoRedoUnit> Units { get; }
        void Add(IUndoRedoUnit unit);
        void Undo();
        void Redo();
        /// <summary>
        /// Lets a caller tell whether a new change comes from the same source as this item.
        /// </summary>
        bool IsSourceEqual(object changeSource);
    }

    /// <summary>The host's undo history: the item the current change adds its units to.</summary>
    public interface IUndoRedoManager
    {
        IUndoRedoItem CurrentUndoRedoItem { get; }
    }
}
