/*
 * Unit tests fix the value wrappers. They cover how CDbValueFactory picks a wrapper and its bounds
 * from a CLR type or type name. They also cover how each wrapper checks nullability and bounds,
 * parses and formats text, writes SQL literals and clauses per product, compares and clones.
 * Setters throw on invalid input, while TestValue and TestString answer the same question without
 * throwing, so many checks appear in both forms. Culture-dependent cases set CurrentCulture and
 * restore it in finally, keeping the change from leaking into other tests. The last test covers
 * CDbValue, which takes its type by name and reports parse failures through its return value.
 */
using System;
using System.Globalization;
using Xunit;
using Product = Allador.Data.Common.CDbObjectFactory.DatabaseProduct;
using DtFormat = Allador.Data.Common.CDbValueDateTime.DtFormat;

namespace Allador.Data.Common.Tests
{
    public class ValueTests
    {
        [Fact]
        public void CreateDbValue_MapsTypesToWrappersWithBounds()
        {
            // A short maps to CDbValueInt32 narrowed to the short range, so assigning 40000
            // throws.
            CDbValueBase value = CDbValueFactory.CreateDbValue("qty", typeof(short), true, 12);
            Assert.IsType<CDbValueInt32>(value);
            Assert.Equal(("qty", 12, true), (value.AttributeName, (int)value.Value, value.Nullable));
            Assert.Throws<ArgumentOutOfRangeException>(() => value.Value = 40000);
            Assert.False(CDbValueFactory.CreateDbValue(typeof(byte)).TestValue(-1));
            // A uint is widened to CDbValueInt64 with the uint maximum as its upper bound; a byte
            // rejects -1 and a float rejects double.MaxValue.
            Assert.Equal(uint.MaxValue, ((CDbValueInt64)CDbValueFactory.CreateDbValue(typeof(uint))).MaxValue);
            Assert.False(CDbValueFactory.CreateDbValue(typeof(float)).TestValue(double.MaxValue));
            Assert.IsType<CDbValueDouble>(CDbValueFactory.CreateDbValue(typeof(decimal)));
            // With a type name, the third argument is nullability as text, and 'false' gives a
            // non-nullable value.
            Assert.IsType<CDbValueBoolean>(CDbValueFactory.CreateDbValue("flag", "Boolean", "false"));
            Assert.False(CDbValueFactory.CreateDbValue("flag", "Boolean", "false").Nullable);
            Assert.True(CDbValueFactory.CreateDbValue("when", "DateTime", "False").Nullable);
            // An unknown type name yields null, while an unknown Type throws ArgumentException
            // naming the type.
            Assert.Null(CDbValueFactory.CreateDbValue("x", "Guid", true));
            ArgumentException error = Assert.Throws<ArgumentException>(() => CDbValueFactory.CreateDbValue(typeof(Guid)));
            Assert.Equal("Unsupported data type: 'System.Guid'", error.Message);

            // This overload also sets the date-time format of the new value.
            CDbValueDateTime date = (CDbValueDateTime)CDbValueFactory.CreateDbValue("d", typeof(DateTime), false, new DateTime(2026, 1, 2), DtFormat.eShortTimeOnly);
            Assert.Equal(DtFormat.eShortTimeOnly, date.DateTimeFormat);
        }

