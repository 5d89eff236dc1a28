
/*
 * Abstract base for measurements. It holds the measurement descriptor, the collection of functions
 * and the function index section that function writers take from their parent measurement writer.
 * The properties read straight from these fields, so MeasurementNumber and CountFunctions throw
 * until a subclass has set the descriptor and the collection.
 */
namespace Zenronex.Abf.V2
{
    public abstract class VdpMeasurement
    {
        #region protected fields

        protected VdpMeasurementDescriptor _measurementDescriptor;
        protected AbfFunctionsCollection _functions;

        #endregion

        // new fields 2023/11/21
        protected internal VdxFunctionIndicesSection functionIndices;

        #region constructors

        protected VdpMeasurement()
        {
        }
        #endregion

        #region public properties
        public int MeasurementNumber
        {
            get { return _measurementDescriptor.MeasurementNumber; }
        }

        public VdpMeasurementDescriptor MeasurementDescriptor
        {
            get { return _measurementDescriptor; }
        }

        public AbfFunctionsCollection Functions
        {
            get { return _functions; }
        }

        public int CountFunctions
        {
            get { return _functions.Count; }
        }
        #endregion
    }
}
