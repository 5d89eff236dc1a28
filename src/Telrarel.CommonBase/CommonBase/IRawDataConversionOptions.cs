/*
 * Reader options: the desired data types, plus named options set either by typed value or by entry
 * object.
 */
namespace Telrarel.CommonBase
{
    public interface IRawDataConversionOptions
    {
        QualQuantDataTypes DesiredTypes { get; set; }
        void SetOption<T>(string optionName, T optionValue);
        void SetOption(IConversionOptionEntry conversionOption);
    }
}
