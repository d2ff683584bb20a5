using System;
using System.Collections.Generic;
using WCSQLDB;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    public class CardTests
    {
        [Fact]
        public void AddCardThenGetCardReadsItBack()
        {
            Guid DBid;
            DBLayer layer = TestDB.Create(out DBid);
            WSCard card = TestDB.Card("Ann", "Lee", "Friends");
            card.Name.Add(new WSCardName { FirstName = "Annie", LastName = "Li" });

            WSResult ws = layer.AddCard(DBid, card);

            Assert.True(ws.Success, ws.RetMsg);
            WSCard read = TestDB.ReadOne(layer, DBid, card.CardID);
            Assert.Equal(2, read.Name.Count);
            Assert.Equal("Ann", read.Name[0].FirstName);
            Assert.Equal("Li", read.Name[1].LastName);
            Assert.Equal("Annie", read.GetField(WCFieldID.FIRSTNAME + 1).ToDBString());
            Assert.Single(read.Category);
            Assert.Equal("Friends", read.Category[0].Name);
            Assert.Equal(card.Category[0].ID, read.Category[0].ID);
        }
    }
}
