/*
 * Builds a fresh card database in a temporary folder and creates, reads and counts cards for the
 * test classes. Create is the entry point. It makes one DBLabel per label ID, calls
 * DBLayer.CreateDB and asserts success, so each test starts from an open database reached only
 * through the returned DBid. The Contact label's special category IDs are computed once as
 * strings, the form that conditions and category calls take. Every reading helper asserts success
 * and returns sorted IDs or checked values, so callers compare results without regard to order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WCSQLDB;
using WSBKernel;
using Xunit;

// Mono 6.8 can fail to resolve SQLite's native library when the first calls into it come from
// several threads at once, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WCSQLDB.Tests
{
    /// <summary>
    /// Makes a card database in a fresh folder the way a caller does, through DBLayer.CreateDB.
    /// </summary>
    static class TestDB
    {
        /// <summary>
        /// These strings are the Contact label's special categories, the label every card from Card
        /// starts in.
        /// </summary>
        public static readonly string Root = WCSpecCategory.ConvertID2String(WCSpecCategory.GetRoot(WCLabelID.Contact));
        public static readonly string UnFiled = WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(WCLabelID.Contact));
        public static readonly string Recycle = WCSpecCategory.ConvertID2String(WCSpecCategory.GetRecycle(WCLabelID.Contact));

        public static DBLabel Label(WCLabelID labelID)
        {
            // Every label gets the same three special categories: root, unfiled and recycle.
            DBLabel label = new DBLabel(labelID);
            label.Add(new WCSpecCategory(WCSpecCategory.GetRoot(labelID)));
            label.Add(new WCSpecCategory(WCSpecCategory.GetUnFiled(labelID)));
            label.Add(new WCSpecCategory(WCSpecCategory.GetRecycle(labelID)));
            return label;
        }

        public static string NewFolder()
        {
            // A GUID in the folder name keeps every database in its own folder, so tests never
            // share a file.
            string folder = Path.Combine(Path.GetTempPath(), "wcsqldb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static DBLayer Create(out Guid DBid, out string path, params WCLabelID[] labels)
        {
            List<DBLabel> vLabel = new List<DBLabel>();
            foreach (WCLabelID labelID in labels)
                vLabel.Add(Label(labelID));
            string folder = NewFolder();
            // CreateDB takes the folder and file name separately, so the full path is built here
            // for tests that reopen or change the file.
            path = Path.Combine(folder, "cards.db");
            DBLayer layer = new DBLayer(null);
            WSResult ws = layer.CreateDB(folder, "cards.db", vLabel, out DBid);
            Assert.True(ws.Success, ws.RetMsg);
            return layer;
        }

        public static DBLayer Create(out Guid DBid)
        {
            string path;
            return Create(out DBid, out path, WCLabelID.Contact);
        }

        public static WSCard Card(string firstName, string lastName, params string[] categoryIDs)
        {
            WSCard card = new WSCard(CARD_USE_FOR.LIST_CARD);
            // Cards start under the Contact label; callers set LabelID afterwards to use another
            // label.
            card.LabelID = WCLabelID.Contact;
            card.Name.Add(new WSCardName { FirstName = firstName, LastName = lastName });
            // Passing no category IDs leaves the card without a category, which is how tests make
            // an unfiled card.
            foreach (string id in categoryIDs)
                card.Category.AddCate(id);
            return card;
        }

        public static void SetTime(WSCard card, string time)
        {
            WSField field = new WSField(WCFieldID.TIMEMODIFIED, time);
            // SetField takes the field by ref, so a local copy is passed.
            card.SetField(ref field);
        }

        /// <summary>
        /// Adds a category under the Contact label's root and returns its ID.
        /// </summary>
        public static string AddCategory(DBLayer layer, Guid DBid, string name)
        {
            Category category = new Category();
            category.LabelID = (int)WCLabelID.Contact;
            // A new GUID string becomes the category ID, which the helper returns for later
            // conditions and counts.
            category.CategoryID = Guid.NewGuid().ToString();
            category.CategoryName = name;
            category.ParentID = Root;
            WSResult ws = layer.GetDB(DBid).category.AddCategory(category);
            Assert.True(ws.Success, ws.RetMsg);
            return category.CategoryID;
        }

        public static int Count(DBLayer layer, Guid DBid, string categoryID)
        {
            // Starts at -1 so a number left unset cannot pass for a real count of zero.
            int number = -1;
            WSResult ws = layer.GetCardNumber(DBid, (int)WCLabelID.Contact, categoryID, ref number);
            Assert.True(ws.Success, ws.RetMsg);
            return number;
        }

        public static List<string> List(DBLayer layer, Guid DBid, string categoryID)
        {
            List<string> vCardID;
            WSResult ws = layer.GetCardList(DBid, (int)WCLabelID.Contact, categoryID, out vCardID);
            Assert.True(ws.Success, ws.RetMsg);
            // Sorted so the list compares equal to what IDs returns for the same cards.
            vCardID.Sort();
            return vCardID;
        }

        public static List<string> IDs(params WSCard[] cards)
        {
            List<string> vCardID = new List<string>();
            foreach (WSCard card in cards)
                vCardID.Add(card.CardID);
            vCardID.Sort();
            return vCardID;
        }

        public static List<WSCard> Read(DBLayer layer, Guid DBid, string condiction)
        {
            List<WSCard> vCard;
            WSResult ws = layer.GetCard(DBid, new QueryCondiction(condiction), out vCard);
            Assert.True(ws.Success, ws.RetMsg);
            return vCard;
        }

        public static WSCard ReadOne(DBLayer layer, Guid DBid, string cardID)
        {
            // The condition is raw SQL matching the quoted ID against the ContactID column.
            List<WSCard> vCard = Read(layer, DBid, "ContactID = '" + cardID + "'");
            Assert.Single(vCard);
            return vCard[0];
        }
    }
}
