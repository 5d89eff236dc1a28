/*
 * Holds the ABF format version as constant major, minor and revision numbers.
 */
namespace Zenronex.Abf.V2
{
    public static class AbfVersion
    {
        public const ushort MajorVersion = 2;
        public const ushort MinorVersion = 6;

        public const ushort Revision = 7;
    }
}
