/*
 * Declares two DataContract collection types: a uint-keyed dictionary of ProductIonAdditionalInfo,
 * and a list of such dictionaries. The KnownType attributes register the value types so
 * DataContractSerializer can write and read them.
 */
using System.Collections.Generic;

using System.Runtime.Serialization;

namespace Telrarel.BRANOTOR.XtraData
{
    #region 各種セグメントの追加情報クラス

    // スキャン番号 -> プロダクトイオンの付加情報 のディクショナリクラス
    [CollectionDataContract]
    [KnownType( typeof( ProductIonAdditionalInfo ) )]
    [KnownType( typeof( LoHiValueRange ) )]
    public class ProductIonAdditionalInfoByScanNumDict : Dictionary<uint, ProductIonAdditionalInfo>
    {
        public ProductIonAdditionalInfoByScanNumDict() : base() { }
        /// <summary>
        /// Copies every entry of baseDict into the new dictionary.
        /// </summary>
        public ProductIonAdditionalInfoByScanNumDict( IDictionary<uint, ProductIonAdditionalInfo> baseDict ) : base( baseDict ) { }
    }

    // スキャン番号 -> プロダクトイオンの付加情報 のディクショナリのリストクラス
    [CollectionDataContract]
    [KnownType(typeof(ProductIonAdditionalInfo))]
    [KnownType(typeof(ProductIonAdditionalInfoByScanNumDict))]
    [KnownType( typeof( LoHiValueRange ) )]
    public class ProductIonAdditionalInfoByScanNumDictCollection : List<ProductIonAdditionalInfoByScanNumDict>
    {
        public ProductIonAdditionalInfoByScanNumDictCollection() : base() { }
    }

    #endregion
}
