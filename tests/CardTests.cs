/*
 * xUnit tests that drive DBLayer's card operations on a database from TestDB.Create and check the
 * outcome by reading cards back through TestDB helpers. They cover adding single cards, including
 * adds that check for a stored card with the same ID or the same name. They also cover batch adds
 * and saves with progress callbacks, category and field edits, and moving cards into and out of
 * the recycle bin.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WCSQLDB;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    public class CardTests
    {
        /// <summary>
        /// Stores a card with two names and one category given only by name, then reads it back by
        /// ID. The names keep their order, and the caller's category entry carries the same ID as
        /// the stored one.
        /// </summary>
        [Fact]
        public void AddCardThenGetCardReadsItBack()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard card = TestDB.Card("Ann", "Lee");
            card.Name.Add(new WSCardName { FirstName = "Annie", LastName = "Li" });
            card.Category.Add(new WSCardCategory { Name = "Friends" });

            WSResult ws = layer.AddCard(DBid, card);

            Assert.True(ws.Success, ws.RetMsg);
            WSCard read = TestDB.ReadOne(layer, DBid, card.CardID);
            Assert.Equal(2, read.Name.Count);
            Assert.Equal("Ann", read.Name[0].FirstName);
            Assert.Equal("Li", read.Name[1].LastName);
            Assert.Single(read.Category);
            Assert.Equal("Friends", read.Category[0].Name);
            Assert.Equal(card.Category[0].ID, read.Category[0].ID);
        }

        /// <summary>
        /// A card with no category is filed under the unfiled category. A card filed in the recycle
        /// bin is what GetDelectCardList lists for the label.
        /// </summary>
        [Fact]
        public void AddCardFilesACardWithoutCategoryAsUnfiledAndARecycledOneInTheBin()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard unfiled = TestDB.Card("Ann", "Lee");
            WSCard recycled = TestDB.Card("Bea", "Kim");
            // AddCate files the card by category ID, whereas the other tests' Category.Add gives
            // only a name.
            recycled.Category.AddCate(TestDB.Recycle);

            layer.AddCard(DBid, unfiled);
            layer.AddCard(DBid, recycled);

            Assert.Equal(TestDB.UnFiled, TestDB.ReadOne(layer, DBid, unfiled.CardID).Category[0].ID);
            List<string> bin;
            layer.GetDelectCardList(DBid, (int)WCLabelID.Contact, out bin);
            Assert.Equal(TestDB.IDs(recycled), bin);
        }

        /// <summary>
        /// With the fourth argument set, AddCard compares a card with the stored card of the same
        /// ID by modified time. The older copy is dropped while the call still succeeds, and the
        /// newer copy replaces the stored card, so the root count stays at 1.
        /// </summary>
        [Fact]
        public void AddCardWithCheckIDKeepsTheNewerCard()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string friends = TestDB.AddCategory(layer, DBid, "Friends");
            WSCard stored = TestDB.Card("Ann", "Lee", friends);
            // Fixing the modified times makes the order of the two copies known: 2019 is older and
            // 2021 is newer than the stored 2020.
            TestDB.SetTime(stored, "2020-01-01 00:00:00.000");
            layer.AddCard(DBid, stored);

            WSCard older = TestDB.Card("Old", "Lee");
            // Copying the ID field gives the new card the stored card's CardID.
            WSField id = stored.GetField(WCFieldID.ID);
            older.SetField(ref id);
            TestDB.SetTime(older, "2019-01-01 00:00:00.000");
            WSResult ws = layer.AddCard(DBid, older, false, true);
            Assert.True(ws.Success, ws.RetMsg);
            Assert.Equal("Ann", TestDB.ReadOne(layer, DBid, stored.CardID).Name[0].FirstName);

            WSCard newer = TestDB.Card("New", "Lee");
            newer.SetField(ref id);
            newer.Category.AddCate(friends);
            TestDB.SetTime(newer, "2021-01-01 00:00:00.000");
            ws = layer.AddCard(DBid, newer, false, true);
            Assert.True(ws.Success, ws.RetMsg);
            Assert.Equal("New", TestDB.ReadOne(layer, DBid, stored.CardID).Name[0].FirstName);
            Assert.Equal(1, TestDB.Count(layer, DBid, TestDB.Root));
        }

        /// <summary>
        /// A card sitting in the recycle bin and added again with the ID check leaves the bin empty
        /// and is listed once under the root.
        /// </summary>
        [Fact]
        public void AddCardWithCheckIDPurgesARecycledCopy()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard card = TestDB.Card("Ann", "Lee");
            card.Category.AddCate(TestDB.Recycle);
            layer.AddCard(DBid, card);

            WSResult ws = layer.AddCard(DBid, card, false, true);

            Assert.True(ws.Success, ws.RetMsg);
            Assert.Equal(0, TestDB.Count(layer, DBid, TestDB.Recycle));
            Assert.Equal(TestDB.IDs(card), TestDB.List(layer, DBid, TestDB.Root));
        }

        /// <summary>
        /// With the third argument set, a card whose first and last names both match a stored card
        /// takes that card's ID and updates it instead of being added. A card with a name that
        /// differs, or no name at all, is added as new.
        /// </summary>
        [Fact]
        public void AddCardWithCheckDualAddsNewCardsOnceAndUpdatesAMatch()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string work = TestDB.AddCategory(layer, DBid, "Work");
            WSCard lee = TestDB.Card("Ann", "Lee", TestDB.UnFiled);
            layer.AddCard(DBid, lee);
            layer.AddCard(DBid, TestDB.Card("Ann", "Kim"));

            // Two stored cards share the first name, and neither has both names.
            Assert.True(layer.AddCard(DBid, TestDB.Card("Ann", "Wu"), true, false).Success);
            // The root count includes the unfiled category: the Lee and Kim cards are both filed
            // there, and the Wu card makes three.
            Assert.Equal(3, TestDB.Count(layer, DBid, TestDB.Root));
            // No stored card has this first name.
            Assert.True(layer.AddCard(DBid, TestDB.Card("Zoe", "Roe"), true, false).Success);
            Assert.Equal(4, TestDB.Count(layer, DBid, TestDB.Root));
            // A card without a name matches nothing.
            WSCard company = new WSCard(CARD_USE_FOR.LIST_CARD);
            company.LabelID = WCLabelID.Contact;
            company.Organization.Add(new WSCardOrganization { Company = "Acme" });
            Assert.True(layer.AddCard(DBid, company, true, false).Success);
            Assert.Equal(5, TestDB.Count(layer, DBid, TestDB.Root));

            WSCard match = TestDB.Card("Ann", "Lee", work);
            WSResult ws = layer.AddCard(DBid, match, true, false);

            Assert.True(ws.Success, ws.RetMsg);
            Assert.Equal(5, TestDB.Count(layer, DBid, TestDB.Root));
            // The matching card is given the stored card's ID, and its Work category replaces the
            // stored card's unfiled one.
            Assert.Equal(lee.CardID, match.CardID);
            Assert.Equal("Work", TestDB.ReadOne(layer, DBid, lee.CardID).Category[0].Name);
        }

        /// <summary>
        /// The list overload returns at once with a CommandID and reports each stored card through
        /// the callback. The test waits until the callback reports COMMAND_FINISH.
        /// </summary>
        [Fact]
        public void AddCardListRunsInTheBackgroundWithProgress()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            List<WSCard> vCard = new List<WSCard> { TestDB.Card("Ann", "Lee"), TestDB.Card("Bea", "Kim") };
            List<float> percents = new List<float>();
            Guid reportedID = Guid.Empty;
            ManualResetEvent finished = new ManualResetEvent(false);

            // The callback receives the command ID, the card, the command state and the percent of
            // the batch done.
            DBLayer.ReturnAddCard callback = (Guid id, ref WSCard card, SQLCommandState state, float percent) =>
            {
                reportedID = id;
                percents.Add(percent);
                if (state == SQLCommandState.COMMAND_FINISH)
                    finished.Set();
            };

            Guid CommandID;
            WSResult ws = layer.AddCard(DBid, vCard, callback, out CommandID);

            Assert.True(ws.Success, ws.RetMsg);
            // The ten-second limit makes a batch that never reports its finish fail the test
            // instead of hanging it.
            Assert.True(finished.WaitOne(10000));
            Assert.Equal(CommandID, reportedID);
            // With two cards the percent goes 50, then 100: the share of the list done after each
            // card.
            Assert.Equal(new List<float> { 50, 100 }, percents);
            Assert.Equal(TestDB.IDs(vCard.ToArray()), TestDB.List(layer, DBid, TestDB.Root));

            // A last card that can't be stored, having no ID, still ends the batch.
            WSCard noID = TestDB.Card("Cy", "Wu");
            // An empty ID field leaves the card's CardID empty, so IsValidate is false for it.
            WSField empty = new WSField(WCFieldID.ID, "");
            noID.SetField(ref empty);
            finished.Reset();
            Guid otherDB;
            // A second database keeps the two cards added above out of this count, so 1 means only
            // Dee was stored.
            DBLayer other = TestDB.Create(out otherDB);
            Assert.True(other.AddCard(otherDB, new List<WSCard> { TestDB.Card("Dee", "Fox"), noID }, callback, out CommandID).Success);
            Assert.True(finished.WaitOne(10000));
            Assert.Equal(1, TestDB.Count(other, otherDB, TestDB.Root));
        }

        /// <summary>
        /// SetCard on a list card writes the fields the card has but keeps stored fields it no
        /// longer has, and it stamps a modified time. With CARD_FOR_ACT the stored fields are
        /// replaced. A null card is refused.
        /// </summary>
        [Fact]
        public void SetCardUpdatesFieldsAndTheActPathReplacesThem()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard card = TestDB.Card("Ann", "Lee", TestDB.UnFiled);
            card.Name.Add(new WSCardName { FirstName = "Annie", LastName = "Li" });
            layer.AddCard(DBid, card);

            card.Name.RemoveAt(1);
            card.Name[0].FirstName = "Bea";
            // The second name was removed before saving, yet two names are read back, because this
            // path leaves the stored slot in place.
            Assert.True(layer.SetCard(DBid, card).Success);
            WSCard read = TestDB.ReadOne(layer, DBid, card.CardID);
            Assert.Equal("Bea", read.Name[0].FirstName);
            Assert.Equal(2, read.Name.Count);
            Assert.NotEqual("", read.GetField(WCFieldID.TIMEMODIFIED).ToDBString());

            // On the CARD_FOR_ACT path the stored fields are replaced, so the removed name is
            // gone.
            card.UserFor = CARD_USE_FOR.CARD_FOR_ACT;
            Assert.True(layer.SetCard(DBid, card).Success);
            Assert.Single(TestDB.ReadOne(layer, DBid, card.CardID).Name);

            Assert.Equal((int)RT_CODE.RTC_CARD_INVALID, layer.SetCard(DBid, null).RetCode);
        }

        /// <summary>
        /// The list overload of SetCard calls back for each card with a percent and a success flag,
        /// and only the successful calls are collected.
        /// </summary>
        [Fact]
        public void SetCardListReportsProgress()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            List<WSCard> vCard = new List<WSCard> { TestDB.Card("Ann", "Lee", TestDB.UnFiled), TestDB.Card("Bea", "Kim", TestDB.UnFiled) };
            foreach (WSCard card in vCard)
            {
                layer.AddCard(DBid, card);
                // Each card is changed after it is stored, so SetCard has a new last name to
                // write.
                card.Name[0].LastName = "Wu";
            }
            List<uint> percents = new List<uint>();

            WSResult ws = layer.SetCard(DBid, vCard, (uint percent, bool bOK) => { if (bOK) percents.Add(percent); });

            Assert.True(ws.Success, ws.RetMsg);
            Assert.Equal(new List<uint> { 50, 100 }, percents);
            // TestDB.Read filters the field rows by a condition; two LASTNAME rows holding 'Wu'
            // show both cards were saved.
            Assert.Equal(2, TestDB.Read(layer, DBid, "FieldID = '" + (int)WCFieldID.LASTNAME + "' And Value = 'Wu'").Count);
        }

        /// <summary>
        /// ModifyCardCategory saves the card's category list, and ModifyCardFields writes the given
        /// fields by label and card ID. DeleteCategoryInCard drops one category, and dropping the
        /// last one files the card as unfiled.
        /// </summary>
        [Fact]
        public void ModifyCardChangesCategoriesAndFields()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string work = TestDB.AddCategory(layer, DBid, "Work");
            string friends = TestDB.AddCategory(layer, DBid, "Friends");
            WSCard card = TestDB.Card("Ann", "Lee", friends);
            layer.AddCard(DBid, card);

            card.Category.AddCate(work);
            Assert.True(layer.ModifyCardCategory(DBid, card).Success);
            Assert.Equal(2, TestDB.ReadOne(layer, DBid, card.CardID).Category.Count);

            List<WSField> vField = new List<WSField> { new WSField(WCFieldID.FIRSTNAME, "Bea") };
            Assert.True(layer.ModifyCardFields(DBid, WCLabelID.Contact, card.CardID, vField).Success);
            Assert.Equal("Bea", TestDB.ReadOne(layer, DBid, card.CardID).Name[0].FirstName);

            Assert.True(layer.DeleteCategoryInCard(DBid, card, friends).Success);
            Assert.Equal(work, TestDB.ReadOne(layer, DBid, card.CardID).Category[0].ID);
            Assert.True(layer.DeleteCategoryInCard(DBid, card, work).Success);
            Assert.Equal(TestDB.IDs(card), TestDB.List(layer, DBid, TestDB.UnFiled));
        }

        /// <summary>
        /// ModifyCardCategory with an empty category list is refused with return code 13. A later
        /// AddCard still succeeds, and after the file is closed and reopened both cards are under
        /// unfiled, so the refused change did not stop the later one from being kept.
        /// </summary>
        [Fact]
        public void ARefusedCategoryChangeLeavesLaterChangesToBeSaved()
        {
            Guid DBid;
            string path;
            // This Create overload also returns the file path, so the test can reopen the file.
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact);
            WSCard ann = TestDB.Card("Ann", "Lee", TestDB.UnFiled);
            layer.AddCard(DBid, ann);

            ann.Category.Clear();
            Assert.Equal(13, layer.ModifyCardCategory(DBid, ann).RetCode);
            WSCard bea = TestDB.Card("Bea", "Kim", TestDB.UnFiled);
            Assert.True(layer.AddCard(DBid, bea).Success);

            layer.CloseDB(DBid);
            // The reopened file gets the same label list it was created with, and a new DBid.
            layer.OpenDB(path, new List<DBLabel> { TestDB.Label(WCLabelID.Contact) }, false, out DBid);
            Assert.Equal(TestDB.IDs(ann, bea), TestDB.List(layer, DBid, TestDB.UnFiled));
        }

        /// <summary>
        /// DeleteCardFromCategory moves a card to the recycle bin, and RestoreCard takes one card
        /// back out. RestoreCards empties the bin for a label and succeeds when the bin is already
        /// empty. DeleteCard removes the card itself.
        /// </summary>
        [Fact]
        public void RecycleBinTakesRestoresAndDeletesCards()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard ann = TestDB.Card("Ann", "Lee", TestDB.UnFiled);
            WSCard bea = TestDB.Card("Bea", "Kim", TestDB.UnFiled);
            layer.AddCard(DBid, ann);
            layer.AddCard(DBid, bea);

            Assert.True(layer.DeleteCardFromCategory(DBid, ann).Success);
            Assert.Equal(TestDB.IDs(ann), TestDB.List(layer, DBid, TestDB.Recycle));
            Assert.True(layer.RestoreCard(DBid, ann).Success);
            Assert.Empty(TestDB.List(layer, DBid, TestDB.Recycle));

            layer.DeleteCardFromCategory(DBid, ann);
            layer.DeleteCardFromCategory(DBid, bea);
            Assert.True(layer.RestoreCards(DBid, WCLabelID.Contact).Success);
            Assert.Equal(2, TestDB.Count(layer, DBid, TestDB.Root));
            // An empty bin restores nothing.
            Assert.True(layer.RestoreCards(DBid, WCLabelID.Contact).Success);

            Assert.True(layer.DeleteCard(DBid, ann).Success);
            // No row is left with the card's ContactID, so DeleteCard removes the card rather than
            // recycling it.
            Assert.Empty(TestDB.Read(layer, DBid, "ContactID = '" + ann.CardID + "'"));
            Assert.Equal(TestDB.IDs(bea), TestDB.List(layer, DBid, TestDB.Root));
        }
    }
}
