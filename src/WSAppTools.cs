/*
 * Two worker threads built on MyThread move cards between a caller and the database and report
 * back through callbacks. AddThread takes its batch through SetAdd and then, in run, adds the
 * cards one at a time through the stored WSDBCard, with a percentage and a finished-or-not state
 * after each. QueryThread takes its connection, condition and category names through SetQuery and
 * then, in run, reads CardView rows and folds consecutive rows that share a contact ID into one
 * card. Each setter must be called before run and clears the inherited m_bAbort flag, which run
 * checks to stop early.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Data;

using WSBKernel;

namespace WCSQLDB
{
    /// <summary>
    /// 添加线程
    /// </summary>
    class AddThread : MyThread
    {
        /// <summary>
        /// Keeps a reference to the caller's list, not a copy, so the list must not change while
        /// run walks it.
        /// </summary>
        public void SetAdd(List<WSCard> vCard, WCSQLDB.WSDBCARD.WSDBCard myCard, Guid CommandID, DBLayer.ReturnAddCard ReturnCallBack)
        {
            m_vCard = vCard;
            m_Card = myCard;
            m_CommandID = CommandID;
            m_RetcallBack = ReturnCallBack;
            m_bAbort = false;
        }

        public override void run()
        {
            WSResult Result;

            int SucessNum = 0;
            int DoneNum = 0;
            float currPercent = 0;
            foreach (WSCard card in m_vCard)
            {
                // DoneNum counts every card, including null or failed ones, and alone decides when
                // the batch ends; SucessNum counts only successful adds and drives the percentage.
                DoneNum++;
                if (card != null)
                {
                    // A null card skips packing but still reaches the add and the callback.
                    card.PackExtraInfo();
                }
                // Once m_bAbort is set, the remaining cards are counted but neither added nor
                // reported, so no COMMAND_FINISH arrives.
                if (!m_bAbort)
                {
                    using (WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null))
                    {
                        myDBCard.m_Card = card;//---注意：必须这样才能传递进去，否则的话只能传递地址了，因而多次传函数调用呢
                        // The percentage before the add reflects earlier successes only; for four
                        // cards where the second fails, the reports are 25, 25, 50 and 75 percent,
                        // the last with COMMAND_FINISH.
                        currPercent = ((float)SucessNum / m_vCard.Count) * 100;
                        Result = m_Card.AddCard(myDBCard);

                        // The callback takes the card by ref, so a local copy is passed and the
                        // loop variable is never replaced.
                        WSCard RetCard = card;
                        if (!Result.Success)
                        {
                            //-添加失败: the last card ends the batch even when it fails
                            m_RetcallBack(m_CommandID, ref RetCard, DoneNum < m_vCard.Count ? SQLCommandState.COMMAND_NOT_FINISH : SQLCommandState.COMMAND_FINISH, currPercent);
                        }
                        else
                        {
                            SucessNum++;
                            currPercent = ((float)SucessNum / m_vCard.Count) * 100;
                            //-添加成功
                            if (DoneNum < m_vCard.Count)
                                m_RetcallBack(m_CommandID, ref RetCard, SQLCommandState.COMMAND_NOT_FINISH, currPercent);
                            else if (DoneNum == m_vCard.Count)
                                m_RetcallBack(m_CommandID, ref RetCard, SQLCommandState.COMMAND_FINISH, currPercent);
                        }
                    }
                }
            }
        }

        private List<WSCard> m_vCard = null;
        /// <summary>
        /// Database object that performs every add; each card is wrapped in its own short-lived
        /// WSDBCard before being handed to it.
        /// </summary>
        private WCSQLDB.WSDBCARD.WSDBCard m_Card = null;
        private DBLayer.ReturnAddCard m_RetcallBack = null;
        private Guid m_CommandID = Guid.Empty;
    }


    /// <summary>
    /// 建立相应的线程来对数据库进行查询
    /// </summary>
    internal class QueryThread : MyThread
    {
        SQLiteConnection m_SqlConnect = null;
        QueryCondiction m_Query = null;
        DBLayer.ReturnGetCard m_RetcallBack = null;
        Category m_Category;
        Guid m_QueryID;

        /// <summary>
        /// The connection handed in here is closed at the end of run, so it cannot be shared with
        /// other work.
        /// </summary>
        public void SetQuery(SQLiteConnection SqlConnect, QueryCondiction aQuery, Category aCategory, Guid QueryID, DBLayer.ReturnGetCard Retcallback)
        {
            m_Category = aCategory;
            m_SqlConnect = SqlConnect;
            m_Query = aQuery;
            m_RetcallBack = Retcallback;
            m_QueryID = QueryID;
            m_bAbort = false;
        }

        /// <summary>
        /// Lets the owner match a running thread to the query ID its callbacks carry.
        /// </summary>
        public Guid GetQueryID()
        {
            return m_QueryID;
        }

        public override void run()
        {
            WSResult Result = new WSResult();
            List<WSCard> data = new List<WSCard>();
            // The whole WHERE clause is the text of m_Query.ToString(), inserted as is.
            string Condition = "Select * From  CardView Where " + m_Query.ToString() + ";";

            #region 开始查询
            if (m_SqlConnect != null)
            {
                SQLiteCommand commCardList = new SQLiteCommand(Condition, m_SqlConnect);
                commCardList.CommandType = CommandType.Text;
                try
                {
                    //------得到Reader    
                    SQLiteDataReader DataReader = commCardList.ExecuteReader();
                    // ID of the contact whose card is being built; empty means no card has been
                    // started yet.
                    string curID = "";
                    // The abort flag is checked after each row is read, so stopping takes effect
                    // at the next row.
                    while (DataReader.Read() && !m_bAbort)
                    {
                        #region While
                        //--0labelid,1category,2, 3　csID,4, 5　EXTRA_FIELD_　ID, 6　EXTRA_FIELD_　VALUE
                        int LabelID = DataReader.GetInt32(0);
                        string CategoryStr = DataReader.GetString(1);
                        Boolean bDelete = DataReader.GetBoolean(2);
                        string ContactID = DataReader.GetString(3);
                        // Column 4 is not read; column 5 holds the field ID and column 6 its
                        // stored text.
                        int fieldID = DataReader.GetInt32(5);
                        String strField = DataReader.GetString(6);

                        #region 设置联系人信息
                        WSField DBField = new WSField(WCFieldID.ID);
                        DBField.SetValue(ContactID);

                        WSField FieldValue = new WSField((WCFieldID)fieldID);
                        FieldValue.SetStringFromDB(strField);
                        // A new contact ID means the previous card is complete; rows of one
                        // contact must come together, or that contact becomes several cards.
                        if (curID.CompareTo(ContactID) != 0)
                        {
                            #region 保存到数据集中
                            // On the very first row there is no earlier card to hand over.
                            if (curID != "")
                            {
                                //--保存到数据集中
                                if (data.Count > 0)//该十数据库表中的一项名片的完整数据
                                {
                                    WSCard RetCard = data[data.Count - 1];
                                    if (RetCard != null)
                                    {
                                        RetCard.RestoreExtraInfo();
                                    }
                                    // Cards are reported one contact late: for contacts A, B, C, A
                                    // goes out with COMMAND_START when B's first row appears, B
                                    // with COMMAND_NOT_FINISH when C's appears, and C with
                                    // COMMAND_FINISH after the loop; a single contact only ever
                                    // gets COMMAND_FINISH.
                                    if (data.Count == 1)
                                        m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_START);
                                    else
                                        m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_NOT_FINISH);
                                }
                            }

                            #endregion
                            #region 新建立名片
                            // A card is created from the first row of its contact: ID field,
                            // label, categories with names looked up in m_Category, then that
                            // row's field.
                            WSCard CurrCard = new WSCard(CARD_USE_FOR.LIST_CARD);
                            CurrCard.LabelID = (WCLabelID)LabelID;
                            CurrCard.SetField(ref DBField);
                            CurrCard.Category.FromDBString(CategoryStr);
                            for (int i = 0; i < CurrCard.Category.Count; i++)
                            {
                                string CategoryName = m_Category.GetCategoryName(CurrCard.Category[i].ID);
                                CurrCard.Category[i].Name = CategoryName;
                            }
                            #endregion
                            #region 添加每一个属性
                            CurrCard.SetField(ref FieldValue);
                            #endregion
                            data.Add(CurrCard);
                            curID = ContactID;
                        }
                        else
                        {
                            // Later rows of the same contact only add their field to the card
                            // being built.
                            data[data.Count - 1].SetField(ref FieldValue);
                        }
                        #endregion
                        #endregion
                    }
                    DataReader.Close();

                    // On abort the card still being built is never reported; the caller only
                    // receives COMMAND_SUSPEND with a null card.
                    if (m_bAbort)
                    {
                        WSCard RetCard = null;
                        m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_SUSPEND);
                    }
                    else
                    {
                        if (data.Count > 0)
                        {
                            WSCard RetCard = data[data.Count - 1];
                            if (RetCard != null)
                            {
                                // Extra info is restored just before each card is handed out, on
                                // this path and on the earlier hand-over path alike.
                                RetCard.RestoreExtraInfo();
                            }
                            m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_FINISH);
                        }
                        else
                        {
                            // No card matched: the caller still learns that the query is over.
                            WSCard RetCard = null;
                            m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_FINISH);
                        }
                    }

                    Result.Success = true;
                }
                catch (System.Exception ex)
                {
                    Result.Success = false;
                    Result.RetMsg = ex.Message;
                    Result.RetCode = -1;
                    // A failed query stops as a suspended one does, so the caller does not wait
                    // for it; no card comes with it.
                    WSCard RetCard = null;
                    m_RetcallBack(m_QueryID, ref RetCard, SQLCommandState.COMMAND_SUSPEND);
                }
                // The connection is the query's own, so it ends with the query.
                m_SqlConnect.Close();
            }
            #endregion
        }
    }

}
