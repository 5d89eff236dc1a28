/*
 * Holds one chromatogram as two parallel arrays, retention times and signal intensities,
 * optionally tagged with the m/z range it was extracted from. Instances are built empty, sized,
 * copied, or filled from a chromatogram-type mass chromatogram. Smoothing returns a new, shorter,
 * moving-average trace. For drawing, PrepareGraph stores the canvas size and axis bounds that
 * DrawGraph(gr, col) and DrawVartLine read, so it must be called first; the DrawGraph overload
 * taking a Size instead scales to the data's own range.
 */
using System;
using System.Collections.Generic;	//	for List<>
using System.IO;	//	for Stream
using System.Xml.Serialization;
using System.Drawing;	//	for Size, Point, Pen, Color, Graphics
using System.Linq;	//	for Linq
using System.Diagnostics;	//	for Debug.WriteLine()
using System.Text;	//	for StringBuilder

namespace Telrarel.BRANOTOR
{
	public class BRANOTOR_XIC
	{
		/// <summary>
		/// One retention-time and intensity pair.
		/// </summary>
		public struct RT_INT {
			public double	rt;
			public double sigInt;

			public RT_INT(double rt, double sigInt)
			{
				this.rt = rt;
				this.sigInt = sigInt;
			}
			public void Set(double rt, double sigInt)
			{
				this.rt = rt;
				this.sigInt = sigInt;
			}
		}

		/// <summary>
		/// Parallel to sigInt: index i of each array is the same sample.
		/// </summary>
		double[] rt;
		double[] sigInt;
		MZ_RANGE	mzZone;

		//	描画のための領域
		Size bInfo_canvas;
		double bInfo_xmin, bInfo_xmax;
		double bInfo_ymin, bInfo_ymax;

		public BRANOTOR_XIC()
		{
			rt = null;
			sigInt = null;
			mzZone = null;
		}
		
		public BRANOTOR_XIC(int n, MZ_RANGE mzRng)
		{
			rt = new double[n];
			sigInt = new double[n];
			mzZone = mzRng;
		}
		public BRANOTOR_XIC(int n) : this(n, null) { }
		
		/// <summary>
		/// Only chromatogram-type input is accepted; each row contributes column 1 as retention
		/// time and column 3 as intensity.
		/// </summary>
		public BRANOTOR_XIC(BRANOTOR_MassChro mc, MZ_RANGE mzRng)
		{
			if(mc.Type != BRANOTOR_MASSCHRO_TYPE.CHROMATOGRAM) {
				throw new ArgumentException("Input BRANOTOR_MassChro was NOT chromatogram.");
			}

			mzZone = mzRng;
			int n = mc.MassChro.Count;
			rt = new double[n];
			sigInt = new double[n];

			for(int i=0; i<n; i++) {
				rt[i] = mc.MassChro[i][1];
				sigInt[i] = mc.MassChro[i][3];
			}
		}
		public BRANOTOR_XIC(BRANOTOR_MassChro mc) : this(mc, null) { }
		
		public BRANOTOR_XIC(BRANOTOR_XIC src) : this(src.Length, src.mzZone)
		{
			for(int i=0; i<src.Length; i++) {
				rt[i] = src.RT[i];
				sigInt[i] = src.SigInt[i];
			}
		}


		public int Length {
			get { return rt.Length; }
		}
		/// <summary>
		/// Returns the internal array itself, so writes through it change this trace.
		/// </summary>
		public double[] RT {
			get { return rt; }
		}
		public double[] SigInt {
			get { return sigInt; }
		}
		public MZ_RANGE MzZone {
			get { return mzZone; }
		}
		/// <summary>
		/// Both of these need mzZone, which is null unless a range was passed to a constructor.
		/// </summary>
		public double MzCenter {
			get { return (mzZone.Min + mzZone.Max)/2; }
		}
		public double MzTolerance {
			get { return mzZone.Max - mzZone.Min; }
		}

		/// <summary>
		/// Moving average over a window of smoothWindowWidth points; output i averages input i to
		/// i+width-1. For example, 10 points with width 3 give 7 points, the first being the mean
		/// of inputs 0, 1 and 2.
		/// </summary>
		public BRANOTOR_XIC Smoothing(int smoothWindowWidth)
		{
			if(smoothWindowWidth == 0) {
				return new BRANOTOR_XIC(this);
			}

			// If the window is not shorter than the trace, an unsmoothed copy is returned instead.
			int n = this.Length - smoothWindowWidth;
			if(n <= 0) {
				return new BRANOTOR_XIC(this);
			}

			BRANOTOR_XIC rval = new BRANOTOR_XIC(n);
			for(int i=0; i<n; i++) {
				double sum_rt = 0;
				double sum_sigInt = 0;
				for(int j=0; j<smoothWindowWidth; j++) {
					sum_rt += this.RT[i+j];
					sum_sigInt += this.SigInt[i+j];
				}

				rval.rt[i] = sum_rt / smoothWindowWidth;
				rval.sigInt[i] = sum_sigInt / smoothWindowWidth;
			}

			rval.mzZone = this.mzZone;
			return rval;
		}

