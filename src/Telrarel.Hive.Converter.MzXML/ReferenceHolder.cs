/// <summary>
/// Holds a single reference.
/// </summary>
internal sealed class ReferenceHolder
{
	/// <summary>
	/// Starts as null until SetReference is called.
	/// </summary>
	ad records = null;

	internal ad GetReference()
		=> records;

	internal void SetReference(ad value)
		=> records = value; 
}