        [Fact]
        public void IntegerValues_KeepBoundsNullsAndLiterals()
        {
            CDbValueInt32 value = new CDbValueInt32("n") { MinValue = 0, MaxValue = 10 };
            // While not nullable, both null and DBNull are refused with ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => value.Value = null);
            Assert.Throws<ArgumentNullException>(() => value.Value = DBNull.Value);
            Assert.Throws<ArgumentOutOfRangeException>(() => value.Value = 11);
            value.SetString("10");
            Assert.Equal(10, value.Value);
            // Text that is not a whole number is refused with ArgumentOutOfRangeException, not
            // FormatException.
            Assert.Throws<ArgumentOutOfRangeException>(() => value.SetString("1.5"));
            Assert.Equal("10", value.GetSqlString(Product.eOracle));
            // TestString rejects empty text while not nullable, text that does not parse, and
            // numbers below MinValue; 0 equals the lower bound and passes.
            Assert.Equal(new bool[] { false, false, false, true }, new[] { value.TestString(""), value.TestString("x"), value.TestString("-1"), value.TestString("0") });

            value.Nullable = true;
            value.Value = DBNull.Value;
            // A nullable value holding DBNull writes the SQL word null, shows empty text and
            // converts to a null int?.
            Assert.Equal(("null", "", (int?)null), (value.GetSqlString(Product.eMySql), value.GetString(), value.AsNullableInt32()));
            Assert.True(value.TestString(""));
            // A null value gives an IS NULL clause instead of an equality.
            Assert.Equal("n IS NULL", value.GetSqlClause(Product.eMySql));
            Assert.Equal(DBNull.Value, value.GetValueOrDbNull());

            CDbValueInt64 big = new CDbValueInt64("b", 5000000000L, false);
            Assert.Equal("b = 5000000000", big.GetSqlClause(Product.eDb2));
            // Text one past long.MaxValue fails the test instead of overflowing.
            Assert.False(big.TestString("9223372036854775808"));
            CDbValueInt64 copy = (CDbValueInt64)big.Clone();
            copy.Value = 1;
            // Changing the copy leaves the source unchanged, and the two no longer compare equal.
            Assert.Equal((5000000000L, false), ((long)big.Value, big.ValueEquals(copy)));
        }

        [Fact]
        public void ValueEquals_TreatsInvalidValuesAlikeAndOtherTypesAsDifferent()
        {
            // Two values never set compare equal, as do two nulls, but a set value and an unset
            // one do not; names are ignored.
            Assert.True(new CDbValueInt32("a").ValueEquals(new CDbValueInt32("b")));
            Assert.False(new CDbValueInt32("a", 1).ValueEquals(new CDbValueInt32("b")));
            Assert.True(new CDbValueInt32("a", null, true).ValueEquals(new CDbValueInt32("b", null, true)));
            Assert.True(new CDbValueInt32("a", 3).ValueEquals(new CDbValueInt32("b", 3)));
            // Equal numbers in different wrapper types compare unequal, and text comparison is
            // case-sensitive.
            Assert.False(new CDbValueInt32("a", 3).ValueEquals(new CDbValueInt64("a", 3)));
            Assert.False(new CDbValueString("s", "A").ValueEquals(new CDbValueString("s", "a")));
            Assert.True(new CDbValueDateTime("d", new DateTime(2026, 1, 1)).ValueEquals(new CDbValueDateTime("d", new DateTime(2026, 1, 1))));
            Assert.False(new CDbValueBoolean("f", true).ValueEquals(new CDbValueBoolean("f", false)));
            // The base class has no value logic: both Value and ValueEquals throw
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => new CDbValueBase().ValueEquals(new CDbValueBase()));
            NotImplementedException error = Assert.Throws<NotImplementedException>(() => new CDbValueBase().Value);
            Assert.Equal("No base implementation.", error.Message);
        }