		public void Dump()
		{
			Console.WriteLine("rt.Length = {0}", this.Length);
			for(int i=0; i<this.Length; i++) {
				Console.Write("rt:{0} sigInt:{1}", rt[i], sigInt[i]);
			}
			Console.WriteLine();
		}

		public void PrepareGraph(Size sz, double xmin, double xmax, double ymin, double ymax)
		{
			this.bInfo_canvas = sz;
			bInfo_xmin = xmin;
			bInfo_xmax = xmax;
			bInfo_ymin = ymin;
			bInfo_ymax = ymax;
		}
		/// <summary>
		/// Uses the bounds stored by PrepareGraph, so points outside them land outside the frame.
		/// </summary>
		public void DrawGraph(Graphics gr, Color col)
		{
			Pen prect = new Pen(Color.Black);
			try {
			gr.DrawRectangle(prect, 5, 5,
				bInfo_canvas.Width - 10, bInfo_canvas.Height - 10);

			// The plot spans from 5 to width minus 10 pixels, inside the 5-pixel frame margin.
			int[] x = convertX(rt, 5, bInfo_canvas.Width - 10, bInfo_xmin, bInfo_xmax);
			int[] y = convertY(sigInt, 5, bInfo_canvas.Height - 10, bInfo_ymin, bInfo_ymax);

			Point[] p = new Point[x.Length];
			for(int i=0; i<x.Length; i++) {
				p[i].X = x[i];
				p[i].Y = y[i];
			}

			Pen plot = new Pen(col);
			try {
				gr.DrawLines(plot, p);
			}
			finally {
				plot.Dispose();
			}
			}
			finally {
				prect.Dispose();
			}
		}
		public void DrawGraph(Graphics gr, Size sz, Color col)
		{
			Pen prect = new Pen(Color.Black);
			try {
			gr.DrawRectangle(prect, 5, 5, sz.Width - 10, sz.Height - 10);

			// Null bounds make each axis fit the data's own minimum and maximum.
			int[] x = convertX(rt, 5, sz.Width - 10, null, null);
			int[] y = convertY(sigInt, 5, sz.Height - 10, null, null);

			Point[] p = new Point[x.Length];
			for(int i=0; i<x.Length; i++) {
				p[i].X = x[i];
				p[i].Y = y[i];
			}

			Pen plot = new Pen(col);
			try {
				gr.DrawLines(plot, p);
			}
			finally {
				plot.Dispose();
			}
			}
			finally {
				prect.Dispose();
			}
		}
		
		public void DrawVartLine(Graphics gr, double xPos, Color col)
		{
			// Uses the same mapping as convertX with start 5 and end Width-10. With width 200,
			// bounds 0 to 10 and xPos 5, this gives 5 + 185 × 0.5 = 97.5, which floors to 97.
			int x = (int)Math.Floor( 5 + (bInfo_canvas.Width - 15) * (xPos - bInfo_xmin) / (bInfo_xmax - bInfo_xmin) );

			Point pTop = new Point(x, 5);
			Point pBottom = new Point(x, bInfo_canvas.Height - 10);

			Pen p = new Pen(col);
			try {
				gr.DrawLine(p, pTop, pBottom);
			}
			finally {
				p.Dispose();
			}
		}

		/// <summary>
		/// Maps values linearly so that min lands at start and max at end; a bound given as null is
		/// taken from the data.
		/// </summary>
		public int[] convertX(double[] x, int start, int end, double? min, double? max)
		{
			int len = x.Length;
			int[] rval = new int[len];
			if(len == 0) {
				return rval;
			}
			
			double xmin = 9E+99;
			double xmax = -9E+99;
			for(int i=0; i<len; i++) {
				if(xmin > x[i]) {
					xmin = x[i];
				}
				if(xmax < x[i]) {
					xmax = x[i];
				}
			}

			xmin = min ?? xmin;
			xmax = max ?? xmax;

			for(int i=0; i<len; i++) {
				rval[i] = (int)Math.Floor(start + (end - start) * (x[i] - xmin) / (xmax - xmin));
			}
			return rval;
		}
		public int[] convertY(double[] y, int start, int end, double? min, double? max)
		{
			int len = y.Length;
			int[] rval = new int[len];
			if(len == 0) {
				return rval;
			}

			double ymin = 9E+99;
			double ymax = -9E+99;
			int i;
			for(i=0; i<len; i++) {
				if(ymin > y[i]) {
					ymin = y[i];
				}
				if(ymax < y[i]) {
					ymax = y[i];
				}
			}
			ymin = min ?? ymin;
			ymax = max ?? ymax;

			//	原点を左上から左下に変更する
			for(i=0; i<len; i++) {
				// Inverts the axis so larger intensities sit higher. For start 5, end 90 and
				// bounds 0 to 100, y = 25 gives 90 - 85 × 0.25 = 68.75, which floors to 68. A flat
				// range puts every point at end.
				rval[i] = (ymax == ymin) ? end : (int)Math.Floor(end - (end - start) * (y[i] - ymin) / (ymax - ymin));
			}
			return rval;
		}
	}
}
