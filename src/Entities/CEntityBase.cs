/*
 * Maps one database table row onto an object and keeps a tree of child entities that are loaded,
 * saved, validated and re-keyed together. Each entity wraps a CDbRow built from column
 * descriptors; the row issues the SQL, while this class chooses between insert and update, applies
 * optimistic locking and walks the children. Loading runs SelectDb and then LoadRecursive, which
 * builds one child query per registered child type from the parent key. Saving runs SaveRecursive,
 * which saves the parent first, deletes the children marked for deletion, copies the parent key
 * into each remaining child and saves it. Validation collects ValidationMessage objects per entity
 * and combines status codes by taking the most severe.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

/// <summary>
/// depends on Allador.Diagnostics
/// </summary>
namespace Allador.Data.Common.Entities
{
  /// <summary>
  /// Derived types need a public parameterless constructor, because LoadRecursive and
  /// CEntityHelpers create them with Activator.CreateInstance(type).
  /// </summary>
  public class CEntityBase
  {    
    protected CDbRow m_dbRow;
    protected bool m_bModified;
    protected bool m_bDeleted;
    /// <summary>
    /// These are the default column names for optimistic locking and for the insertion date. They
    /// can be changed through the properties, and the insertion-date name decides how IsNew,
    /// CloneValues and ReInitAsNew behave.
    /// </summary>
    private string m_sOptimisticLockingUserAttribute = "mut_usr";
    private string m_sOptimisticLockingDateAttribute = "mut_dat";
    private string m_sInsertionDateAttribute = "ins_dat";
    private string m_sTableName;
    private string m_sKeyName;
    protected CDbColumnDescriptorBase[] m_dbColumnDescriptors;
    private string m_sOptimisticLockinFixedUserName;
    private List<ValidationMessage> m_validationMessages = new List<ValidationMessage>();
    private List<CEntityBase> m_childEntities = new List<CEntityBase>();
    private List<Type> m_childEntityTypes = new List<Type>();
    private List<CEntityBase> m_childEntitiesToDelete = new List<CEntityBase>();

    /// <summary>
    /// Name of database table holding the mapped entity data.
    /// </summary>
    public string TableName
    {
      get { return m_sTableName; }
      protected set { m_sTableName = value; }
    }

    /// <summary>
    /// Name of first data element. Data elements must be named consequently.
    /// </summary>
    public string KeyName
    {
      get { return m_sKeyName; }
      protected set { m_sKeyName = value; }
    }

    /// <summary>
    /// Data row containing the mapped entity data.
    /// </summary>
    public CDbRow DbRow
    {
      get { return m_dbRow; }
      set { m_dbRow = value; }
    }

    /// <summary>
    /// Holds information about table and key column name and value.
    /// </summary>
    public CDbKey DbKey
    {
      // Reads and writes go straight to the row's key, which depends on m_dbRow; the constructor
      // sets it.
      get { return m_dbRow.DbKey; }
      set { m_dbRow.DbKey = value; }
    }

    public bool Modified
    {
      get { return m_bModified; }
      set { m_bModified = value; }
    }

    public bool Deleted
    {
      get { return m_bDeleted; }
      set { m_bDeleted = value; }
    }
        
    public bool IsNew
    {
      get {
          // When the row has an insertion-date column, a null value there means the row was never
          // stored, even if a key is already set, for example by QueryNewKey. Without that column,
          // a null key is taken to mean new.
          if (m_dbRow.ContainsAttribute(InsertionDateAttribute))
          {
              return GetDbValue(InsertionDateAttribute).IsNull;
          }
          else
          {
              return m_dbRow.DbKey.IsNull;
          }
      }
    }

    public string OptimisticLockingUserAttribute
    {
      get { return m_sOptimisticLockingUserAttribute; }
      set { m_sOptimisticLockingUserAttribute = value; }
    }

    public string OptimisticLockingDateAttribute
    {
      get { return m_sOptimisticLockingDateAttribute; }
      set { m_sOptimisticLockingDateAttribute = value; }
    }

    public string OptimisticLockinFixedUserName
    {
      get { return m_sOptimisticLockinFixedUserName; }
      set { m_sOptimisticLockinFixedUserName = value; }
    }

    public List<ValidationMessage> ValidationMessages
    {
      get { return m_validationMessages; }
      set { m_validationMessages = value; }
    }

    public List<CEntityBase> ChildEntities
    {
      get { return m_childEntities; }
    }

    public List<Type> ChildEntityTypes
    {
      get { return m_childEntityTypes; }
      set { m_childEntityTypes = value; }
    }

    public List<CEntityBase> ChildEntitiesToDelete
    {
      get { return m_childEntitiesToDelete; }
    }

    public string InsertionDateAttribute
    {
      get { return m_sInsertionDateAttribute; }
      set { m_sInsertionDateAttribute = value; }
    }

    public CEntityBase(string sTableName
                       , string sKeyName
                       , CDbColumnDescriptorBase[] dbColumnDescriptors)
    {
      m_sTableName = sTableName;
      m_sKeyName = sKeyName;
      m_dbColumnDescriptors = dbColumnDescriptors;
      m_dbRow = CDbColumnDescriptorBase.CreateDbRow(dbColumnDescriptors);
      m_dbRow.TableName = sTableName;
      // SetDefaultValues is virtual and is called from the base constructor, so a derived override
      // runs before the derived constructor body and cannot rely on fields that body assigns.
      SetDefaultValues();
    }

    public void AddDataElements(CDbColumnDescriptorBase[] columnDescriptors)
    {
      CDbColumnDescriptorBase.AddDataElements(DbRow, columnDescriptors);
    }

    protected virtual void SetDefaultValues()
    {
    }

    protected static string StaticGetAttributes(CDbColumnDescriptorBase[] dbColumnDescriptors)
    {
        StringBuilder sb = new StringBuilder();
        foreach (CDbColumnDescriptorBase descriptor in dbColumnDescriptors)
        {
            sb.Append(", " + descriptor.AttributeName);
        }
        // Each name was prefixed with ", ", so the first two characters are dropped: descriptors a
        // and b give "a, b". An empty array leaves nothing to remove, and Remove throws
        // ArgumentOutOfRangeException.
        sb.Remove(0, 2);
        return sb.ToString();
    }

    protected static string StaticGetAttributes(string sTableName, CDbColumnDescriptorBase[] dbColumnDescriptors)
    {
      StringBuilder sb = new StringBuilder();
      foreach (CDbColumnDescriptorBase descriptor in dbColumnDescriptors)
      {
        // This works like the overload above but qualifies each column: table t with columns a and
        // b gives "t.a, t.b".
        sb.Append(", " + sTableName + "." + descriptor.AttributeName);
      }
      sb.Remove(0, 2);
      return sb.ToString();
    }

    public virtual eStatusCode Validate(bool bRecursive)
    {
      eStatusCode validateResult = ValidateInstance();
      if (bRecursive && ChildEntities != null)
      {
        foreach (CEntityBase childEntity in ChildEntities)
        {
          // Combining keeps the most severe code seen, so the entity's own eOk and a child's
          // eWarning give eWarning. Every child is still validated after an error.
          validateResult = CombineStatusCode(childEntity.Validate(bRecursive), validateResult);
        }
      }
      return validateResult;
    }

    /// <summary>
    /// For overriding in derived classes (if validation is needed)
    /// </summary>
    /// <returns></returns>
    public virtual eStatusCode ValidateInstance()
    {
      // Clearing here drops the messages of the last run. An override that does not call this base
      // method keeps the old messages in ValidationMessages.
      m_validationMessages.Clear();
      return eStatusCode.eOk;
    }
    
    public eStatusCode CombineStatusCode(eStatusCode statusCode1, eStatusCode statusCode2)
    {
      // This relies on the enum order eOk < eOkWithInfo < eWarning < eError, so Math.Max of the
      // int values picks the more severe code; reordering the enum changes every combined result.
      return (eStatusCode)Math.Max((int)statusCode1, (int)statusCode2);
    }

    /// <summary>
    /// Method to collect validation messages recursively.
    /// </summary>
    /// <param name="bRecursive"></param>
    /// <returns></returns>
    public virtual List<ValidationMessage> GetValidationMessages(bool bRecursive)
    {
      List<ValidationMessage> messages = new List<ValidationMessage>();
      messages.AddRange(ValidationMessages);

      if (bRecursive && ChildEntities != null)
      {
        foreach (CEntityBase childEntity in m_childEntities)
        {
          // The messages come out with the parent's first, then each child's whole subtree in list
          // order.
          messages.AddRange(childEntity.GetValidationMessages(bRecursive));
        }
      }
      return messages;
    }

    /// <summary>
    /// Method to return the WORST status code of stored validation messages.
    /// </summary>
    /// <returns></returns>
    public eStatusCode GetStatusCode()
    {
      // Only this entity's own messages count here; child messages are left out, unlike Validate
      // with bRecursive.
      eStatusCode statusCode = eStatusCode.eOk;
      if (ValidationMessages != null)
      {
        foreach (ValidationMessage validationMessage in ValidationMessages)
        {
          statusCode = CombineStatusCode(statusCode, validationMessage.StatusCode);
        }
      }
      return statusCode;
    }

    /// <summary>
    /// Method to set key values of an entity. Can be used on derived class instances.
    /// </summary>
    /// <param name="dbKey"></param>
    public virtual void SetKeyValues(CDbKey dbKey)
    {
      foreach (CDbValueBase dbValue in dbKey.GetDbValuesAsList())
      {
        string sAttributeName = dbValue.AttributeName;
        // A key value named with a table prefix, such as "t.id", is shortened to "id" when the row
        // lacks the qualified name, so a key from another table can fill the matching column here.
        // The text after the first dot is kept.
        if (sAttributeName.Contains(@".") && !this.DbRow.ContainsAttribute(sAttributeName))
        {
          sAttributeName = sAttributeName.Substring(sAttributeName.IndexOf('.') + 1);
        }
        GetDbValue(sAttributeName).Value = dbValue.Value;
      }
    }

    public virtual void SetValue(string sAttributeName, string sValue)
    {
      GetDbValue(sAttributeName).SetString(sValue);
    }

    public virtual bool TestValue(string sAttributeName, string sValue)
    {
      return GetDbValue(sAttributeName).TestString(sValue);
    }

    public virtual CDbValueBase GetDbValue(string sAttributeName)
    {
      return m_dbRow.GetDbValue(sAttributeName);
    }
    
    public virtual bool IsNull(string sAttributeName)
    {
      return GetDbValue(sAttributeName).IsNull;
    }

    public virtual bool IsValid(string sAttributeName)
    {
      return GetDbValue(sAttributeName).IsValid;
    }

    public void ClearValue(string sAttributeName)
    {
      GetDbValue(sAttributeName).ClearValue();
    }

    public virtual void EnableOptimisticLocking(string sUserAttribute, string sDateAttribute)
    {
      // The row is switched first, then the entity remembers the names so Save can enable locking
      // again with them. This overload also clears any fixed user name on both the entity and the
      // row.
      DbRow.EnableOptimisticLocking(sUserAttribute, sDateAttribute);
      OptimisticLockingUserAttribute = sUserAttribute;
      OptimisticLockingDateAttribute = sDateAttribute;
      OptimisticLockinFixedUserName = null;
      DbRow.FixedUserName = null;
    }

    public virtual void EnableOptimisticLocking(string sUserAttribute, string sDateAttribute, string sFixedUserName)
    {
      DbRow.EnableOptimisticLocking(sUserAttribute, sDateAttribute, sFixedUserName);
      OptimisticLockingUserAttribute = sUserAttribute;
      OptimisticLockingDateAttribute = sDateAttribute;
      OptimisticLockinFixedUserName = sFixedUserName;
    }

    public bool SelectDb(CDbObjectFactory dbObjectFactory)
    {
      DbRow.DbObjectFactory = dbObjectFactory;
      return this.SelectDb();
    }

    public virtual bool SelectDb()
    {
      bool bResult = false;
      if (DbRow.SelectDb())
      {
        // Children load only when the row itself was found. A failed child load makes the call
        // return false, even though the row values are already set.
        bResult = LoadRecursive(DbRow.DbObjectFactory);
      }
      return bResult;
    }

    public virtual bool InsertDb(DbTransaction dbTransaction)
    {
      // Insert passes bForceInsert as true, so Save inserts even when IsNew is false. Both
      // wrappers save without optimistic locking.
      return this.SaveRecursive(DbRow.DbObjectFactory, dbTransaction, false, true);
    }

    public virtual bool UpdateDb(DbTransaction dbTransaction)
    {
      return this.SaveRecursive(DbRow.DbObjectFactory, dbTransaction, false, false);
    }

    public virtual bool LoadRecursive(CDbObjectFactory dbObjectFactory)
    {
      // Clearing first makes a reload replace the children instead of appending to them. After a
      // failure the list holds only the children loaded up to that point.
      ChildEntities.Clear();
      foreach (Type type in ChildEntityTypes)
      {
        // This instance only builds the child query from the parent DbKey; the real children come
        // from ReadEntityList.
        CEntityBase entity = (CEntityBase)Activator.CreateInstance(type);
        string sSelectCommand = entity.GetEntityListSelectCommand(dbObjectFactory, DbKey);
        List<CEntityBase> entityList = CEntityHelpers.ReadEntityList(dbObjectFactory, sSelectCommand, type);
        if (entityList != null)
        {
          foreach (CEntityBase childEntity in entityList)
          {
            // Each child loads its own children before it is added, so the whole tree below is
            // read depth first.
            if (childEntity.LoadRecursive(dbObjectFactory))
            {
              ChildEntities.Add(childEntity);
            }
            else
            {
              return false;
            }
          }
        }
        else
        {
          // A null list means the read failed, since ReadEntityList returns null on errors, and
          // that stops loading of the remaining child types.
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Method returns the select statement for populating the table....
    /// </summary>
    /// <param name="dbObjectFactory">In general it is not needed, because it is already known in most cases</param>
    /// <param name="sWhereClause">Optional !</param>
    /// <returns></returns>
    protected virtual string GetEntityListSelectCommand(CDbObjectFactory dbObjectFactory
                                                        , string sWhereClause)
    {
        string attributes = this.DbKey.KeyAttributes;
        // Key attributes "id", data attributes "a, b", table t and where clause "x = 1" give
        // "SELECT id,  a, b FROM t WHERE x = 1". With no key attributes the first slot is empty,
        // and an empty where clause drops WHERE.
        return string.Format(@"SELECT {0} {1} FROM {2} {3}"
                            , string.IsNullOrEmpty(attributes) ? string.Empty : attributes + ", "
                            , this.DbRow.DataAttributes
                            , this.DbRow.TableName
                            , string.IsNullOrEmpty(sWhereClause) ? string.Empty : "WHERE " + sWhereClause);
    }

    protected virtual string GetEntityListSelectCommand(CDbObjectFactory dbObjectFactory, CDbKey parentKey)
    {
        string attributes = this.DbKey.KeyAttributes;
        // The where clause comes from the parent's key, built for this child's table name, so only
        // the child rows belonging to that parent are selected.
        return string.Format(@"SELECT {0} {1} FROM {2} WHERE {3}"
                            , string.IsNullOrEmpty(attributes) ? string.Empty : attributes + ", "
                            , this.DbRow.DataAttributes
                            , this.DbRow.TableName
                            , parentKey.GetSqlWhereClause(this.TableName, dbObjectFactory.Database));
    }

    public virtual bool SaveRecursive(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction, bool bUseOptimisticLocking, bool bForceInsert)
    {
      bool bResult = false;
      // The parent is saved first, so a key created during its insert exists before it is copied
      // to the children.
      if (Save(dbObjectFactory, dbTransaction, bUseOptimisticLocking, bForceInsert))
      {
        bResult = true;
        // first delete childentities marked for deletion (useful when cascading deletes is not supported by all databases)
        foreach (CEntityBase childEntity in ChildEntitiesToDelete)
        {
          // Children that are still new were never stored, so they are skipped instead of deleted.
          // The result of each Delete does not change the returned value.
          if (!childEntity.IsNew)
          {
            childEntity.Delete(dbObjectFactory, dbTransaction);
          }
        }
        foreach (CEntityBase childEntity in ChildEntities)
        {
          CascadeKeyValues(childEntity);
          if (!childEntity.SaveRecursive(dbObjectFactory, dbTransaction, bUseOptimisticLocking, bForceInsert))
          {
            // The first child that fails stops the loop, so later children are not saved; earlier
            // writes remain in the caller's transaction.
            bResult = false;
            break;
          }
        }
      }
      return bResult;
    }

    private void CascadeKeyValues(CEntityBase targetEntity)
    {
      // check foreign key attributes in child entities
      foreach (CDbValueBase dbValueToCascade in DbKey.DbValues.Values)
      {
        // if exists in child entity: check and fill
        if (targetEntity.DbRow.ContainsAttribute(dbValueToCascade.AttributeName)
            && targetEntity.DbRow.GetDbValue(dbValueToCascade.AttributeName).IsNull)
        {
          // Only child columns that have the same name and are still null get filled, so a foreign
          // key set on the child beforehand is kept.
          targetEntity.DbRow.GetDbValue(dbValueToCascade.AttributeName).Value = dbValueToCascade.Value;
        }
      }
    }

    /// <summary>
    /// Saving of the entity without forced insert.
    /// </summary>
    public virtual bool Save(CDbObjectFactory dbObjectFactory
                             , DbTransaction dbTransaction
                             , bool bUseOptimisticLocking)
    {
      return Save(dbObjectFactory, dbTransaction, bUseOptimisticLocking, false);
    }

    public virtual bool Save(CDbObjectFactory dbObjectFactory
                             , DbTransaction dbTransaction
                             , bool bUseOptimisticLocking
                             , bool bForceInsert)

    {
      bool bResult = false;

      m_dbRow.DbObjectFactory = dbObjectFactory;
      if (this.IsNew || bForceInsert)
      {
        // The order of these checks matters: QueryNewKey runs only when the key is neither an
        // identity nor already set. If QueryNewKey fails, nothing is inserted and Save returns
        // false.
        if (m_dbRow.DbKey.IsIdentity || !m_dbRow.DbKey.IsNull || this.QueryNewKey())
        {
          bResult = m_dbRow.InsertDb(dbTransaction);
        }
      }
      else
      {
        bool bIsLocked = false;
        if (bUseOptimisticLocking)
        {
          // Locking uses the attribute names stored on the entity. When IsLocked reports a lock,
          // the update is skipped and Save returns false.
          m_dbRow.EnableOptimisticLocking(OptimisticLockingUserAttribute, OptimisticLockingDateAttribute);
          bIsLocked = m_dbRow.IsLocked(dbTransaction);
        }
        if (!bIsLocked)
        {
          bResult = m_dbRow.UpdateDb(dbTransaction);
        }
      }
      return bResult;
    }

    public List<CEntityBase> GetChildEntities(Type type)
    {
      List<CEntityBase> children = new List<CEntityBase>();
      if (m_childEntities != null)
      {
        foreach (CEntityBase entity in m_childEntities)
        {
          // This is an exact type match, so instances of subclasses of the given type are not
          // returned.
          if (entity.GetType() == type)
          {
            children.Add(entity);
          }
        }
      }
      return children;
    }

    public List<T> GetChildEntities<T>() where T : CEntityBase
    {
      List<T> typedChildren = null;
      List<CEntityBase> children = GetChildEntities(typeof(T));
      if (children != null)
      {
        // The non-generic overload always returns a list, so the result here is a list too, empty
        // when no child has type T.
        typedChildren = children.ConvertAll(x => (T)x);
      }
      return typedChildren;
    }


    public virtual bool QueryNewKey(CDbObjectFactory dbObjectFactory)
    {
      m_dbRow.DbObjectFactory = dbObjectFactory;
      return QueryNewKey();
    }

    public virtual bool QueryNewKey()
    {
      return m_dbRow.QueryNewKey();
    }

    public virtual bool Delete(CDbObjectFactory dbObjectFactory, DbTransaction dbTransaction)
    {
      m_dbRow.DbObjectFactory = dbObjectFactory;
      return m_dbRow.DeleteDb(dbTransaction);
    }

    public virtual void InitValues(DbDataReader dbDataReader)
    {
      for (int i = 0; i < dbDataReader.FieldCount; ++i)
      {
        string sAttributeName = dbDataReader.GetName(i);
        CDbValueBase dbValue = GetDbValue(sAttributeName);
        if (dbValue != null)
        {
          // Columns are matched to attributes by the reader's column names. A DBNull becomes null,
          // and a column for which GetDbValue returns null is skipped.
          dbValue.Value = dbDataReader.IsDBNull(i) ? null : dbDataReader.GetValue(i);
        }
      }
    }

    public virtual void CloneValues(CEntityBase source, bool bIncludeKeyValues)
    {
      // values might already have been set with specific methods (e.g. setPersBaseValues...)
      // e.g. call combination of GetDbValue + Value + TestString to avoid casting
      // or use GetDbValue(...).SetString and overwrite if necessary (so far no specific methods are in the entities)

      foreach (KeyValuePair<string, CDbValueBase> entry in source.DbRow.DbValues)
      {
        CDbValueBase srcDbValue = entry.Value;
        // NEVER CLONE THE INSERTION DATE !
        if (srcDbValue.AttributeName != InsertionDateAttribute)
        {
          // keyelements are cloned too so that parent key can be cloned
          if (!srcDbValue.IsNull || srcDbValue.Nullable)
          {
            GetDbValue(srcDbValue.AttributeName).Value = srcDbValue.Value;
          }
        }
      }

      // if flag is set: also the key values have tobe cloned
      if (bIncludeKeyValues)
      {
        foreach (KeyValuePair<string, CDbValueBase> entry in source.DbRow.DbKey.DbValues)
        {
          CDbValueBase srcDbValue = entry.Value;
          if (!srcDbValue.IsNull || srcDbValue.Nullable)
          {
            GetDbValue(srcDbValue.AttributeName).Value = srcDbValue.Value;
          }
        }
      }
    }

    /// <summary>
    /// To be called in order to save an entity with new entity key.
    /// Primary Key AND Initiation Date of the entity and its children will be reset to null !
    /// </summary>
    public virtual void ReInitAsNew()
    {
      // Clearing the key and the insertion date makes IsNew true, so the next Save inserts instead
      // of updating.
      GetDbValue(KeyName).ClearValue();
      if (DbRow.ContainsAttribute(InsertionDateAttribute))
      {
        GetDbValue(InsertionDateAttribute).ClearValue();
      }

      // recursive as well
      foreach (CEntityBase childEntity in ChildEntities)
      {
        // only set if attribute is included # as for sju
        if (childEntity.DbRow.ContainsAttribute(KeyName))
        {
          // The child's copy of the parent key is cleared so that CascadeKeyValues, which fills
          // only null columns, writes the parent's new key into it on the next SaveRecursive.
          childEntity.DbRow.GetDbValue(KeyName).ClearValue();
        }
        childEntity.ReInitAsNew();
      }
    }

    /// <summary>
    /// Holds one validation finding: its severity, the attribute it concerns and the message text.
    /// GetStatusCode combines the severities.
    /// </summary>
    public class ValidationMessage
    {
      private eStatusCode m_eStatusCode;
      private string m_sAttributeName;
      private string m_sMessageText;

      public ValidationMessage() { }

      public ValidationMessage(eStatusCode statusCode, string sAttributeName, string sMessageText)
      {
        StatusCode = statusCode;
        m_sAttributeName = sAttributeName;
        m_sMessageText = sMessageText;
      }

      public eStatusCode StatusCode
      {
        get { return m_eStatusCode; }
        set { m_eStatusCode = value; }
      }

      public string AttributeName
      {
        get { return m_sAttributeName; }
        set { m_sAttributeName = value; }
      }

      public string MessageText
      {
        get { return m_sMessageText; }
        set { m_sMessageText = value; }
      }
    }

    public enum eStatusCode
    {eOk, eOkWithInfo, eWarning, eError};
  }
}
