/*
 * Wraps one netCDF file, read-only, and exposes its contents. The constructor first checks that
 * the file opens, then closes it. Unless readData is false, it then calls SetUpProperty, which
 * reopens the file and copies everything into memory: dimensions, global attributes and variables
 * go into dictionaries keyed by name and split by element type. Variables in the two sub-tables
 * are streamed into temporary files instead. At the end a MeasurementRecord is built from this
 * instance, and callers read the results through the getters and the dictionaries. Dispose
 * releases the native handle and both temporary files.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrarel.ALROLIA.Common;
using Telrarel.ALROLIA.NetCdfReader;
using static Telrarel.ALROLIA.NetCdfReader.NetCDF;

internal sealed class NetCdfDataset : IDisposable
{
    #region property

    /// <summary>
    /// netCDF addresses global, file-level attributes with a variable id of -1, so every attribute
    /// call in SetUpProperty passes this value.
    /// </summary>
    private const int NcGlobal = -1;
    /// <summary>
    /// Capacity of the StringBuilder buffers that receive dimension, attribute and variable names
    /// from the native calls.
    /// </summary>
    private const int MaxNameLength = 256;

    /// <summary>
    /// Initial capacities only, used to pre-size the dictionaries below; files with more entries
    /// still load because the dictionaries grow.
    /// </summary>
    private static readonly int DimensionCapacity = 1024;
    private static readonly int AttributeCapacity = 8192;
    private static readonly int VariableCapacity = 8192;

    private string _filePath;
    private bool _isValid;
    private bool _isOpen;
    private MeasurementRecord _dataSet;
    private bool _hasError;

    /// <summary>
    /// Native dataset id set by nc_open and passed to every later nc_* call; it is meaningful only
    /// while _isOpen is true.
    /// </summary>
    private int _ncid;
    /// <summary>
    /// Counts of dimensions, variables and global attributes, plus the unlimited dimension id, all
    /// filled by one nc_inq call in SetUpProperty. The three counts bound the loops that follow it.
    /// </summary>
    private int _vK_ndims;
    private int _vL_nvars;
    private int _vN_ngatts;
    private int _vU_unlimdimid;

    /// <summary>
    /// Set only on the scan path at the end of SetUpProperty. Each one is the same array stored in
    /// intVariables or doubleVariables, not a separate copy.
    /// </summary>
    private int[] _primaryIntData;
    private int[] _secondaryIntData;
    private double[] _primaryDoubleData;
    private double[] _secondaryDoubleData;

    /// <summary>
    /// Receives the values of one named variable, converted to doubles, instead of a dictionary
    /// entry. SetUpProperty rewinds it before handing it to the scan-type MeasurementRecord.
    /// </summary>
    internal TempDoubleFile PrimaryTable;
    internal TempDoubleFile SecondaryTable;

    /// <summary>
    /// Each Dimension is stored twice: by id, so variables' dimIds can be resolved, and by name,
    /// for the count getters. A duplicate name would make Add throw.
    /// </summary>
    private Dictionary<int, Dimension> _dimensions = new Dictionary<int, Dimension>(DimensionCapacity);
    private Dictionary<string, Dimension> _dimensionsByName = new Dictionary<string, Dimension>(DimensionCapacity);

    /// <summary>
    /// Attribute metadata for every global attribute, by index and by name; the values themselves
    /// go into the typed dictionaries below.
    /// </summary>
    internal Dictionary<int, Attribute> attributesById =
        new Dictionary<int, Attribute>(AttributeCapacity);

    internal Dictionary<string, Attribute> attributesByName =
        new Dictionary<string, Attribute>(AttributeCapacity);

    /// <summary>
    /// Holds values for exactly one of these typed dictionaries per attribute, chosen by its
    /// NcType.
    /// </summary>
    internal Dictionary<string, string> textAttributes =
        new Dictionary<string, string>(AttributeCapacity);

    internal Dictionary<string, short[]> shortAttributes =
        new Dictionary<string, short[]>(AttributeCapacity);

    internal Dictionary<string, int[]> intAttributes =
        new Dictionary<string, int[]>(AttributeCapacity);

    internal Dictionary<string, double[]> doubleAttributes =
        new Dictionary<string, double[]>(AttributeCapacity);

    internal Dictionary<string, float[]> floatAttributes =
        new Dictionary<string, float[]>(AttributeCapacity);

    /// <summary>
    /// Metadata for every variable is recorded here, including variables whose data is skipped,
    /// streamed to a table, or rejected later in the loop.
    /// </summary>
    internal Dictionary<string, Variable> variablesByName =
        new Dictionary<string, Variable>(8192);

    /// <summary>
    /// Variable data keyed by name; a variable appears in at most one of these, and only when it
    /// was neither skipped nor written to a sub-table.
    /// </summary>
    internal Dictionary<string, short[]> shortVariables =
        new Dictionary<string, short[]>(VariableCapacity);

    internal Dictionary<string, int[]> intVariables =
        new Dictionary<string, int[]>(VariableCapacity);

    internal Dictionary<string, double[]> doubleVariables =
        new Dictionary<string, double[]>(VariableCapacity);

    internal Dictionary<string, float[]> floatVariables =
        new Dictionary<string, float[]>(VariableCapacity);

    internal Dictionary<string, string> textVariables =
        new Dictionary<string, string>(VariableCapacity);

    #endregion

    #region constructor

    /// <summary>
    /// A failed open leaves HasError true, leaves IsValid true, and returns with no properties
    /// loaded. With readData false, the file is only test-opened.
    /// </summary>
    internal NetCdfDataset(string filePath, bool readData = true)
    {
        this.SetFilePath(filePath);
        this.SetIsValid(true);
        if (!this.NetCDFOpen())
        {
            return;
        }

        // The handle is closed here, so SetUpProperty sees IsOpen false and performs its own
        // nc_open.
        this.NetCDFClose();

        // propertyをセットする
        if (readData)
        {
            this.SetUpProperty();
        }
    }

    #endregion

    #region setter, getter, validation

    internal string GetFilePath()
    {
        return _filePath;
    }

    internal void SetFilePath(string filePath)
    {
        _filePath = filePath;
    }

    internal bool GetIsValid()
    {
        return _isValid;
    }

    internal void SetIsValid(bool isValid)
    {
        _isValid = isValid;
    }

    internal bool GetIsOpen()
    {
        return _isOpen;
    }

    internal void SetIsOpen(bool isOpen)
    {
        _isOpen = isOpen;
    }

    internal MeasurementRecord GetDataSet()
    {
        return _dataSet;
    }

    internal void SetDataSet(MeasurementRecord dataSet)
    {
        _dataSet = dataSet;
    }

    internal bool GetHasError()
    {
        return _hasError;
    }

    private void SetHasError(bool hasError)
    {
        _hasError = hasError;
    }

    /// <summary>
    /// Returns 0 when the file has no dimension of this name; otherwise returns that dimension's
    /// length.
    /// </summary>
    internal int GetScanCount()
    {
        if (!_dimensionsByName.ContainsKey(ResourceStrings.GetString(-465559598)))
        {
            return 0;
        }

        return _dimensionsByName[ResourceStrings.GetString(-465559598)].GetLength();
    }

    /// <summary>
    /// This dimension name is also the one that marks a variable as sub-table data in
    /// SetUpProperty.
    /// </summary>
    internal int GetPointCount()
    {
        if (!_dimensionsByName.ContainsKey(ResourceStrings.GetString(-465559648)))
        {
            return 0;
        }

        return _dimensionsByName[ResourceStrings.GetString(-465559648)].GetLength();
    }

    internal int[] GetPrimaryIntData()
    {
        return _primaryIntData;
    }

    internal int[] GetSecondaryIntData()
    {
        return _secondaryIntData;
    }

    internal double[] GetPrimaryDoubleData()
    {
        return _primaryDoubleData;
    }

    internal double[] GetSecondaryDoubleData()
    {
        return _secondaryDoubleData;
    }

    #endregion

    #region method

    /// <summary>
    /// Returns true and sets IsOpen on success. A non-zero status from nc_open sets HasError and
    /// returns false, without throwing.
    /// </summary>
    private bool NetCDFOpen()
    {
        if (!this.GetIsOpen())
        {
            this.NetCDFClose();
        }

        if (nc_open(this.GetFilePath(), ModeOpen.NC_NOWRITE, out _ncid) == 0) // read-only, nc_open当たり判定
        {
            this.SetIsOpen(true);
            return true;
        }
        else
        {
            this.SetHasError(true);
        }

        return false;
    }

    /// <summary>
    /// nc_close is called only when IsOpen is true. The flag is cleared in every case, so a second
    /// call does nothing.
    /// </summary>
    private bool NetCDFClose()
    {
        if (this.GetIsOpen())
        {
            nc_close(_ncid);
        }

        this.SetIsOpen(false);
        return true;
    }

    /// <summary>
    /// Returns null rather than throwing when the file has no character-typed global attribute of
    /// this name.
    /// </summary>
    internal string GetTextAttribute(string attributeName)
    {
        if (!textAttributes.ContainsKey(attributeName))
        {
            return null;
        }

        return textAttributes[attributeName];
    }

    /// <summary>
    /// Runs the same cleanup as Dispose, so the native handle and temporary files are released even
    /// when the caller never disposes.
    /// </summary>
    ~NetCdfDataset()
    {
        Dispose();
    }

    /// <summary>
    /// Each temporary file is disposed and then nulled, so repeated calls to Dispose skip the ones
    /// already released.
    /// </summary>
    public void Dispose()
    {
        if (this.GetIsOpen())
        {
            this.NetCDFClose();
        }

        if (PrimaryTable != null)
        {
            PrimaryTable.Dispose();
            PrimaryTable = null;
        }

        if (SecondaryTable != null)
        {
            SecondaryTable.Dispose();
            SecondaryTable = null;
        }
    }

    /// <summary>
    /// Loads the whole file in a fixed order: dimensions first, then global attributes, then
    /// variables. Variables look up their dimensions in _dimensions, so that map must be filled
    /// first.
    /// </summary>
    private bool SetUpProperty()
    {
        if (!this.GetIsOpen())
        {
            nc_open(this.GetFilePath(), ModeOpen.NC_NOWRITE, out _ncid);
            this.SetIsOpen(true);
        }

        // Fills the count and id fields in one call; the three loops below rely on those counts.
        nc_inq(_ncid, out _vK_ndims, out _vL_nvars, out _vN_ngatts, out _vU_unlimdimid);

        // Dimension ids are taken as 0 to ndims-1, so the loop index is used directly as the id.
        for (int i = 0; i < _vK_ndims; i++)
        {
            StringBuilder dimName = new StringBuilder(MaxNameLength);
            nc_inq_dim(_ncid, i, dimName, out int len);
            string s = dimName.ToString();
            Dimension property = new Dimension(i, s, len);
            _dimensions.Add(i, property);
            _dimensionsByName.Add(s, property);
        }

        // Each attribute's name is fetched by index, its type and length by name, and its values
        // by a type-specific call.
        for (int ii = 0; ii < _vN_ngatts; ii++)
        {
            StringBuilder name = new StringBuilder(MaxNameLength);
            nc_inq_attname(_ncid, NcGlobal, ii, name);
            string s = name.ToString();
            nc_inq_att(_ncid, NcGlobal, s, out NcType type, out int len);
            Attribute property = new Attribute(ii, s, type, len);
            attributesById.Add(ii, property);
            attributesByName.Add(s, property);
            switch (type)
            {
                case NcType.NC_CHAR:
                {
                    // For text attributes, len is a character count and is used as the
                    // StringBuilder capacity for the value.
                    StringBuilder attText = new StringBuilder(len);
                    nc_get_att_text(_ncid, NcGlobal, s, attText);
                    textAttributes.Add(s, attText.ToString());
                    continue;
                }
                case NcType.NC_SHORT:
                {
                    short[] attText = new short[len];
                    nc_get_att_short(_ncid, NcGlobal, s, attText);
                    shortAttributes.Add(s, attText);
                    continue;
                }
                case NcType.NC_DOUBLE:
                {
                    double[] attText = new double[len];
                    nc_get_att_double(_ncid, NcGlobal, s, attText);
                    doubleAttributes.Add(s, attText);
                    continue;
                }
                case NcType.NC_FLOAT:
                {
                    float[] attText = new float[len];
                    nc_get_att_float(_ncid, NcGlobal, s, attText);
                    floatAttributes.Add(s, attText);
                    continue;
                }
                case NcType.NC_INT:
                {
                    int[] attText = new int[len];
                    nc_get_att_int(_ncid, NcGlobal, s, attText);
                    intAttributes.Add(s, attText);
                    continue;
                }
                default:
                    // Any attribute type other than the five handled stops the whole load with an
                    // exception carrying the type, the length and the name.
                    throw new RawDataAccessException(MessageStore.ALROLIA525001, null, null,
                        new NetCDFDataException(string.Format(ResourceStrings.GetString(-465559665), type, len, s)),
                        ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 282);
            }
        }

        // For each variable, the first dimension decides what happens: stream into a sub-table,
        // skip, read as text, reject, or store in a typed dictionary.
        for (int iii = 0; iii < _vL_nvars; iii++)
        {
            StringBuilder varName = new StringBuilder(MaxNameLength);
            // The dimension count is asked for first, so that dimIds can be sized before
            // nc_inq_var fills it.
            nc_inq_varndims(_ncid, iii, out int varNdims);
            int[] dimIds = new int[varNdims];
            nc_inq_var(_ncid, iii, varName, out NcType type, out varNdims, dimIds, out int nattsp);

            string name = varName.ToString();

            Variable property = new Variable(iii, name, type, varNdims, dimIds, nattsp);
            variablesByName.Add(name, property);

            // subTable is set only for the two variable names that own a temporary file. Such a
            // file is created whenever the name matches, even if the dimension check below does
            // not route the data into it.
            TempDoubleFile subTable = null;
            if (name == ResourceStrings.GetString(-465561581))
            {
                SecondaryTable = new TempDoubleFile();
                subTable = SecondaryTable;
            }
            else if (name == ResourceStrings.GetString(-465561350))
            {
                PrimaryTable = new TempDoubleFile();
                subTable = PrimaryTable;
            }

            bool isSubTable = false;
            // Only dimIds[0] is examined. A scalar variable has no dimension, so dimensionName
            // stays null, skips every branch, and is read as a single element.
            Dimension dimension = varNdims == 0 ? null : _dimensions[dimIds[0]];
            string dimensionName = dimension?.GetName();
            // Data goes to the temporary file only when the variable both owns a table and has the
            // point-count dimension first. Any other variable with that dimension falls through to
            // the typed dictionaries.
            if (dimensionName == ResourceStrings.GetString(-465559648))
            {
                if (subTable != null)
                {
                    isSubTable = true;
                }
            }
            else if (dimensionName == ResourceStrings.GetString(-465561386)
                     || dimensionName == ResourceStrings.GetString(-465561098))
            {
                // Variables whose first dimension is one of these two names are skipped. Their
                // metadata stays in variablesByName, but no data is read.
                continue;
            }
            else if (dimensionName == ResourceStrings.GetString(-465561230))
            {
                // Under this dimension, only character variables are read; variables of any other
                // type are skipped.
                if (type != NcType.NC_CHAR)
                {
                    continue;
                }

                // The buffer holds the product of all dimension lengths. For a 3 by 32 char array
                // that is 96 bytes.
                byte[] _value = new byte[GetElementCount(dimIds, varNdims)];
                nc_get_var_text(_ncid, iii, _value);
                // Every zero byte is removed, not just trailing padding, and the rest is decoded
                // as ASCII. Several fixed-width strings therefore run together in one value.
                string value = Encoding.ASCII.GetString(_value
                    .Where(br => br != (byte)0)
                    .ToArray());
                textVariables.Add(name, value);
                continue;
            }
            else if (dimensionName != null
                     && dimensionName != ResourceStrings.GetString(-465559598)
                     && dimensionName != ResourceStrings.GetString(-465561400)
                     && dimensionName != ResourceStrings.GetString(-465561436)
                     && dimensionName != ResourceStrings.GetString(-465561419)
                     && dimensionName != ResourceStrings.GetString(-465561470)
                     && dimensionName != ResourceStrings.GetString(-465561238)
                     && dimensionName != ResourceStrings.GetString(-465561306)
                     && dimensionName != ResourceStrings.GetString(-465561293)
                     && dimensionName != ResourceStrings.GetString(-465561254)
                     && dimensionName != ResourceStrings.GetString(-465561316)
                     && dimensionName != ResourceStrings.GetString(-465561108))
            {
                // A first dimension outside the listed names is treated as an unknown layout and
                // stops the load. The exception reports the dimension, the variable and the type.
                throw new RawDataAccessException(MessageStore.ALROLIA525003, null, null,
                    new NetCDFDataException(string.Format(ResourceStrings.GetString(-465561203), dimension.GetName(), name, type)),
                    ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 384);
            }

            // A scalar yields 1, because the product starts at 1 and the loop runs zero times.
            int elementCount = GetElementCount(dimIds, varNdims);

            switch (type)
            {
                case NcType.NC_INT:
                {
                    int[] value = new int[elementCount];
                    nc_get_var_int(_ncid, iii, value);
                    // Values for a sub-table are appended to the temporary file as doubles, while
                    // other variables keep their native element type in the dictionaries.
                    if (!isSubTable)
                    {
                        intVariables.Add(name, value);
                    }
                    else
                    {
                        // nullになることはない(上でチェック済み)
                        if (subTable == null) continue;
                        // Each sub-table variable is written with WriteDoubles, and PrimaryTable
                        // and SecondaryTable are each created once per name, so a file normally
                        // fills each table from a single variable.
                        subTable.WriteDoubles(value);
                    }

                    break;
                }
                case NcType.NC_SHORT:
                {
                    short[] value = new short[elementCount];
                    nc_get_var_short(_ncid, iii, value);
                    if (!isSubTable)
                    {
                        shortVariables.Add(name, value);
                    }
                    else
                    {
                        // nullになることはない(上でチェック済み)
                        if (subTable == null) continue;
                        subTable.WriteDoubles(value);
                    }

                    break;
                }
                case NcType.NC_DOUBLE:
                {
                    double[] value = new double[elementCount];
                    nc_get_var_double(_ncid, iii, value);
                    if (!isSubTable)
                    {
                        doubleVariables.Add(name, value);
                    }
                    else
                    {
                        // nullになることはない(上でチェック済み)
                        if (subTable == null) continue;
                        subTable.WriteDoubles(value);
                    }

                    break;
                }
                case NcType.NC_FLOAT:
                {
                    float[] value = new float[elementCount];
                    nc_get_var_float(_ncid, iii, value);
                    if (!isSubTable)
                    {
                        floatVariables.Add(name, value);
                    }
                    else
                    {
                        // nullになることはない(上でチェック済み)
                        if (subTable == null) continue;
                        subTable.WriteDoubles(value);
                    }

                    break;
                }
                default:
                    // Variable types outside int, short, double and float stop the load. Character
                    // variables are only accepted under the text dimension.
                    throw new RawDataAccessException(MessageStore.ALROLIA525002, null, null,
                        new NetCDFDataException(string.Format(ResourceStrings.GetString(-465561147), type, name)),
                        ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 361);
            }
        }

        // && binds tighter than ||, so this reads as (first and second present) or third present.
        // Either way the fourth variable must also exist. That path skips all the checks below and
        // returns a record whose type comes from GetMeasurementType.
        if (variablesByName.ContainsKey(ResourceStrings.GetString(-465560989)) && variablesByName.ContainsKey(ResourceStrings.GetString(-465561020)) || variablesByName.ContainsKey(ResourceStrings.GetString(-465561049)))
        {
            if (variablesByName.ContainsKey(ResourceStrings.GetString(-465561076)))
            {
                this.SetDataSet(new MeasurementRecord(this, GetMeasurementType(), true));
                return true;
            }
        }

        // From here on the file must be scan data. Each required array or table is checked in
        // turn, and a missing one throws its own message id.
        if (intVariables.ContainsKey(ResourceStrings.GetString(-465561066)))
        {
            this._primaryIntData = intVariables[ResourceStrings.GetString(-465561066)];
        }
        else
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525004, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560857)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 401);
        }

        // The same resource key serves as an accepted first-dimension name in the variable loop
        // and as the name of this int variable.
        if (intVariables.ContainsKey(ResourceStrings.GetString(-465561400)))
        {
            this._secondaryIntData = intVariables[ResourceStrings.GetString(-465561400)];
        }
        else
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525005, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560845)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 406);
        }

        if (doubleVariables.ContainsKey(ResourceStrings.GetString(-465560868)))
        {
            this._primaryDoubleData = doubleVariables[ResourceStrings.GetString(-465560868)];
        }
        else
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525006, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560928)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 411);
        }

        // This key likewise appears both in the dimension list and as this double variable's name.
        if (doubleVariables.ContainsKey(ResourceStrings.GetString(-465561108)))
        {
            this._secondaryDoubleData = doubleVariables[ResourceStrings.GetString(-465561108)];
        }
        else
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525007, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560957)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 416);
        }

        // A table is present only if its variable existed and the dimension check routed data into
        // it. Both the name and the table object are tested.
        if (!variablesByName.ContainsKey(ResourceStrings.GetString(-465561350)) || this.PrimaryTable == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525008, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560728)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 419);
        }

        if (!variablesByName.ContainsKey(ResourceStrings.GetString(-465561581)) || this.SecondaryTable == null)
        {
            throw new RawDataAccessException(MessageStore.ALROLIA525009, null, null,
                new NetCDFDataException(ResourceStrings.GetString(-465560715)),
                ResourceStrings.GetString(-465561479), ResourceStrings.GetString(-465561528), 422);
        }

        // Both files were written sequentially in the loop, so they are rewound to be read back
        // from the start by MeasurementRecord.
        this.PrimaryTable.Rewind();
        this.SecondaryTable.Rewind();

        // Only the scan path reaches here, so the type is fixed rather than taken from the
        // attributes.
        this.SetDataSet(new MeasurementRecord(this, MeasurementType.SCAN, false));

        return true;
    }

    /// <summary>
    /// Multiplies the lengths of the first varNdims dimensions. For lengths 1000 and 2000 this
    /// gives 2,000,000, and any zero-length dimension gives 0.
    /// </summary>
    private int GetElementCount(int[] dimIds, int varNdims)
    {
        int count = 1;
        for (int d = 0; d < varNdims; d++)
        {
            int length = _dimensions[dimIds[d]].GetLength();
            // A negative length is reported the same way as an overflow.
            if (length < 0)
            {
                throw new OverflowException();
            }

            // checked makes a product beyond int.MaxValue throw OverflowException, instead of
            // wrapping to a wrong buffer size.
            count = checked(count * length);
        }

        return count;
    }

    /// <summary>
    /// The type is read from up to two text attributes, lower-cased, by substring tests. The checks
    /// run in order and the first match wins, so PDA takes priority over Analog, and both over MRM,
    /// MS_Chrom and SCAN.
    /// </summary>
    private MeasurementType GetMeasurementType()
    {
        if (textAttributes.ContainsKey(ResourceStrings.GetString(-465560186)))
        {
            string measId = textAttributes[ResourceStrings.GetString(-465560186)]?.ToLower();
            string measClass = textAttributes.ContainsKey(ResourceStrings.GetString(-465560174))
                ? textAttributes[ResourceStrings.GetString(-465560174)].ToLower()
                : null;
            // The ?. and == true pattern treats a null value as no match, rather than failing.
            if (measId?.Contains(ResourceStrings.GetString(-465560741)) == true || measId?.Contains(ResourceStrings.GetString(-465560751)) == true)
            {
                return MeasurementType.PDA;
            }

            if (measId?.Contains(ResourceStrings.GetString(-465560793)) == true)
            {
                return MeasurementType.Analog;
            }

            // The second attribute is consulted only for Analog, and only after the identifier
            // tests for PDA and Analog.
            if (measClass?.Contains(ResourceStrings.GetString(-465560776)) == true)
            {
                return MeasurementType.Analog;
            }

            // MRM and MS_Chrom both require the same base substring in the identifier, and each
            // then needs one of its own extra substrings. When both sets match, the MRM test comes
            // first.
            if (measId?.Contains(ResourceStrings.GetString(-465560783)) == true)
            {
                if (measId?.Contains(ResourceStrings.GetString(-465560826)) == true || measId?.Contains(ResourceStrings.GetString(-465560804)) == true ||
                    measId?.Contains(ResourceStrings.GetString(-465560814)) == true)
                {
                    return MeasurementType.MRM;
                }
            }

            if (measId?.Contains(ResourceStrings.GetString(-465560783)) == true)
            {
                if (measId?.Contains(ResourceStrings.GetString(-465560600)) == true || measId?.Contains(ResourceStrings.GetString(-465560578)) == true)
                {
                    return MeasurementType.MS_Chrom;
                }
            }

            if (measId?.Contains(ResourceStrings.GetString(-465560588)) == true)
            {
                return MeasurementType.SCAN;
            }
        }

        // Reached when the identifier attribute is missing or none of the substrings matches.
        return MeasurementType.NA;
    }

    /// <summary>
    /// Returns element 0 of this variable, widened to double, whatever its stored numeric type. It
    /// gives null when the variable is absent, has another type, or was skipped or streamed to a
    /// table. An array with zero elements makes index 0 throw.
    /// </summary>
    internal double? GetFirstVariableValue()
    {
        string key = ResourceStrings.GetString(-465560629);
        if (!variablesByName.ContainsKey(key))
        {
            return null;
        }

        // The declared type picks the dictionary, since SetUpProperty stored each variable in the
        // one matching its NcType.
        switch (variablesByName[key].GetDataType())
        {
            case NcType.NC_DOUBLE:
                if (!doubleVariables.ContainsKey(key))
                {
                    return null;
                }

                return doubleVariables[key][0];
            case NcType.NC_FLOAT:
                if (!floatVariables.ContainsKey(key))
                {
                    return null;
                }

                return floatVariables[key][0];
            case NcType.NC_INT:
                if (!intVariables.ContainsKey(key))
                {
                    return null;
                }

                return intVariables[key][0];
            case NcType.NC_SHORT:
                if (!shortVariables.ContainsKey(key))
                {
                    return null;
                }

                return shortVariables[key][0];
            default:
                return null;
        }
    }

    /// <summary>
    /// Uses the same lookup as GetFirstVariableValue, for the first key tested in the early-return
    /// condition of SetUpProperty.
    /// </summary>
    internal double? GetSecondVariableValue()
    {
        string key = ResourceStrings.GetString(-465560989);
        if (!variablesByName.ContainsKey(key))
        {
            return null;
        }

        switch (variablesByName[key].GetDataType())
        {
            case NcType.NC_DOUBLE:
                if (!doubleVariables.ContainsKey(key))
                {
                    return null;
                }

                return doubleVariables[key][0];
            case NcType.NC_FLOAT:
                if (!floatVariables.ContainsKey(key))
                {
                    return null;
                }

                return floatVariables[key][0];
            case NcType.NC_INT:
                if (!intVariables.ContainsKey(key))
                {
                    return null;
                }

                return intVariables[key][0];
            case NcType.NC_SHORT:
                if (!shortVariables.ContainsKey(key))
                {
                    return null;
                }

                return shortVariables[key][0];
            default:
                return null;
        }
    }

    /// <summary>
    /// Uses the same lookup again, for the second key in that condition's &amp;&amp; pair.
    /// </summary>
    internal double? GetThirdVariableValue()
    {
        string key = ResourceStrings.GetString(-465561020);
        if (!variablesByName.ContainsKey(key))
        {
            return null;
        }

        switch (variablesByName[key].GetDataType())
        {
            case NcType.NC_DOUBLE:
                if (!doubleVariables.ContainsKey(key))
                {
                    return null;
                }

                return doubleVariables[key][0];
            case NcType.NC_FLOAT:
                if (!floatVariables.ContainsKey(key))
                {
                    return null;
                }

                return floatVariables[key][0];
            case NcType.NC_INT:
                if (!intVariables.ContainsKey(key))
                {
                    return null;
                }

                return intVariables[key][0];
            case NcType.NC_SHORT:
                if (!shortVariables.ContainsKey(key))
                {
                    return null;
                }

                return shortVariables[key][0];
            default:
                return null;
        }
    }

    #endregion
}
