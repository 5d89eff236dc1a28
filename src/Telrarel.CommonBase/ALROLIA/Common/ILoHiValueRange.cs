/*
 * Read-only pair of low and high double values.
 */
namespace Telrarel.ALROLIA.Common
{
    public interface ILoHiValueRange
    {
        double Lo { get;}
        double Hi { get;}
    }
}
