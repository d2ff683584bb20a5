/*
 * Exercises the DBLayer lifecycle: creating, closing, reopening, read-only detection,
 * transactions, and the error codes returned for a database ID the layer does not know. Each test
 * builds its own database in its own temporary folder through TestDB.Create, so no test depends on
 * state left by another. The returned DBid is the only handle back to an open database. Failures
 * are checked through WSResult's Success and RetCode, not through exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WCSQLDB;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void CreateDBWritesTheLabelsSpecialCategoriesAndOpensTheFile()
        {
            Guid DBid;
            string path;
            // Two labels are created so the category count below can be checked on a label other
            // than the first.
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact, WCLabelID.Organization);

            SQLiteDB db = layer.GetDB(DBid);
            Assert.NotNull(db);
            Assert.True(File.Exists(path));
            int count;
            Assert.True(db.category.GetCategoryCount((int)WCLabelID.Organization, out count).Success);
            // TestDB.Label gives every label root, unfiled and recycle categories, so three under
            // Organization shows the second label was written in full.
            Assert.Equal(3, count);
            Assert.True(db.category.IsCategoryExist(WCSpecCategory.ConvertID2String(WCSpecCategory.GetRecycle(WCLabelID.Contact))));
            Assert.True(db.category.IsCategoryExist(WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(WCLabelID.Organization))));

            // Without the schema script in the current folder, creating fails and opens nothing.
            string here = Directory.GetCurrentDirectory();
            // The finally block restores the working directory so later tests still find the
            // schema script.
            Directory.SetCurrentDirectory(TestDB.NewFolder());
            try
            {
                Guid noScriptID;
                WSResult ws = layer.CreateDB(TestDB.NewFolder(), "cards.db", new List<DBLabel> { TestDB.Label(WCLabelID.Contact) }, out noScriptID);
                Assert.False(ws.Success);
                Assert.Equal(RetCodeDef.RetCode_CreateDBError, ws.RetCode);
                // On failure the out ID stays Guid.Empty, so a caller cannot mistake it for an
                // open database.
                Assert.Equal(Guid.Empty, noScriptID);
            }
            finally
            {
                Directory.SetCurrentDirectory(here);
            }
        }

        [Fact]
        public void CloseDBThenOpenDBGivesANewWorkingDBid()
        {
            Guid DBid;
            string path;
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact);

            // CloseDB succeeds only once per DBid: afterwards GetDB gives null and a second close
            // reports false.
            Assert.True(layer.CloseDB(DBid));
            Assert.Null(layer.GetDB(DBid));
            Assert.False(layer.CloseDB(DBid));

            Guid DBid2;
            // Reopening the same path hands out a new DBid rather than reusing the closed one, and
            // the AddCard below proves the new handle is writable.
            WSResult ws = layer.OpenDB(path, new List<DBLabel> { TestDB.Label(WCLabelID.Contact) }, false, out DBid2);
            Assert.True(ws.Success, ws.RetMsg);
            Assert.NotEqual(DBid, DBid2);
            Assert.False(layer.GetDB(DBid2).bReadOnly);
            Assert.True(layer.AddCard(DBid2, TestDB.Card("Ann", "Lee")).Success);
        }

        [Fact]
        public void OpenDBRefusesAMissingFileAndMissingLabels()
        {
            Guid DBid;
            string path;
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact);
            List<DBLabel> labels = new List<DBLabel> { TestDB.Label(WCLabelID.Contact) };

            Guid missingID;
            // A path with no file behind it fails with RetCode_DBNotExist and leaves the out ID
            // empty.
            WSResult ws = layer.OpenDB(path + ".missing", labels, false, out missingID);
            Assert.False(ws.Success);
            Assert.Equal(RetCodeDef.RetCode_DBNotExist, ws.RetCode);
            Assert.Equal(Guid.Empty, missingID);

            // The first label's categories are missing, the last one's are there.
            Guid otherID;
            ws = layer.OpenDB(path, new List<DBLabel> { TestDB.Label(WCLabelID.Organization), TestDB.Label(WCLabelID.Contact) }, false, out otherID);
            Assert.False(ws.Success);
            // A label mismatch is reported as eVersionIncorrect, not as a missing-file code.
            Assert.Equal((int)SQLCommandState.eVersionIncorrect, ws.RetCode);
        }

        [Fact]
        public void OpenDBFlagsAReadOnlyFile()
        {
            Guid DBid;
            string path;
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact);
            // Closed first, so the file is reopened while the read-only attribute is set.
            layer.CloseDB(DBid);
            File.SetAttributes(path, FileAttributes.ReadOnly);

            Guid readOnlyID;
            WSResult ws = layer.OpenDB(path, new List<DBLabel> { TestDB.Label(WCLabelID.Contact) }, false, out readOnlyID);

            Assert.True(ws.Success, ws.RetMsg);
            Assert.True(layer.GetDB(readOnlyID).bReadOnly);
            // Restores the attribute so the temporary file is not left read-only.
            File.SetAttributes(path, FileAttributes.Normal);
        }

        [Fact]
        public void TransactionsSpanCallsAndRollBack()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard kept = TestDB.Card("Ann", "Lee");
            WSCard dropped = TestDB.Card("Bea", "Kim");

            // Begin, rollback and end are separate calls keyed by DBid, so the rollback must undo
            // a card added by an intervening AddCard call.
            Assert.True(layer.BeginTransaction(DBid).Success);
            layer.AddCard(DBid, dropped);
            Assert.True(layer.Rollback(DBid).Success);
            Assert.True(layer.BeginTransaction(DBid).Success);
            layer.AddCard(DBid, kept);
            Assert.True(layer.EndTransaction(DBid).Success);

            // The rolled-back card must be absent, and the kept one present exactly once through
            // ReadOne's Assert.Single.
            Assert.Empty(TestDB.Read(layer, DBid, "ContactID = '" + dropped.CardID + "'"));
            TestDB.ReadOne(layer, DBid, kept.CardID);
        }

        [Fact]
        public void CallsWithAnUnknownDBidReportIt()
        {
            // No database is ever opened on this layer, so any Guid is unknown to it.
            DBLayer layer = new DBLayer(null);
            Guid unknown = Guid.NewGuid();
            List<WSCard> vCard;
            List<string> vCardID;
            WCTreeView tree;
            // Starts nonzero so the test can show a failed GetCardNumber resets the ref value to
            // 0.
            int number = 5;

            WSResult[] results =
            {
                layer.BeginTransaction(unknown),
                layer.AddCard(unknown, TestDB.Card("Ann", "Lee")),
                layer.GetCard(unknown, new QueryCondiction("bDelete = 0"), out vCard),
                layer.GetCardList(unknown, 1, "", out vCardID),
                layer.GetCardNumber(unknown, 1, "", ref number),
                layer.GetDBTree(unknown, 1, out tree),
            };

            foreach (WSResult ws in results)
            {
                Assert.False(ws.Success);
                Assert.Equal((int)SQLCommandState.eDatabaseNotInstanced, ws.RetCode);
            }
            // Outputs are reset on failure: the card list and tree to null, the ID list to empty,
            // the count to 0.
            Assert.Null(vCard);
            Assert.Empty(vCardID);
            Assert.Null(tree);
            Assert.Equal(0, number);
        }
    }
}
