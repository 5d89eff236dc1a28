/*
 * Holds an array of any rank, including arrays of arrays, in a form DataContractSerializer can
 * write. It stores the rank, total length, per-dimension lengths, assembly-qualified type names
 * and the elements flattened into a one-dimensional data array. The constructor flattens in
 * row-major order with the same stride arithmetic as XDS_ArrayExpander; for rank 1 it replaces
 * each array-valued element with a nested XDS_MudArray, so a jagged array becomes a tree. GetValue
 * reverses this, recreating the array from the stored element type name and dimensions and
 * unwrapping nested instances recursively. DUMP and MudIndexStr print an array's shape and values
 * to the console.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Telrarel.BRANOTOR
{
    /// <summary>
    /// 多次元配列をシリアライズ可能な形で保持するクラス
    /// </summary>
    [DataContract]
    public class XDS_MudArray
    {
        [DataMember]
        int rank;
        [DataMember]
        int length;
        /// <summary>
        /// Lengths of each dimension. This is set only when rank &gt; 1 and stays null for rank-1
        /// arrays, whose size is held in length.
        /// </summary>
        [DataMember]
        int[] dim;
        /// <summary>
        /// type and elemType are assembly-qualified names, so Type.GetType can resolve them when
        /// GetValue rebuilds the array.
        /// </summary>
        [DataMember]
        string type;
        [DataMember]
        string elemType;
        /// <summary>
        /// Flat row-major copy of the elements: either an array of the original element type, or an
        /// object[] whose slots may also hold nested XDS_MudArray instances.
        /// </summary>
        [DataMember]
        Array data;

        /// <summary>
        /// 配列を1次元に展開して保持する
        /// </summary>
        /// <param name="ary"></param>
        public XDS_MudArray(Array ary)
        {
            this.rank = ary.Rank;
            this.length = ary.Length;
            this.type = ary.GetType().AssemblyQualifiedName;
            this.elemType = ary.GetType().GetElementType().AssemblyQualifiedName;

            int i;

            // Case-sensitive match against the array type's full name; the result chooses how data
            // is allocated below.
            bool isNumeric = System.Text.RegularExpressions.Regex.IsMatch(ary.GetType().FullName, @"int|long|float|double");


            // Multidimensional input: record each length, build strides (mp[k] is the product of
            // the lengths after k), then flatten through MudArray.
            if (this.rank > 1)
            {
                {
                    this.dim = new int[this.rank];
                    for (int i1 = 0; i1 < this.rank; i1++)
                    {
                        this.dim[i1] = ary.GetLength(i1);
                    }

                    int[] mp = new int[this.rank];
                    mp[this.rank - 1] = 1;
                    for (int i1 = this.rank - 1; i1 > 0; i1--)
                    {
                        mp[i1 - 1] = mp[i1] * this.dim[i1];
                    }

                    int[] d = new int[this.rank];
                    if (isNumeric)
                    {
                        this.data = Array.CreateInstance(Type.GetType(this.elemType), this.length);
                    }
                    else
                    {
                        this.data = new object[this.length];
                    }
                    this.MudArray(ary, d, 0, mp);
                }
            }
            else
            {
                if (isNumeric)
                {
                    this.data = Array.CreateInstance(Type.GetType(this.elemType), this.length);
                }
                else
                {
                    this.data = new object[this.length];
                }

                // For rank 1, every element that is itself an array is wrapped in a new
                // XDS_MudArray, recursing to any depth; other elements are copied as they are. The
                // multi-rank path copies elements without wrapping.
                for (i = 0; i < this.length; i++)
                {
                    if (ary.GetValue(i) is Array)
                    {
                        this.data.SetValue(new XDS_MudArray((Array)ary.GetValue(i)), i);
                    }
                    else
                    {
                        this.data.SetValue(ary.GetValue(i), i);
                    }
                }
            }
        }

        public int Rank
        {
            get
            {
                return this.rank;
            }
        }

        public int Length
        {
            get
            {
                return this.length;
            }
        }

        /// <summary>
        /// Returns the assembly-qualified name of the whole array type, not of its element type.
        /// </summary>
        public string GetDataType()
        {
            return this.type;
        }

        /// <summary>
        /// 多次元配列を1次元に展開
        /// </summary>
        /// <param name="a"></param>
        /// <param name="d"></param>
        /// <param name="i"></param>
        /// <param name="mp"></param>
        private void MudArray(Array a, int[] d, int i, int[] mp)
        {
            // Loop bounds come from this.dim, so the constructor fills dim before calling. Example
            // with dim = {2, 3}: the strides are {3, 1}, so index (1, 2) lands at 3 + 2 = 5.
            for (int c = 0; c < this.dim[i]; c++)
            {
                d[i] = c;
                if (i == a.Rank - 1)
                {
                    int cix = 0;
                    for (int j = 0; j < a.Rank; j++) { cix += mp[j] * d[j]; }
                    this.data.SetValue(a.GetValue(d), cix);
                }
                else
                {
                    this.MudArray(a, d, i + 1, mp);
                }
            }
        }

        /// <summary>
        /// Builds a new array on each call from the stored names and elements. Nested XDS_MudArray
        /// entries are turned back through their own GetValue, so a jagged input comes back jagged.
        /// </summary>
        public Array GetValue()
        {
            Array b = null;

            int i;
            if (this.rank > 1)
            {
                // Rank above 1 needs dim to size the array; without it, InvalidDataException is
                // thrown instead of building a wrong shape.
                if (this.dim == null)
                {
                    throw new InvalidDataException("GetValue() rank > 1 and dim == null; Muldarray is broken by rd bug.");
                }

                // Type.GetType has to resolve elemType in the current process, so the element
                // type's assembly must be loadable.
                b = Array.CreateInstance(Type.GetType(this.elemType), this.dim);

                int[] mp = new int[this.rank];
                mp[this.rank - 1] = 1;
                for (i = this.rank - 1; i > 0; i--)
                {
                    mp[i - 1] = mp[i] * this.dim[i];
                }

                int[] d = new int[this.rank];
                this.ArrayMud(b, d, 0, mp);
            }
            else
            {
                // Rank 1 sizes the array from length, because dim is not set on this path.
                b = Array.CreateInstance(Type.GetType(this.elemType), this.length);

                for (i = 0; i < this.length; i++)
                {
                    if (this.data.GetValue(i) is XDS_MudArray)
                    {
                        b.SetValue(((XDS_MudArray)this.data.GetValue(i)).GetValue(), i);
                    }
                    else
                    {
                        b.SetValue(this.data.GetValue(i), i);
                    }
                }
            }

            return b;
        }

        /// <summary>
        /// Inverse of MudArray: visits each index tuple of the new array a, computes its row-major
        /// offset into data and stores that element, first unwrapping a nested XDS_MudArray.
        /// </summary>
        private void ArrayMud(Array a, int[] d, int i, int[] mp)
        {
            for (int c = 0; c < this.dim[i]; c++)
            {
                d[i] = c;
                if (i == a.Rank - 1)
                {
                    int cix = 0;
                    for (int j = 0; j < a.Rank; j++) { cix += mp[j] * d[j]; }
                    if (this.data.GetValue(cix) is XDS_MudArray)
                    {
                        a.SetValue(((XDS_MudArray)this.data.GetValue(cix)).GetValue(), d);
                    }
                    else
                    {
                        a.SetValue(this.data.GetValue(cix), d);
                    }
                }
                else
                {
                    this.ArrayMud(a, d, i + 1, mp);
                }
            }
        }

        /// <summary>
        /// Arrayの中身を表示
        /// </summary>
        /// <param name="name">nameを表すstring</param>
        /// <param name="ary">The Array object to be debuged</param>
        /// <param name="isDumpContents">要素の値を表示するかどうか</param>
        public static void DUMP(string name, Array ary, bool isDumpContents)
        {
            // Starts the recursive dump at depth 0; the depth appears in every header line to show
            // how far into a jagged array the line is.
            MuDumpArray(name, ary, 0, isDumpContents);
        }

        private static void MuDumpArray(string name, Array ary, int xDepth, bool isDumpContents)
        {
            // This match ignores case, unlike the constructor's. It decides whether element values
            // are printed or only nested arrays are followed.
            bool isNumeric = System.Text.RegularExpressions.Regex.IsMatch(ary.GetType().FullName, @"int|long|float|double", RegexOptions.IgnoreCase);
            Console.WriteLine("XDS_MudArray.MuDumpArray({0}) {1}[rank={2};length={3};type={4}; {5}]",
                                    xDepth, name, ary.Rank, ary.Length, ary.GetType(), isNumeric ? "Numeric" : "VfO Array");

            if (ary.Rank > 1)
            {
                int[] dim = new int[ary.Rank];
                for (int i = 0; i < ary.Rank; i++)
                {
                    dim[i] = ary.GetLength(i);
                    Console.WriteLine("      dim[{0}] = {1}", i, dim[i]);
                    int[] d = new int[ary.Rank];
                    MuDumpArray(name, ary, xDepth, dim, d, 0, isDumpContents, isNumeric);
                }
            }
            else
            {
                // Rank-1 numeric arrays print each value in brackets on one line when
                // isDumpContents is set. Other rank-1 arrays are scanned for array-valued
                // elements, which are dumped one level deeper with the index appended to the name,
                // as in name[2]; their other elements print nothing.
                if (isNumeric)
                {
                    if (isDumpContents)
                    {
                        for (int i = 0; i < ary.Length; i++)
                        {
                            Console.Write("[{0}]", ary.GetValue(i));
                        }
                        Console.WriteLine();
                    }
                }
                else
                {
                    for (int i = 0; i < ary.Length; i++)
                    {
                        if (ary.GetValue(i) is Array)
                        {
                            MuDumpArray(name + XDS_MudArray.MudIndexStr(i), (Array)ary.GetValue(i), xDepth + 1, isDumpContents);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks index tuples like the other recursive helpers. At the innermost dimension it
        /// descends into array-valued elements with a name suffix such as [1,2], and otherwise
        /// prints numeric values when requested. fNL adds a line break only when this row printed
        /// values, so rows of nested arrays leave no empty lines.
        /// </summary>
        private static void MuDumpArray(string name, Array ary, int xDepth, int[] dim, int[] d, int i, bool isDumpContents, bool isNumeric)
        {
            bool fNL = false;
            for (int j = 0; j < dim[i]; j++)
            {
                d[i] = j;
                if (i == ary.Rank - 1)
                {
                    if (ary.GetValue(d) is Array)
                    {
                        MuDumpArray(name + XDS_MudArray.MudIndexStr(d), (Array)ary.GetValue(d), xDepth + 1, isDumpContents);
                    }
                    else if (isNumeric && isDumpContents)
                    {
                        Console.Write("[{0}]", ary.GetValue(d));
                        fNL = true;
                    }
                }
                else
                {
                    MuDumpArray(name, ary, xDepth, dim, d, i + 1, isDumpContents, isNumeric);
                }
            }
            if (fNL)
            {
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Formats index suffixes for dump names: 3 becomes "[3]" and {1, 2} becomes "[1,2]".
        /// </summary>
        public static string MudIndexStr(int ndx)
        {
            return string.Format("[{0}]", ndx);
        }

        public static string MudIndexStr(int[] ndx)
        {
            return string.Format("[{0}]", string.Join(",", Array.ConvertAll<int, string>(ndx, Converter)));
        }

        private static string Converter(int x)
        {
            return x.ToString();
        }

        /// <summary>
        /// Prints the flattened data array's own rank and length, then the stored fields, then each
        /// flattened element with its offset.
        /// </summary>
        internal void PrintDebug(string name)
        {
            Console.WriteLine("XDS_MudArray.Writer rank={0} length={1} name={2}", this.data.Rank, this.data.Length, name);
            Console.WriteLine("            rank={0} length={1} type={2} dim={3}", this.rank, this.length, this.type, this.dim);
            for (int i = 0; i < this.data.Length; i++)
            {
                Console.WriteLine("     data[{0}]={1}", i, this.data.GetValue(i));
            }
        }
    }
}
