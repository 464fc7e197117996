using System;
using System.Collections.Generic;

namespace Wintellect.PowerCollections
{
    /// <summary>
    /// BinaryPredicate is used to test if two items are equal.
    /// The return value should be true if the two objects are equal.
    /// This delegate form is equivalent to the EqualityComparer.Equals(x, y) method.
    /// </summary>
    /// <param name="item1">The first item being examined.</param>
    /// <param name="item2">The second item being examined.</param>
    /// <returns>True if the items are equal.</returns>
    public delegate bool BinaryPredicate<T>(T item1, T item2);

    /// <summary>
    /// Specifies how to handle a duplicate key in an insertion operation.
    /// </summary>
    enum DuplicatePolicy
    {
        /// <summary>
        /// Inserts the new item before the items with that key.
        /// </summary>
        InsertFirst,
        /// <summary>
        /// Inserts the new item into the list even though there
        /// is already an item in the list with that key.
        /// </summary>
        InsertLast,
        /// <summary>
        /// The new item replaces the current item.
        /// </summary>
        ReplaceFirst,
        /// <summary>
        /// Replaces at the current item.
        /// </summary>
        ReplaceLast,
        /// <summary>
        /// Does nothing.  For Insert operations, this means that no item is inserted and the
        /// old value of the item is retained.  For Set operations, this means that the value
        /// is not modified in the collection and the old value is still returned.
        /// </summary>
        DoNothing,
    }

}
