/*
 * Loads lookup tables from the database into memory and answers lookups between a string code, an
 * integer value and a label. CCodeTableCache runs a select whose first three columns must be a
 * string, an int and a string. It stores each row as a CCodeTableEntry keyed by the first column,
 * then builds a quoted, comma-separated list of the codes for SQL IN clauses.
 * CCodeTableCacheManager keeps a list of caches, adds a cache only when its load succeeds, and
 * finds caches by lower-cased table name; its lookup methods forward to the matching cache.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Allador.Diagnostics;


namespace Allador.Data.Common.CodeTableCache
{
  /// <summary>
  /// An instance is empty until InitCodeTableCache succeeds, and CodeTableEntries stays null before
  /// that call, so every lookup except GetCodeTableEntries needs the init to have run.
  /// </summary>
  public class CCodeTableCache
  {
    #region Members -> Properties

    /// <summary>
    /// Contains values like: "'com_eml', 'mes_eml'" to be used in an SQL "IN" clause.
    /// </summary>
    private string m_sCodeList = string.Empty; 
    public string CodeList
    {
      get { return m_sCodeList; }
    }

    private string m_sCodeTableName = string.Empty;
    public string CodeTableName
    {
      get { return m_sCodeTableName;}
    }

    /// <summary>
    /// Assigning a new dictionary here leaves CodeList unchanged, because the list is rebuilt only
    /// inside InitCodeTableCache.
    /// </summary>
    private Dictionary<string, CCodeTableEntry> m_CodeTableEntries;
    public Dictionary<string, CCodeTableEntry> CodeTableEntries
    {
      get { return m_CodeTableEntries; }
      set { m_CodeTableEntries = value; }
    }

    #endregion

    public CCodeTableCache() { }

    /// <summary>
    /// This method reads the codetable witch has the information about the codes.
    /// </summary>
    public bool InitCodeTableCache(CDbObjectFactory dbObjectFactory
                                   , string sCodeTableName
                                   , string sSelectCommand)
    {
      bool result = false;

      DbCommand dbCommand = null;
      DbDataReader dbDataReader = null;
      // A fresh dictionary is made on every call, so a repeated init drops the earlier entries
      // even when the new read fails.
      CodeTableEntries = new Dictionary<string, CCodeTableEntry>();
      try
      {
        dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);
        dbCommand.Connection.Open();

        dbDataReader = dbCommand.ExecuteReader();
        while (dbDataReader.Read())
        {
          // Column 0 is both the dictionary key and the entry key, column 1 is the value and
          // column 2 the label. A repeated code makes Add throw ArgumentException, which the
          // general catch traces; the call then returns false, and the rows read before it stay in
          // the dictionary. Wrong column types end in the same catch.
          CodeTableEntries.Add(
            dbDataReader.GetString(0),
            new CCodeTableEntry(dbDataReader.GetString(0), dbDataReader.GetInt32(1), dbDataReader.GetString(2))
            );
        }
        // The name is set only after every row was read, so a failed load keeps the previous name
        // and the manager will not register the cache.
        m_sCodeTableName = sCodeTableName;
        result = true;
      }
      catch (DbException dbException)
      {
        CTrace.TraceException(dbException, sSelectCommand);
      }
      catch (Exception exception)
      {
        CTrace.TraceException(exception, string.Empty);
      }
      finally
      {
        // The reader is closed before its connection, and both closes run whether or not reading
        // failed.
        if (dbDataReader != null && !dbDataReader.IsClosed)
          dbDataReader.Close();

        if (dbCommand != null && dbCommand.Connection != null)
          dbCommand.Connection.Close();
      }

      // This runs after the finally block on success and on failure alike, so CodeList reflects
      // whatever the dictionary holds, even after a partial read.
      GenerateCodeList();
      return result;
    }

    /// <summary>
    /// This method reads the key of the codetable.
    /// </summary>
    /// <param name="sKey"></param>
    /// <param name="nValueOut"></param>
    /// <returns></returns>
    public bool GetValueByKey(string sKey, ref int nValueOut)
    {
      bool result = false;
      CCodeTableEntry entry;
      // Keys are matched with the dictionary's default case-sensitive comparer. On a miss the ref
      // argument is left untouched, as in every lookup here, so read it only when the result is
      // true.
      if (CodeTableEntries.TryGetValue(sKey, out entry))
      {
        nValueOut = entry.Value;
        result = true;
      }
      return result;
    }

    /// <summary>
    /// This method reads the label of the codetable.
    /// </summary>
    /// <param name="sLabel"></param>
    /// <param name="nValueOut"></param>
    /// <returns></returns>
    public bool GetValueByLabel(string sLabel, ref int nValueOut)
    {
      bool result = false;
      // Labels are not indexed, so this scans every entry. The loop does not stop at a match, so
      // when two entries share a label, the one enumerated last supplies the value.
      foreach (CCodeTableEntry entry in CodeTableEntries.Values)
      {
        if (entry.Label == sLabel)
        {
          nValueOut = entry.Value;
          result = true;
        }
      }
      return result;
    }

    /// <summary>
    /// This method reads the value of the codetable.
    /// </summary>
    /// <param name="nValue"></param>
    /// <param name="sKeyOut"></param>
    /// <returns></returns>
    public bool GetKeyByValue(int nValue, ref string sKeyOut)
    {
      bool result = false;
      // Values need not be unique. The first entry reached in the dictionary's enumeration with a
      // matching value supplies the key, and the loop stops there.
      foreach (var cte in CodeTableEntries)
      {
        CCodeTableEntry entry = cte.Value;
        if (entry.Value == nValue)
        {
          sKeyOut = entry.Key;
          result = true;
          break;
        }
      }
      return result;
    }

    public bool GetLabelByKey(string sKey, ref string sValueOut)
    {
      bool result = false;
      CCodeTableEntry entry;
      if (CodeTableEntries.TryGetValue(sKey, out entry))
      {
        sValueOut = entry.Label;
        result = true;
      }
      return result;
    }

    public bool GetLabelByValue(int nValue, ref string sValueOut)
    {
      bool result = false;
      // This uses the same first-match scan as GetKeyByValue, but hands back the label.
      foreach (var cte in CodeTableEntries)
      {
        CCodeTableEntry entry = cte.Value;
        if (entry.Value == nValue)
        {
          sValueOut = entry.Label;
          result = true;
          break;
        }
      }
      return result;
    }

    public bool GetValueAndLabelByKey(string sKey, ref int nValueOut, ref string sLabelOut)
    {
      bool result = false;
      CCodeTableEntry entry;
      // One dictionary lookup fills both outputs; on a miss neither output is touched.
      if (CodeTableEntries.TryGetValue(sKey, out entry))
      {
        nValueOut = entry.Value;
        sLabelOut = entry.Label;
        result = true;
      }
      return result;
    }

    public List<CCodeTableEntry> GetCodeTableEntries()
    {
      List<CCodeTableEntry> list = null;
      // This returns null, not an empty list, when InitCodeTableCache has not run. Otherwise it
      // builds a new list, so adding to it does not change the cache, although the entry objects
      // are shared.
      if (CodeTableEntries != null)
      {
        list = new List<CCodeTableEntry>();
        foreach (var cte in CodeTableEntries.Values)
        {
          list.Add(cte);
        }
      }
      return list;
    }

    /// <summary>
    /// This method concatenates the codes whit the identifier (,). 
    /// The result is used in a where clause (IN and NOT IN attributes).
    /// </summary>
    private void GenerateCodeList()
    {
      m_sCodeList = string.Empty;
      foreach (var cte in CodeTableEntries)
      {
        // Codes are joined as quoted literals. Codes a and b give "'a', 'b'", and no codes give an
        // empty string.
        m_sCodeList = m_sCodeList + @", '" + cte.Key.Replace("'", "''") + "'";
      }

      // Every piece starts with ", ", so the first two characters are cut: ", 'a'" becomes "'a'".
      // With no codes the length check fails and the string stays empty.
      if (m_sCodeList.Length > 2)
        m_sCodeList = m_sCodeList.Substring(2);
    }

  }

  /// <summary>
  /// The class also acts as its own IEnumerator through MoveNext, Reset and Current, which share
  /// the single m_nPosition field. That path is separate from GetEnumerator, which hands out the
  /// list's own enumerator.
  /// </summary>
  public class CCodeTableCacheManager : System.Collections.IEnumerable, System.Collections.IEnumerator
  {
    private List<CCodeTableCache> m_CodeTableCaches;
    public List<CCodeTableCache> CodeTableCaches
    {
      get { return m_CodeTableCaches; }
    }

    public int Count
    {
      get { return m_CodeTableCaches.Count; }
    }

    /// <summary>
    /// -1 means before the first cache; MoveNext increments first, so its first call lands on index
    /// 0.
    /// </summary>
    private int m_nPosition = (-1);

    public CCodeTableCacheManager()
    {
      m_CodeTableCaches = new List<CCodeTableCache>();
    }

    public bool AddCodeTableCache(CDbObjectFactory dbObjectFactory,
                                  string sCodetableName,
                                  string sSelectCommand)
    {
      bool result = false;
      CCodeTableCache cache = new CCodeTableCache();
      // The name is lower-cased before it is stored, to match the lower-casing in
      // GetCodetableCache, so lookups ignore case. A failed load discards the cache. Adding the
      // same name twice keeps both caches, and lookups return the first one.
      if (cache.InitCodeTableCache(dbObjectFactory, sCodetableName.ToLower(), sSelectCommand))
      {
        m_CodeTableCaches.Add(cache);
        result = true;
      }
      return result;
    }

    public CCodeTableCache GetCodetableCache(string sCodetableName)
    {
      foreach (CCodeTableCache cache in m_CodeTableCaches)
      {
        // The argument is lower-cased again on every pass. A null name makes ToLower throw
        // NullReferenceException.
        if (cache.CodeTableName == sCodetableName.ToLower())
        {
          return cache;
        }
      }
      // An unknown name throws instead of returning null, so each forwarding method below throws
      // ArgumentException for a missing table rather than returning false.
      throw new ArgumentException(string.Format(@"Unknown code table: {0}", sCodetableName));
    }

    public void ClearCodetableCaches()
    {
      m_CodeTableCaches.Clear();
    }

    public bool GetValueByKey(string sCodeTableName
                              , string sKey
                              , ref int nValueOut)
    {
      return GetCodetableCache(sCodeTableName).GetValueByKey(sKey, ref nValueOut);
    }

    public bool GetValueByLabel(string sCodeTableName
                                , string sLabel
                                , ref int nValueOut)
    {
      return GetCodetableCache(sCodeTableName).GetValueByLabel(sLabel, ref nValueOut);
    }

    public bool GetKeyByValue(string sCodeTableName
                               , int nValue
                               , ref string sKeyOut)
    {
      return GetCodetableCache(sCodeTableName).GetKeyByValue(nValue, ref sKeyOut);
    }

    public bool GetLabelByKey(string sCodeTableName
                              , string sKey
                              , ref string sValueOut)
    {
      return GetCodetableCache(sCodeTableName).GetLabelByKey(sKey, ref sValueOut);
    }
    public bool GetLabelByValue(string sCodeTableName
                              , int nValue
                              , ref string sValueOut)
    {
      return GetCodetableCache(sCodeTableName).GetLabelByValue(nValue, ref sValueOut);
    }

    public bool GetValueAndLabelByKey(string sCodeTableName
                                      , string sKey
                                      , ref int nValueOut
                                      , ref string sLabelOut)
    {
      return GetCodetableCache(sCodeTableName).GetValueAndLabelByKey(sKey, ref nValueOut, ref sLabelOut);
    }

    public string GetCodeList(string sCodetableName)
    {
      // The result looks like "'a', 'b'", ready to be placed inside IN ( ... ); it is an empty
      // string when the table has no codes.
      return GetCodetableCache(sCodetableName).CodeList;
    }

    #region IEnumerable Members

    public System.Collections.IEnumerator GetEnumerator()
    {
      // Each enumeration gets its own position, so loops can be repeated and nested.
      return m_CodeTableCaches.GetEnumerator();
    }

    #endregion

    #region IEnumerator Members

    public bool MoveNext()
    {
      // Each call moves one step. Past the last index it returns false and keeps counting up on
      // further calls until Reset sets it back to -1.
      m_nPosition++;
      return (m_nPosition < m_CodeTableCaches.Count);
    }

    public void Reset()
    {
      m_nPosition = -1;
    }

    public object Current
    {
      get
      {
        // This is valid only after MoveNext returned true. Before that, or past the end, the index
        // is out of range and the list throws ArgumentOutOfRangeException.
        return m_CodeTableCaches[m_nPosition];
      }
    }

    #endregion
  }

  /// <summary>
  /// Holds one code-table row: the string code, its integer value and its display label, all
  /// settable.
  /// </summary>
  public class CCodeTableEntry
  {
    private string m_sKey;
    public string Key
    {
      get { return m_sKey; }
      set { m_sKey = value; }
    }

    private int m_nValue;
    public int Value
    {
      get { return m_nValue; }
      set { m_nValue = value; }
    }

    private string m_sLabel;
    public string Label
    {
      get { return m_sLabel; }
      set { m_sLabel = value; }
    }

    public CCodeTableEntry(string sKey, int nValue, string sLabel)
    {
      Key = sKey;
      Value = nValue;
      Label = sLabel;
    }
  }
}
