/*
 * Describes database table columns so that rows of typed values can be built from them, and
 * descriptors can be rebuilt from existing values. A base descriptor holds the column name, CLR
 * type, role in CRUD operations, an optional label and an untyped default. Subclasses for boolean,
 * DateTime, Double, Int32, Int64 and string add a typed default and, except for boolean, optional
 * range, length or format constraints. AllocateFromDbValue maps a CDbValueBase back to the
 * matching descriptor subclass. CreateDbRow and AddDataElements go the other way: they ask
 * CDbValueFactory for one value per descriptor, copy the descriptor's constraints onto it and file
 * it in a CDbRow by role.
 */
using System;

namespace Allador.Data.Common.Entities
{
    // -----------------------------
    // Base description of each column
    
    public class CDbColumnDescriptorBase
    {
        /// <summary>
        /// Role of a column: ePrimaryKey values become key elements of the row, and eIdentity
        /// columns get only a name entry. eRequired and eNullable values are ordinary data
        /// elements; they differ only in the nullable flag passed to the value factory.
        /// </summary>
        public enum eColumnType
        {
            ePrimaryKey,
            eIdentity,
            eRequired,
            eNullable
        };

        #region Fields

        // --- label used in table header for grids and reports (optional) ---
        private string m_sLabel;

        // --- name of the database table column ---
        private string m_sAttributeName;

        // --- data type of the database table column ---
        private Type m_dataType;

        // --- column type as used in CRUD operations ---
        private eColumnType m_eColumnType;

        // --- default value of this column ---
        private object m_defaultValue;

        #endregion

        #region Properties

        /// <summary>
        /// Display text only; nothing in the row-building path reads it, and it stays null when a
        /// label-free constructor is used.
        /// </summary>
        public string Label
        {
            get { return m_sLabel; }
            set { m_sLabel = value; }
        }

        /// <summary>
        /// Column name; it is passed to the value factory and, for identity columns, registered on
        /// the row on its own.
        /// </summary>
        public string AttributeName
        {
            get { return m_sAttributeName; }
            set { m_sAttributeName = value; }
        }

        /// <summary>
        /// CLR type handed to CDbValueFactory.CreateDbValue; each typed subclass fixes it in its
        /// constructors, for example typeof(Int32), though this setter can still change it.
        /// </summary>
        public Type Type
        {
            get { return m_dataType; }
            set { m_dataType = value; }
        }

        /// <summary>
        /// Decides which CDbRow method receives the column in AddDataElements and whether the value
        /// is created nullable.
        /// </summary>
        public eColumnType ColumnType
        {
            get { return m_eColumnType; }
            set { m_eColumnType = value; }
        }

        /// <summary>
        /// Untyped default. Each subclass hides this property with a typed version over the same
        /// storage, so a base reference sees the object and a subclass reference sees the typed
        /// value.
        /// </summary>
        public object DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves the label null, for columns not shown in grids or reports.
        /// </summary>
        public CDbColumnDescriptorBase(string sAttributeName, Type dataType, eColumnType columnType, object defaultValue)
        {
            m_sAttributeName = sAttributeName;
            m_dataType = dataType;
            m_eColumnType = columnType;
            m_defaultValue = defaultValue;
        }

        /// <summary>
        /// Same as the label-free constructor, but also stores the display label.
        /// </summary>
        public CDbColumnDescriptorBase(string sLabel, string sAttributeName, Type dataType, eColumnType columnType, object defaultValue)
        {
            m_sLabel = sLabel;
            m_sAttributeName = sAttributeName;
            m_dataType = dataType;
            m_eColumnType = columnType;
            m_defaultValue = defaultValue;
        }

        #endregion

