/*
 * Unit tests fix how CDbKey turns its ordered elements into SQL fragments, how elements are found
 * and removed, and how keys compare and clone. They also cover when QueryNewKey refuses to fill a
 * key. NewKey builds the two-element key (integer id, text code) that most tests start from.
 * Further elements are appended after it, so the order of clauses follows the order of the
 * AddKeyElement calls.
 */
using System;
using Xunit;
using Product = Allador.Data.Common.CDbObjectFactory.DatabaseProduct;

namespace Allador.Data.Common.Tests
{
    public class KeyTests
    {
        private static CDbKey NewKey(int nId, string sCode)
        {
            // The name-and-type constructor gives a one-element key with no value yet; the value
            // is set afterwards through the name lookup.
            CDbKey key = new CDbKey("id", typeof(int));
            key.GetDbValue("id").Value = nId;
            key.AddKeyElement(new CDbValueString("code", sCode));
            return key;
        }

        [Fact]
        public void Clauses_ListEachElementWithItsLiteral()
        {
            CDbKey key = NewKey(1, "a'b");
            key.AddKeyElement(new CDbValueDateTime("o.day", new DateTime(2026, 5, 6)));

            Assert.Equal("id, code, o.day", key.KeyAttributes);
            // The apostrophe in the text value is doubled in every SQL form, and each element's
            // literal follows the product passed in.
            Assert.Equal("id = 1 AND code = 'a''b' AND o.day = STR_TO_DATE('06.05.2026', '%d.%m.%Y')", key.GetSqlWhereClause(Product.eMySql));
            // With a table alias only names without a dot get the prefix: id and code become t.id
            // and t.code, while o.day keeps its own qualifier.
            Assert.Equal("t.id = 1 AND t.code = 'a''b' AND o.day = DATE('2026-05-06')", key.GetSqlWhereClause("t", Product.eDb2));
            Assert.Equal("id = 1, code = 'a''b', o.day = TO_DATE('06.05.2026', 'dd.mm.yyyy')", key.GetSqlUpdateClause(Product.eOracle));
            Assert.Equal("1, 'a''b', convert(datetime, '06.05.2026', 104)", key.GetSqlInsertClause(Product.eSqlServer));
            // ToString shows raw values without quotes and the date in the current culture's short
            // date pattern.
            Assert.Equal("id = 1, code = a'b, o.day = " + new DateTime(2026, 5, 6).ToString("d"), key.ToString());
        }

        [Fact]
        public void Lookups_FindElementsByTrimmedNameOrIndex()
        {
            CDbKey key = NewKey(7, "x");
            // Name lookups trim the name, but ContainsAttribute compares it as given, so a leading
            // space makes it miss.
            Assert.Equal("7", key.GetString(" id "));
            Assert.Equal("code", key.GetDbValue(1).AttributeName);
            Assert.True(key.ContainsAttribute("code"));
            Assert.False(key.ContainsAttribute(" code"));
            Assert.Throws<ArgumentException>(() => key.GetDbValue("name"));
            Assert.Throws<ArgumentException>(() => key.GetString("name"));
            // An index past the last element throws ArgumentException, not an out-of-range
            // exception.
            Assert.Throws<ArgumentException>(() => key.GetDbValue(2));
            // Adding an element under a name the key already holds throws.
            Assert.Throws<ArgumentException>(() => key.AddKeyElement("code", typeof(string)));

            Assert.False(key.IsNull);
            // ClearValues empties every value but keeps the elements, so the attribute list is
            // unchanged.
            key.ClearValues();
            Assert.True(key.IsNull);
            Assert.Equal("id, code", key.KeyAttributes);
            key.RemoveKeyElement("code");
            Assert.Equal("id", key.KeyAttributes);
        }

        [Fact]
        public void ValueEquals_ComparesValuesByPositionAndCloneIsIndependent()
        {
            CDbKey key = NewKey(1, "a");
            // The element names differ from NewKey's, showing that ValueEquals compares values by
            // position and ignores names; a different element count or null gives false.
            CDbKey renamed = new CDbKey(new CDbValueInt32("other_id", 1));
            renamed.AddKeyElement(new CDbValueString("other_code", "a"));

            Assert.True(key.ValueEquals(renamed));
            Assert.False(key.ValueEquals(NewKey(1, "b")));
            Assert.False(key.ValueEquals(new CDbKey(new CDbValueInt32("id", 1))));
            Assert.False(key.ValueEquals(null));

            CDbKey clone = (CDbKey)key.Clone();
            Assert.True(clone.ValueEquals(key));
            // Changing the clone leaves the source at 1, so Clone copies the elements instead of
            // sharing them.
            clone.GetDbValue("id").Value = 2;
            Assert.Equal(1, key.GetDbValue("id").Value);
            // A key built from a name alone is an identity key, and the flag survives cloning.
            Assert.True(((CDbKey)new CDbKey("ident").Clone()).IsIdentity);
        }

        [Fact]
        public void QueryNewKey_RefusesKeysItCannotFill()
        {
            CDbObjectFactory factory = new CDbObjectFactory();
            // A key without elements cannot be filled and gives the reason in LastErrorMessage.
            CDbKey empty = new CDbKey();
            Assert.False(empty.QueryNewKey("seq", factory));
            Assert.NotEqual(string.Empty, empty.LastErrorMessage);

            CDbKey text = new CDbKey("code", typeof(string));
            Assert.False(text.QueryNewKey("seq", factory));
            Assert.Equal("Unsupported data type: 'Allador.Data.Common.CDbValueString'", text.LastErrorMessage);

            // An integer key passes the type check, yet with this factory it still returns false,
            // leaves no error message and keeps its value null.
            CDbKey number = new CDbKey("id", typeof(int));
            Assert.False(number.QueryNewKey("seq", factory));
            Assert.Equal(string.Empty, number.LastErrorMessage);
            Assert.True(number.IsNull);
        }
    }
}
