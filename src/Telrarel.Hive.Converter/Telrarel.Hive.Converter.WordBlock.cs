/// <summary>
/// Holds six 64-bit words as separate inline fields, 384 bits in all.
/// </summary>
internal struct WordBlock
{
    public ulong Word0;
    public ulong Word1;
    public ulong Word2;
    public ulong Word3;
    public ulong Word4;
    public ulong Word5;
}
