/*
 * Builds a card file for the Contact label with its three special categories, stores two cards
 * through DBLayer, and then reads them back. After that it counts the cards under the root and in
 * the recycle bin, prints the category tree, and closes the file. Every DBLayer call returns a
 * WSResult, and Check prints it when it fails. Only a failed CreateDB stops the run, with exit
 * code 1, because every later call needs the DBid it hands out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using WCSQLDB;
using WSBKernel;
using WSBUtility;

// A caller's use of WCSQLDB: create a card file, add two cards, read them back, count them and
// show the category tree. Run it from its output folder, which holds WCSQL.sql.
class Program
{
    /// <summary>
    /// Prints the call's name and RetMsg when the result failed, then returns Success, so one call
    /// can both report and decide whether to go on.
    /// </summary>
    static bool Check(string call, WSResult ws)
    {
        if (!ws.Success)
            Console.WriteLine(call + " failed: " + ws.RetMsg);
        return ws.Success;
    }

    /// <summary>
    /// Gives each list on the card exactly one entry and files the card under the Contact label.
    /// The category carries only a name and no ID.
    /// </summary>
    static WSCard NewCard(string first, string last, string company, string mail, string category)
    {
        WSCard card = new WSCard(CARD_USE_FOR.LIST_CARD);
        card.LabelID = WCLabelID.Contact;
        card.Name.Add(new WSCardName { FirstName = first, LastName = last });
        card.Organization.Add(new WSCardOrganization { Company = company });
        card.EMail.Add(new WSCardEMail { Address = mail });
        card.Category.Add(new WSCardCategory { Name = category });
        return card;
    }

    /// <summary>
    /// Walks the tree depth first, printing each node's text and its key, with the indent two
    /// spaces deeper per level.
    /// </summary>
    static void PrintNodes(TreeNodeCollection nodes, string indent)
    {
        foreach (TreeNode node in nodes)
        {
            Console.WriteLine(indent + node.Text + " (" + node.Name + ")");
            PrintNodes(node.Nodes, indent + "  ");
        }
    }

    static int Main(string[] args)
    {
        // The first argument, when given, is the folder for both the database and the log file;
        // otherwise the working folder is used.
        string folder = args.Length > 0 ? args[0] : ".";
        DBLayer layer = new DBLayer(new EnviObj(Path.Combine(folder, "wcsqldb.log")));
        // Declares the Contact label's root, unfiled and recycle-bin categories with their display
        // names; CreateDB takes the labels as a list.
        DBLabel label = new DBLabel(WCLabelID.Contact);
        label.Add(new WCSpecCategory(WCSpecCategory.GetRoot(WCLabelID.Contact)) { Name = "Contacts" });
        label.Add(new WCSpecCategory(WCSpecCategory.GetUnFiled(WCLabelID.Contact)) { Name = "Unfiled" });
        label.Add(new WCSpecCategory(WCSpecCategory.GetRecycle(WCLabelID.Contact)) { Name = "Recycle bin" });

        Guid DBid;
        if (!Check("CreateDB", layer.CreateDB(folder, "cards.db", new List<DBLabel> { label }, out DBid)))
            return 1;
        Check("AddCard", layer.AddCard(DBid, NewCard("Ann", "Lee", "Acme", "ann@example.com", "Friends")));
        Check("AddCard", layer.AddCard(DBid, NewCard("Bob", "Kim", "Globex", "bob@example.com", "Work")));

        // Category conditions and counts take the special IDs as strings, so both are converted
        // once here.
        string root = WCSpecCategory.ConvertID2String(WCSpecCategory.GetRoot(WCLabelID.Contact));
        string recycle = WCSpecCategory.ConvertID2String(WCSpecCategory.GetRecycle(WCLabelID.Contact));
        // The query is built in order: reset the condition, choose the label, add one test that
        // the CATEGORY field equals the root ID, then complete it into the condition GetCard uses.
        layer.InitialQueryCondiction();
        layer.SetQueryLabelID(WCLabelID.Contact);
        QueryCondiction cond = layer.CompleteQueryCondiction(layer.SetQueryCondiction(new WSField(WCFieldID.CATEGORY, root), Compare_Condiction.EQUAL));
        List<WSCard> vCard;
        if (Check("GetCard", layer.GetCard(DBid, cond, out vCard)))
        {
            foreach (WSCard card in vCard)
            {
                Console.Write(card.CardID + ":");
                foreach (WSCardName name in card.Name)
                    Console.Write(" " + name.FirstName + " " + name.LastName);
                Console.Write(" in");
                for (int i = 0; i < card.Category.Count; i++)
                    Console.Write(" " + card.Category[i].Name);
                Console.WriteLine();
            }
        }

        int number = 0;
        // The count comes back through the ref argument, and the label is passed as its int value.
        if (Check("GetCardNumber", layer.GetCardNumber(DBid, (int)WCLabelID.Contact, root, ref number)))
            Console.WriteLine("Cards under the root: " + number);
        if (Check("GetCardNumber", layer.GetCardNumber(DBid, (int)WCLabelID.Contact, recycle, ref number)))
            Console.WriteLine("Cards in the recycle bin: " + number);

        WCTreeView tree;
        if (Check("GetDBTree", layer.GetDBTree(DBid, (int)WCLabelID.Contact, out tree)))
            PrintNodes(tree.Nodes, "");
        // The exit code is 0 even when a call after CreateDB failed, since only CreateDB returns
        // early.
        layer.CloseDB(DBid);
        return 0;
    }
}
