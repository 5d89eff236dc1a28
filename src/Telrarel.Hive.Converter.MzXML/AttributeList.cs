using System.Collections.Generic;
using System.Linq;
using Telrarel.ALROLIA.PWizXML;

/// <summary>
/// List of attributes of an element.
/// </summary>
internal sealed class AttributeList : List<ISaxAttributeElem>, ISaxAttributes
{
	/// <summary>
	/// Constructor
	/// </summary>
	internal AttributeList() { }

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="attributeElems">Attributes to add</param>
	internal AttributeList(IEnumerable<ISaxAttributeElem> attributeElems)
		=> CoreExtensions.ForEach(attributeElems, i => Add(i));

	/// <summary>
	/// Returns the attribute object of the specified name if the attribute exists.
	/// </summary>
	/// <param name="name">Target attribute name</param>
	/// <returns>Object containing attribute name and value</returns>
	public ISaxAttributeElem GetAttribute(string name)
		=> this.FirstOrDefault(attribute => attribute.Name == name);
}
