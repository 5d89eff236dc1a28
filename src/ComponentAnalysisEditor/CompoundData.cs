/*
 * Holds a named compound and the peak figures measured for it from a chromatogram stored as chart
 * series points. SeriesPoints must be assigned before either calculation runs, since both read it
 * directly. CalculateAll scans a time window for the tallest point and the first run above a
 * threshold, sums its area, subtracts a reference chosen by mode and writes every result into a
 * caller's array. CalculateBaseline averages the signal in bands on each side of a window, giving
 * a level that can be passed back as the baseline.
 */
using System.Linq;
using Arction.Wpf.Charting;


namespace ComponentAnalysisEditor
{
    public class Compound
    {
        public Compound(string name, int id)
        {
            this.Name = name;
            this.Id = id;
        }
        public string Name { get; private set; }
        public int Id { get; private set; }
    }

    public class CompoundData
    {
        /// <summary>
        /// Measurements start at zero or empty strings; SeriesPoints, TimeMiddle and Hantei keep
        /// their type defaults, so SeriesPoints is null until set.
        /// </summary>
        public CompoundData(Compound conpound)
        {
            this.Compound = conpound;

            //クロマトグラムから計算する数値
            TimeFrom = 0f;
            TimeTo = 0f;
            Integral = 0f;
            RT = 0f;
            Maxvalue = 0f;
            RT_From = 0f;
            RT_To = 0f;
            RT_From_y = 0f;
            RT_To_y = 0f;
            Peak_Width = 0f;
            Baseline = 0f;
            Alignment = 0f;
            Alignmentt = 0f;
            Y_Alignment = 0f;
            Y_Alignmentt = 0f;
            Comment = "";
            Comment2 = "";
            Ja = "0";
            Q1 = "";
            Q2 = "";
            Q3 = "";

            Chromato_color = "";
            Chromato_line = 1;
            Smoothing = 0;
            ISTD = "";
            Samplename = "";
            Area_value = "";
            Intensity_threshold = "0";
            Samplename = "";

        }
        public Compound Compound { get; private set; }
        public SeriesPoint[] SeriesPoints { get; set; }
        public double TimeFrom { get; set; }
        public double TimeMiddle { get; set; }
        public double TimeTo { get; set; }
        public double Integral { get; set; }
        public double RT { get; set; }
        public double Maxvalue { get; set; }
        public double RT_From { get; set; }
        public double RT_To { get; set; }
        public double RT_From_y { get; set; }
        public double RT_To_y { get; set; }
        public double Peak_Width { get; set; }
        public double Baseline { get; set; }
        public int Hantei { get; set; }
        public string Comment { get; set; }
        public string Comment2 { get; set; }
        public string Ja { get; set; }
        public string Q1 { get; set; }
        public string Q2 { get; set; }
        public string Q3 { get; set; }
        public string Chromato_color { get; set; }
        public double Alignment { get; set; }
        public double Alignmentt { get; set; }
        public double Y_Alignment { get; set; }
        public double Y_Alignmentt { get; set; }
        public int Smoothing { get; set; }
        public int Chromato_line { get; set; }
        public string ISTD { get; set; }
        public string Samplename { get; set; }
        public string Area_value { get; set; }