        /// <summary>
        /// Builds a descriptor that mirrors an existing value: the attribute name and any range,
        /// length or DateTime format are copied, and the default is always null. Returns null when
        /// dbValue is none of the six value classes tested. Type tests run in order, so the first
        /// matching branch wins.
        /// </summary>
        public static CDbColumnDescriptorBase AllocateFromDbValue(CDbValueBase dbValue, bool bIsKey)
        {
            CDbColumnDescriptorBase ro_columnDescriptor = null;
            // The key flag outranks nullability: bIsKey true gives ePrimaryKey even for a nullable
            // value; otherwise Nullable true gives eNullable and false gives eRequired. eIdentity
            // is never produced here.
            CDbColumnDescriptorBase.eColumnType columnType = bIsKey ? CDbColumnDescriptorBase.eColumnType.ePrimaryKey : (dbValue.Nullable ? CDbColumnDescriptorBase.eColumnType.eNullable : CDbColumnDescriptorBase.eColumnType.eRequired);

            if (dbValue is CDbValueBoolean)
            {
                ro_columnDescriptor = new CDbColumnDescriptorBoolean(dbValue.AttributeName, columnType, null);
            }
            else if (dbValue is CDbValueDateTime)
            {
                // Only the six-argument DateTime constructor accepts a format; the other
                // constructors leave it at the enum's default value.
                CDbValueDateTime dateTimeValue = (CDbValueDateTime)dbValue;
                // The range and the date time format are carried over.
                ro_columnDescriptor = new CDbColumnDescriptorDateTime(dbValue.AttributeName, columnType, dateTimeValue.MinValue, dateTimeValue.MaxValue, null, dateTimeValue.DateTimeFormat);
            }
            else if (dbValue is CDbValueDouble)
            {
                CDbValueDouble doubleValue = (CDbValueDouble)dbValue;
                ro_columnDescriptor = new CDbColumnDescriptorDouble(dbValue.AttributeName, columnType, doubleValue.MinValue, doubleValue.MaxValue, null);
            }
            else if (dbValue is CDbValueInt32)
            {
                CDbValueInt32 int32Value = (CDbValueInt32)dbValue;
                ro_columnDescriptor = new CDbColumnDescriptorInt32(dbValue.AttributeName, columnType, int32Value.MinValue, int32Value.MaxValue, null);
            }
            else if (dbValue is CDbValueInt64)
            {
                CDbValueInt64 int64Value = (CDbValueInt64)dbValue;
                ro_columnDescriptor = new CDbColumnDescriptorInt64(dbValue.AttributeName, columnType, int64Value.MinValue, int64Value.MaxValue, null);
            }
            else if (dbValue is CDbValueString)
            {
                // The lengths go into the constructor's int parameters, so the new descriptor's
                // MinLength and MaxLength always have a value.
                CDbValueString stringValue = (CDbValueString)dbValue;
                ro_columnDescriptor = new CDbColumnDescriptorString(dbValue.AttributeName, columnType, stringValue.MinLength, stringValue.MaxLength, null);
            }

            // Still null here when no branch matched, so callers must check before use.
            return ro_columnDescriptor;
        }

        /// <summary>
        /// Creates an empty CDbRow and fills it from the descriptors in array order through
        /// AddDataElements.
        /// </summary>
        public static CDbRow CreateDbRow(CDbColumnDescriptorBase[] columnDescriptors)
        {
            CDbRow ro_dbRow = new CDbRow();

            // The returned row is the same instance, so it is not reassigned.
            AddDataElements(ro_dbRow, columnDescriptors);

            return ro_dbRow;
        }

