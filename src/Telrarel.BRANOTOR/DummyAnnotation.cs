/*
 * A data-contract class whose one title field starts as a fixed looked-up string. Check reports
 * whether the field still holds that string, and DUMP prints both.
 */
using System;
using System.Runtime.Serialization;
using Telrarel.BRANOTOR;

namespace Telrarel.BRANOTOR
{
  [DataContract]
  public class DummyAnnotation
  {
    [DataMember]
    public string DummyTitle;

    public DummyAnnotation() => this.DummyTitle = StringLookup.GetString(-859932296);

    public bool Check() => this.DummyTitle == StringLookup.GetString(-859932296);

    public void DUMP() => Console.WriteLine(StringLookup.GetString(-859932516), (object) this.DummyTitle, (object) this.Check());
  }
}
