/// <summary>
/// A CvParamContainer that adds no members of its own.
/// </summary>
internal sealed class EmptyRecord : CvParamContainer
{
}
