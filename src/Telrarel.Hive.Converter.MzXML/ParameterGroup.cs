/*
 * Holds a name, a list of SourceDestinationTriple entries and a list of ParameterEntry children on
 * top of CvParamContainer. Both lists start empty rather than null. The getters return the live
 * lists, so callers add to them in place, while the setters swap in a different list, which may be
 * null.
 */
using System.Collections.Generic;

#pragma warning disable CS1591
/// <summary>
/// 名前、エントリ、子要素を保持するパラメータグループ
/// </summary>
internal sealed class ParameterGroup : CvParamContainer
{
    private string _name;
    private System.Collections.Generic.IList<SourceDestinationTriple> _entries = new System.Collections.Generic.List<SourceDestinationTriple>();
    private System.Collections.Generic.IList<ParameterEntry> _children = new System.Collections.Generic.List<ParameterEntry>();

    public ParameterGroup()
    {
    }

    /// <summary>
    /// Gets name.
    /// </summary>
    internal string Name()
    {
        return _name;
    }

    /// <summary>
    /// Sets name.
    /// </summary>
    internal void Name(string value)
    {
        _name = value;
    }

    /// <summary>
    /// Gets entries collection.
    /// </summary>
    internal System.Collections.Generic.IList<SourceDestinationTriple> Entries()
    {
        return _entries;
    }

    /// <summary>
    /// Replaces the list reference, so a list obtained earlier from Entries() no longer belongs to
    /// this group.
    /// </summary>
    internal void Entries(System.Collections.Generic.IList<SourceDestinationTriple> value)
    {
        _entries = value;
    }

    /// <summary>
    /// Gets collection of child entries.
    /// </summary>
    internal System.Collections.Generic.IList<ParameterEntry> Children()
    {
        return _children;
    }

    internal void Children(System.Collections.Generic.IList<ParameterEntry> value)
    {
        _children = value;
    }
}
#pragma warning restore CS1591
