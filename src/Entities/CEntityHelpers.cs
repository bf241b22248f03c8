/*
 * Reads entities from the database with a select supplied by the caller, creating one instance of
 * the requested type per row through its parameterless constructor. Each reader-based method opens
 * the command's connection, fills each entity with InitValues and gives it the factory for later
 * calls. Reader and connection are closed in finally. Errors are traced and become a null result
 * instead of an exception. Child entities are not loaded here; CEntityBase.LoadRecursive calls
 * ReadEntityList for that.
 */
using Allador.Diagnostics;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Allador.Data.Common.Entities
{
  public static class CEntityHelpers
  {
    /// <summary>
    /// Static method to read a list of entities of the given type from a provided entity list select command.
    /// </summary>
    /// <param name="sSelectCommand"></param>
    /// <param name="entityType"></param>
    /// <returns></returns>
    public static List<CEntityBase> ReadEntityList(CDbObjectFactory dbObjectFactory
                                                   , string sSelectCommand
                                                   , Type entityType)
    {
      List<CEntityBase> list = null;

      DbCommand dbCommand = null;
      DbDataReader dbDataReader = null;
      try
      {
        // Rows collect in a temporary list that becomes the result only after the last row, so a
        // failure mid-read returns null, never a partial list.
        List<CEntityBase> tempList = new List<CEntityBase>();
        dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);
        dbCommand.Connection.Open();

        dbDataReader = dbCommand.ExecuteReader();
        while (dbDataReader.Read())
        {
          CEntityBase entity = (CEntityBase)Activator.CreateInstance(entityType);
          entity.InitValues(dbDataReader); // use this version of reader (HACK!)
          // The factory is stored so the entity can later save, delete or load its children
          // without being passed the factory again.
          entity.DbRow.DbObjectFactory = dbObjectFactory;
          tempList.Add(entity);
        }
        list = tempList;
      }
      catch (DbException dbException)
      {
        list = null;
        CTrace.TraceException(dbException.StackTrace, dbException.Message, sSelectCommand);
      }
      catch (Exception exception)
      {
        list = null;
        CTrace.TraceException(exception.StackTrace, exception.Message, "");
      }
      finally
      {
        if (dbDataReader != null && !dbDataReader.IsClosed)
          dbDataReader.Close();

        if (dbCommand != null && dbCommand.Connection != null)
          dbCommand.Connection.Close();
      }
      return list;
    }

    public static List<T> ReadTypedEntityList<T>(CDbObjectFactory dbObjectFactory, string sSelectCommand) where T : CEntityBase
    {
      List<T> typedList = null;
      // A null or empty command returns null without touching the database.
      if (!string.IsNullOrEmpty(sSelectCommand))
      {
        List<CEntityBase> list = ReadEntityList(dbObjectFactory, sSelectCommand, typeof(T));
        if (list != null)
        {
          // Every item was created from typeof(T), so each cast matches the item's type.
          typedList = list.ConvertAll(x => (T)x);
        }
      }
      return typedList;
    }

    /// <summary>
    /// Static method to read an entity with the specified type from provided entity select command.
    /// </summary>
    /// <param name="sSelectCommand"></param>
    /// <param name="entityType"></param>
    /// <returns></returns>
    public static CEntityBase ReadEntity(CDbObjectFactory dbObjectFactory, string sSelectCommand, Type entityType)
    {
      CEntityBase entity = null;
      DbCommand dbCommand = null;
      DbDataReader dbDataReader = null;

      try
      {
        dbCommand = dbObjectFactory.CreateCommand(sSelectCommand);
        dbCommand.Connection.Open();

        dbDataReader = dbCommand.ExecuteReader();
        // Only the first row is used and any further rows are ignored. No row at all returns null,
        // the same result an error gives.
        if (dbDataReader.Read())
        {
          CEntityBase tempEntity = (CEntityBase)Activator.CreateInstance(entityType);
          tempEntity.InitValues(dbDataReader); // use this version of reader (HACK!)
          tempEntity.DbRow.DbObjectFactory = dbObjectFactory;
          entity = tempEntity;
        }
      }
      catch (DbException dbException)
      {
        CTrace.TraceException(dbException.StackTrace, dbException.Message, sSelectCommand);
        entity = null;
      }
      catch (Exception exception)
      {
        CTrace.TraceException(exception.StackTrace, exception.Message, "");
        entity = null;
      }
      finally
      {
        if (dbDataReader != null)
        {
          dbDataReader.Close();
        }
        if (dbCommand != null && dbCommand.Connection != null)
        {
          dbCommand.Connection.Close();
        }
      }
      return entity;
    }

    /// <summary>
    /// Static method to read an entity with the specified type and one int key value.
    /// </summary>
    /// <param name="dbObjectFactory"></param>
    /// <param name="entityType"></param>
    /// <param name="nKeyValue"></param>
    /// <returns></returns>
    public static CEntityBase ReadEntity(CDbObjectFactory dbObjectFactory
                                         , Type entityType
                                         , int nKeyValue)
    {
      CEntityBase entity = null;
      CEntityBase tempEntity = (CEntityBase)Activator.CreateInstance(entityType);
      // The key column named KeyName receives the integer before the select runs, so the row's
      // select can locate the record by it.
      tempEntity.DbKey.DbValues[tempEntity.KeyName].Value = nKeyValue;
      tempEntity.DbRow.DbObjectFactory = dbObjectFactory;
      // Only the row is selected; unlike CEntityBase.SelectDb this skips LoadRecursive, so
      // ChildEntities stays empty. A failed select returns null.
      if (tempEntity.DbRow.SelectDb())
      {
        entity = tempEntity;
      }   
      return entity;
    }
  }
}
