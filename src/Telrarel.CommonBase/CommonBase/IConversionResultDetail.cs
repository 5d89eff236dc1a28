/*
 * Holds conversion messages in two forms, nested by category then result type and as a plain
 * string map, with a setter that files one message.
 */
using System.Collections.Generic;


namespace Telrarel.CommonBase
{
    public interface IConversionResultDetail
    {
        IDictionary<IConversionResultCategory, IDictionary<ConversionResultTypes, string>> ResultMessageWholeDict { get; }
        IDictionary<string, string> ResultMessageDict { get; }
        void SetDetailMessage(IConversionResultCategory category, ConversionResultTypes type, string message);
    }
}
