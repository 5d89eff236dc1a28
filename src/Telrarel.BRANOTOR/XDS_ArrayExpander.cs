/*
 * Converts between .NET arrays of any rank and flat one-dimensional arrays in row-major order, and
 * prints both forms to the console. The ArrayExpand* methods allocate a flat array with the same
 * element count and pass it to a recursive walker. The walker visits every index tuple with the
 * last dimension varying fastest and stores each element at the offset given by a stride table.
 * The ArrayReassemble overloads do the reverse: they build a multidimensional array from the
 * requested lengths, check that those lengths multiply to the flat count, and copy each element
 * back through the same stride arithmetic. The Int32?[] forms first work out one missing length
 * from the flat count. Expanding and then reassembling with the source's own lengths therefore
 * restores the original layout.
 */
using System;
using System.Linq;

namespace Telrarel.BRANOTOR
{
    public class XDS_ArrayExpander
    {
        public XDS_ArrayExpander()
        {
        }

        /// <summary>
        /// Any rank is accepted, and a rank-1 source is simply copied element by element. The flat
        /// copy has mudAry.Length elements, the product of all dimension lengths, so a source with
        /// a zero-length dimension yields an empty result.
        /// </summary>
        public static Int32[] ArrayExpandInt(Array mudAry)
        {
            Int32[] xpdAry = new Int32[mudAry.Length];
            ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        public static Int64[] ArrayExpandLong(Array mudAry) 
        {
            Int64[] xpdAry = new Int64[mudAry.Length];
            ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        public static float[] ArrayExpandFloat(Array mudAry)
        {
            float[] xpdAry = new float[mudAry.Length];
            XDS_ArrayExpander.ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        public static Double[] ArrayExpandDouble(Array mudAry)
        {
            Double[] xpdAry = new Double[mudAry.Length];
            ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        public static String[] ArrayExpandString(Array mudAry)
        {
            String[] xpdAry = new String[mudAry.Length];
            ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        /// <summary>
        /// Object[] can hold any element type, so this overload also covers element types without
        /// their own variant; value-type elements are boxed.
        /// </summary>
        public static Object[] ArrayExpandObject(Array mudAry)
        {
            Object[] xpdAry = new Object[mudAry.Length];
            ArrayExpand(mudAry, xpdAry);

            return xpdAry;
        }

        /// <summary>
        /// Builds the row-major stride table: mp[k] is the product of the lengths of all dimensions
        /// after k, so the last stride is 1. For a 2×3×4 source, mp = {12, 4, 1}. The same d array
        /// holds the index tuple being visited and is shared by every level of the recursion.
        /// </summary>
        private static void ArrayExpand(Array a, Array b)
        {
            int[] d = new int[a.Rank];
            int[] mp = new int[a.Rank];
            mp[a.Rank - 1] = 1;
            for (int i = a.Rank - 1; i > 0; i--)
            {
                mp[i - 1] = mp[i] * a.GetLength(i);
            }

            ArrayExpand(a, b, d, 0, mp);
        }

        /// <summary>
        /// Each recursion level fixes d[i] and descends, and only the innermost level (i == Rank -
        /// 1) copies. The flat offset is the dot product of d and mp: with mp = {12, 4, 1}, index
        /// (1, 2, 3) goes to 12 + 8 + 3 = 23. Because the last dimension varies fastest, offsets
        /// are written in increasing order 0, 1, 2, and so on.
        /// </summary>
        private static void ArrayExpand(Array a, Array b, int[] d, int i, int[] mp)
        {
            for (int c = 0; c < a.GetLength(i); c++)
            {
                d[i] = c;
                if (i == a.Rank - 1)
                {
                    int cix = 0;
                    for (int j = 0; j < a.Rank; j++) { cix += mp[j] * d[j]; }
                    // GetValue(int[]) reads the multidimensional element; SetValue throws
                    // InvalidCastException if that value cannot be stored in b's element type.
                    b.SetValue(a.GetValue(d), cix);
                }
                else
                {
                    ArrayExpand(a, b, d, i + 1, mp);
                }
            }
        }

        /// <summary>
        /// 1次元配列を多次元配列に変換
        /// </summary>
        /// <param name="xpdAry"></param>
        /// <param name="dim"></param>
        /// <returns></returns>
        public static Array ArrayReassemble(Int32[] xpdAry, Int32[] dim)
        {
            // The target is created before the private ArrayReassemble checks the lengths. An
            // invalid length, such as a negative one, therefore fails in Array.CreateInstance, and
            // a count mismatch fails afterwards with ArgumentException.
            Array mudAry = CreateMeDArray(typeof(Int32), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }
        public static Array ArrayReassemble(Int64[] xpdAry, Int32[] dim)
        {
            Array mudAry = CreateMeDArray(typeof(Int64), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }
        public static Array ArrayReassemble(float[] xpdAry, Int32[] dim)
        {
            Array mudAry = CreateMeDArray(typeof(float), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }
        public static Array ArrayReassemble(Double[] xpdAry, Int32[] dim)
        {
            Array mudAry = CreateMeDArray(typeof(Double), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }
        public static Array ArrayReassemble(String[] xpdAry, Int32[] dim)
        {
            Array mudAry = CreateMeDArray(typeof(String), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }
        public static Array ArrayReassemble(Object[] xpdAry, Int32[] dim)
        {
            Array mudAry = CreateMeDArray(typeof(Object), dim);
            ArrayReassemble(xpdAry, mudAry, dim);

            return mudAry;
        }

        /// <summary>
        /// At most one entry of dim may be null or not positive, and that length is derived from
        /// xpdAry.Length. idim is allocated here, filled in place by CreateMeDArray and then reused
        /// for the copy.
        /// </summary>
        public static Array ArrayReassemble(Int32[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(Int32), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }
        public static Array ArrayReassemble(Int64[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(Int64), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }
        public static Array ArrayReassemble(float[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(float), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }
        public static Array ArrayReassemble(Double[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(Double), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }
        public static Array ArrayReassemble(String[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(String), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }
        public static Array ArrayReassemble(Object[] xpdAry, Int32?[] dim)
        {
            Int32[] idim = new Int32[dim.Length];
            Array mudAry = CreateMeDArray(typeof(Object), dim, xpdAry.Length, ref idim);
            ArrayReassemble(xpdAry, mudAry, idim);

            return mudAry;
        }

        /// <summary>
        /// 多次元配列の各次元の配列長は全て異なる
        /// NULLが有る場合は配列長を自動計算
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dim"></param>
        /// <param name="lxpdAry"></param>
        /// <param name="idim"></param>
        /// <returns></returns>
        private static Array CreateMeDArray(Type type, Int32?[] dim, Int32 lxpdAry, ref Int32[] idim)
        {
            // numOfNull counts unknown lengths, tlen is the product of the known ones, and ntdim
            // remembers where the unknown one sits. Example: dim = {null, 3, 4} with 24 flat
            // elements gives tlen = 12 and idim = {2, 3, 4}.
            Int32 numOfNull = 0;
            Int32 tlen = 1;
            Int32? ntdim = null;
            for (Int32 i = 0; i < dim.Length; i++)
            {
                // A zero or negative length is handled exactly like null, as the one length to
                // compute.
                if (dim[i] == null || (dim[i].HasValue && dim[i].Value <= 0))
                {
                    numOfNull++;
                    // A second unknown length would make the split ambiguous, so it is rejected
                    // before anything is allocated.
                    if (numOfNull > 1)
                    {
                        throw new ArgumentException("CreateMeDArray(Type type, Int32?[] dim, Int32 lxpdAry, out Int32[] idim)", 
                            "too many Nulls or less than or equal 0");
                    }
                    ntdim = i;
                }
                else
                {
                    idim[i] = dim[i].Value;
                    tlen *= dim[i].Value;
                }
            }
            // This is integer division. With 25 elements and tlen = 12 the derived length is 2, so
            // the array has 24 cells and the count check in ArrayReassemble then throws. With no
            // unknown entry, idim is just the given lengths.
            if (ntdim != null)
            {
                idim[ntdim.Value] = lxpdAry / tlen;
            }

            return CreateMeDArray(type, idim);
        }

        /// <summary>
        /// 多次元配列を作成
        /// </summary>
        /// <param name="type"></param>
        /// <param name="idim"></param>
        /// <returns></returns>
        private static Array CreateMeDArray(Type type, Int32[] idim)
        {
            // Array.CreateInstance makes an array whose rank is idim.Length, zero-based in every
            // dimension.
            return Array.CreateInstance(type, idim);
        }

        /// <summary>
        /// 1Dから多次元に配列実装
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="dim"></param>
        private static void ArrayReassemble(Array a, Array b, Int32[] dim)
        {
            // nt accumulates the product of the requested lengths; dimstr collects their
            // comma-joined text, which is used only in the mismatch message.
            Int32 nt = 1; 
            string dimstr = string.Empty;
            for (int i = 0; i < dim.Length; i++)
            {
                nt *= dim[i];
                if (i > 0)
                {
                    dimstr += ",";
                }

                dimstr += dim[i].ToString();
            }

            // The flat source must have exactly as many elements as the target has cells.
            // Otherwise part of the target would keep default values, or source elements would be
            // left out.
            if (nt != a.Length)
            {
                throw new ArgumentException(
                    "ArrayReassemble(ArrayA, ArrayB, int[] dim)  dim=" + dimstr + " unmatch array length=" + a.Length.ToString(),
                        "dim");
            }

            // This is the same stride table as in ArrayExpand, but computed from dim, so
            // reassembling with the source's lengths inverts the expansion.
            Int32[] mp = new Int32[dim.Length];
            mp[dim.Length - 1] = 1;
            for (int i = dim.Length - 1; i > 0; i--)
            {
                mp[i - 1] = mp[i] * dim[i];
            }

            Int32[] ndx = new Int32[dim.Length];

            ArrayReassemble(a, b, dim, ndx, 0, mp);
        }
        /// <summary>
        /// Mirrors the ArrayExpand walk: ndx is the target index tuple, cix is its row-major
        /// offset, and each innermost visit copies a[cix] into b[ndx].
        /// </summary>
        private static void ArrayReassemble(Array a, Array b, Int32[] dim, Int32[] ndx, Int32 i, Int32[] mp)
        {
            for (Int32 c = 0; c < dim[i]; c++)
            {
                ndx[i] = c;
                if (i == dim.Length - 1)
                {
                    Int32 cix = 0;
                    for (Int32 j = 0; j < dim.Length; j++) { cix += mp[j] * ndx[j]; }
                    b.SetValue(a.GetValue(cix), ndx);
                }
                else
                {
                    ArrayReassemble(a, b, dim, ndx, i + 1, mp);
                }
            }
        }

        /// <summary>
        /// 1次元に展開した配列を表示
        /// </summary>
        /// <param name="ary"></param>
        public static void DumpExpandedArray(Array ary)
        {
            // The runtime type and element count are printed first. Elements follow only for the
            // array types tested below; any other array gets the header line alone.
            Console.WriteLine("ExpanedArray Length={0}, {1}", ary.Length, ary.GetType());

            if (ary is int[])
            {
                Console.WriteLine(string.Join(",", Array.ConvertAll<int, string>((int[])ary, Converter)));
                return;
            }
            else if (ary is long[])
            {
                Console.WriteLine(string.Join(",", Array.ConvertAll<long, string>((long[])ary, Converter)));
                return;
            }
            else if (ary is float[])
            {
                Console.WriteLine(string.Join(",", Array.ConvertAll<float, string>((float[])ary, Converter)));
                return;
            }
            else if (ary is double[])
            {
                Console.WriteLine(string.Join(",", Array.ConvertAll<double, string>((double[])ary, Converter)));
                return;
            }
            else if (ary is object[])
            {
                Console.WriteLine(string.Join(",", Array.ConvertAll<object, string>((object[])ary, Converter)));
                return;
            }
            else if (ary is string[])
            {
                Console.WriteLine(string.Join(",", (string[])ary));
                return;
            }
        }

        /// <summary>
        /// Prints the rank and each dimension's length, for example "Dim=(2,3)" for a 2×3 array,
        /// then walks every index tuple.
        /// </summary>
        public static void DumpMuDArray(Array ary)
        {
            string dimstr = string.Empty;
            for (int i = 0; i < ary.Rank; i++)
            {
                if (i > 0)
                {
                    dimstr += ",";
                }

                dimstr += string.Format("{0}", ary.GetLength(i));
            }
            Console.WriteLine("MuDArray Rank={0} Dim=({1}) {2}", ary.Rank, dimstr, ary.GetType());

            int[] dim = new int[ary.Rank];
            DumpMuDArray(ary, dim, 0);
        }

        /// <summary>
        /// Each innermost row goes on one line, with a space before each value. The WriteLine after
        /// the loop runs at every level, so outer levels add empty lines between blocks: a 2×3
        /// array prints two rows followed by one empty line.
        /// </summary>
        private static void DumpMuDArray(Array ary, int[] dim, int i)
        {
            for (int c = 0; c < ary.GetLength(i); c++)
            {
                dim[i] = c;
                if (i == ary.Rank - 1)
                {
                    Console.Write(" {0}", ary.GetValue(dim));
                }
                else
                {
                    DumpMuDArray(ary, dim, i + 1);
                }
            }
            Console.WriteLine();
        }

        /// <summary>
        /// These overloads let Array.ConvertAll bind a Converter&lt;T,string&gt; delegate for each
        /// element type; the compiler picks the overload matching T.
        /// </summary>
        private static string Converter(int x)
        {
            return x.ToString();
        }

        private static string Converter(long x)
        {
            return x.ToString();
        }

        private static string Converter(float x)
        {
            return x.ToString();
        }

        private static string Converter(double x)
        {
            return x.ToString();
        }

        private static string Converter(Object x)
        {
            return x.ToString();
        }
    }
}
