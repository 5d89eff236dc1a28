/*
 * Holds the separation, mass and intensity unit settings, each as a unit, relative and precision
 * value, and converts them to and from a fixed-length VL_Data image. ToVLImage writes each setting
 * as one byte and the VL_Data constructor reads them back in the same order into their enum types,
 * so the two methods must change together.
 */
using System;

namespace Telrarel.BRANOTOR
{
    public class BRANOTOR_DATA_UNIT
    {
        public BRANOTOR_DATA_SEPARATION_UNIT SepUnit, SepRelative, SepPrecision;
        public BRANOTOR_DATA_MASS_UNIT MassUnit, MassRelative, MassPrecision;
        public BRANOTOR_DATA_INTENSITY_UNIT IntUnit, IntRelative, IntPrecision;

        public BRANOTOR_DATA_UNIT()
        {
            // Every setting starts as None until a caller or a packed image sets it.
            SepUnit = SepRelative = SepPrecision = BRANOTOR_DATA_SEPARATION_UNIT.None;
            MassUnit = MassRelative = MassPrecision = BRANOTOR_DATA_MASS_UNIT.None;
            IntUnit = IntRelative = IntPrecision = BRANOTOR_DATA_INTENSITY_UNIT.None;
        }

        /// <summary>
        /// Constructor defined to extract width VL_Data conversion
        /// </summary>
        /// <param name="vd"></param>
        public BRANOTOR_DATA_UNIT(VL_Data vd)
        {
            vd.UnpackData();        // dummy call to exract length

            // Each byte is cast straight to its enum, so a value with no named member is kept as a
            // bare number rather than rejected.
            byte b;
            vd.UnpackData(out b);
            SepUnit = (BRANOTOR_DATA_SEPARATION_UNIT)b;

            vd.UnpackData(out b);
            SepRelative = (BRANOTOR_DATA_SEPARATION_UNIT)b;

            vd.UnpackData(out b);
            SepPrecision = (BRANOTOR_DATA_SEPARATION_UNIT)b;

            vd.UnpackData(out b);
            MassUnit = (BRANOTOR_DATA_MASS_UNIT)b;

            vd.UnpackData(out b);
            MassRelative = (BRANOTOR_DATA_MASS_UNIT)b;

            vd.UnpackData(out b);
            MassPrecision = (BRANOTOR_DATA_MASS_UNIT)b;

            vd.UnpackData(out b);
            IntUnit = (BRANOTOR_DATA_INTENSITY_UNIT)b;

            vd.UnpackData(out b);
            IntRelative = (BRANOTOR_DATA_INTENSITY_UNIT)b;

            vd.UnpackData(out b);
            IntPrecision = (BRANOTOR_DATA_INTENSITY_UNIT)b;
        }

        #region Properties
        /// <summary>
        /// Equals the nine one-byte settings packed by ToVLImage.
        /// </summary>
        public static int ImgHdrLen { get { return 9; } }
        #endregion

        #region Functions
        /// <summary>
        /// Construct image instance and pack members to transfer to externql caller<br />
        /// member vl_data should be defined with <see cref="ImgHdrLen"/>
        /// </summary>
        /// <returns></returns>
        public VL_Data ToVLImage()
        {
            // pack BRANOTOR_DATA_UNIT
            VL_Data vd = new VL_Data((uint)ImgHdrLen);
            // Order here must stay identical to the reads in the VL_Data constructor: separation,
            // then mass, then intensity, each as unit, relative, precision.
            vd.PackData((byte)SepUnit);
            vd.PackData((byte)SepRelative);
            vd.PackData((byte)SepPrecision);
            vd.PackData((byte)MassUnit);
            vd.PackData((byte)MassRelative);
            vd.PackData((byte)MassPrecision);
            vd.PackData((byte)IntUnit);
            vd.PackData((byte)IntRelative);
            vd.PackData((byte)IntPrecision);

            return vd;
        }

        /// <summary>
        /// Prints a heading line and then one line per setting group with its three values.
        /// </summary>
        public void Dump()
        {
            Console.WriteLine(Properties.strTalkUnitsHead);
            Console.WriteLine(Properties.strTalkUnitsSep, SepUnit, SepRelative, SepPrecision);
            Console.WriteLine(Properties.strTalkUnitsMass, MassUnit, MassRelative, MassPrecision);
            Console.WriteLine(Properties.strTalkUnitsInt, IntUnit, IntRelative, IntPrecision);
        }
        #endregion
    }
}
