namespace Src.OneAbf.Kits
{
    /// <summary>
    /// The polarity symbols that AbfAPIextensions writes and recognizes.
    /// </summary>
    public static class SafeStringClass
    {
        public const string SymbolPosi = "+";
        public const string SymbolNegi = "-";
        public const string SymbolBoth = "+/-";
        public const string p_SymbolPosi = "Positive";
        public const string p_SymbolNegi = "Negative";
    }
}
