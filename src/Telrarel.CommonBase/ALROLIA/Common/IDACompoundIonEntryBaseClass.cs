/*
 * A settable record of one compound ion, holding its name, formula, masses, charge, species and
 * polarity, with value equality and a one-line text form. Equals compares all seven properties.
 * GetHashCode XORs their hashes, counting a null as zero, so entries that are equal under Equals
 * get the same hash.
 */
using System.Runtime.CompilerServices;
using Telrarel.ALROLIA.Common;

namespace Telrarel.ALROLIA.Common
{
    public class IDACompoundIonEntryBaseClass : IDACompoundIonEntry
    {
        public IDACompoundIonEntryBaseClass()
        {
        }

        public virtual string CompoundName { get; set; }
        public virtual string Formula { get; set; }
        public virtual decimal? MolecularMass { get; set; }
        public virtual decimal? MzValue { get; set; }
        public virtual int? ChargeState { get; set; }
        public virtual string IonSpecies { get; set; }
        public virtual bool? PolarityIsNegativeInsteadOfPositive { get; set; }

        public override bool Equals(object obj)
        {
            // The as-cast accepts derived types, so a subclass instance with the same seven values
            // counts as equal; null or any other type returns false.
            var other = obj as IDACompoundIonEntryBaseClass;
            if (other == null)
            {
                return false;
            }
            // The nullable comparisons treat two nulls as equal and a null against a value as
            // unequal, so an entry with no mass never matches one that has a mass.
            if ((this.CompoundName == other.CompoundName) && (this.Formula == other.Formula) && (this.MolecularMass == other.MolecularMass) &&
                (this.MzValue == other.MzValue) && (this.ChargeState == other.ChargeState) && (this.IonSpecies == other.IonSpecies) &&
                (this.PolarityIsNegativeInsteadOfPositive == other.PolarityIsNegativeInsteadOfPositive))
            {
                return true;
            }

            return false;
        }

        public override int GetHashCode()
        {
            return (this.CompoundName?.GetHashCode() ?? 0) ^
                (this.Formula?.GetHashCode() ?? 0) ^
                (this.MolecularMass?.GetHashCode() ?? 0) ^
                (this.MzValue?.GetHashCode() ?? 0) ^
                (this.ChargeState?.GetHashCode() ?? 0) ^
                (this.IonSpecies?.GetHashCode() ?? 0) ^
                (this.PolarityIsNegativeInsteadOfPositive?.GetHashCode() ?? 0);
        }

        public override string ToString()
        {
            // Polarity adds "(-)" when true, "(+)" when false and nothing when null, with no space
            // before it; for example name A, formula B, mass 10, m/z 11, charge 1, species C,
            // false gives "A (B) 10 -> 11 Z: 1 (C)(+)".
            return string.Format("{0} ({1}) {2} -> {3} Z: {4} ({5})", this.CompoundName, this.Formula, this.MolecularMass, this.MzValue, this.ChargeState, this.IonSpecies) +
                (!(PolarityIsNegativeInsteadOfPositive == true) ?
                (PolarityIsNegativeInsteadOfPositive == false ? "(+)" : string.Empty) :
                "(-)");
        }
    }
}
