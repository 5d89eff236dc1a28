using System;
using Telrarel.Hive.Internal.V4;


namespace Telrarel.Hive.Internal.V4
{
    /// <summary>
    /// 스펙트럼의 총 신호의 강도, 가장 큰 신호의 m/z와 강도를 구하기 위한 기능을 제공합니다.
    /// </summary>
    public class SpectrumSummaryDTO
    {
        /// <summary>
        /// Running totals that each Update call adds to and never resets. Use a new instance for
        /// each spectrum, or results from earlier calls carry over.
        /// </summary>
        private double _totalIntensity;
        private double _basePeakMz;
        private double _basePeakIntensity;


        /// <summary>
        /// Initializes a new instance of the <see cref="SpectrumSummaryDTO"/> class.
        /// </summary>
        public SpectrumSummaryDTO()
        {
        }

        /// <summary>
        /// 스펙트럼의 총 신호의 강도
        /// </summary>
        public double TotalIntensity
        {
            get { return _totalIntensity; }
            set { _totalIntensity = value; }
        }

        /// <summary>
        /// 스펙트럼의 가장 큰 신호의 m/z
        /// </summary>
        public double BasePeakMz {
            get { return _basePeakMz; }
            set { _basePeakMz = value; }
        }

        /// <summary>
        /// 스펙트럼의 가장 큰 신호의 강도
        /// </summary>
        public double BasePeakIntensity {
            get { return _basePeakIntensity; }
            set { _basePeakIntensity = value; }
        }


        /// <summary>
        /// 스펙트럼의 m/z배열과 신호 강도 배열을 넣어주면
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        public void Update(float[] mzArr, float[] intensityArr)
        {
            // The loop length comes from the m/z array, so the intensity array must be at least as
            // long or indexing throws. Extra intensities past that length are ignored.
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                // The strict comparison keeps the first of several equal maxima. The base peak
                // starts at zero, so if no intensity is ever above zero the base peak m/z stays
                // zero.
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z배열과 신호 강도 배열을 넣어주면
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        public void Update(float[] mzArr, long[] intensityArr)
        {
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                // The long intensity is widened to double before it is summed, so very large
                // counts may lose their lowest digits.
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z배열과 신호 강도 배열을 넣어주면
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        public void Update(double[] mzArr, double[] intensityArr)
        {
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z배열과 신호 강도 배열을 넣어주면
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>

        public void Update(double[] mzArr, long[] intensityArr)
        {
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z를 계산하기 위한 계수 배열과, m/z 인덱스 배열, 신호 강도 배열로
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzIndexArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="coefficients"></param>
        /// <returns></returns>
        public void Update(int[] mzIndexArr, float[] intensityArr, double[] coefficients)
        {
            var count = mzIndexArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    // A quadratic calibration from index to m/z. For example, coefficients {0.001,
                    // 0.5, 100} and index 10 give 0.1 + 5 + 100 = 105.1. The value is computed
                    // only when the base peak changes, not for every point.
                    BasePeakMz =
                        coefficients[0] * mzIndexArr[i] * mzIndexArr[i] +
                        coefficients[1] * mzIndexArr[i] +
                        coefficients[2];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z 차이 배열, 신호 강도 배열과, 스펙트럼의 정확도로
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="accuracy"></param>
        /// <returns></returns>
        public void Update(int[] mzArr, int[] intensityArr, double accuracy)
        {
            // An int accumulator for the delta-coded m/z. Overflow wraps silently because
            // arithmetic is unchecked by default.
            var mz = 0;
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                // The delta must be added on every iteration, before the peak test, not only
                // inside it. Otherwise later positions would decode to the wrong m/z.
                mz += mzArr[i];
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    // Dividing by the double accuracy turns the integer position back into m/z.
                    // For example, deltas 1000 and 250 with accuracy 10000 give 1250 / 10000 =
                    // 0.125.
                    BasePeakMz = mz / accuracy;
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z 차이 배열, 신호 강도 배열과, 스펙트럼의 정확도로
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="accuracy"></param>
        /// <returns></returns>
        public void Update(int[] mzArr, long[] intensityArr, double accuracy)
        {
            var mz = 0;
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                mz += mzArr[i];
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mz / accuracy;
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z배열과 신호 강도 배열을 넣어주면
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        public void Update(float[] mzArr, int[] intensityArr)
        {
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z를 계산하기 위한 계수 배열, m/z 차이 배열, 신호 강도 배열로
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzIndexArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="coefficients"></param>
        public void Update(int[] mzIndexArr, int[] intensityArr, double[] coefficients)
        {
            var mzIndex = 0;
            var count = mzIndexArr.Length;
            for (var i = 0; i < count; i++)
            {
                var intensity = intensityArr[i];
                TotalIntensity += intensity;
                // The index array holds differences here, unlike the float overload. The running
                // sum gives the absolute index that the calibration needs.
                mzIndex += mzIndexArr[i];
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    // Because coefficients[0] is a double, coefficients[0] * mzIndex is computed
                    // in double before it is multiplied by mzIndex again. This avoids int overflow
                    // in the square.
                    BasePeakMz =
                        coefficients[0] * mzIndex * mzIndex +
                        coefficients[1] * mzIndex +
                        coefficients[2];
                }
            }
        }


        /// <summary>
        ///  스펙트럼의 m/z배열과 신호 강도 배열로, 신호 강도를 정수로 반올림하여
        ///  총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        public void UpdateAsIntIntensity(float[] mzArr, float [] intensityArr)
        {
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                // The float is widened to double and rounded half to even, so 2.5 becomes 2 and
                // 3.5 becomes 4. The total and the base peak both use this rounded value.
                var intensity = Math.Round(intensityArr[i]);
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mzArr[i];
                }
            }
        }


        /// <summary>
        /// 차이값으로 표현된 신호의 m/z 배열, 신호 강도 배열과 스펙트럼의 정확도로,
        /// 신호 강도를 정수로 반올림하여
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="accuracy"></param>
        public void UpdateAsIntIntensity(int[] mzArr, float[] intensityArr, double accuracy)
        {
            var mz = 0;
            var count = mzArr.Length;
            for (var i = 0; i < count; i++)
            {
                // The decode happens before the intensity test so that the position stays in step
                // with i on every point.
                mz += mzArr[i];
                var intensity = Math.Round(intensityArr[i]);
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz = mz / accuracy;
                }
            }
        }


        /// <summary>
        /// 스펙트럼의 m/z를 계산하기 위한 계수 배열, 신호 강도 배열, 그리고
        /// 차이값으로 표현된 신호의 m/z 배열로, 신호 강도를 정수로 반올림하여
        /// 총 신호의 강도와 가장 큰 신호의 m/z와 강도를 갱신합니다.
        /// </summary>
        /// <param name="mzIndexArr"></param>
        /// <param name="intensityArr"></param>
        /// <param name="coefficients"></param>
        public void UpdateAsIntIntensity(int[] mzIndexArr, float[] intensityArr, double[] coefficients)
        {
            var mzIndex = 0;
            var count = mzIndexArr.Length;
            for (var i = 0; i < count; i++)
            {
                mzIndex += mzIndexArr[i];
                var intensity = Math.Round(intensityArr[i]);
                TotalIntensity += intensity;
                if (BasePeakIntensity < intensity)
                {
                    BasePeakIntensity = intensity;
                    BasePeakMz =
                        coefficients[0] * mzIndex * mzIndex +
                        coefficients[1] * mzIndex +
                        coefficients[2];
                }
            }
        }
    }
}