        [Fact]
        public void DoubleValues_WriteAPointWhateverTheCultureAndCompareWithinPrecision()
        {
            CultureInfo previous = CultureInfo.CurrentCulture;
            try
            {
                // A comma-decimal culture shows that display text and parsing follow the current
                // culture, while the SQL literals use a point.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                CDbValueDouble value = new CDbValueDouble("price", 1234.5);
                // The default display text and literal keep two decimals.
                Assert.Equal(("1234,50", "1234.50"), (value.GetString(), value.GetSqlString(Product.eSqlServer)));
                Assert.True(value.TestString("2,5"));
                value.SetString("2,5");
                Assert.Equal(2.5, value.Value);
                // Precision sets the number of decimals in the literal; CDbValue writes 2.5
                // without padding.
                value.Precision = 3;
                Assert.Equal("2.500", value.GetSqlString(Product.eMySql));
                Assert.Equal("2.5", new CDbValue("Price", 2.5).GetSqlString(Product.eMySql));
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            CDbValueDouble a = new CDbValueDouble("a", 1.004);
            // Comparison allows a small tolerance: against 1.009, a difference of 0.005, 1.004 is
            // equal, while against 1.015, a difference of 0.011, it is not.
            Assert.True(a.ValueEquals(new CDbValueDouble("b", 1.009)));
            Assert.False(a.ValueEquals(new CDbValueDouble("b", 1.015)));
            // TestString applies MaxValue, and TestValue refuses DBNull for a non-nullable double.
            Assert.False(new CDbValueDouble("r") { MaxValue = 1 }.TestString("1.5"));
            Assert.False(new CDbValueDouble("r").TestValue(DBNull.Value));
            Assert.Equal(1.004, (double)((CDbValueDouble)a.Clone()).Value);
        }

        [Fact]
        public void Clone_KeepsBoundsLengthsAndFormat()
        {
            // The clone keeps MinValue, MaxValue, Precision and FormatString, so 11 and -1 fail on
            // the copy too.
            CDbValueDouble price = new CDbValueDouble("price", 1.25) { MinValue = 0, MaxValue = 10, Precision = 1, FormatString = "{0:f3}" };
            CDbValueDouble priceCopy = (CDbValueDouble)price.Clone();
            Assert.Equal((1, "{0:f3}", false, false), (priceCopy.Precision, priceCopy.FormatString, priceCopy.TestValue(11), priceCopy.TestValue(-1)));
            // Bounds the factory derived from the CLR type also survive cloning.
            Assert.False(((CDbValueBase)CDbValueFactory.CreateDbValue("qty", typeof(short), false, 12).Clone()).TestValue(40000));
            Assert.False(((CDbValueBase)CDbValueFactory.CreateDbValue("count", typeof(uint), true).Clone()).TestValue(-1));

            // Length limits are copied too, so the clone refuses five characters and one.
            CDbValueString name = new CDbValueString("name", "abc") { MinLength = 2, MaxLength = 4 };
            CDbValueString nameCopy = (CDbValueString)name.Clone();
            Assert.Throws<ArgumentOutOfRangeException>(() => nameCopy.Value = "abcde");
            Assert.False(nameCopy.TestString("a"));
        }

        [Fact]
        public void StringValues_QuoteTheirLiteralsAndKeepTheirLengths()
        {
            CDbValueString value = new CDbValueString("name", "O'Neil's");
            // Every apostrophe is doubled, both in the literal and in the clause.
            Assert.Equal("'O''Neil''s'", value.GetSqlString(Product.eOracle));
            Assert.Equal("name = 'O''Neil''s'", value.GetSqlClause(Product.eMySql));
            // A non-nullable string treats empty text as missing and throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => value.Value = "");
            Assert.False(value.TestString(""));

            value.MinLength = 2;
            value.MaxLength = 4;
            // MinLength and MaxLength are inclusive: one character fails, four pass, five fail.
            Assert.Equal(new bool[] { false, true, false }, new[] { value.TestString("a"), value.TestString("abcd"), value.TestString("abcde") });
            // The refused SetString leaves the earlier value in place.
            Assert.Throws<ArgumentOutOfRangeException>(() => value.SetString("abcde"));
            Assert.Equal("O'Neil's", value.Value);
            // A non-string assignment is stored as its text.
            value.Value = 42;
            Assert.Equal("42", value.Value);

            // For a nullable string empty text means null and the value is valid; a non-nullable
            // string with no value is not valid.
            CDbValueString nullable = new CDbValueString("memo", "", true);
            Assert.True(nullable.IsNull);
            Assert.True(nullable.IsValid);
            Assert.False(new CDbValueString("memo").IsValid);
        }

        [Fact]
        public void BooleanValues_ReadWordsAndNumbersAndWriteOneOrZero()
        {
            // The text 'True' sets the value; the SQL literal is 1 or 0 and the display text YES
            // or NO.
            CDbValueBoolean value = new CDbValueBoolean("active", "True");
            Assert.Equal(("1", "YES"), (value.GetSqlString(Product.eOracle), value.GetString()));
            value.SetString("0");
            // GetString with a format string places the YES or NO text into it.
            Assert.Equal(("0", "NO", "[NO]"), (value.GetSqlString(Product.eMySql), value.GetString(), value.GetString("[{0}]")));
            // Any nonzero number reads as true.
            value.Value = 5;
            Assert.Equal(true, value.Value);
            // An unknown word throws FormatException, and empty text throws ArgumentNullException.
            Assert.Throws<FormatException>(() => value.SetString("maybe"));
            Assert.Throws<ArgumentNullException>(() => value.SetString(""));
            // TestString accepts 'false' and '1' but rejects '2', 'yes' and empty text; TestValue
            // takes a number but not text or null.
            Assert.Equal(new bool[] { true, true, false, false, false }, new[] { value.TestString("false"), value.TestString("1"), value.TestString("2"), value.TestString("yes"), value.TestString("") });
            Assert.Equal(new bool[] { true, false, false }, new[] { value.TestValue(7), value.TestValue("x"), value.TestValue(null) });

            CDbValueBoolean copy = (CDbValueBoolean)value.Clone();
            Assert.True(copy.ValueEquals(value));
            value.Nullable = true;
            // Once nullable, DBNull writes null and shows empty text.
            value.Value = DBNull.Value;
            Assert.Equal(("null", ""), (value.GetSqlString(Product.eSqlServer), value.GetString()));
        }

        [Fact]
        public void DateTimeValues_WriteEachProductsLiteralInEveryFormat()
        {
            DateTime dt = new DateTime(2026, 3, 4, 5, 6, 7, 8);
            CDbValueDateTime value = new CDbValueDateTime("d", dt);

            // The local function walks every DtFormat and stores each literal at the format's
            // numeric value. The expected arrays must therefore list the four formats in enum
            // order 0 to 3.
            string[] Literals(Product product)
            {
                string[] literals = new string[4];
                foreach (DtFormat format in Enum.GetValues(typeof(DtFormat)))
                {
                    value.DateTimeFormat = format;
                    literals[(int)format] = value.GetSqlString(product);
                }
                return literals;
            }

            // Each array lists date only, time only, date with time, and date with time and
            // milliseconds.
            Assert.Equal(new[] {
                "STR_TO_DATE('04.03.2026', '%d.%m.%Y')",
                "STR_TO_DATE('05:06:07', '%H:%i:%s')",
                "STR_TO_DATE('04.03.2026 05:06:07', '%d.%m.%Y %H:%i:%s')",
                "STR_TO_DATE('04.03.2026 05:06:07.008', '%d.%m.%Y %H:%i:%s.%f')" }, Literals(Product.eMySql));
            Assert.Equal(new[] {
                "convert(datetime, '04.03.2026', 104)",
                "convert(datetime, '05:06:07', 104)",
                "convert(datetime, '04.03.2026 05:06:07', 104)",
                "convert(datetime, '04.03.2026 05:06:07.008', 104)" }, Literals(Product.eSqlServer));
            // For this product the exact format drops the milliseconds and matches the plain
            // date-with-time literal.
            Assert.Equal(new[] {
                "TO_DATE('04.03.2026', 'dd.mm.yyyy')",
                "TO_DATE('05:06:07', 'HH24:MI:SS')",
                "TO_DATE('04.03.2026 05:06:07', 'dd.mm.yyyy HH24:MI:SS')",
                "TO_DATE('04.03.2026 05:06:07', 'dd.mm.yyyy HH24:MI:SS')" }, Literals(Product.eOracle));
            Assert.Equal(new[] {
                "DATE('2026-03-04')",
                "TIME ('05:06:07')",
                "TIMESTAMP ('2026-03-04 05.06.07')",
                "TIMESTAMP ('2026-03-04 05.06.07.008')" }, Literals(Product.eDb2));
            // eMsAccess throws NotImplementedException with this message, and eNone throws
            // NotSupportedException.
            Assert.Equal("Not implemented.", Assert.Throws<NotImplementedException>(() => value.GetSqlString(Product.eMsAccess)).Message);
            Assert.Throws<NotSupportedException>(() => value.GetSqlString(Product.eNone));
            // A null value writes null for any product, even eNone, which threw above while the
            // value was set.
            value.Nullable = true;
            value.SetString("");
            Assert.Equal("null", value.GetSqlString(Product.eNone));
        }

        [Fact]
        public void DateTimeValues_KeepTheirBoundsAndFormatTheirText()
        {
            // Bounds are inclusive, so the maximum itself passes.
            CDbValueDateTime value = new CDbValueDateTime("d") { MinValue = new DateTime(2026, 1, 1), MaxValue = new DateTime(2026, 12, 31) };
            Assert.True(value.TestValue(new DateTime(2026, 12, 31)));
            // A date past MaxValue and unparsable text both fail the test, while assigning below
            // MinValue and empty text on a non-nullable value throw.
            Assert.False(value.TestString("2027-01-01"));
            Assert.False(value.TestString("someday"));
            Assert.Throws<ArgumentOutOfRangeException>(() => value.Value = new DateTime(2025, 12, 31));
            Assert.Throws<ArgumentNullException>(() => value.SetString(""));

            CultureInfo previous = CultureInfo.CurrentCulture;
            try
            {
                // The invariant culture fixes the display patterns: month/day/year for dates and
                // 24-hour time.
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                value.SetString("2026-06-30 14:15:16");
                // The default format shows the date only, though the parsed text carried a time.
                Assert.Equal("06/30/2026", value.GetString());
                value.DateTimeFormat = DtFormat.eShortTimeOnly;
                Assert.Equal("14:15:16", value.GetString());
                value.DateTimeFormat = DtFormat.eShortDateTime;
                Assert.Equal("06/30/2026 14:15:16", value.GetString());
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }

            CDbValueDateTime copy = (CDbValueDateTime)value.Clone();
            // The clone keeps the format, the full time of day and MaxValue.
            Assert.Equal((DtFormat.eShortDateTime, new DateTime(2026, 6, 30, 14, 15, 16)), (copy.DateTimeFormat, copy.AsNullableDateTime().Value));
            Assert.Equal(new DateTime(2026, 12, 31), copy.MaxValue);
        }

        [Fact]
        public void OlderValueClass_TakesItsTypeByNameAndWritesLiterals()
        {
            // CDbValue takes its type as a type name and stores the attribute name in lower case.
            CDbValue number = new CDbValue("Qty", "System.Int32");
            Assert.Equal("qty", number.AttributeName);
            // SetString reports a parse failure by returning false instead of throwing; empty text
            // fails while the value is not nullable, so the value stays 12.
            Assert.True(number.SetString("12"));
            Assert.False(number.SetString("twelve"));
            Assert.False(number.SetString(""));
            Assert.Equal(12, number.Value);
            // Assigning text parses it to the stored type, and text that does not parse throws
            // FormatException.
            number.Value = "13";
            Assert.Equal(("13", "qty = 13"), (number.GetSqlString(Product.eOracle), number.GetSqlWhereClause(Product.eOracle)));
            Assert.Throws<FormatException>(() => number.Value = "x");
            number.Nullable = true;
            // Once nullable, empty text is accepted and stands for null.
            Assert.True(number.SetString(""));
            Assert.Equal(("", "qty IS NULL"), (number.GetString(), number.GetSqlWhereClause(Product.eMySql)));
            Assert.Throws<NullReferenceException>(() => number.Value);

            CDbValue flag = new CDbValue("Flag", (object)true);
            // Built from an object, the value takes its type name from it, and a boolean is
            // written as 1.
            Assert.Equal(("System.Boolean", "1"), (flag.DataType, flag.GetSqlString(Product.eSqlServer)));
            // SetString accepts the digit 0 and the words True and False.
            Assert.True(flag.SetString("0"));
            Assert.Equal(false, flag.Value);
            Assert.True(flag.SetString("True"));
            Assert.True(flag.SetString("False"));
            Assert.Equal(false, flag.Value);
            flag.Value = DBNull.Value;
            Assert.True(flag.IsNull);

            CDbValue text = new CDbValue("Name", (object)"it's");
            Assert.Equal("name = 'it''s'", text.GetSqlWhereClause(Product.eDb2));
            // GetString with a format inserts the raw text with its apostrophe undoubled.
            Assert.Equal("<it's>", text.GetString("<{0}>"));

            // At the default precision a date writes the date only; setting Precision to 3 adds
            // the time of day, so here Precision decides the time part.
            CDbValue date = new CDbValue("When", new DateTime(2026, 2, 3, 4, 5, 6));
            Assert.Equal("TO_DATE('03.02.2026', 'dd.mm.yyyy')", date.GetSqlString(Product.eOracle));
            Assert.Equal("convert(datetime, '03.02.2026', 104)", date.GetSqlString(Product.eSqlServer));
            date.Precision = 3;
            Assert.Equal("TO_DATE('03.02.2026 04:05:06', 'dd.mm.yyyy HH24:MI:SS')", date.GetSqlString(Product.eOracle));
            Assert.Equal("convert(datetime, '03.02.2026 04:05:06', 104)", date.GetSqlString(Product.eSqlServer));
            Assert.True(date.TestString("2026-02-03"));
            Assert.False(date.TestString("nodate"));

            // A value built without a type throws ArgumentException from TestString.
            Assert.Throws<ArgumentException>(() => new CDbValue().TestString("1"));
        }
    }
}
