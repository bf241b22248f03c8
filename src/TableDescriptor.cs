/*
 * Plain holder pairing a table name with a key name and a test flag that starts false.
 */
using System;

namespace Allador.Data.Common {
    public class TableDescriptor {
        public String m_sTableName;
        public String m_sKeyName;
        public Boolean m_bTestOk;

        public TableDescriptor(String sTableName, String sKeyName) {
            m_sTableName = sTableName;
            m_sKeyName = sKeyName;
            m_bTestOk = false;
        }
    }
}
