/*
 * Round-trips three small entity types through MariaDB tables that are rebuilt for every test: an
 * order with its lines, and a note whose insertion date lives in a differently named column. The
 * tests insert, load, update, save with and without a staleness check, delete, clone and validate
 * entities, and read them back through CEntityHelpers. Lines reach the database only through their
 * order: InsertOrder attaches them, and one InsertDb writes both tables, filling each line's
 * ord_id from the order. The constructor drops and recreates the tables, so no row survives from
 * an earlier test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Allador.Data.Common.Entities;
using Xunit;
using ColumnType = Allador.Data.Common.Entities.CDbColumnDescriptorBase.eColumnType;
using DtFormat = Allador.Data.Common.CDbValueDateTime.DtFormat;

namespace Allador.Data.Common.Tests
{
    /// <summary>
    /// Order entity whose descriptors mirror e_order. ord_id is the key, customer must hold 1 to 20
    /// characters, and discount must lie between 0 and 1. An order that never sets discount is
    /// stored with 0.1, as the first test reads back.
    /// </summary>
    public class TOrder : CEntityBase
    {
        public TOrder()
            : base("e_order", "ord_id", new CDbColumnDescriptorBase[] {
                new CDbColumnDescriptorInt32("ord_id", ColumnType.ePrimaryKey, 1, null, null),
                new CDbColumnDescriptorString("customer", ColumnType.eRequired, 1, 20, null),
                new CDbColumnDescriptorDouble("discount", ColumnType.eNullable, 0, 1, 0.1),
                new CDbColumnDescriptorDateTime("ins_dat", ColumnType.eNullable, null, null, null, DtFormat.eShortDateTime),
                new CDbColumnDescriptorString("mut_usr", ColumnType.eNullable, 0, 80, null),
                new CDbColumnDescriptorDateTime("mut_dat", ColumnType.eNullable, null, null, null) })
        {
            // Registering the line type lets SelectDb load an order's lines into ChildEntities,
            // which GetChildEntities then filters by type.
            ChildEntityTypes.Add(typeof(TOrderLine));
        }

        /// <summary>
        /// A missing customer adds a warning message and sets the result to eWarning in place of
        /// whatever base returned, so Validate(false) on a fresh order reports eWarning.
        /// </summary>
        public override eStatusCode ValidateInstance()
        {
            eStatusCode status = base.ValidateInstance();
            if (IsNull("customer"))
            {
                ValidationMessages.Add(new ValidationMessage(eStatusCode.eWarning, "customer", "no customer"));
                status = eStatusCode.eWarning;
            }
            return status;
        }
    }

    /// <summary>
    /// Line entity whose ord_id column has the same name as the order's key; InsertDb fills it from
    /// the parent.
    /// </summary>
    public class TOrderLine : CEntityBase
    {
        public TOrderLine()
            : base("e_order_line", "line_id", new CDbColumnDescriptorBase[] {
                new CDbColumnDescriptorInt32("line_id", ColumnType.ePrimaryKey, 1, null, null),
                new CDbColumnDescriptorInt32("ord_id", ColumnType.eRequired, 1, null, null),
                new CDbColumnDescriptorString("article", ColumnType.eRequired, 1, 20, null),
                new CDbColumnDescriptorDateTime("ins_dat", ColumnType.eNullable, null, null, null, DtFormat.eShortDateTime),
                new CDbColumnDescriptorString("mut_usr", ColumnType.eNullable, 0, 80, null),
                new CDbColumnDescriptorDateTime("mut_dat", ColumnType.eNullable, null, null, null) })
        {
        }

        /// <summary>
        /// Always adds an error on article and returns eError, so any tree that includes a line
        /// validates as eError once children are checked.
        /// </summary>
        public override eStatusCode ValidateInstance()
        {
            // Base still runs so that its messages are collected, but its status is discarded.
            base.ValidateInstance();
            ValidationMessages.Add(new ValidationMessage(eStatusCode.eError, "article", "sold out"));
            return eStatusCode.eError;
        }
    }

    /// <summary>
    /// Note entity with no ins_dat column; its table fills created with CURRENT_TIMESTAMP on
    /// insert.
    /// </summary>
    public class TNote : CEntityBase
    {
        public TNote()
            : base("e_note", "note_id", new CDbColumnDescriptorBase[] {
                new CDbColumnDescriptorInt32("note_id", ColumnType.ePrimaryKey, 1, null, null),
                new CDbColumnDescriptorString("text", ColumnType.eRequired, 1, 20, null),
                new CDbColumnDescriptorDateTime("created", ColumnType.eNullable, null, null, null) })
        {
            // Points the insertion-date lookup at created, so IsNew turns false once a select has
            // read the database default into it.
            InsertionDateAttribute = "created";
        }
    }

    /// <summary>
    /// Joining the "Database" collection shares one DatabaseFixture with the factory and helper
    /// tests. xUnit runs the tests of one collection one at a time, so the drop and recreate below
    /// never race another test.
    /// </summary>
    [Collection("Database")]
    public class EntityTests
    {
        private readonly DatabaseFixture m_db;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with empty tables.
        /// </summary>
        public EntityTests(DatabaseFixture db)
        {
            m_db = db;
            m_db.Execute("DROP TABLE IF EXISTS e_order, e_order_line, e_note",
                         "CREATE TABLE e_note (note_id INT PRIMARY KEY, text VARCHAR(20) NOT NULL, created DATETIME DEFAULT CURRENT_TIMESTAMP)",
                         "CREATE TABLE e_order (ord_id INT PRIMARY KEY, customer VARCHAR(20) NOT NULL, discount DOUBLE, ins_dat DATETIME DEFAULT CURRENT_TIMESTAMP, mut_usr VARCHAR(80), mut_dat DATETIME)",
                         "CREATE TABLE e_order_line (line_id INT PRIMARY KEY, ord_id INT NOT NULL, article VARCHAR(20) NOT NULL, ins_dat DATETIME DEFAULT CURRENT_TIMESTAMP, mut_usr VARCHAR(80), mut_dat DATETIME)");
        }

        /// <summary>
        /// Builds an order for customer Miller with one line per id, each with article "pen
        /// &lt;id&gt;". No line sets ord_id; InsertDb copies it from the order.
        /// </summary>
        private TOrder InsertOrder(int nOrderId, params int[] lineIds)
        {
            TOrder order = new TOrder();
            order.SetValue("ord_id", nOrderId.ToString());
            order.SetValue("customer", "Miller");
            foreach (int nLineId in lineIds)
            {
                TOrderLine line = new TOrderLine();
                line.SetValue("line_id", nLineId.ToString());
                line.SetValue("article", "pen " + nLineId);
                order.ChildEntities.Add(line);
            }
            // InsertDb takes no factory argument, so the factory must be set on the row before the
            // call.
            order.DbRow.DbObjectFactory = m_db.Factory;
            Assert.True(order.InsertDb(null));
            return order;
        }

        /// <summary>
        /// Only the key is set. SelectDb finds the row by it and, because the child type is
        /// registered, also loads the order's lines.
        /// </summary>
        private TOrder Load(int nOrderId)
        {
            TOrder order = new TOrder();
            order.GetDbValue("ord_id").Value = nOrderId;
            Assert.True(order.SelectDb(m_db.Factory));
            return order;
        }

        [Fact]
        public void Entity_InsertsSelectsUpdatesAndDeletesWithItsChildren()
        {
            // Insertion fills both lines' ord_id with 1. IsNew stays true because the in-memory
            // ins_dat never receives the database default; only a load brings that value in.
            TOrder order = InsertOrder(1, 10, 11);
            Assert.All(order.ChildEntities, line => Assert.Equal(1, line.GetDbValue("ord_id").Value));
            Assert.True(order.IsNew);

            TOrder loaded = Load(1);
            Assert.False(loaded.IsNew);
            // discount was never set, so the 0.1 read here is the descriptor's value that was
            // written on insert.
            Assert.Equal(("Miller", 0.1), (loaded.DbRow.GetString("customer"), (double)loaded.GetDbValue("discount").Value));
            List<TOrderLine> lines = loaded.GetChildEntities<TOrderLine>();
            Assert.Equal(new[] { "pen 10", "pen 11" }, lines.ConvertAll(line => line.DbRow.GetString("article")));
            // Loaded lines carry the parent's factory.
            Assert.Same(m_db.Factory, lines[0].DbRow.DbObjectFactory);

            loaded.SetValue("customer", "Miller & Co");
            lines[1].SetValue("article", "ink");
            // One SaveRecursive writes both the changed order and the changed line. The expected
            // mut_usr matches the User ID in the fixture's connection string.
            Assert.True(loaded.SaveRecursive(m_db.Factory, null, true, false));
            TOrder updated = Load(1);
            Assert.Equal(("Miller & Co", "allador"), (updated.DbRow.GetString("customer"), updated.DbRow.GetString("mut_usr")));
            Assert.False(updated.IsNull("mut_dat"));
            Assert.Equal("ink", updated.GetChildEntities(typeof(TOrderLine))[1].DbRow.GetString("article"));

            // Moving a line from ChildEntities to ChildEntitiesToDelete makes the next UpdateDb
            // delete its row, which leaves one line in the database.
            updated.ChildEntitiesToDelete.Add(updated.ChildEntities[0]);
            updated.ChildEntities.RemoveAt(0);
            Assert.True(updated.UpdateDb(null));
            Assert.Single(Load(1).ChildEntities);

            // The remaining line and the order are deleted one at a time. The UNION ALL over both
            // key columns is empty only if both tables are empty.
            Assert.True(updated.ChildEntities[0].Delete(m_db.Factory, null));
            Assert.True(updated.Delete(m_db.Factory, null));
            TOrder deleted = new TOrder();
            deleted.GetDbValue("ord_id").Value = 1;
            // SelectDb reports a missing row by returning false rather than throwing.
            Assert.False(deleted.SelectDb(m_db.Factory));
            Assert.Empty(CDbHelper.ReadInt32List(m_db.Factory, "SELECT ord_id FROM e_order UNION ALL SELECT line_id FROM e_order_line"));
        }

        [Fact]
        public void Save_RefusesAStaleEntityAndANewOneWithoutKey()
        {
            InsertOrder(2);
            TOrder first = Load(2);
            // Saving the freshly inserted order once stamps mut_usr and mut_dat, as the update
            // test checks. Both entities below then load that same stamped row.
            Assert.True(first.Save(m_db.Factory, null, true));
            first = Load(2);
            TOrder second = Load(2);
            // mut_dat is a DATETIME without fractions, so it holds whole seconds. Waiting over a
            // second makes first's save write a stamp that second did not load.
            Thread.Sleep(1100);
            first.SetValue("customer", "First");
            Assert.True(first.Save(m_db.Factory, null, true));
            second.SetValue("customer", "Second");
            // With the check on, second's save is refused and first's value stays. With the check
            // off, the same save overwrites it.
            Assert.False(second.Save(m_db.Factory, null, true));
            Assert.Equal("First", Load(2).DbRow.GetString("customer"));
            Assert.True(second.Save(m_db.Factory, null, false));
            Assert.Equal("Second", Load(2).DbRow.GetString("customer"));

            // A new order with no key fails to save even with the check off.
            TOrder keyless = new TOrder();
            keyless.SetValue("customer", "Nobody");
            Assert.False(keyless.Save(m_db.Factory, null, false));
        }

        [Fact]
        public void IsNew_ReadsTheConfiguredInsertionDate()
        {
            TNote note = new TNote();
            note.SetValue("note_id", "1");
            note.SetValue("text", "call back");
            // A note whose created value was never read counts as new, and it still does after
            // Save. Only SelectDb, which reads the database default into created, turns IsNew
            // false.
            Assert.True(note.IsNew);
            Assert.True(note.Save(m_db.Factory, null, false));
            Assert.Equal(new List<int> { 1 }, CDbHelper.ReadInt32List(m_db.Factory, "SELECT note_id FROM e_note"));
            Assert.True(note.SelectDb(m_db.Factory));
            Assert.False(note.IsNew);
        }

        [Fact]
        public void AllocateFromDbValue_KeepsTheDateTimeFormat()
        {
            CDbValueDateTime stamp = new CDbValueDateTime("stamp") { DateTimeFormat = DtFormat.eShortDateTime };
            // A descriptor rebuilt from a value, and then a row built from that descriptor, must
            // both keep eShortDateTime.
            CDbRow row = CDbColumnDescriptorBase.CreateDbRow(new[] { CDbColumnDescriptorBase.AllocateFromDbValue(stamp, false) });
            Assert.Equal(DtFormat.eShortDateTime, ((CDbValueDateTime)row.GetDbValue("stamp")).DateTimeFormat);
        }

        [Fact]
        public void EntityHelpers_ReadEntitiesFromTheirSelects()
        {
            // Order 3 has one line and order 4 has none.
            InsertOrder(3, 30);
            InsertOrder(4);
            const string sSelect = "SELECT ord_id, customer, discount, ins_dat, mut_usr, mut_dat FROM e_order";

            // ReadEntity fills the given type from the select's single row. It returns null both
            // when no row matches and when the SQL fails, as the unknown column nothing does.
            CEntityBase entity = CEntityHelpers.ReadEntity(m_db.Factory, sSelect + " WHERE ord_id = 4", typeof(TOrder));
            Assert.Equal(4, entity.DbKey.GetDbValue("ord_id").Value);
            Assert.Null(CEntityHelpers.ReadEntity(m_db.Factory, sSelect + " WHERE ord_id = 9", typeof(TOrder)));
            Assert.Null(CEntityHelpers.ReadEntity(m_db.Factory, "SELECT nothing FROM e_order", typeof(TOrder)));

            // This overload takes the key value instead of a select, and it returns null for a key
            // with no row.
            Assert.Equal("Miller", CEntityHelpers.ReadEntity(m_db.Factory, typeof(TOrder), 3).DbRow.GetString("customer"));
            Assert.Null(CEntityHelpers.ReadEntity(m_db.Factory, typeof(TOrder), 9));

            // The list readers return one entity per row, in the select's order. An empty select
            // string or a missing table gives null rather than an empty list.
            Assert.Equal(2, CEntityHelpers.ReadEntityList(m_db.Factory, sSelect, typeof(TOrder)).Count);
            List<TOrder> orders = CEntityHelpers.ReadTypedEntityList<TOrder>(m_db.Factory, sSelect + " ORDER BY ord_id DESC");
            Assert.Equal(new object[] { 4, 3 }, orders.ConvertAll(order => order.GetDbValue("ord_id").Value));
            Assert.Null(CEntityHelpers.ReadTypedEntityList<TOrder>(m_db.Factory, ""));
            Assert.Null(CEntityHelpers.ReadEntityList(m_db.Factory, "SELECT * FROM e_none", typeof(TOrder)));
        }

        [Fact]
        public void CloneAndReInit_PrepareACopyToInsertAsNew()
        {
            InsertOrder(5, 50);
            TOrder source = Load(5);
            TOrder copy = new TOrder();
            // With the second argument false, CloneValues copies ordinary values but leaves the
            // key and ins_dat null. With it true, the key is copied as well.
            copy.CloneValues(source, false);
            Assert.Equal(("Miller", true, true), (copy.DbRow.GetString("customer"), copy.IsNull("ins_dat"), copy.IsNull("ord_id")));
            copy.CloneValues(source, true);
            Assert.Equal(5, copy.GetDbValue("ord_id").Value);

            // ReInitAsNew clears the order's key and its line's ord_id and marks both as new
            // again, so the same tree can be inserted under a new key.
            source.ReInitAsNew();
            Assert.True(source.IsNew);
            Assert.True(source.IsNull("ord_id"));
            Assert.True(source.ChildEntities[0].IsNull("ord_id"));
            Assert.True(source.ChildEntities[0].IsNew);
            // The key value is given the table-qualified name e_order.ord_id. The line also needs
            // a new line_id because 50 is already taken.
            source.SetKeyValues(new CDbKey(new CDbValueInt32("e_order.ord_id", 6)));
            source.ChildEntities[0].SetValue("line_id", "60");
            Assert.True(source.InsertDb(null));
            // InsertDb copied 6 into the line's ord_id, as the reload shows.
            Assert.Equal(6, Load(6).ChildEntities[0].GetDbValue("ord_id").Value);
        }

        [Fact]
        public void Validate_GivesTheWorstStatusOfTheTree()
        {
            TOrder order = new TOrder();
            // The order has no customer and holds a bare line. Validate(false) sees only the
            // order's warning, while Validate(true) adds the line's error and yields the worse
            // eError. Messages are listed parent first.
            order.ChildEntities.Add(new TOrderLine());
            Assert.Equal(CEntityBase.eStatusCode.eWarning, order.Validate(false));
            Assert.Equal(CEntityBase.eStatusCode.eWarning, order.GetStatusCode());
            Assert.Equal(CEntityBase.eStatusCode.eError, order.Validate(true));
            Assert.Equal(new[] { "customer", "article" }, order.GetValidationMessages(true).ConvertAll(message => message.AttributeName));
            Assert.Single(order.GetValidationMessages(false));
            order.SetValue("customer", "Fixed");
            // Setting customer clears the warning, and GetStatusCode follows the latest
            // validation.
            Assert.Equal(CEntityBase.eStatusCode.eOk, order.ValidateInstance());
            Assert.Equal(CEntityBase.eStatusCode.eOk, order.GetStatusCode());
            // 21 characters exceed customer's 20-character limit, so TestValue rejects the value
            // without throwing. SetValue of 2 on discount, which lies outside 0 to 1, throws
            // instead.
            Assert.False(order.TestValue("customer", new string('x', 21)));
            Assert.Throws<ArgumentOutOfRangeException>(() => order.SetValue("discount", "2"));
        }
    }
}
