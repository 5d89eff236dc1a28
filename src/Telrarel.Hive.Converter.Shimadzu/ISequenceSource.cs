/*
 * Untyped sequence contract whose cursor is the object-returning ICursor2 that typed cursors
 * extend.
 */
using System.Runtime.CompilerServices;

internal interface ISequenceSource
{
    ICursor2 GetCursor();
}
