using System;

namespace Zenronex.Abf.V2
{
    /// <summary>
    /// for representing top and bottim peak values in one function.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.CodeQuality", "IDE1006:Naming Styles", Justification = "this name should be basic.")]
    public struct XYSimpleValue
    {
        #region private members

        double _x;
        double _y;
        #endregion

        #region public constructor and methods
        /// <summary>
        /// construct a instance with values assigned.
        /// </summary>
        /// <param name="x">X value that represents TopMz</param>
        /// <param name="y">Y value that represents TopIntensity</param>
        public XYSimpleValue(double x, double y)
        {
            // X must lie in 0 to 2147500000 inclusive and Y in 0 to 9.2211E+18, otherwise
            // construction throws ArgumentOutOfRangeException.
            if (x < 0 || 2147500000 < x)
                throw new ArgumentOutOfRangeException();
            if (y < 0 || 9.2211E+18 < y)
                throw new ArgumentOutOfRangeException();
            _x = x;
            _y = y;
        }

        /// <summary>
        /// read or update X value
        /// </summary>
        public double X
        {
            get => _x;
            set
            {
                // Same X bound as the constructor, so an instance never holds an X outside 0 to
                // 2147500000.
                if (value < 0 || 2147500000 < value)
                    throw new ArgumentOutOfRangeException();
                _x = value;
            }
        }
        /// <summary>
        /// read or update Y value
        /// </summary>
        public double Y
        {
            get => _y;
            set
            {
                // Same Y bound as the constructor, so an instance never holds a Y outside 0 to
                // 9.2211E+18.
                if (value < 0 || 9.2211E+18 < value)
                    throw new ArgumentOutOfRangeException();
                _y = value;
            }

        }
        #endregion

        /// <summary>
        /// validate whether the value is one that is available in this struct.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Validate(double value)
        {
            // The X check is tighter than the Y check, so a value passes only if it is in 0 to
            // 2147500000.
            if (value < 0 || 2147500000 < value)
                return false;
            if (value < 0 || 9.2211E+18 < value)
                return false;
            return true;
        }

        /// <summary>
        /// judge whether obj should be recognized as the same content as this one. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (!(obj is XYSimpleValue))
                return false;
            var val = (XYSimpleValue)obj;
            const double deltaX = 1e-6;
            const double deltaY = 1e-3;
            // Tolerances are relative to this instance, so equality is not symmetric and two zero
            // values match only exactly. Example: with X 500, another X matches within 0.0005.
            return Math.Abs(_x - val._x) <= (_x * deltaX) && Math.Abs(_y - val._y) <= (_y * deltaY);
        }

        /// <summary>
        /// get hash code value
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // This hash is exact while Equals is tolerant, so nearly equal values can hash
            // differently.
            return _x.GetHashCode() ^ _y.GetHashCode();
        }

        /// <summary>
        /// get string value expression of this instance.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("( bwd:{0}, bwt:{1} )", _x, _y);
        }
    }
}