        /// <summary>
        /// Appends one entry per descriptor to dbRow and returns the same row. Each non-identity
        /// descriptor yields a fresh value from CDbValueFactory, with the default if one is set.
        /// Any bound the descriptor carries then replaces the value's own, while bounds left null
        /// keep whatever the factory set. An empty array leaves the row unchanged; a null array
        /// makes foreach throw.
        /// </summary>
        public static CDbRow AddDataElements(CDbRow dbRow, CDbColumnDescriptorBase[] columnDescriptors)
        {
            foreach (CDbColumnDescriptorBase columnDescriptor in columnDescriptors)
            {
                // Only eNullable yields a nullable value; a primary key is created non-nullable,
                // just like a required column.
                bool bNullable = (columnDescriptor.ColumnType == eColumnType.eNullable);
                // Stays null for identity columns, which is harmless because the eIdentity case
                // below never reads it.
                CDbValueBase dbValue = null;

                // --- identity columns are not added to the DbRow because the will be
                //     created automatically when the row is inserted into the database ---
                if (columnDescriptor.ColumnType != eColumnType.eIdentity)
                {
                    // A null default selects the factory overload that takes no default value.
                    if (columnDescriptor.DefaultValue != null)
                    {
                        dbValue = CDbValueFactory.CreateDbValue(columnDescriptor.AttributeName, columnDescriptor.Type, bNullable, columnDescriptor.DefaultValue);
                    }
                    else
                    {
                        dbValue = CDbValueFactory.CreateDbValue(columnDescriptor.AttributeName, columnDescriptor.Type, bNullable);
                    }

                    // Boolean descriptors carry no constraints, so they pass through every branch
                    // with just the factory value. Each branch casts with as, expecting the
                    // factory to return the value class that matches the descriptor's Type.
                    if (columnDescriptor is CDbColumnDescriptorInt32)
                    {
                        // --- Int32 ---
                        CDbColumnDescriptorInt32 columnDescrInt32 = (columnDescriptor as CDbColumnDescriptorInt32);
                        CDbValueInt32 dbValueInt32 = (dbValue as CDbValueInt32);

                        // Example: MinValue 1 and MaxValue null set only dbValueInt32.MinValue to
                        // 1; the upper bound keeps the factory's setting.
                        if (columnDescrInt32.MinValue.HasValue)
                        {
                            dbValueInt32.MinValue = columnDescrInt32.MinValue.Value;
                        }

                        if (columnDescrInt32.MaxValue.HasValue)
                        {
                            dbValueInt32.MaxValue = columnDescrInt32.MaxValue.Value;
                        }
                    }
                    else if (columnDescriptor is CDbColumnDescriptorInt64)
                    {
                        // --- Int64 ---
                        CDbColumnDescriptorInt64 columnDescrInt64 = (columnDescriptor as CDbColumnDescriptorInt64);
                        CDbValueInt64 dbValueInt64 = (dbValue as CDbValueInt64);

                        // Same pattern as Int32: each bound is copied only when it has a value.
                        if (columnDescrInt64.MinValue.HasValue)
                        {
                            dbValueInt64.MinValue = columnDescrInt64.MinValue.Value;
                        }

                        if (columnDescrInt64.MaxValue.HasValue)
                        {
                            dbValueInt64.MaxValue = columnDescrInt64.MaxValue.Value;
                        }
                    }
                    else if (columnDescriptor is CDbColumnDescriptorDouble)
                    {
                        // --- Double ---
                        CDbColumnDescriptorDouble columnDescriptorDouble = (columnDescriptor as CDbColumnDescriptorDouble);
                        CDbValueDouble dbValueDouble = (dbValue as CDbValueDouble);

                        // A null MinValue or MaxValue leaves that side of the Double value's range
                        // untouched.
                        if (columnDescriptorDouble.MinValue.HasValue)
                        {
                            dbValueDouble.MinValue = columnDescriptorDouble.MinValue.Value;
                        }

                        if (columnDescriptorDouble.MaxValue.HasValue)
                        {
                            dbValueDouble.MaxValue = columnDescriptorDouble.MaxValue.Value;
                        }
                    }
                    else if (columnDescriptor is CDbColumnDescriptorDateTime)
                    {
                        // --- DateTime ---
                        CDbColumnDescriptorDateTime columnDescriptorDateTime = (columnDescriptor as CDbColumnDescriptorDateTime);
                        CDbValueDateTime dbValueDateTime = (dbValue as CDbValueDateTime);

                        // DateTime bounds follow the same rule: each is copied only when set.
                        if (columnDescriptorDateTime.MinValue.HasValue)
                        {
                            dbValueDateTime.MinValue = columnDescriptorDateTime.MinValue.Value;
                        }

                        if (columnDescriptorDateTime.MaxValue.HasValue)
                        {
                            dbValueDateTime.MaxValue = columnDescriptorDateTime.MaxValue.Value;
                        }

                        // Unlike the bounds, the format is always copied, because it is a
                        // non-nullable enum on the descriptor.
                        dbValueDateTime.DateTimeFormat = columnDescriptorDateTime.DateTimeFormat;
                    }
                    else if (columnDescriptor is CDbColumnDescriptorString)
                    {
                        // --- String ---
                        CDbColumnDescriptorString columnDescriptorString = (columnDescriptor as CDbColumnDescriptorString);
                        CDbValueString dbValueString = (dbValue as CDbValueString);

                        // Lengths set through the constructors are never null, but the nullable
                        // setters can clear them, and then the value's own length limits stay.
                        if (columnDescriptorString.MinLength.HasValue)
                        {
                            dbValueString.MinLength = columnDescriptorString.MinLength.Value;
                        }

                        if (columnDescriptorString.MaxLength.HasValue)
                        {
                            dbValueString.MaxLength = columnDescriptorString.MaxLength.Value;
                        }
                    }
                }

                // Files each entry by role after its value is built; each of the four declared
                // roles adds exactly one entry to the row.
                switch (columnDescriptor.ColumnType)
                {
                    case CDbColumnDescriptorBase.eColumnType.ePrimaryKey:
                        dbRow.AddKeyElement(dbValue);
                        break;

                    case CDbColumnDescriptorBase.eColumnType.eIdentity:
                        // Only the name is registered, because dbValue is null on this path.
                        dbRow.AddIdentityKeyElement(columnDescriptor.AttributeName);
                        break;

                    case CDbColumnDescriptorBase.eColumnType.eRequired:
                    case CDbColumnDescriptorBase.eColumnType.eNullable:
                        // Required and nullable columns land in the same collection; nullability
                        // already lives on the value itself.
                        dbRow.AddDataElement(dbValue);
                        break;
                }
            }

            // Returns the instance passed in, so calls can be chained; CreateDbRow ignores it
            // because it already holds the row.
            return dbRow;
        }
    }

