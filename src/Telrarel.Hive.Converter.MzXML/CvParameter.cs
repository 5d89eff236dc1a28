/*
 * Mutable holder for a CVID and two strings, set in the constructor and replaceable through the
 * paired getter and setter methods.
 */
using Telrarel.ALROLIA.PWizXML.PWizCV;

#pragma warning disable CS1591
internal sealed class CvParameter
{
	private CVID _id;
	private string _name;
	private string _value;

	/// <summary>
	/// The accession argument is stored through Name and the name argument through Value, in that
	/// order.
	/// </summary>
	internal CvParameter(CVID cvID, string accession, string name)
	{
		this.Id(cvID);
		this.Name(accession);
		this.Value(name);
	}

	internal CVID Id()
	{
		return _id;
	}

	internal void Id(CVID value)
	{
		_id = value;
	}

	internal string Name()
	{
		return _name;
	}

	internal void Name(string value)
	{
		_name = value;
	}

	internal string Value()
	{
		return _value;
	}

	internal void Value(string value)
	{
		_value = value;
	}
}
#pragma warning restore CS1591
