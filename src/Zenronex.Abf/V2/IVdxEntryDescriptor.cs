/*
 * A Vdx value that carries an unsigned id number.
 */
namespace Zenronex.Abf.V2
{
    public interface IVdxEntryDescriptor : IVdxValue{
        uint IdNumber { get; }
    }
}
