/// <summary>
/// Adds nothing to CvParamContainer and inherits all its members unchanged.
/// </summary>
internal sealed class ExtraOptions : CvParamContainer
{
}
