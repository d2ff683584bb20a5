using System;
using System.Collections.Generic;
using System.IO;
using WCSQLDB;
using WSBKernel;
using Xunit;

namespace WCSQLDB.Tests
{
    /// <summary>
    /// Makes a card database in a fresh folder the way a caller does, through DBLayer.CreateDB.
    /// </summary>
    static class TestDB
    {
        public static DBLabel Label(WCLabelID labelID)
        {
            DBLabel label = new DBLabel(labelID);
            label.Add(new WCSpecCategory(WCSpecCategory.GetRoot(labelID)));
            label.Add(new WCSpecCategory(WCSpecCategory.GetUnFiled(labelID)));
            label.Add(new WCSpecCategory(WCSpecCategory.GetRecycle(labelID)));
            return label;
        }

        public static string NewFolder()
        {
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

        public static WSCard Card(string firstName, string lastName, params string[] categoryNames)
        {
            WSCard card = new WSCard(CARD_USE_FOR.LIST_CARD);
            card.LabelID = WCLabelID.Contact;
            card.Name.Add(new WSCardName { FirstName = firstName, LastName = lastName });
            foreach (string name in categoryNames)
                card.Category.Add(new WSCardCategory { Name = name });
            return card;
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
            List<WSCard> vCard = Read(layer, DBid, "ContactID = '" + cardID + "'");
            Assert.Single(vCard);
            return vCard[0];
        }
    }
}
