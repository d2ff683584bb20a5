/*
 * xUnit tests for the category tree and the tables under it. Edits to the WCTreeView from
 * GetDBTree are checked in the held tree and in a tree read again from the database. The layer's
 * Category table is tested directly, including the edits it refuses, and Contact and Fields rows
 * are added, changed and deleted without DBLayer. Special category IDs are checked for their
 * string form and kind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using WCSQLDB;
using WCSQLDB.WSDBCARD;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    public class CategoryTests
    {
        /// <summary>
        /// Builds an unsaved Contact category under the given parent, with a fresh Guid string as
        /// its ID.
        /// </summary>
        private static Category Record(string name, string parentID)
        {
            Category category = new Category();
            category.LabelID = (int)WCLabelID.Contact;
            category.CategoryID = Guid.NewGuid().ToString();
            category.CategoryName = name;
            category.ParentID = parentID;
            return category;
        }

        /// <summary>
        /// Each call builds the tree again from the database, so comparing it with a tree already
        /// held shows whether an edit was saved.
        /// </summary>
        private static WCTreeView Tree(DBLayer layer, Guid DBid)
        {
            WCTreeView tree;
            WSResult ws = layer.GetDBTree(DBid, (int)WCLabelID.Contact, out tree);
            Assert.True(ws.Success, ws.RetMsg);
            return tree;
        }

        [Fact]
        public void GetDBTreeShowsTheCategoriesAndTreeEditsReachTheDatabase()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WCTreeView tree = Tree(layer, DBid);
            // A new database's tree has one top node, the label's root keyed by its ID, with the
            // unfiled and recycle-bin categories as its two children.
            Assert.Single(tree.Nodes);
            Assert.Equal(TestDB.Root, tree.Nodes[0].Name);
            Assert.Equal(2, tree.Nodes[0].Nodes.Count);

            Category a = Record("A", TestDB.Root);
            Category b = Record("B", a.CategoryID);
            Assert.True(tree.AddCategoryNode(a).Success);
            // B is added under A because its parent is A's ID. Nodes are looked up by their
            // CategoryID key.
            Assert.True(tree.AddCategoryNode(b).Success);
            Assert.Equal("B", tree.Nodes[0].Nodes[a.CategoryID].Nodes[b.CategoryID].Text);
            Assert.Equal("B", Tree(layer, DBid).Nodes[0].Nodes[a.CategoryID].Nodes[b.CategoryID].Text);

            Assert.True(tree.SetCategoryName((int)WCLabelID.Contact, b.CategoryID, "Bee").Success);
            // Moving B to the root also moves its node, which is why B is then found directly
            // under the root.
            Assert.True(tree.SetCategoryParentID(b.CategoryID, TestDB.Root).Success);
            Assert.Equal("Bee", tree.Nodes[0].Nodes[b.CategoryID].Text);
            Assert.Equal("Bee", Tree(layer, DBid).Nodes[0].Nodes[b.CategoryID].Text);

            Assert.True(tree.DeleteCategory(b.CategoryID).Success);
            Assert.False(tree.Nodes[0].Nodes.ContainsKey(b.CategoryID));
            Assert.False(tree.IsCategoryExist(b.CategoryID));
            // The unfiled category is read-only, so deleting it is refused.
            Assert.Equal((int)WSErrCode.CATEGORY_READONLY, tree.DeleteCategory(TestDB.UnFiled).RetCode);

            // An ID that is part of an ID earlier in the tree names only its own category.
            Category longer = Record("Longer", TestDB.Root);
            Category shorter = Record("Short", TestDB.Root);
            shorter.CategoryID = longer.CategoryID.Substring(0, 8);
            tree.AddCategoryNode(longer);
            tree.AddCategoryNode(shorter);
            Assert.True(tree.SetCategoryName((int)WCLabelID.Contact, shorter.CategoryID, "Shorter").Success);
            Assert.Equal("Longer", tree.Nodes[0].Nodes[longer.CategoryID].Text);
            Assert.Equal("Longer", tree.GetCategoyName(longer.CategoryID));
            Assert.True(tree.DeleteCategory(shorter.CategoryID).Success);
            Assert.True(tree.IsCategoryExist(longer.CategoryID));
        }

        [Fact]
        public void TreeLookupsReadTheCategoryTable()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WCTreeView tree = Tree(layer, DBid);
            Category a = Record("Alpha", TestDB.Root);
            tree.AddCategoryNode(a);
            tree.AddCategoryNode(Record("Alps", TestDB.Root));

            Assert.True(tree.IsCategoryExist(a.CategoryID));
            // Name checks are per label: Alpha exists for Contact and not for Organization.
            Assert.True(tree.IsCategoryNameExist("Alpha", (int)WCLabelID.Contact));
            Assert.False(tree.IsCategoryNameExist("Alpha", (int)WCLabelID.Organization));
            Assert.Equal("Alpha", tree.GetCategoyName(a.CategoryID));
            // Both Alpha and Alps are counted for the name fragment 'Alp'.
            Assert.Equal(2, tree.GetCategoryNumber((int)WCLabelID.Contact, "Alp"));
        }

        /// <summary>
        /// Works on the Category table directly: rename, move, read the name and the lists, then
        /// delete. The card filed under the deleted category ends up under unfiled.
        /// </summary>
        [Fact]
        public void CategoryTableEditsAndDeleteTakesTheCategoryOffItsCards()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            // GetDB returns the open SQLiteDB, whose category member reads and writes the category
            // table.
            Category category = layer.GetDB(DBid).category;
            Category friends = Record("Friends", TestDB.Root);
            Assert.True(category.AddCategory(friends).Success);
            WSCard card = TestDB.Card("Ann", "Lee", friends.CategoryID);
            layer.AddCard(DBid, card);

            Assert.True(category.SetCategoryName((int)WCLabelID.Contact, friends.CategoryID, "Pals").Success);
            Assert.True(category.SetCategoryParentID(friends.CategoryID, TestDB.UnFiled).Success);
            string name;
            // This overload takes the ID as a Guid and returns the name through the out argument.
            Assert.True(category.GetCategoryName((int)WCLabelID.Contact, new Guid(friends.CategoryID), out name).Success);
            Assert.Equal("Pals", name);
            List<Category> vCategory = new List<Category>();
            Assert.True(category.GetAllCategory((int)WCLabelID.Contact, ref vCategory).Success);
            Assert.Equal(TestDB.UnFiled, vCategory.Find(c => c.CategoryID == friends.CategoryID).ParentID);
            DataTable table = new DataTable();
            Assert.True(category.GetAllCategory((int)WCLabelID.Contact, ref table).Success);
            // Four rows: the three special categories plus Friends.
            Assert.Equal(4, table.Rows.Count);

            Assert.True(category.DeleteCategory(friends.CategoryID).Success);
            int count;
            category.GetCategoryCount((int)WCLabelID.Contact, out count);
            // The count drops from 4 to 3, and the deleted ID's name reads back as an empty
            // string.
            Assert.Equal(3, count);
            Assert.Equal("", category.GetCategoryName(friends.CategoryID));
            Assert.Equal(TestDB.UnFiled, TestDB.ReadOne(layer, DBid, card.CardID).Category[0].ID);
        }

        /// <summary>
        /// Each refused edit returns its own WSErrCode.
        /// </summary>
        [Fact]
        public void CategoryRulesRefuseBadEdits()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            Category category = layer.GetDB(DBid).category;
            category.AddCategory(Record("Friends", TestDB.Root));
            Category work = Record("Work", TestDB.Root);
            category.AddCategory(work);

            // The new category's parent must exist.
            Assert.Equal((int)WSErrCode.PARENT_CATEGORY_ISNT_EXIST, category.AddCategory(Record("Orphan", Guid.NewGuid().ToString())).RetCode);
            // The same name twice under one label is refused, whether on an add or on a rename.
            Assert.Equal((int)WSErrCode.CATEGORY_EXIST, category.AddCategory(Record("Friends", TestDB.Root)).RetCode);
            Assert.Equal((int)WSErrCode.CATEGORY_EXIST, category.SetCategoryName((int)WCLabelID.Contact, work.CategoryID, "Friends").RetCode);
            // The root category's name cannot be changed, and the recycle bin can be neither moved
            // nor deleted.
            Assert.Equal((int)WSErrCode.CATEGORY_READONLY, category.SetCategoryName((int)WCLabelID.Contact, TestDB.Root, "Top").RetCode);
            Assert.Equal((int)WSErrCode.CATEGORY_READONLY, category.SetCategoryParentID(TestDB.Recycle, work.CategoryID).RetCode);
            Assert.Equal((int)WSErrCode.CATEGORY_READONLY, category.DeleteCategory(TestDB.Recycle).RetCode);
            // Deleting an ID that no category has is refused.
            Assert.Equal((int)WSErrCode.CATEGORY_ISNT_EXIST, category.DeleteCategory(Guid.NewGuid().ToString()).RetCode);
            int count;
            category.GetCategoryCount((int)WCLabelID.Contact, out count);
            // Five means no refused edit added a row: the three special categories plus Friends
            // and Work.
            Assert.Equal(5, count);
        }

        [Fact]
        public void ContactAndFieldsTablesAddSetListAndDelete()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            SQLiteDB db = layer.GetDB(DBid);
            // Contact and Fields built over the database work on their tables, while their
            // parameterless forms serve as row records.
            Contact contacts = new Contact(db);
            Fields fields = new Fields(db);
            Contact row = new Contact();
            row.ContactID = "c1";
            row.CategoryID = TestDB.UnFiled;
            row.LabelID = (int)WCLabelID.Contact;
            Fields field = new Fields();
            field.ContactID = "c1";
            field.FieldID = (int)WCFieldID.FIRSTNAME;
            field.FieldType = (int)WSFieldType.TypeName;
            field.strValue = "Ann";

            Assert.True(contacts.AddContact(row).Success);
            // The bDel flag is stored in the bDelete column, which reads back as the long 1.
            row.bDel = true;
            Assert.True(contacts.SetContact(row).Success);
            Assert.True(fields.AddFields(field).Success);
            Assert.True(fields.AddPicField((int)WCFieldID.CONTACTPIC, "c1", "ann.png").Success);
            // An empty picture path is refused with RTC_FAIL.
            Assert.Equal((int)RT_CODE.RTC_FAIL, fields.AddPicField((int)WCFieldID.CONTACTPIC, "c1", "").RetCode);
            field.strValue = "Bea";
            Assert.True(fields.SetFields(field).Success);
            DataSet set;
            Assert.True(contacts.GetAllContact(out set).Success);
            Assert.Equal(1L, set.Tables["Contact"].Rows[0]["bDelete"]);
            Assert.True(fields.GetAllFields(out set).Success);
            // Two field rows: the first name and the picture.
            Assert.Equal(2, set.Tables["Fields"].Rows.Count);
            // SetFields changed the first name row in place, with no new row added.
            Assert.Equal("Bea", set.Tables["Fields"].Select("FieldID = " + field.FieldID)[0]["Value"]);

            Assert.True(fields.DeleteFields(field).Success);
            fields.GetAllFields(out set);
            Assert.Single(set.Tables["Fields"].Rows);
            // Deleting the contact also removes its remaining field row.
            Assert.True(contacts.DeleteContact(row).Success);
            contacts.GetAllContact(out set);
            Assert.Empty(set.Tables["Contact"].Rows);
            fields.GetAllFields(out set);
            Assert.Empty(set.Tables["Fields"].Rows);
        }

        [Fact]
        public void SpecialCategoryIDsTellTheirKind()
        {
            // A special ID is a fixed-width string of digits, here 0000000022 for the Organization
            // label's unfiled category, and the Is checks tell the root, unfiled and recycle IDs
            // apart.
            WCSpecCategory unfiled = new WCSpecCategory(WCSpecCategory.GetUnFiled(WCLabelID.Organization));
            Assert.Equal("0000000022", unfiled.ToString());
            Assert.True(WCSpecCategory.IsUnFiled(unfiled.ToString()));
            Assert.True(WCSpecCategory.IsRoot(WCSpecCategory.ConvertID2String(WCSpecCategory.GetRoot(WCLabelID.Organization))));
            Assert.True(WCSpecCategory.IsRecycle(TestDB.Recycle));
            Assert.False(WCSpecCategory.IsRoot(TestDB.Recycle));
            Assert.False(WCSpecCategory.IsSpecCate(Guid.NewGuid().ToString()));
            // Neither a Guid nor the digit string 0000001001 counts as a special ID.
            Assert.False(WCSpecCategory.IsSpecCate("0000001001"));
            // The public root's Name is the lower-cased name of SPECCATE_PUBLIC_ROOT, since
            // PUBLIC_CARD is the Organization label.
            Assert.Equal(WCSpecCate.SPECCATE_PUBLIC_ROOT.ToString().ToLower(), new WCSpecCategory(WCSpecCategory.GetRoot(WCLabelID.PUBLIC_CARD)).Name);

            DBLabel label = TestDB.Label(WCLabelID.Contact);
            // The label's categories keep the order they were added in, with the recycle bin
            // third; an index past the end gives null.
            Assert.Equal(TestDB.Recycle, label[2].ToString());
            Assert.Null(label[3]);
        }
    }
}