        public string Intensity_threshold { get; set; }
        /// <summary>
        /// Results go into ans, which needs at least ten slots: 0 and 1 peak X and Y, 2 area, 3 and
        /// 4 start X and Y, 5 and 6 end X and Y, 7 width, 8 and 9 start and end heights; the return
        /// value is always 0. Example with X 0..4, Y 0,5,8,2,0, threshold 3, window 0..4 and no
        /// mode: the rise at X=1 starts the run at X=0, areas 5+8 give 13, Y=2 at X=3 ends it, so
        /// width 3 and peak 8 at X=2.
        /// </summary>
        public double CalculateAll(double from, double to, double threshold, double[] ans,string above,double baseline1)
        {
            ans[0] = 0;//RT
            ans[1] = 0;//maxvalue
            ans[2] = 0;//integral
            ans[3] = 0;//RT_from
            // Start and end heights default to the threshold as passed in, before any mode raises
            // it.
            ans[4] = threshold;//RT_from_y
            bool start = false;
            ans[5] = 0;//RT_To
            ans[6] = threshold;//RT_To_y
            bool finish = false;
            ans[7] = 0;//peakwidth
            ans[8] = 0;
            ans[9] = 0;
            // Each mode can only raise the threshold to its reference level, never lower it.
            if (above == "above_baseline")
            {
                if (threshold < baseline1)
                {
                    threshold = baseline1;
                }
            }
            else if (above == "shoulder_peak")
            {
                double double3 = ans[8];
                if (ans[9] < ans[8])
                {
                    double3 = ans[9];
                }
                else
                {
                    double3 = ans[8];
                }
                if (threshold < double3)
                {
                    threshold = double3;
                }
            }
            else if (above == "above_end_point")
            {
                if (threshold < ans[8])
                {
                    threshold = ans[8];
                }
            }
            else if (above == "above_start_point")
            {
                if (threshold < ans[9])
                {
                    threshold = ans[9];
                }
            }
            else
            {
                ans[8] = 0;
                ans[9] = 0;
            }



            // A window end of 0 skips the scan, leaving ans at its reset values.
            if (to != 0)
            {
                // Stops one short of the last point because each area step reads the next point's
                // X, so the last point is never examined.
                for (int i = 0; i < SeriesPoints.Length - 1; i++)
                {
                    if (from <= SeriesPoints[i].X && SeriesPoints[i].X <= to)
                    {
                        //最大値の算出
                        if (ans[1] < SeriesPoints[i].Y)
                        {
                            ans[1] = SeriesPoints[i].Y;
                            ans[0] = SeriesPoints[i].X;
                        }
                        //積分値: thresholdを超えた時
                        if (start == false && SeriesPoints[i].Y > threshold)
                        {
                            //最初だったら、ひとつ前の値を入れる
                            if (i > 0)
                            {
                                ans[3] = SeriesPoints[i - 1].X;
                                ans[4] = SeriesPoints[i - 1].Y;
                                ans[8] = SeriesPoints[i - 1].Y;
                            }
                            else
                            {
                                ans[3] = SeriesPoints[i].X;
                                ans[4] = SeriesPoints[i].Y;
                                ans[8] = SeriesPoints[i].Y;
                            }
                            start = true;
                            // Raising the threshold to the start height makes the run end when the
                            // signal falls back to where it began.
                            if (above == "above_start_point")
                            {
                                if (threshold < ans[4])
                                {
                                    threshold = ans[4];
                                    ans[8] = ans[4];
                                }
                            }
                        }
                        // Checked before integrating so the point that drops to or below the
                        // threshold closes the run without adding its own area.
                        if (SeriesPoints[i].Y <= threshold)
                        {
                            if (start == true && finish == false)
                            {
                                ans[5] = SeriesPoints[i].X;
                                ans[6] = SeriesPoints[i].Y;
                                ans[9] = SeriesPoints[i].Y;
                                finish = true;
                            }
                        }
                        if (finish == false)
                        {
                            if (start == true)
                            {
                                //終了しているときは計算しない、ていうか計算できない
                                ans[5] = SeriesPoints[i].X;
                                // Left-hand rectangle: this point's Y times the gap to the next X.
                                ans[2] = ans[2] + SeriesPoints[i].Y * (SeriesPoints[i + 1].X - SeriesPoints[i].X);
                                ans[6] = SeriesPoints[i].Y;
                                ans[9] = SeriesPoints[i].Y;

                            }

                        }
                        // A later rise reopens the run: the area grows and the end moves on while
                        // the start stays, so the width spans any dip.
                        if (SeriesPoints[i].Y > threshold)
                        {
                            //再度thresholdを超えた時も検出するように
                            finish = false;
                        }
                    }
                    ans[7] = ans[5] - ans[3];//peakwidth
                }
                // Subtracts the region under the mode's reference across the run: a rectangle at
                // baseline1, the trapezoid between start and end heights, or a rectangle at the
                // end or start height. Example: area 13, width 3, heights 0 and 2 in shoulder_peak
                // gives 13 - (0+2)*3*0.5 = 10.
                if (above == "above_baseline")
                {
                    ans[2] = ans[2] - baseline1 * (ans[5] - ans[3]);
                }
                else if (above == "shoulder_peak")
                {
                    ans[2] = ans[2] - (ans[8] + ans[9]) * (ans[5] - ans[3]) * 0.5;
                }
                else if (above == "above_end_point")
                {
                    ans[2] = ans[2] - (ans[9] * (ans[5] - ans[3]));
                }
                else if (above == "above_start_point")
                {
                    ans[2] = ans[2] - (ans[8] * (ans[5] - ans[3]));
                }
                else
                {
                    ans[8] = 0;
                    ans[9] = 0;
                }
            }
            return 0;
        }


        /// <summary>
        /// Averages Y of points strictly inside the band of width (to - from) before from and the
        /// same-width band after to; for from 10 and to 12 that is X in (8,10) or (12,14). Returns
        /// 0 when none qualify; the last point is never counted.
        /// </summary>
        public double CalculateBaseline(double from, double to)
        {
            double y = 0f;
            int count = 0;

            double d = to - from;//Peak_width

            //クロマトグラムから選択された部分のの平均値算出
            for (int i = 0; i < this.SeriesPoints.Length - 1; i++)
            {
                if (this.SeriesPoints[i].X + d > from && from > this.SeriesPoints[i].X
                    || this.SeriesPoints[i].X > to && this.SeriesPoints[i].X - d < to)
                {
                    y += this.SeriesPoints[i].Y;
                    count++;
                }
            }
            if (count > 0)
            {
                y /= count;
            }
            else
            {
                y = 0f;
            }
            return y;
        }
    }
}
