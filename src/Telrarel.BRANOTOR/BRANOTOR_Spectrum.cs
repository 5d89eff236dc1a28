using System;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    ///  holds members of an element of function.
    /// </summary>
    /// <remarks>
    ///  Normally, an element is a spectrum object type of BRANOTOR_Spectrum,
    ///  but BRANOTOR_Spectrum has a role of an abstract class.
    ///  A function object type of Jep is returned as a form of BRANOTOR_FunctionElem object.
    /// </remarks>
    public abstract class BRANOTOR_Function
    {
        /// <summary>
        /// The value returned when a function does not exist.
        /// </summary>
        public const int FuncNo_NotExist = -1;

        /// <summary>
        /// The function number that regular spectra report.
        /// </summary>
        public const int FuncNo_unnum = 0;

        protected internal BRANOTOR_Measurement rMes = null;

        /// <summary>
        ///  count of elements in the function.
        /// </summary>
        /// <remarks>
        ///  Regular spectra that are not functions return 1.
        /// </remarks>
        public abstract int Count { get; }

        /// <summary>
        ///  function number
        /// </summary>
        /// <remarks>
        ///  For regular spectra, the return value is 0.
        /// </remarks>
        public abstract int FuncNo { get; }

        /// <summary>
        ///  data attribute of the element in the function.
        /// </summary>
        public abstract BRANOTOR_FUNC_TYPE FuncType { get; }

        /// <summary>
        /// return current element 
        /// </summary>
        /// <returns></returns>
        public abstract BRANOTOR_Function GetCurrent();

        /// <summary>
        /// protected constructor
        /// </summary>
        protected BRANOTOR_Function()
        {
        }
    }

    /// <summary>
    /// Function Collection class
    /// </summary>
    public class BRANOTOR_FunctionCollection
    {
        private BRANOTOR_FunctionSet fs;

        internal BRANOTOR_FunctionCollection(BRANOTOR_FunctionSet s)
        {
            fs = s;
        }

        /// <summary>
        /// Function Count
        /// </summary>
        /// <remarks>
        /// <para>
        ///If all the measured spectra are not meassured with fixed laser power, spectra with different measurement functions may be created.
        ///This property returns the number of those measurement functions (the number of spectrum series in this Measurement object).
        ///If all the spectra are measured with the same parameters, the value is 1.
        ///The number of spectra of each series or measurement function (actually the same entity)
        ///is available from FunctionCount[n] of this class.
        /// </para>
        /// <para>
        ///Even if the number of function differs, the number of data points is unified by interpolation,
        ///so it is unnecessary to consider when displaying.
        ///However, since there are spectra with different power etc. in the measurement result,
        ///there is a possibility that the user may misunderstand without Function Count description about the number of sheets.
        ///</para>
        /// </remarks>
        /// <seealso cref="BRANOTOR_FunctionElem"/>
        public int Count
        {
            // This is 1 when all spectra were measured with the same parameters.
            get { return fs.Count; }
        }

        /// <summary>
        ///  Gets n-th function.
        /// </summary>
        /// 
        /// <value>
        ///  no return.Since it is a read-only property
        /// </value>
        /// 
        /// <param name="n">
        ///  Index of functions in the measurement
        /// </param>
        /// 
        /// <remarks>
        /// <para>
        /// It is the index number of the function for which you ask for the number of files there are.
        /// Even if the number of measurement points in each function element is different, it is corrected.
        /// It is a feature that interpolation is due.
        /// However, the number of measurements in each function may be different divisor.
        /// The operation of the specified function is done by BRANOTOR_FunctionElem.
        /// To get this object you can refer to the information defined as a function,
        /// </para>
        /// </remarks>
        /// 
        /// <seealso cref="BRANOTOR_FunctionElem"/>
        public BRANOTOR_FunctionElem this[int n]
        {
            // The index runs from 0 to Count - 1; how out-of-range values are handled is left to
            // GetByIndex.
            get { return fs.GetByIndex(n); }
        }
    }
}
