namespace Zenronex.Abf.V2
{
    using System;
    using global::VersatileDataPack;

    /// <summary>
    /// Object that represents an additional icondition to scan that will be used for the MS XIC detection.
    /// This object is immutable object.
    /// </summary>
    public class ScanToXicExtraCondition
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scanSelectFunc"></param>
        /// <param name="applicableMzRange"></param>
        /// <param name="polarity"></param>
        /// <param name="isMs2OrHigher"></param>
        public ScanToXicExtraCondition(string name,
            Func<IScanDataProvider, bool> scanSelectFunc,
            ValueRange<double> applicableMzRange,
            VdpPolarity polarity,
            bool? isMs2OrHigher)
        {
            // Name is the identity used by Equals and GetHashCode, so it cannot be null or empty.
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException();
            }
            this.Name = name;
            this.ScanSelectFunc = scanSelectFunc;
            this.ApplicableMzRange = applicableMzRange;
            // The default polarity leaves the Polarity property at its default, so both mean "no
            // polarity condition".
            if (polarity != default(VdpPolarity))
            {
                this.Polarity = polarity;
            }
            // A null value leaves IsMs2OrIhgher null, so the MS level is not restricted.
            if (isMs2OrHigher != null)
            {
                this.IsMs2OrIhgher = isMs2OrHigher;
            }
        }

        /// <summary>
        /// The name of this condition.
        /// </summary>
        public string Name
        {
            get; protected set;
        }

        /// <summary>
        /// The applicable M/Z range. This member is ignored if the precursor of the scan is not available.
        /// </summary>
        public ValueRange<double> ApplicableMzRange
        {
            get; protected set;
        }
        
        /// <summary>
        /// A Predicate function to evaluate whether the given scan is applicable to the condition or not.
        /// method must take object of IScanDataProvider as its input and returns boolean value whether the scan is applicable or not.
        /// </summary>
        public Func<IScanDataProvider, bool> ScanSelectFunc
        {
            get; protected set;
        }

        /// <summary>
        /// Polarity of the scan
        /// </summary>
        public VdpPolarity Polarity
        {
            get; protected set;
        }
        
        /// <summary>
        /// Whether the scan is MS2 or higher.
        /// When false, only MS1 scans are candidates.
        /// </summary>
        public bool? IsMs2OrIhgher
        {
            get; protected set;
        }

        /// <summary>
        /// Returns true if precursor M/Z contained in the give scan is applicable or
        /// prrecursor M/z does not exist. Retruns false if the precursor M/Z is defined
        /// and it is outside of applicable M/z range.
        /// </summary>
        /// <param name="targetMzRange"></param>
        /// <returns></returns>
        public bool IsMzRangeApplicable(ValueRange<double> targetMzRange)
        {
            // A null or valueless range accepts every target. Otherwise it is true when either end
            // of targetMzRange lies inside the range, both ends inclusive. For example, a range
            // 100-200 accepts a target of 150-300, but does not accept a target of 50-250 that
            // covers it completely.
            return this.ApplicableMzRange == null ||
                !this.ApplicableMzRange.HasValue ||
                (this.ApplicableMzRange.Lo <= targetMzRange.Lo && targetMzRange.Lo <= this.ApplicableMzRange.Hi)
                || (this.ApplicableMzRange.Lo <= targetMzRange.Hi && targetMzRange.Hi <= this.ApplicableMzRange.Hi);
        }

        /// <summary>
        /// Conditions with the same name are equal whatever their predicate, range or polarity are.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as ScanToXicExtraCondition;
            return that != null && this.Name == that.Name;
        }

        public override int GetHashCode()
        {
            return this.Name.GetHashCode();
        }

        public override string ToString()
        {
 	         return this.Name;
        }
    }
}