    // -----------------------------
    // Column descriptor specific for boolean column

    public class CDbColumnDescriptorBoolean : CDbColumnDescriptorBase
    {
        #region Properties

        /// <summary>
        /// Typed view of the base default; the getter unboxes, so the stored object must be a bool
        /// or null.
        /// </summary>
        public new bool? DefaultValue
        {
            get { return (bool?)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the column type to bool; a null default makes AddDataElements use the factory
        /// overload without a default.
        /// </summary>
        public CDbColumnDescriptorBoolean(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, bool? bDefaultValue) :
                            base(sAttributeName, typeof(bool), columnType, bDefaultValue)
        {
        }

        public CDbColumnDescriptorBoolean(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, bool? bDefaultValue) :
                                   base(sLabel, sAttributeName, typeof(bool), columnType, bDefaultValue)
        {
        }

        #endregion
    };

    // -----------------------------
    // Column descriptor specific for DateTime column

    public class CDbColumnDescriptorDateTime : CDbColumnDescriptorBase
    {
        #region Fields

        // --- min. value of this column ---
        private DateTime? m_dtMinValue;

        // --- max. value of this column ---
        private DateTime? m_dtMaxValue;

        // --- date time format ---
        private CDbValueDateTime.DtFormat m_eDateTimeFormat;
        #endregion

        #region Properties

        /// <summary>
        /// Null means no lower bound is pushed onto the DateTime value in AddDataElements.
        /// </summary>
        public DateTime? MinValue
        {
            get { return m_dtMinValue; }
            set { m_dtMinValue = value; }
        }

        public DateTime? MaxValue
        {
            get { return m_dtMaxValue; }
            set { m_dtMaxValue = value; }
        }

        /// <summary>
        /// Unboxes the base default; a stored object of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public new DateTime? DefaultValue
        {
            get { return (DateTime?)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }

        /// <summary>
        /// AddDataElements copies this onto the DateTime value, and AllocateFromDbValue reads it
        /// back from one.
        /// </summary>
        public CDbValueDateTime.DtFormat DateTimeFormat
        {
            get { return m_eDateTimeFormat; }
            set { m_eDateTimeFormat = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Does not set the format, which stays at the enum's default value.
        /// </summary>
        public CDbColumnDescriptorDateTime(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, DateTime? dtMinValue, DateTime? dtMaxValue, DateTime? dtDefaultValue) :
                                   base(sAttributeName, typeof(DateTime), columnType, dtDefaultValue)
        {
            m_dtMinValue = dtMinValue;
            m_dtMaxValue = dtMaxValue;
        }

        /// <summary>
        /// The only constructor that takes a format; AllocateFromDbValue relies on it.
        /// </summary>
        public CDbColumnDescriptorDateTime(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, DateTime? dtMinValue, DateTime? dtMaxValue, DateTime? dtDefaultValue, CDbValueDateTime.DtFormat eDateTimeFormat) :
                                   base(sAttributeName, typeof(DateTime), columnType, dtDefaultValue)
        {
            m_dtMinValue = dtMinValue;
            m_dtMaxValue = dtMaxValue;
            m_eDateTimeFormat = eDateTimeFormat;
        }

        /// <summary>
        /// Labelled variant; like the five-argument constructor, it leaves the format at its
        /// default.
        /// </summary>
        public CDbColumnDescriptorDateTime(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, DateTime? dtMinValue, DateTime? dtMaxValue, DateTime? dtDefaultValue) :
                                   base(sLabel, sAttributeName, typeof(DateTime), columnType, dtDefaultValue)
        {
            m_dtMinValue = dtMinValue;
            m_dtMaxValue = dtMaxValue;
        }

        #endregion
    };
    
    // -----------------------------
    // Column descriptor specific for Double column

    public class CDbColumnDescriptorDouble : CDbColumnDescriptorBase
    {
        #region Fields

        // --- min. value of this column ---
        private Double? m_dMinValue;

        // --- max. value of this column ---
        private Double? m_dMaxValue;
        #endregion

        #region Properties

        /// <summary>
        /// Optional bounds; a null side leaves the matching bound on the factory's Double value as
        /// it is.
        /// </summary>
        public Double? MinValue
        {
            get { return m_dMinValue; }
            set { m_dMinValue = value; }
        }

        public Double? MaxValue
        {
            get { return m_dMaxValue; }
            set { m_dMaxValue = value; }
        }

        /// <summary>
        /// Unboxing cast: the stored default must be a boxed Double or null, so a boxed Int32 set
        /// through the base property throws on read.
        /// </summary>
        public new Double? DefaultValue
        {
            get { return (Double?)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the type to Double; the bounds and the default may each be null.
        /// </summary>
        public CDbColumnDescriptorDouble(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Double? dMinValue, Double? dMaxValue, Double? dDefaultValue) :
                                   base(sAttributeName, typeof(Double), columnType, dDefaultValue)
        {
            m_dMinValue = dMinValue;
            m_dMaxValue = dMaxValue;
        }

        public CDbColumnDescriptorDouble(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Double? dMinValue, Double? dMaxValue, Double? dDefaultValue) :
                                   base(sLabel, sAttributeName, typeof(Double), columnType, dDefaultValue)
        {
            m_dMinValue = dMinValue;
            m_dMaxValue = dMaxValue;
        }

        #endregion
    };

    // -----------------------------
    // Column descriptor specific for Int32 column

    public class CDbColumnDescriptorInt32 : CDbColumnDescriptorBase
    {
        #region Fields

        // --- min. value of this column ---
        private Int32? m_nMinValue;

        // --- max. value of this column ---
        private Int32? m_nMaxValue;
        #endregion

        #region Properties

        /// <summary>
        /// Optional Int32 bounds, copied onto the value only when set.
        /// </summary>
        public Int32? MinValue
        {
            get { return m_nMinValue; }
            set { m_nMinValue = value; }
        }

        public Int32? MaxValue
        {
            get { return m_nMaxValue; }
            set { m_nMaxValue = value; }
        }

        /// <summary>
        /// Unboxes the base default; it must be a boxed Int32 or null.
        /// </summary>
        public new Int32? DefaultValue
        {
            get { return (Int32?)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the column type to Int32, which is passed to CDbValueFactory; AddDataElements then
        /// treats the result as CDbValueInt32.
        /// </summary>
        public CDbColumnDescriptorInt32(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Int32? nMinValue, Int32? nMaxValue, Int32? nDefaultValue) :
                                   base(sAttributeName, typeof(Int32), columnType, nDefaultValue)
        {
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
        }

        public CDbColumnDescriptorInt32(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Int32? nMinValue, Int32? nMaxValue, Int32? nDefaultValue) :
                                   base(sLabel, sAttributeName, typeof(Int32), columnType, nDefaultValue)
        {
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
        }

        #endregion
    };

    // -----------------------------
    // Column descriptor specific for Int64 column

    public class CDbColumnDescriptorInt64 : CDbColumnDescriptorBase
    {
        #region Fields

        // --- min. value of this column ---
        private Int64? m_nMinValue;

        // --- max. value of this column ---
        private Int64? m_nMaxValue;
        #endregion

        #region Properties

        /// <summary>
        /// Optional Int64 bounds; each is copied onto the value only when it has a value.
        /// </summary>
        public Int64? MinValue
        {
            get { return m_nMinValue; }
            set { m_nMinValue = value; }
        }

        public Int64? MaxValue
        {
            get { return m_nMaxValue; }
            set { m_nMaxValue = value; }
        }

        /// <summary>
        /// Unlike the other typed defaults, this getter converts instead of unboxing, so a default
        /// stored through the base property as a boxed Int32 of 5 reads back as 5L.
        /// </summary>
        public new Int64? DefaultValue
        {
            get
            {
                object nDefaultValue = base.DefaultValue;

                // Null stays null; any other object goes through Convert.ToInt64, which throws for
                // objects it cannot convert.
                return nDefaultValue != null ? (Int64?)Convert.ToInt64(nDefaultValue) : null;
            }
            set { base.DefaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Fixes the column type to Int64; the bounds and the default may each be null.
        /// </summary>
        public CDbColumnDescriptorInt64(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Int64? nMinValue, Int64? nMaxValue, Int64? nDefaultValue) :
                                   base(sAttributeName, typeof(Int64), columnType, nDefaultValue)
        {
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
        }

        public CDbColumnDescriptorInt64(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, Int64? nMinValue, Int64? nMaxValue, Int64? nDefaultValue) :
                                   base(sLabel, sAttributeName, typeof(Int64), columnType, nDefaultValue)
        {
            m_nMinValue = nMinValue;
            m_nMaxValue = nMaxValue;
        }

        #endregion
    };
    
    // -----------------------------
    // Column descriptor specific for String column

    public class CDbColumnDescriptorString : CDbColumnDescriptorBase
    {
        #region Fields

        // --- min. length of this column ---
        private Int32? m_nMinLength;

        // --- max. length of this column ---
        private Int32? m_nMaxLength;
        #endregion

        #region Properties

        /// <summary>
        /// Length bounds for the string value; both constructors always set them.
        /// </summary>
        public Int32? MinLength
        {
            get { return m_nMinLength; }
            set { m_nMinLength = value; }
        }

        public Int32? MaxLength
        {
            get { return m_nMaxLength; }
            set { m_nMaxLength = value; }
        }

        /// <summary>
        /// Casting to string returns null for a null default and throws for a stored non-string
        /// object.
        /// </summary>
        public new string DefaultValue
        {
            get { return (string)base.DefaultValue; }
            set { base.DefaultValue = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The lengths are plain ints here, so a descriptor built this way always pushes both of
        /// them onto the string value in AddDataElements.
        /// </summary>
        public CDbColumnDescriptorString(string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, int nMinLength, int nMaxLength, string sDefaultValue) :
                              base(sAttributeName, typeof(string), columnType, sDefaultValue)
        {
            m_nMinLength = nMinLength;
            m_nMaxLength = nMaxLength;
        }

        /// <summary>
        /// Labelled variant of the constructor above, with the same always-set lengths.
        /// </summary>
        public CDbColumnDescriptorString(string sLabel, string sAttributeName, CDbColumnDescriptorBase.eColumnType columnType, int nMinLength, int nMaxLength, string sDefaultValue) :
                              base(sLabel, sAttributeName, typeof(string), columnType, sDefaultValue)
        {
            m_nMinLength = nMinLength;
            m_nMaxLength = nMaxLength;
        }

        #endregion
    };
}
