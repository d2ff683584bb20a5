/*
 * Covers DBLayer's query side: building conditions from fields, combining them, narrowing them to
 * labels, and reading cards either into a list or through a background callback. Conditions come
 * from SetQueryCondiction or raw text in a QueryCondiction. QuseryCondictionBinding joins them,
 * and CompleteQueryCondiction adds the label chosen by SetQueryLabelID. They are then passed to
 * GetCard, GetCardNumber or GetCardList. The callback form of GetCard reports cards with a
 * SQLCommandState, and the tests synchronise with it through wait handles limited to ten seconds.
 * Results are compared as sorted ID lists, so row order never matters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WCSQLDB;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Builds one FIRSTNAME comparison; with LIKE the name is an SQL pattern, so "A%" matches
        /// both Ann and Amy.
        /// </summary>
        private static QueryCondiction FirstName(DBLayer layer, string name, Compare_Condiction compare)
        {
            return layer.SetQueryCondiction(new WSField(WCFieldID.FIRSTNAME, name), compare);
        }

        /// <summary>
        /// Reads cards synchronously, asserts success and returns sorted card IDs for order-free
        /// comparison.
        /// </summary>
        private static List<string> Get(DBLayer layer, Guid DBid, QueryCondiction cond)
        {
            List<WSCard> vCard;
            WSResult ws = layer.GetCard(DBid, cond, out vCard);
            Assert.True(ws.Success, ws.RetMsg);
            return TestDB.IDs(vCard.ToArray());
        }

        /// <summary>
        /// A file with the Contact and Organization labels and a card named Ann under each.
        /// </summary>
        private static DBLayer TwoLabels(out Guid DBid, out WSCard ann, out WSCard other)
        {
            string path;
            DBLayer layer = TestDB.Create(out DBid, out path, WCLabelID.Contact, WCLabelID.Organization);
            ann = TestDB.Card("Ann", "Lee");
            other = TestDB.Card("Ann", "Kim");
            // Both cards are named Ann, so only the label filter can tell them apart.
            other.LabelID = WCLabelID.Organization;
            layer.AddCard(DBid, ann);
            layer.AddCard(DBid, other);
            // Called after the cards are added and before each test chooses its labels with
            // SetQueryLabelID.
            layer.InitialQueryCondiction();
            return layer;
        }

        [Fact]
        public void GetCardReadsCardsByAConditionWithinTheLabel()
        {
            Guid DBid;
            WSCard ann, other;
            DBLayer layer = TwoLabels(out DBid, out ann, out other);
            layer.SetQueryLabelID(WCLabelID.Contact);
            // With only Contact chosen, the completed condition keeps the name match but leaves
            // out the Organization card named Ann.
            QueryCondiction cond = layer.CompleteQueryCondiction(FirstName(layer, "Ann", Compare_Condiction.EQUAL));

            List<WSCard> vCard;
            Assert.True(layer.GetCard(DBid, cond, out vCard).Success);
            Assert.Single(vCard);
            Assert.Equal(ann.CardID, vCard[0].CardID);
            Assert.Equal("Ann", vCard[0].Name[0].FirstName);
            Assert.Equal(WCLabelID.Contact, vCard[0].LabelID);
        }

        [Fact]
        public void QueryOverSeveralLabelsFindsCardsOfEach()
        {
            Guid DBid;
            WSCard ann, other;
            DBLayer layer = TwoLabels(out DBid, out ann, out other);
            // The two label IDs are combined with |, so the query covers both labels at once.
            layer.SetQueryLabelID(WCLabelID.Contact | WCLabelID.Organization);

            // A null condition is completed with the label filter alone, and the "%" LIKE pattern
            // matches any first name, so both calls return both cards.
            Assert.Equal(TestDB.IDs(ann, other), Get(layer, DBid, layer.CompleteQueryCondiction(null)));
            Assert.Equal(TestDB.IDs(ann, other), Get(layer, DBid, layer.CompleteQueryCondiction(FirstName(layer, "%", Compare_Condiction.LIKE))));
        }

        [Fact]
        public void ConditionsBindWithAndOr()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard ann = TestDB.Card("Ann", "Lee");
            WSCard amy = TestDB.Card("Amy", "Kim");
            layer.AddCard(DBid, ann);
            layer.AddCard(DBid, amy);
            QueryCondiction startsWithA = FirstName(layer, "A%", Compare_Condiction.LIKE);
            QueryCondiction isAnn = FirstName(layer, "Ann", Compare_Condiction.EQUAL);
            QueryCondiction isAmy = FirstName(layer, "Amy", Compare_Condiction.EQUAL);

            // AND of "A%" and "Ann" leaves only Ann, while OR of the two equalities returns both
            // cards.
            Assert.Equal(TestDB.IDs(ann), Get(layer, DBid, layer.QuseryCondictionBinding(startsWithA, isAnn, Binding_Method.AND_METHOD)));
            Assert.Equal(TestDB.IDs(ann, amy), Get(layer, DBid, layer.QuseryCondictionBinding(isAnn, isAmy, Binding_Method.OR_METHOD)));
            // An empty condition drops out of a binding and the other one comes back as the same
            // object, whereas a null operand makes the whole binding null.
            Assert.Same(isAnn, layer.QuseryCondictionBinding(new QueryCondiction(""), isAnn, Binding_Method.AND_METHOD));
            Assert.Null(layer.QuseryCondictionBinding(null, isAnn, Binding_Method.OR_METHOD));
        }

        [Fact]
        public void DateAndCategoryConditionsCompareByTheirType()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string friends = TestDB.AddCategory(layer, DBid, "Friends");
            WSCard old = TestDB.Card("Ann", "Lee", friends);
            TestDB.SetTime(old, "2020-01-01 00:00:00.000");
            WSCard recent = TestDB.Card("Bea", "Kim");
            TestDB.SetTime(recent, "2022-01-01 00:00:00.000");
            WSCard recycled = TestDB.Card("Cy", "Wu", TestDB.Recycle);
            TestDB.SetTime(recycled, "2023-01-01 00:00:00.000");
            layer.AddCard(DBid, old);
            layer.AddCard(DBid, recent);
            layer.AddCard(DBid, recycled);
            // The cutoff lies after old's modified time and before those of the other two cards.
            WSField time = new WSField(WCFieldID.TIMEMODIFIED, "2021-01-01 00:00:00.000");

            // Time fields compare as times, so GERATER and SMALLER split the cards around the
            // cutoff.
            Assert.Equal(TestDB.IDs(recent, recycled), Get(layer, DBid, layer.SetQueryCondiction(time, Compare_Condiction.GERATER)));
            Assert.Equal(TestDB.IDs(old), Get(layer, DBid, layer.SetQueryCondiction(time, Compare_Condiction.SMALLER)));
            // The recycle ID finds only the recycled card. The root ID matches every card outside
            // the recycle bin, including one with no category. A user category matches only its
            // own card.
            Assert.Equal(TestDB.IDs(recycled), Get(layer, DBid, layer.SetQueryCondiction(new WSField(WCFieldID.CATEGORY, TestDB.Recycle), Compare_Condiction.EQUAL)));
            Assert.Equal(TestDB.IDs(old, recent), Get(layer, DBid, layer.SetQueryCondiction(new WSField(WCFieldID.CATEGORY, TestDB.Root), Compare_Condiction.EQUAL)));
            Assert.Equal(TestDB.IDs(old), Get(layer, DBid, layer.SetQueryCondiction(new WSField(WCFieldID.CATEGORY, friends), Compare_Condiction.EQUAL)));
        }

        [Fact]
        public void GetCardWithACallbackReportsEachCard()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard ann = TestDB.Card("Ann", "Lee");
            WSCard bea = TestDB.Card("Bea", "Kim");
            layer.AddCard(DBid, ann);
            layer.AddCard(DBid, bea);
            // The callback may run on another thread. It collects cards, records the latest state
            // and wakes the test on either terminal state.
            List<WSCard> vCard = new List<WSCard>();
            SQLCommandState last = SQLCommandState.COMMAND_START;
            // An AutoResetEvent resets after each successful wait, so the one event serves all
            // three queries in turn.
            AutoResetEvent ended = new AutoResetEvent(false);
            DBLayer.ReturnGetCard callback = (Guid id, ref WSCard card, SQLCommandState state) =>
            {
                if (card != null)
                    vCard.Add(card);
                last = state;
                if (state == SQLCommandState.COMMAND_FINISH || state == SQLCommandState.COMMAND_SUSPEND)
                    ended.Set();
            };

            Guid QueryID;
            // This overload hands cards to the callback instead of an out list, so the test waits
            // on ended before checking them.
            WSResult ws = layer.GetCard(DBid, new QueryCondiction("bDelete = 0"), out QueryID, callback);

            Assert.True(ws.Success, ws.RetMsg);
            Assert.True(ended.WaitOne(10000));
            Assert.Equal(SQLCommandState.COMMAND_FINISH, last);
            Assert.Equal(TestDB.IDs(ann, bea), TestDB.IDs(vCard.ToArray()));
            Assert.Equal("Bea", vCard.Find(c => c.CardID == bea.CardID).Name[0].FirstName);

            // A query that finds nothing finishes too, and one that fails stops.
            vCard.Clear();
            // A query with no rows still ends in COMMAND_FINISH. An unknown column ends in
            // COMMAND_SUSPEND without passing any card, which the final Assert.Empty confirms.
            layer.GetCard(DBid, new QueryCondiction("bDelete = 2"), out QueryID, callback);
            Assert.True(ended.WaitOne(10000));
            Assert.Equal(SQLCommandState.COMMAND_FINISH, last);
            layer.GetCard(DBid, new QueryCondiction("NoSuchColumn = 0"), out QueryID, callback);
            Assert.True(ended.WaitOne(10000));
            Assert.Equal(SQLCommandState.COMMAND_SUSPEND, last);
            Assert.Empty(vCard);
        }

        /// <summary>
        /// Starts a background query over two cards and holds it in the callback after its first
        /// card while the caller acts; returns the last state and the IDs of the cards reported.
        /// </summary>
        private static SQLCommandState HoldQuery(Action<DBLayer, Guid, Guid> act, out List<string> vCardID, out List<string> stored)
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard ann = TestDB.Card("Ann", "Lee");
            WSCard bea = TestDB.Card("Bea", "Kim");
            layer.AddCard(DBid, ann);
            layer.AddCard(DBid, bea);
            stored = TestDB.IDs(ann, bea);
            ManualResetEvent started = new ManualResetEvent(false);
            ManualResetEvent acted = new ManualResetEvent(false);
            ManualResetEvent ended = new ManualResetEvent(false);
            // Any state the callback reports overwrites this, and the last one is what HoldQuery
            // returns.
            SQLCommandState last = SQLCommandState.COMMAND_NOT_FINISH;
            List<WSCard> vCard = new List<WSCard>();

            Guid QueryID;
            // While the state is COMMAND_START the callback blocks its own thread on acted, so the
            // action runs in the middle of the query. Any other state sets ended.
            layer.GetCard(DBid, new QueryCondiction("bDelete = 0"), out QueryID, (Guid id, ref WSCard card, SQLCommandState state) =>
            {
                last = state;
                if (card != null)
                    vCard.Add(card);
                if (state == SQLCommandState.COMMAND_START)
                {
                    started.Set();
                    acted.WaitOne(10000);
                }
                else
                    ended.Set();
            });
            // The order is required: wait until the query is held, run the action, then release
            // the callback.
            Assert.True(started.WaitOne(10000));
            act(layer, DBid, QueryID);
            acted.Set();

            Assert.True(ended.WaitOne(10000));
            vCardID = TestDB.IDs(vCard.ToArray());
            return last;
        }

        [Fact]
        public void SuspendQueryStopsARunningQueryAndClosingTheFileDoesNot()
        {
            List<string> vCardID, stored;
            // Suspending the held query by its QueryID makes it end with COMMAND_SUSPEND.
            Assert.Equal(SQLCommandState.COMMAND_SUSPEND, HoldQuery((layer, DBid, QueryID) => layer.SuspendQuery(DBid, QueryID), out vCardID, out stored));

            // The query reads through its own connection, so the caller's use of the file does not
            // break it.
            Assert.Equal(SQLCommandState.COMMAND_FINISH, HoldQuery((layer, DBid, QueryID) => layer.CloseDB(DBid), out vCardID, out stored));
            // Even with the DBid closed mid-query, both stored cards still reach the callback.
            Assert.Equal(stored, vCardID);
        }

        [Fact]
        public void GetCardNumberCountsByQueryAndByCategory()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string friends = TestDB.AddCategory(layer, DBid, "Friends");
            layer.AddCard(DBid, TestDB.Card("Ann", "Lee", friends));
            layer.AddCard(DBid, TestDB.Card("Bea", "Kim"));
            layer.AddCard(DBid, TestDB.Card("Cy", "Wu", TestDB.Recycle));

            int number = 0;
            // This overload runs the statement as given. Filtering only on LabelID, it counts all
            // three cards, including the recycled one.
            Assert.True(layer.GetCardNumber(DBid, new QueryCondiction("Select Count(*) From Contact Where LabelID = '1'"), ref number).Success);
            Assert.Equal(3, number);
            // A statement that fails is reported, not thrown.
            Assert.False(layer.GetCardNumber(DBid, new QueryCondiction("Select Count(*) From NoSuchTable"), ref number).Success);
            // The category overload counts root as the two cards outside the recycle bin, recycle
            // as one, and the user category as one.
            Assert.Equal(2, TestDB.Count(layer, DBid, TestDB.Root));
            Assert.Equal(1, TestDB.Count(layer, DBid, TestDB.Recycle));
            Assert.Equal(1, TestDB.Count(layer, DBid, friends));
        }

        [Fact]
        public void GetCardListListsEachKindOfCategory()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            string friends = TestDB.AddCategory(layer, DBid, "Friends");
            WSCard filed = TestDB.Card("Ann", "Lee", friends);
            WSCard unfiled = TestDB.Card("Bea", "Kim");
            WSCard recycled = TestDB.Card("Cy", "Wu", TestDB.Recycle);
            layer.AddCard(DBid, filed);
            layer.AddCard(DBid, unfiled);
            layer.AddCard(DBid, recycled);

            // Root lists filed and unfiled cards, UnFiled only the card with no category, Recycle
            // the recycled card, and a user category its own card.
            Assert.Equal(TestDB.IDs(filed, unfiled), TestDB.List(layer, DBid, TestDB.Root));
            Assert.Equal(TestDB.IDs(unfiled), TestDB.List(layer, DBid, TestDB.UnFiled));
            Assert.Equal(TestDB.IDs(recycled), TestDB.List(layer, DBid, TestDB.Recycle));
            Assert.Equal(TestDB.IDs(filed), TestDB.List(layer, DBid, friends));
            List<string> bin;
            // GetDelectCardList returns a label's recycle-bin contents, the same card as the
            // Recycle listing.
            Assert.True(layer.GetDelectCardList(DBid, (int)WCLabelID.Contact, out bin).Success);
            Assert.Equal(TestDB.IDs(recycled), bin);
        }
    }
}
