/*
 * Wraps SQLite database files behind a facade that returns WSResult values for card records. Each
 * file opened through OpenDB gets a fresh Guid and joins a list, and nearly every public method
 * finds that Guid with GetDB and forwards the call to the matching SQLiteDB. When no database
 * matches, the method instead returns a WSResult with eDatabaseNotInstanced and "DataBase is not
 * opened". Query text is built in steps: InitialQueryCondiction clears the label filter,
 * SetQueryLabelID adds labels, SetQueryCondiction and QuseryCondictionBinding make and join
 * conditions, and CompleteQueryCondiction adds the label filter before the text reaches GetCard or
 * GetCardNumber. A single transaction field is handed by reference to whichever database a
 * transaction call names. The checked AddCard either updates a stored card or inserts a new one,
 * judging by card ID and modification time or by matching names.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using WSBKernel;
using WSBUtility;

namespace WCSQLDB
{
    /// <summary>
    /// Carries the outcome of a call: a Success flag, a numeric RetCode and a message. A new
    /// instance has Success false, RetCode 0 and null strings, so any path that returns it without
    /// setting fields reports failure with code 0.
    /// </summary>
    public class WSResult
    {
        private bool successField;
        private int retCodeField;
        private string retMsgField;
        private string reservedField;
        public bool Success
        {
            get
            {
                return this.successField;
            }
            set
            {
                this.successField = value;
            }
        }
        public int RetCode
        {
            get
            {
                return this.retCodeField;
            }
            set
            {
                this.retCodeField = value;
            }
        }
        public string RetMsg
        {
            get
            {
                return this.retMsgField;
            }
            set
            {
                this.retMsgField = value;
            }
        }
        public string Reserved
        {
            get
            {
                return this.reservedField;
            }
            set
            {
                this.reservedField = value;
            }
        }
    }

    public class DBLayer
    {
        #region DBLayer
        /// <summary>
        /// Every database opened through OpenDB. GetDB searches it by DBid, and only CloseDB
        /// removes entries.
        /// </summary>
        private List<SQLiteDB> m_DBList = null;
        /// <summary>
        /// Used here only by CreateDB to create a file. Each opened file gets its own SQLiteDB
        /// instance in OpenDB.
        /// </summary>
        private SQLiteDB m_DB = null;
        private List<DBLabel> m_vDBLabel = null;
        private EnviObj m_EnviObj;
        /// <summary>
        /// One transaction handle, passed by reference into whichever SQLiteDB a transaction call
        /// names. It is therefore shared by all open databases rather than kept per file.
        /// </summary>
        private SQLiteTransaction m_Sql_Tran = null;
        //查詢條件
        private string m_Query = "";
        /// <summary>
        /// Label filter filled by SetQueryLabelID, cleared by InitialQueryCondiction and read by
        /// CompleteQueryCondiction. Entries keep the order in which they were added.
        /// </summary>
        private List<WCLabelID> m_vLabelID;

        /// <summary>
        /// Returns the field's list reference as is, not a copy.
        /// </summary>
        public List<DBLabel> GetDBList()
        {
            return m_vDBLabel;
        }
        //Constructor
        public DBLayer(EnviObj envirObj)
        {
            // The envirObj given by reference to SQLiteDB is the constructor parameter. Because
            // m_EnviObj is assigned after that call, it receives whatever value SQLiteDB left in
            // the parameter.
            m_DBList = new List<SQLiteDB>();
            m_DB = new SQLiteDB(ref envirObj);
            m_Query = "";
            m_vLabelID = new List<WCLabelID>();
            m_EnviObj = envirObj;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal; for example
        /// it's becomes it''s. A null value is returned unchanged.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        //創建資料庫
        public WSResult CreateDB(string szFolder, string szFileName, List<DBLabel> vDBLabel, out Guid DBid)
        {
            // DBid stays Guid.Empty unless both creating the file and opening it succeed.
            DBid = Guid.Empty;

            WSResult wsRet = new WSResult();
            if (m_DB != null)
            {
                // The new file is then opened at folder + backslash + file name. That step
                // registers it in m_DBList and checks its categories against vDBLabel.
                wsRet = m_DB.CreateFile(szFolder, szFileName, vDBLabel);
                if (wsRet.Success)
                {
                    // 創建成功後，開啟 DB 檔
                    wsRet = OpenDB(szFolder + "\\" + szFileName, vDBLabel, true, out DBid);
                }
            }
            else
            {
                wsRet.Success = false;
                wsRet.RetCode = (int)RT_CODE.RTC_DB_INITIAL_FAILED;
                wsRet.RetMsg = "DB initial failed";
            }
            return wsRet;
        }
        /// <summary>
        /// Checks that every category in the given labels exists in the opened database. RetCode is
        /// set to eVersionIncorrect at the first one that is missing.
        /// </summary>
        private WSResult IsDBLabelMatch(Guid DBid, List<DBLabel> vDBLabel)
        {
            WSResult wsRet = new WSResult();
            // With an empty vDBLabel, or labels whose Count is zero, the loops never run and the
            // default result is returned, with Success false and RetCode 0.
            foreach (DBLabel dblabel in vDBLabel)
            {
                for (int i = 0; i < dblabel.Count; ++i)
                {
                    WCSpecCategory category = dblabel[i];
                    // OpenDB adds the database to m_DBList before calling this method, which is
                    // why this lookup finds it.
                    SQLiteDB db = GetDB(DBid);
                    if (!db.category.IsCategoryExist(category.ToString()))
                    {
                        wsRet.Success = false;
                        //Category ID is not matched
                        wsRet.RetCode = (int)SQLCommandState.eVersionIncorrect;
                        wsRet.RetMsg = "Database version is not match.";
                        return wsRet;
                    }
                    else
                        wsRet.Success = true;
                }
            }
            return wsRet;
        }

        //開啟DB
        public WSResult OpenDB(string szFileName, List<DBLabel> vDBLabel, bool bForceOpen, out Guid DBid)
        {
            // A fresh SQLiteDB is made for each file, so several files can be open at once, each
            // under its own Guid.
            SQLiteDB new_db = new SQLiteDB(ref m_EnviObj);
            WSResult wsRet = new_db.OpenFile(szFileName);
            DBid = Guid.Empty;
            if (wsRet.Success)
            {
                // The Guid is assigned and the database added to m_DBList before the label check.
                // The database stays registered, and DBid is returned, even when IsDBLabelMatch
                // reports eVersionIncorrect; only CloseDB takes it out again.
                DBid = Guid.NewGuid();
                new_db.DBid = DBid;
                m_DBList.Add(new_db);
                wsRet = IsDBLabelMatch(DBid, vDBLabel);

            }
            return wsRet;
        }
        public SQLiteDB GetDB(Guid DBid)
        {
            // Linear search that returns the first entry with the same DBid. It returns null when
            // nothing matches, for example for the Guid.Empty left by a failed open.
            SQLiteDB db = null;
            foreach (SQLiteDB tarDB in m_DBList)
            {
                if (tarDB.DBid == DBid)
                {
                    db = tarDB;
                    break;
                }
            }

            return db;
        }
        //關閉DB
        public bool CloseDB(Guid DBid)
        {
            // Returns false for an unknown DBid. Otherwise the file is closed first and then taken
            // out of the list.
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                db.CloseFile();
                m_DBList.Remove(db);
                return true;
            }
            else
            {
                return false;
            }
        }

        public WSResult BeginTransaction(Guid DBid)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // m_Sql_Tran is passed by reference so the SQLiteDB can store the transaction it
                // starts. EndTransaction and Rollback pass the same field back later.
                return db.BeginTransaction(ref m_Sql_Tran);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }


        public WSResult EndTransaction(Guid DBid)
        {
            SQLiteDB db = GetDB(DBid);

            if (db != null)
            {
                // Receives the handle that BeginTransaction stored. The field is shared, so this
                // is the handle from the last BeginTransaction call, whichever DBid that call
                // named.
                return db.EndTransaction(ref m_Sql_Tran);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }

        public WSResult Rollback(Guid DBid)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // Like EndTransaction, this needs the handle set by an earlier BeginTransaction.
                return db.Rollback(ref m_Sql_Tran);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }

        }

        public void InitialQueryCondiction()
        {
            // Call this before building a new query, so labels from an earlier query do not carry
            // into CompleteQueryCondiction.
            m_Query = "";
            m_vLabelID.Clear();
        }
        public void SetQueryLabelID(WCLabelID aLabelID)
        {
            // Each flag set in aLabelID is added in the fixed order Contact, Organization, MyName,
            // CategoryName; for example, Contact | MyName adds two entries. Duplicates are not
            // removed, so calling this twice with the same flag lists that label twice.
            if ((aLabelID & WCLabelID.Contact) != 0)
            {
                m_vLabelID.Add(WCLabelID.Contact);
            }
            if ((aLabelID & WCLabelID.Organization) != 0)
            {
                m_vLabelID.Add(WCLabelID.Organization);
            }
            if ((aLabelID & WCLabelID.MyName) != 0)
            {
                m_vLabelID.Add(WCLabelID.MyName);
            }
            if ((aLabelID & WCLabelID.CategoryName) != 0)
            {
                m_vLabelID.Add(WCLabelID.CategoryName);
            }

        }

        public QueryCondiction SetQueryCondiction(WSField aField, Compare_Condiction compare)
        {
            // Returns null when aField is null. Otherwise the condition text comes from
            // SetCondiction on an instance created with null text.
            if (aField != null)
            {
                QueryCondiction DBQuery = new QueryCondiction(null);
                DBQuery.SetCondiction(aField, compare);
                return DBQuery;
            }
            return null;
        }

        public QueryCondiction QuseryCondictionBinding(QueryCondiction condiction1, QueryCondiction condiction2, Binding_Method method)
        {
            // The result stays null when either input is null, or when method is neither
            // AND_METHOD nor OR_METHOD.
            QueryCondiction DBQuery = null;
            if (condiction1 != null && condiction2 != null)
            {
                // An empty side is dropped: binding an empty condition with a non-empty one
                // returns the non-empty object itself, not a copy.
                if (condiction1.ToString().Length <= 0)
                    DBQuery = condiction2;
                else if (condiction2.ToString().Length <= 0)
                    DBQuery = condiction1;
                else
                {
                    if (method == Binding_Method.AND_METHOD)
                    {
                        // The two sides are joined without parentheses, so conditions A and B
                        // joined with AND give "A AND B". When such a result is bound again, SQL's
                        // rule that AND binds tighter than OR applies to the flat text.
                        DBQuery = new QueryCondiction(condiction1.ToString() + " AND " + condiction2.ToString());
                    }
                    else if (method == Binding_Method.OR_METHOD)
                    {
                        DBQuery = new QueryCondiction(condiction1.ToString() + " OR " + condiction2.ToString());
                    }
                }
            }
            return DBQuery;
        }


        public QueryCondiction CompleteQueryCondiction(QueryCondiction condiction)
        {
            // Returns null only when the condition is null and no label has been set.
            QueryCondiction DBQuery = null;
            string szQuery;

            if (condiction != null)
            {
                if (m_vLabelID.Count == 1)
                {
                    // Label values go in as quoted integers. With one label n and condition C this
                    // yields "LabelID = 'n' And C", or just "LabelID = 'n'" when C's text is
                    // empty.
                    szQuery = "LabelID = '" + (int)m_vLabelID[0] + "'";
                    if (condiction.ToString().Length > 0)
                    {
                        szQuery += " And ";
                        szQuery += condiction.ToString();
                    }
                    DBQuery = new QueryCondiction(szQuery);
                }
                else if (m_vLabelID.Count > 1)
                {
                    szQuery = "";
                    szQuery += "(";
                    foreach (WCLabelID ID in m_vLabelID)
                    {
                        String TempString;
                        TempString = "LabelID = '" + (int)ID + "'";
                        // szQuery starts as "(", so a Length above 1 means a term is already there
                        // and " or " is needed. Labels a and b with condition C give "(LabelID =
                        // 'a' or LabelID = 'b')  And C".
                        if (szQuery.Length > 1)
                            szQuery += " or ";
                        szQuery += TempString;
                    }
                    szQuery += ") ";
                    szQuery += " And ";
                    szQuery += condiction.ToString();
                    DBQuery = new QueryCondiction(szQuery);
                }
                else
                {
                    // With no labels, the condition text is reused unchanged in a new
                    // QueryCondiction.
                    szQuery = condiction.ToString();
                    DBQuery = new QueryCondiction(szQuery);
                }
            }
            else
            {
                if (m_vLabelID.Count == 1)
                {
                    // Without a condition, the filter adds bDelete = 0 so that only cards not
                    // flagged as deleted match. The branches above leave any bDelete test to the
                    // caller's condition.
                    szQuery = "LabelID = '" + (int)m_vLabelID[0] + "'";
                    szQuery += " And bDelete = 0 ";
                    DBQuery = new QueryCondiction(szQuery);
                }
                else if (m_vLabelID.Count > 1)
                {
                    szQuery = "";
                    foreach (WCLabelID ID in m_vLabelID)
                    {
                        String TempString;
                        TempString = "LabelID = '" + (int)ID + "'";
                        if (szQuery.Length > 0)
                            szQuery += " or ";
                        szQuery += TempString;
                        // Each label term carries its own " And bDelete = 0 ", and terms are
                        // joined by " or ". Since AND binds tighter, labels a and b give "LabelID
                        // = 'a' And bDelete = 0  or LabelID = 'b' And bDelete = 0 ".
                        szQuery += " And bDelete = 0 ";
                    }
                    DBQuery = new QueryCondiction(szQuery);
                }
            }
            return DBQuery;
        }

        //取得cards數
        public WSResult GetCardNumber(Guid DBid, QueryCondiction aQuery, ref int number)
        {
            // number is zeroed first, so it reads 0 when the database is not open.
            number = 0;
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.GetCardNumber(aQuery, ref number);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }

        }
        // 取得特定類別下的卡片數
        public WSResult GetCardNumber(Guid DBid, int LabelID, string CategoryID, ref int number)
        {
            number = 0;
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // This overload counts by label and category ID instead of by a QueryCondiction.
                return db.GetCardNumber(LabelID, CategoryID, ref number);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }

        public void SuspendQuery(Guid DBid, Guid QueryID)
        {
            // The method returns nothing, so an unknown DBid gives the caller no signal. QueryID
            // is the ID produced by the callback overload of GetCard.
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                db.SuspendQuery(QueryID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
        }
        /// <summary>
        /// Callback for the asynchronous GetCard. It receives the query ID, the card by reference
        /// and the SQLCommandState of the query.
        /// </summary>
        public delegate void ReturnGetCard(Guid CommandID, ref WSCard aCard, SQLCommandState state);
        public WSResult GetCard(Guid DBid, QueryCondiction aQuery, out List<WSCard> vCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.GetCard(aQuery, out vCard);
            }
            else
            {
                // vCard is null, not an empty list, when the database is not open.
                vCard = null;
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        public WSResult GetCard(Guid DBid, QueryCondiction aQuery, out Guid QueryID, DBLayer.ReturnGetCard Retcallback)
        {
            WSResult retResult;
            SQLiteDB db = GetDB(DBid);
            // A new QueryID is made before the lookup, so the caller gets a non-empty ID even when
            // the database is not open. When the database is open, this ID goes to SQLiteDB and
            // can later be passed to SuspendQuery.
            QueryID = Guid.NewGuid();

            if (db != null)
            {
                retResult = db.GetCard(aQuery, QueryID, Retcallback);
            }
            else
            {
                retResult = new WSResult();
                retResult.Success = false;
                retResult.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                retResult.RetMsg = "DataBase is not opened";
            }
            return retResult;
        }
        public WSResult ModifyCardCategory(Guid DBid, WSCard aCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // The card's time is updated only when the database is open, and before the
                // category change is written.
                aCard.UpdateTime(false);
                return db.ModifyCardCategory(aCard);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        public WSResult ModifyCardFields(Guid DBid, WCLabelID LabelID, string CardID, List<WSField> vField)
        {
            WSResult ws = new WSResult();
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // The label enum is cast to its integer value for SQLiteDB.
                ws = db.ModifyCardFields((int)LabelID, CardID, vField);
            }
            else
            {
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
            return ws;
        }

        //Query By conditions
        public WSResult GetCardList(Guid DBid, int LabelID, string CategoryID, out List<string> VCardID)
        {
            WSResult ws = new WSResult();
            SQLiteDB db = GetDB(DBid);
            // VCardID starts as an empty list, so an unopened database yields an empty list rather
            // than null, unlike GetCard.
            VCardID = new List<string>();
            if (db != null)
            {
                ws = db.GetCardList(LabelID, CategoryID, out VCardID);
            }
            else
            {
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
            return ws;
        }
        public WSResult GetDelectCardList(Guid DBid, int LabelID, out List<string> VCardID)
        {
            WSResult ws = new WSResult();
            SQLiteDB db = GetDB(DBid);
            // Same as GetCardList: the out list is empty, not null, when the database is not open.
            VCardID = new List<string>();
            if (db != null)
            {
                ws = db.GetDelectCardList(LabelID, out VCardID);
            }
            else
            {
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
            return ws;
        }
        #endregion
        #region WSCard Function

        /// <summary>
        /// bCheckID compares the card with stored cards of the same ID and label, and the later
        /// LastModifytime wins. bCheckDual looks for a stored card with the same first and last
        /// name and overwrites it. With neither flag the card is simply added. The ID check returns
        /// before the name check whenever it finds cards or fails.
        /// </summary>
        public WSResult AddCard(Guid DBid, WSCard aCard, bool bCheckDual, bool bCheckID)
        {
            WSResult ws = new WSResult();
            SQLiteDB db = GetDB(DBid);
            if (aCard != null)
                aCard.PackExtraInfo();
            if (db != null)
            {
                if (bCheckID)
                {
                    // Counts recycled copies (bDelete = 1) with this ID and label; the full SELECT
                    // statement is passed as the condition text. Any such copy is handed to
                    // DeleteCard before the lookup below, which has no bDelete filter.
                    string szQuery = "Select * From CardView Where ContactID = '" + EscapeSqlValue(aCard.CardID) + "' and LabelID = '" + (int)aCard.LabelID + "' and bDelete = 1";
                    QueryCondiction tempQuery = new QueryCondiction(szQuery);
                    int number = 0;
                    db.GetCardNumber(tempQuery, ref number);//取得 回收卡片 數目
                    if (number > 0)
                        db.DeleteCard(aCard.CardID, (int)aCard.LabelID);
                    szQuery = "ContactID = '" + EscapeSqlValue(aCard.CardID) + "' and LabelID = '" + (int)aCard.LabelID + "'";
                    QueryCondiction aQuery = new QueryCondiction(szQuery);
                    List<WSCard> vCards = null;
                    ws = db.GetCard(aQuery, out vCards);
                    if (ws.Success && vCards.Count > 0)
                    {
                        // Finds the newest stored copy. index moves only on a strictly later time:
                        // times 10:00, 12:00, 11:00 give index 1, and on equal times the earlier
                        // index stays. The initial Now value is replaced at i == 0.
                        int index = 0;
                        DateTime theLastDataTime = System.DateTime.Now;
                        for (int i = 0; i < vCards.Count; ++i)
                        {
                            if (i == 0)
                            {
                                theLastDataTime = vCards[i].LastModifytime;
                            }
                            else
                            {
                                if (theLastDataTime < vCards[i].LastModifytime)
                                {
                                    theLastDataTime = vCards[i].LastModifytime;
                                    index = i;
                                }
                            }
                        }
                        // The incoming card overwrites the stored one only when it is strictly
                        // newer. Otherwise nothing is written and Success is still true, so
                        // callers must read RetMsg to tell the two outcomes apart.
                        if (vCards[index].LastModifytime < aCard.LastModifytime)
                        {
                            return db.SetCard(aCard);
                        }
                        else
                        {
                            ws.Success = true;
                            ws.RetMsg = "Last modified time is not lastest.";
                            return ws;
                        }
                    }
                    // A failed lookup is logged and returned. A successful lookup that finds no
                    // cards falls through to the name check or to a plain add.
                    if (!ws.Success)
                    {
                        WSLog.WriteLog(m_EnviObj, "SQLiteDB", LOG_LEVEL.MSG_ERROR, ws.RetMsg);
                        return ws;
                    }
                }
                if (bCheckDual)
                {
                    // Each string collects an OR list of quoted terms, skipping empty values.
                    // First names Ann and Bo, for example, give " Value = 'Ann'  Or  Value = 'Bo'
                    // ".
                    string szFirstName = "";
                    string szLastName = "";
                    string szOrgName = "";
                    string szMailName = "";

                    //名
                    for (int i = 0; i < aCard.Name.Count; i++)
                    {
                        if (aCard.Name[i].FirstName.Length > 0)
                        {
                            if (szFirstName.Length > 0)
                                szFirstName += " Or ";
                            szFirstName += " Value = '" + EscapeSqlValue(aCard.Name[i].FirstName) + "' ";
                        }
                    }
                    //姓
                    for (int i = 0; i < aCard.Name.Count; i++)
                    {
                        if (aCard.Name[i].LastName.Length > 0)
                        {
                            if (szLastName.Length > 0)
                                szLastName += " Or ";
                            szLastName += " Value = '" + EscapeSqlValue(aCard.Name[i].LastName) + "' ";
                        }
                    }
                    //機構名稱
                    for (int i = 0; i < aCard.Organization.Count; i++)
                    {
                        if (aCard.Organization[i].Company.Length > 0)
                        {
                            if (szOrgName.Length > 0)
                                szOrgName += " Or ";
                            szOrgName += " Value = '" + EscapeSqlValue(aCard.Organization[i].Company) + "' ";
                        }
                    }
                    //mail
                    for (int i = 0; i < aCard.EMail.Count; i++)
                    {
                        // E-mail entries are compared by their ToString text.
                        if (aCard.EMail[i].ToString().Length > 0)
                        {
                            if (szMailName.Length > 0)
                                szMailName += " Or ";
                            szMailName += " Value = '" + EscapeSqlValue(aCard.EMail[i].ToString()) + "' ";
                        }
                    }
                    string szQuery = "";
                    // The database query is built only when the card has a first or last name, and
                    // a card without one matches nothing and is added. Company and e-mail terms are
                    // added as extra OR branches after the name term.
                    if (szFirstName.Length > 0 || szLastName.Length > 0)
                    {      //名姓			
                        if (szFirstName.Length > 0 && szLastName.Length > 0)
                            szQuery = "Select * From CardView Where LabelID = '" + (int)aCard.LabelID + "' And bDelete = 0 And (FieldType = '" + (int)WSFieldType.TypeName + "' and " + szFirstName + ")  Or (FieldType = '" + (int)WSFieldType.TypeName1 + "' and " + szLastName + ") ";
                        else
                        {
                            if (szFirstName.Length > 0)
                                szQuery = "Select * From CardView Where LabelID = '" + (int)aCard.LabelID + "' And bDelete = 0 And (FieldType = '" + (int)WSFieldType.TypeName + "' and " + szFirstName + ") ";
                            else
                            {
                                if (szLastName.Length > 0)
                                    szQuery = "Select * From CardView Where LabelID = '" + (int)aCard.LabelID + "' And bDelete = 0 And  (FieldType = '" + (int)WSFieldType.TypeName1 + "' and " + szLastName + ") ";
                            }
                        }
                        //機構名稱
                        if (szOrgName.Length > 0)
                            szQuery += " Or (FieldType = '" + (int)WSFieldType.TypeOrganization + "' and " + szOrgName + ") ";
                        //mail
                        if (szMailName.Length > 0)
                        {
                            // The same e-mail list is tried against three field types, so an
                            // address stored under any of them is found.
                            szQuery += " Or (FieldType = '" + (int)WSFieldType.TypeEmail + "' and " + szMailName + ") ";
                            szQuery += " Or (FieldType = '" + (int)WSFieldType.TypeEmailType + "' and " + szMailName + ") ";
                            szQuery += " Or (FieldType = '" + (int)WSFieldType.TypeEmailDisp + "' and " + szMailName + ") ";
                        }
                        if (szQuery.Length > 0)
                        {
                            List<FieldData> vFields = null;
                            // GetDuplicateInfo returns the matching field rows; each row's
                            // FieldType and ContactID are read below.
                            ws = db.GetDuplicateInfo(szQuery, out vFields);
                            if (ws.Success)
                            {
                                List<string> vszFirstName = new List<string>();
                                List<string> vszLastName = new List<string>();
                                List<string> vszOrgName = new List<string>();
                                List<string> vszMailName = new List<string>();
                                //分類
                                foreach (FieldData field in vFields)
                                {
                                    // Sorts the matched ContactIDs by the type of field that
                                    // matched, keeping each ID once per type.
                                    switch (field.FieldType)
                                    {
                                        case (int)WSFieldType.TypeName://名稱
                                            if (!vszFirstName.Contains(field.ContactID))
                                                vszFirstName.Add(field.ContactID);
                                            break;
                                        case (int)WSFieldType.TypeName1://姓				
                                            if (!vszLastName.Contains(field.ContactID))
                                                vszLastName.Add(field.ContactID);
                                            break;
                                        case (int)WSFieldType.TypeOrganization://單位
                                            if (!vszOrgName.Contains(field.ContactID))
                                                vszOrgName.Add(field.ContactID);
                                            break;
                                        case (int)WSFieldType.TypeEmail:
                                        case (int)WSFieldType.TypeEmailType:
                                        case (int)WSFieldType.TypeEmailDisp:
                                            if (!vszMailName.Contains(field.ContactID))//加入mail
                                                vszMailName.Add(field.ContactID);
                                            break;
                                        case (int)WSFieldType.EndTag://結尾
                                            break;
                                    }
                                }
                                // Candidates come from first-name matches when the card has a
                                // first name, and from last-name matches otherwise. The choice
                                // depends only on the two name lists.
                                List<string> vDual = null;
                                if (szFirstName.Length > 0)
                                    vDual = vszFirstName;
                                else
                                {
                                    if (szLastName.Length > 0)
                                        vDual = vszLastName;
                                }
                                List<WSCard> vOldCard = new List<WSCard>();
                                //對比差異性
                                foreach (string ContactID in vDual)
                                {
                                    szQuery = "ContactID = '" + EscapeSqlValue(ContactID) + "' and LabelID = '" + (int)aCard.LabelID + "'";
                                    QueryCondiction aQuery = new QueryCondiction(szQuery);
                                    List<WSCard> vCards = null;
                                    ws = db.GetCard(aQuery, out vCards);
                                    if (ws.Success && vCards.Count > 0)
                                        vOldCard.Add(vCards[0]);
                                }
                                // A stored card counts as a duplicate only if one of its names
                                // equals one of the new card's names in both FirstName and
                                // LastName. Stored Ann Lee matches a new Ann Lee but not Ann Wu,
                                // so a first-name hit alone is not enough.
                                bool ret = false;
                                foreach (WSCard card in vOldCard)
                                {
                                    //檢查名跟姓
                                    for (int key = 0; key < card.Name.Count; key++)
                                    {
                                        if (ret)//found
                                            break;
                                        for (int i = 0; i < aCard.Name.Count; i++)
                                        {
                                            if (card.Name[key].FirstName == aCard.Name[i].FirstName && card.Name[key].LastName == aCard.Name[i].LastName)
                                            {
                                                ret = true;
                                                break;
                                            }
                                        }
                                    }
                                    //found dual 這邊沒辦法分辨重複性而取更新性
                                    if (ret)
                                    {
                                        //更新現有的: the card is written under the stored card's ID
                                        WSField oldID = card.GetField(WCFieldID.ID);
                                        aCard.SetField(ref oldID);
                                        ws = db.SetCard(aCard);
                                        // Only the first matching stored card is updated, and the
                                        // remaining candidates are not checked.
                                        break;
                                    }
                                }
                                if (!ret)
                                {
                                    //加入新的
                                    ws = db.AddCard(aCard);
                                }
                                // A failed write is logged, and its result is returned.
                                if (!ws.Success)
                                    WSLog.WriteLog(m_EnviObj, "SQLiteDB", LOG_LEVEL.MSG_ERROR, ws.RetMsg);
                            }
                            else
                            {
                                // When the duplicate lookup fails, the error is logged and nothing
                                // is added.
                                WSLog.WriteLog(m_EnviObj, "SQLiteDB", LOG_LEVEL.MSG_ERROR, ws.RetMsg);
                                return ws;
                            }
                        }
                    }
                    else
                        ws = db.AddCard(aCard);
                }
                else
                    ws = db.AddCard(aCard);
            }
            else
            {
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
            return ws;
        }
        public WSResult AddCard(Guid DBid, WSCard aCard)
        {
            // Adds the card without ID or duplicate checks. As in the checked overload, packing
            // happens before the open check.
            WSResult ws = new WSResult();
            SQLiteDB db = GetDB(DBid);
            if (aCard != null)
                aCard.PackExtraInfo();
            if (db != null)
            {
                ws = db.AddCard(aCard);
            }
            else
            {
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
            }
            return ws;
        }
        /// <summary>
        /// Progress callback for the batch add. Alongside each card and its state, fPercentage
        /// reports how far the batch has progressed.
        /// </summary>
        public delegate void ReturnAddCard(Guid CommandID, ref WSCard aCard, SQLCommandState state, float fPercentage);
        public WSResult AddCard(Guid DBid, List<WSCard> vCard, DBLayer.ReturnAddCard myDelegate, out Guid CommandID)
        {
            SQLiteDB db = GetDB(DBid);
            // CommandID stays Guid.Empty when the database is not open; otherwise SQLiteDB
            // supplies it. The cards are passed on without PackExtraInfo at this layer.
            CommandID = Guid.Empty;
            if (db != null)
            {
                return db.AddCard(vCard, myDelegate, out CommandID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }

        public WSResult SetCard(Guid DBid, WSCard aCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // Unlike in AddCard, the card is packed only after the database has been found.
                if (aCard != null)
                    aCard.PackExtraInfo();
                return db.SetCard(aCard);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        /// <summary>
        /// The batch update reports progress through the delegate type defined by SQLiteDB. Cards
        /// are not packed here.
        /// </summary>
        public WSResult SetCard(Guid DBid, List<WSCard> vCard, SQLiteDB.ReturnProgressPercentage myDelegate)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.SetCard(vCard, myDelegate);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        public WSResult DeleteCardFromCategory(Guid DBid, WSCard aCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                aCard.UpdateTime(false);//Modified LastModifyTime
                return db.DeleteCardFromCategory(aCard, (int)aCard.LabelID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        public WSResult DeleteCard(Guid DBid, WSCard aCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // WasteCard is called on the caller's object before the database delete, and the
                // delete uses only the card's ID and label. The object is therefore changed even
                // if the delete then fails.
                aCard.WasteCard();
                return db.DeleteCard(aCard.CardID, (int)aCard.LabelID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }

        /// <summary>
        /// Forwarded unchanged, with no time update on the card, unlike ModifyCardCategory and
        /// DeleteCardFromCategory.
        /// </summary>
        public WSResult DeleteCategoryInCard(Guid DBid, WSCard aCard, string CategoryID)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.DeleteCategoryInCard(aCard, CategoryID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        public WSResult RestoreCard(Guid DBid, WSCard aCard)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                // Passes the whole card object on; no packing or time update happens at this
                // layer.
                return db.RestoreCard(aCard);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        /// <summary>
        /// Acts on every card under one label rather than on a single card.
        /// </summary>
        public WSResult RestoreCards(Guid DBid, WCLabelID LabelID)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.RestoreCards(LabelID);
            }
            else
            {
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        #endregion
        #region WSDB Function
        /// <summary>
        /// Returns the category tree for one label through GetCategoryTree. DBTreeview is null when
        /// the database is not open.
        /// </summary>
        public WSResult GetDBTree(Guid DBid, int LabelID, out WCTreeView DBTreeview)
        {
            SQLiteDB db = GetDB(DBid);
            if (db != null)
            {
                return db.GetCategoryTree(LabelID, out DBTreeview);
            }
            else
            {
                DBTreeview = null;
                WSResult ws = new WSResult();
                ws.Success = false;
                ws.RetCode = (int)SQLCommandState.eDatabaseNotInstanced;
                ws.RetMsg = "DataBase is not opened";
                return ws;
            }
        }
        #endregion
    }
}
