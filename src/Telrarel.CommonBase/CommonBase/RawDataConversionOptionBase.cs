/*
 * Conversion option holders that share DesiredTypes and two abstract SetOption forms. The base
 * variant accepts options and discards them. The deferred variant stores each entry in call order
 * for later retrieval. The minimum variant throws on every SetOption overload it declares, so it
 * carries only DesiredTypes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Telrarel.CommonBase;

namespace Telrarel.CommonBase
{
    public class RawDataConversionOptionBase : RawDataConversionOptionsAbs
    {
        public RawDataConversionOptionBase()
        { }

        /// <summary>
        /// These overloads accept any name and value and change nothing.
        /// </summary>
        public virtual void SetOption(string optionName, bool optionValue)
        {
        }

        public virtual void SetOption(string optionName, string optionValue)
        {
        }

        public override void SetOption<T>(string optionName, T optionValue)
        {
        }

        public override void SetOption(IConversionOptionEntry conversionOption)
        {
            var optType = conversionOption.GetType();
            var prop = optType.GetProperty("SingleThread");
            var typename = optType.Name;
        }

    }

    public class RawDataConversionOptionDeferred : RawDataConversionOptionsAbs
    {
        /// <summary>
        /// Entries are kept in call order, with duplicates and nulls added as given.
        /// </summary>
        private List<IConversionOptionEntry> conversionOptions = new List<IConversionOptionEntry>();
        public RawDataConversionOptionDeferred() { }

        public override void SetOption<T>(string optionName, T optionValue)
        {
            // Only whole option entries are accepted here; name and value pairs are refused.
            throw new NotSupportedException();
        }

        public override void SetOption(IConversionOptionEntry conversionOption)
        {
            conversionOptions.Add(conversionOption);
        }

        public List<IConversionOptionEntry> GetOptions()
        {
            // The live list is returned, not a copy, so changes made by the caller show up in this
            // holder.
            return conversionOptions;
        }
    }

    public sealed class RawDataConversionOptionMinimum : RawDataConversionOptionsAbs
    {
        public RawDataConversionOptionMinimum() : base() { }

        /// <summary>
        /// All four SetOption forms on this class throw.
        /// </summary>
        public void SetOption(string optionName, bool optionValue)
        {
            throw new NotSupportedException();
        }

        public void SetOption(string optionName, string optionValue)
        {
            throw new NotSupportedException();
        }

        public override void SetOption<T>(string optionName, T optionValue)
        {
            throw new NotSupportedException();
        }

        public override void SetOption(IConversionOptionEntry conversionOption)
        {
            throw new NotSupportedException();
        }

    }

    public abstract class RawDataConversionOptionsAbs : IRawDataConversionOptions
    {
        /// <summary>
        /// DesiredTypes holds the enum's default value until it is set.
        /// </summary>
        private QualQuantDataTypes _DesiredTypes;

        protected RawDataConversionOptionsAbs()
        {
        }

        public QualQuantDataTypes DesiredTypes
        {
            get => _DesiredTypes;
            set => _DesiredTypes = value;
        }

        public abstract void SetOption<T>(string optionName, T optionValue);

        public abstract void SetOption(IConversionOptionEntry conversionOption);

    }
}
