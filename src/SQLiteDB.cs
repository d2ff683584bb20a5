/*
 * Keeps one SQLite contact file open and answers card, category, count and recycle requests
 * against it. OpenFile or CreateFile puts a connection in m_SqlConnect, and each query method
 * checks it for null before running SQL built from label and category IDs on the "Contact" table
 * or the "CardView" view. Reads turn rows into ID lists, counts or WSCard objects. Most writes
 * wrap the card in a WSDBCard and pass it to the myCard helper, which was built with this
 * instance. Deleting sets bDelete = 1, so the recycle category is the set of flagged rows and
 * restoring clears that flag through myCard. Long jobs run on threads: a query gets a second
 * SQLiteDB with its own connection, and batch adds run on at most one AddThread at a time.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;	//使用細節請參 http://sqlite.phxsoftware.com/demo/Demo.cs
using System.IO;
using WSBUtility;
using WSBKernel;

namespace WCSQLDB
{
	public class SQLiteDB
	{
		public const string ZEROID = "00000000-0000-0000-0000-000000000000";
		public const string Version = "1.00";

		private EnviObj m_enviObj;
		/// <summary>
		/// Logs only when an environment object was given; the other methods here call
		/// WSLog.WriteLog directly with m_enviObj instead of going through this.
		/// </summary>
		public void WriteLog(string className, LOG_LEVEL level, string OutString)
		{
			if (m_enviObj != null)
				WSLog.WriteLog(m_enviObj, className, level, OutString);
		}

		private string m_DBPath = "";
		/// <summary>
		/// Set by OpenFile, and held by CreateFile only while it builds the schema. Every query
		/// method treats null as "not connected" and returns RetCode_DBNotConnected without
		/// touching SQLite.
		/// </summary>
		private SQLiteConnection m_SqlConnect;
		
		private SQLiteConnection m_QueryConnect;
       
		/// <summary>
		/// Built in the constructor with this instance. GetCard uses it to turn category IDs into
		/// names, GetCategoryTree reads the tree from it, and InitialTable adds the starting
		/// categories through it.
		/// </summary>
		private Category m_Category;
		private WCSQLDB.WSDBCARD.WSDBCard myCard;

		private WCTreeView m_DBTree;

		/// <summary>
		/// Only OpenFile sets this, from the file's ReadOnly attribute. The write methods here do
		/// not consult it.
		/// </summary>
		private bool m_bReadOnly = false;
		public bool bReadOnly { get { return m_bReadOnly; } }
		public string DBPath { get { return m_DBPath; } }

		/// <summary>
		/// Holds the QueryThreads started by the threaded GetCard so that SuspendQuery can find one
		/// by its query ID.
		/// </summary>
		private List<QueryThread> m_QueryPool;

		/// <summary>
		/// The single batch-add thread. It is replaced only after the previous one has finished, so
		/// at most one batch runs at a time.
		/// </summary>
		private AddThread m_AddThread = null;

		private Guid m_DBid;
		public Guid DBid { get { return m_DBid; } set { m_DBid = value; } }

		public SQLiteConnection SqlConnect { get { return m_SqlConnect; } }
		public Category category { get { return m_Category; } }

		/// <summary>
		/// iPercentage runs from 0 to 100. bOK tells whether the card just written succeeded.
		/// </summary>
		public delegate void ReturnProgressPercentage(uint iPercentage, bool bOK);

		/// <summary>
		/// Opens no connection; OpenFile or CreateFile must run before any query. Category and
		/// myCard get this instance so they can reach its connection.
		/// </summary>
		public SQLiteDB(ref EnviObj enviObj)
		{
			m_Category = new Category(this, null);
			myCard = new WCSQLDB.WSDBCARD.WSDBCard(this);
			m_enviObj = enviObj;
			m_QueryPool = new List<QueryThread>();
		}
		/// <summary>
		/// Drops references only. The connection is not closed here; CloseFile does that.
		/// </summary>
		~SQLiteDB()
		{
			m_enviObj = null;
			m_SqlConnect = null;
			m_QueryConnect = null;
			myCard = null;
			m_DBTree = null;
			m_AddThread = null;
			m_QueryPool.Clear();
			m_QueryPool = null;
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
		/// becomes O''Neil. A null input stays null.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Counts undeleted rows for this label and contact. ExCuteComand resets the count to 0
		/// first, so a failed query also reads as "not there".
		/// </summary>
		private bool IsCardExist(string CardID, int LabelID)
		{
			Int32 nRel = 0;
			string sql = "Select count(*) From Contact Where LabelID = '" + LabelID + "' And ContactID = '" + EscapeSql(CardID) + "' And bDelete = 0";
			ExCuteComand(sql, out nRel);
			if (nRel > 0)	return true;
			else			return false;
		}

		#region 提供外部存取的函式

		/// <summary>
		/// The WSResult from GetCategoryTree is dropped, so a failure shows up only as a null or
		/// empty tree.
		/// </summary>
		public WCTreeView GetDBTree(int LabelID)
		{
			WCTreeView DBTreeView = null;

			GetCategoryTree(LabelID, out DBTreeView);

			return DBTreeView;
		}

		#region GetCardList 得到DB中某個Category下Card的CardID
		/// <summary>
		/// Root lists every undeleted contact of the label, and Recycle hands off to
		/// GetDelectCardList. Any other ID is matched as a substring of the stored CategoryID
		/// string, which holds all of a card's categories. For example, ID "ab" matches a row
		/// storing "xab;yz". VCardID is never null and may be partly filled if reading throws.
		/// </summary>
		public WSResult GetCardList(int LabelID, string CategoryID, out List<string> VCardID)
		{
			WSResult rel = new WSResult();

			string sql = "";
			VCardID = new List<string>();

			//是Root
			if (WCSpecCategory.IsRoot(CategoryID))
			{
				sql = "Select ContactID From Contact Where LabelID = '" + LabelID + "' And bDelete = 0";
			}
			else if (WCSpecCategory.IsRecycle(CategoryID))
			{
				//recycle
                return GetDelectCardList(LabelID, out VCardID);
			}
			else
			{
				sql = "Select ContactID From Contact Where LabelID = '" + LabelID + "' And CategoryID like '%" + EscapeSql(CategoryID) + "%' And bDelete = 0";
			}

			if (m_SqlConnect != null)
			{
				SQLiteCommand sqlReader_Command = new SQLiteCommand(sql, m_SqlConnect);
				sqlReader_Command.CommandType = CommandType.Text;

				try
				{
					SQLiteDataReader sqlReader = sqlReader_Command.ExecuteReader();

					string contactid = "";
					while (sqlReader.Read())
					{
						contactid = sqlReader.GetString(0);
						VCardID.Add(contactid);
					}
					sqlReader.Close();

					rel.Success = true;
				}
				catch (Exception ex)
				{
					rel.Success = false;
					rel.RetMsg = ex.Message;
					rel.RetCode = RetCodeDef.RetCode_Unknow;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				rel.RetMsg = "Db isn't connected.";
			}
			return rel;

		}
		#endregion

		#region GetDelectCardList 得到Recycle中的Card CardID
        /// <summary>
        /// Lists the contacts of the label that are flagged bDelete = 1; these make up the recycle
        /// category.
        /// </summary>
        public WSResult GetDelectCardList(int LabelID, out List<string> VCardID)
        {
            WSResult rel = new WSResult();
            VCardID = new List<string>();

            string sql = "Select ContactID From Contact Where LabelID = '" + LabelID.ToString() + "' And bDelete = 1";

            if (m_SqlConnect != null)
            {
                SQLiteCommand sqlReader_Command = new SQLiteCommand(sql, m_SqlConnect);
                sqlReader_Command.CommandType = CommandType.Text;

                try
                {
                    SQLiteDataReader sqlReader = sqlReader_Command.ExecuteReader();

                    string contactid = "";
                    while (sqlReader.Read())
                    {
                        contactid = sqlReader.GetString(0);
                        VCardID.Add(contactid);
                    }
                    sqlReader.Close();

                    rel.Success = true;
                }
                catch (Exception ex)
                {
                    rel.Success = false;
                    rel.RetMsg = ex.Message;
                    rel.RetCode = RetCodeDef.RetCode_Unknow;
                    WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
                }
            }
            else
            {
                rel.Success = false;
                rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
                rel.RetMsg = "Db isn't connected.";
                WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
            }

            return rel;
        }
		#endregion

		#region GetCardNumber Category中Contact數量討論:Root,Recycle,其它
		/*
		傳回false，表示查詢失敗
		穿回ture，可再根據number來判斷是否有card存在
		*/
		public WSResult GetCardNumber(QueryCondiction aQuery, ref int number)
		{
			WSResult rel = new WSResult();

			int count = 0;
			rel = ExCuteComand(aQuery.ToString(), out count);
			if (rel.Success)
				number = count;

			return rel;
		}

		/// <summary>
		/// Uses the same Root/Recycle/substring cases as GetCardList, but as Count(*). number is
		/// always assigned, and it is 0 when the count fails.
		/// </summary>
		public WSResult GetCardNumber(int LabelID, string strCategoryID, ref int number)
		{
			WSResult rel = new WSResult();

			string sql;

			//root
			if (WCSpecCategory.IsRoot(strCategoryID))
				sql = "Select Count(*) From Contact Where LabelID = '" + LabelID + "' And bDelete = 0";
			else if (WCSpecCategory.IsRecycle(strCategoryID))
				sql = "Select Count(*) From Contact Where LabelID = '" + LabelID + "' And bDelete = 1";
			else
				sql = "Select Count(*) From Contact Where LabelID = '" + LabelID + "' And CategoryID like '%" + EscapeSql(strCategoryID) + "%' And bDelete = 0";

			int count = 0;
			rel = ExCuteComand(sql, out count);
			number = count;

			return rel;
		}
		#endregion

		/// <summary>
		/// aQuery is pasted after WHERE. Each CardView row carries one field of one contact: column
		/// 0 is the label, 1 the category string, 2 the deleted flag, 3 the contact ID, 5 the field
		/// ID and 6 the value. Column 4 is not read. Consecutive rows with the same contact ID are
		/// merged into one card, so a contact's rows must arrive together; interleaved rows produce
		/// several cards for one contact.
		/// </summary>
		public WSResult GetCard(QueryCondiction aQuery, out List<WSCard> vCard)
		{
			WSResult rel = new WSResult();
			vCard = new List<WSCard>();
			
			string sql = "Select * From  CardView Where " + aQuery.ToString();

			if (m_SqlConnect != null)
			{
				SQLiteCommand sqlReader_Command = new SQLiteCommand(sql, m_SqlConnect);
				sqlReader_Command.CommandType = CommandType.Text;

				try
				{
					SQLiteDataReader sqlReader = sqlReader_Command.ExecuteReader();
					// The last contact ID seen. It starts empty so that the first row opens a new
					// card.
					string strTmp = "";
					Int32 labelid;
					string contactid;
					bool bdel;
					string categoryid;

					int fieldid;
					string strField;

					WSField FieldContactID;
					WSField FieldValue;

					while (sqlReader.Read())
					{
						labelid = sqlReader.GetInt32(0);
						categoryid = sqlReader.GetString(1);
						bdel = sqlReader.GetBoolean(2);
						contactid = sqlReader.GetString(3);
						fieldid = sqlReader.GetInt32(5);
						strField = sqlReader.GetString(6);
						
						FieldContactID = new WSField(WCFieldID.WCFieldID_CONTACT_ID);
						FieldContactID.SetValue(contactid);

						FieldValue = new WSField((WCFieldID)fieldid);
						FieldValue.SetStringFromDB(strField);
						//加field,要先檢查有沒有這個contact
						if (strTmp.CompareTo(contactid) != 0 )
						{
                            WSCard temp_Card = new WSCard(CARD_USE_FOR.CARD_USE_FOR_QUERY);
							temp_Card.LabelID = (WCLabelID)labelid;
							temp_Card.SetField(ref FieldContactID);
							temp_Card.Category.FromDBString(categoryid);
							for (int i = 0; i < temp_Card.Category.Count; i++)
							{
								string name = m_Category.GetCategoryName(temp_Card.Category[i].ID);
								temp_Card.Category[i].Name = name;
							}
							temp_Card.SetField(ref FieldValue);

							vCard.Add(temp_Card);
							strTmp = contactid;
						}
						else
							vCard[vCard.Count - 1].SetField(ref FieldValue);
					}
					sqlReader.Close();


					// Runs once per card, after all of its fields have been read.
					foreach (WSCard Card in vCard)
					{
						if (Card != null)
							Card.RestoreExtraInfo();
					}

					rel.Success = true;
				}
				catch (Exception ex)
				{
					rel.Success = false;
					rel.RetMsg = ex.Message;
					rel.RetCode = RetCodeDef.RetCode_Unknow;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				rel.RetMsg = "Db isn't connected.";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
			}


			return rel;

		}

		/// <summary>
		/// Aborts the first live thread with this ID and removes it from the pool. The break
		/// matters: after Remove, the foreach enumerator would throw on its next step. A finished
		/// thread with the ID stays in the pool.
		/// </summary>
		public void SuspendQuery(Guid QueryID)
		{
			foreach (QueryThread t in m_QueryPool)
			{
				if (t.GetQueryID() == QueryID)
				{
					if (t.IsAlive())
					{
						t.Abort();
						m_QueryPool.Remove(t);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Runs the query on its own QueryThread through a connection of its own, since one
		/// connection must not be used from two threads at once, and results come back through
		/// Retcallback. The result is that of opening the query's connection.
		/// </summary>
		public WSResult GetCard(QueryCondiction aQuery, Guid QueryID, DBLayer.ReturnGetCard Retcallback)
		{
			WSResult rel = new WSResult();
			//新建一個Thread去執行
			QueryThread QT = new QueryThread();
			if (QT != null)
			{
				// A separate SQLiteDB opens its own connection on m_DBPath, so OpenFile must
				// already have succeeded on this instance. If the file no longer opens, the thread
				// is never started.
				SQLiteDB queryDB = new SQLiteDB(ref m_enviObj);
				rel = queryDB.OpenFile(m_DBPath);
				if (!rel.Success)
					return rel;
				// The thread gets the second instance's connection and Category, so category names
				// are looked up through that connection too.
				QT.SetQuery(queryDB.SqlConnect, aQuery, queryDB.category, QueryID, Retcallback);
				m_QueryPool.Add(QT);
				QT.start();
			}

			return rel;
		}

		/// <summary>
		/// The WSDBCard wrapper only carries the card and its flag; the work is done by myCard,
		/// which holds this instance.
		/// </summary>
		public WSResult ModifyCardCategory(WSCard aCard)
		{
			WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null);
			myDBCard.m_Card = aCard;
			
			myDBCard.bDel = false;

			return myCard.ModifyCardCategory(myDBCard);
		}
	
		/// <summary>
		/// Needs a positive label and a non-empty ID, and the card must exist undeleted in that
		/// label. Both failures return RetCode_CardNotExist and differ only in RetMsg.
		/// </summary>
		public WSResult ModifyCardFields(int LabelID, string CardID, List<WSField> vField)
		{
			WSResult rel = new WSResult();
			if (LabelID > 0 && CardID.Length > 0)
			{
				if (IsCardExist(CardID, LabelID))
					rel = myCard.ModifyCardFields(CardID, vField);
				else
				{
					rel.Success = false;
					rel.RetCode = RetCodeDef.RetCode_CardNotExist;
					rel.RetMsg = "Card isn't in the Label.";
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_CardNotExist;
				rel.RetMsg = "Modify Card fields error";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
			}

			return rel;
		}

		/// <summary>
		/// The card must pass IsValidate before anything is written. The elapsed time is logged at
		/// information level whether or not the add succeeded.
		/// </summary>
		public WSResult AddCard(WSCard aCard)
		{
			DateTime time1 = DateTime.Now;
			WSResult rel = new WSResult();
			if (!aCard.IsValidate())
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_CardNotExist;
				rel.RetMsg = "WSCard is invalid";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
			WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null);
			myDBCard.m_Card = aCard;
			rel = myCard.AddCard(myDBCard);
			myDBCard = null;
	
			DateTime time2 = DateTime.Now;
			TimeSpan timespan = WSUtility.GetTimeDef(time1, time2);
			WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_INFORMATION, timespan.ToString());
			return rel;
		}

		/// <summary>
		/// Starts a batch only when no AddThread exists or the last one has finished. While one is
		/// still running, the call returns Success false, no RetCode, and CommandID left as
		/// Guid.Empty. Otherwise a new CommandID is made and given to the thread with the callback.
		/// </summary>
		public WSResult AddCard(List<WSCard> vCard, DBLayer.ReturnAddCard myDelegate, out Guid CommandID)
		{
			WSResult rel = new WSResult();
			CommandID = Guid.Empty;

			if (m_AddThread == null)
			{
				m_AddThread = new AddThread();
				CommandID = Guid.NewGuid();
				m_AddThread.SetAdd(vCard, myCard, CommandID, myDelegate);
				m_AddThread.start();
				rel.Success = true;
			}
			else
			{
				if (m_AddThread.IsAlive())
					rel.Success = false;
				else
				{
					m_AddThread = new AddThread();
					CommandID = Guid.NewGuid();
					m_AddThread.SetAdd(vCard, myCard, CommandID, myDelegate);
					m_AddThread.start();
					rel.Success = true;
				}
			}

			return rel;
		}


		/// <summary>
		/// The wrapper is disposed once myCard.SetCard returns.
		/// </summary>
		public WSResult SetCard(WSCard aCard)
		{
			WSResult rel = new WSResult();
			using (WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null))
			{
				myDBCard.m_Card = aCard;
				rel = myCard.SetCard(myDBCard);
			}

			return rel;
		}

		/// <summary>
		/// Writes cards in order and reports after each one. The percentage uses integer division,
		/// so 3 cards report 33, 66, 100. At the first failure the callback gets the last good
		/// percentage with false, and the loop stops. An empty list makes no callbacks and returns
		/// the new WSResult untouched.
		/// </summary>
		public WSResult SetCard(List<WSCard> vCard, ReturnProgressPercentage myDelegate)
		{
			WSResult rel = new WSResult();

			int count = 0;
			UInt32 percentage = 0;
			foreach (WSCard aCard in vCard)
			{
				// A null card skips packing but is still passed on to SetCard.
				if (aCard != null)
					aCard.PackExtraInfo();
				using (WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null)) 
				{
					myDBCard.m_Card = aCard;
					rel = myCard.SetCard(myDBCard);
                    if (!rel.Success) {
						myDelegate(percentage, false);
                        return rel;
                    }
					++count;

					percentage = (UInt32)((count * 100) / vCard.Count);
					myDelegate(percentage, true);
				}
			}
			return rel;
		}

		/// <summary>
		/// Flags the contact as deleted in the label, whatever categories it is in, without first
		/// checking that it exists. Matching no row still counts as success.
		/// </summary>
		public WSResult DeleteCardFromCategory(string CardID, int LabelID)
		{
			WSResult rel;
			string sql = "Update Contact Set bDelete = 1 Where LabelID = '" + LabelID + "' And ContactID = '" + EscapeSql(CardID) + "';";
			rel = ExCuteComand(sql);
			return rel;
		}

		/// <summary>
		/// Unlike the string overload, this one first checks that the card exists undeleted in the
		/// label, then deletes through myCard.
		/// </summary>
		public WSResult DeleteCardFromCategory(WSCard aCard, int LabelID)
		{
			WSResult rel = new WSResult();
			if (IsCardExist(aCard.CardID, LabelID))
			{
				using (WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null))
				{
					myDBCard.m_Card = aCard;
					rel = myCard.DeleteCardFromCategory(myDBCard);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_CardNotExist;
				rel.RetMsg = "Card isn't in the Label.";
			}
			return rel;
		}

		/// <summary>
		/// The existence check uses the card's own LabelID.
		/// </summary>
		public WSResult DeleteCategoryInCard(WSCard aCard, string CategoryID)
		{
			WSResult rel = new WSResult();

			if (IsCardExist(aCard.CardID, (int)aCard.LabelID))
			{
				using (WCSQLDB.WSDBCARD.WSDBCard myDBCard = new WCSQLDB.WSDBCARD.WSDBCard(null))
				{
					myDBCard.m_Card = aCard;
					rel = myCard.DeleteCategoryInCard(myDBCard, CategoryID);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_CardNotExist;
				rel.RetMsg = "Card isn't in the Label.";
			}

			return rel;
		}

		public WSResult DeleteCard(String strCardID, int LabelID)
		{
			WSResult rel = new WSResult();
			List<WSCard> vCard;

			string strQuery = "ContactID = '" + EscapeSql(strCardID) + "'";
			QueryCondiction aQuery = new QueryCondiction(strQuery);
			GetCard(aQuery, out vCard);

			// Deletion is by card ID alone through myCard.DeleteCard; LabelID does not take part.
			rel = myCard.DeleteCard(strCardID);
			return rel;
		}

		/// <summary>
		/// nCount is whatever ExCuteComand reads from the first column of the first returned row,
		/// and 0 when no deleted row matches. The single ID is restored only when it is above zero.
		/// </summary>
		public WSResult RestoreCard(WSCard aCard)
		{
			WSResult rel = new WSResult();

			int nCount = 0;
			QueryCondiction aQuery = new QueryCondiction("Select * From Contact Where bDelete = 1 And LabelID = '" + (int)aCard.LabelID + "' and ContactID = '" + EscapeSql(aCard.CardID) + "';");
			ExCuteComand(aQuery.ToString(), out nCount);
			if (nCount > 0)
			{
				List<string> VCardID = new List<string>();
				VCardID.Add(aCard.CardID);
				rel = myCard.RestoreCards(VCardID);
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_CardNotExist;
				rel.RetMsg = "Contact isn't exist.";
			}

			return rel;
		}


		/// <summary>
		/// Gathers the IDs of every deleted card in the label through GetCard, then restores them
		/// in one call. If GetCard fails, an empty list is passed on.
		/// </summary>
		public WSResult RestoreCards(WCLabelID LabelID)
		{
			WSResult rel = new WSResult();

			List<WSCard> vCard;
			List<string> VCardID = new List<string>();

			QueryCondiction aQuery = new QueryCondiction("bDelete = 1 And LabelID = '" + ((int)LabelID).ToString()+"'");
			GetCard(aQuery, out vCard);

			foreach (WSCard Card in vCard)
				VCardID.Add(Card.CardID);

			rel = myCard.RestoreCards(VCardID);
			return rel;
		}

		/// <summary>
		/// strQuery runs as given and must return CardView's seven columns in order; column 4 is
		/// read as the field type. Only contact ID, field ID, field type and value are kept per
		/// row.
		/// </summary>
		public WSResult GetDuplicateInfo(string strQuery, out List<FieldData> vFieldData)
		{
			WSResult rel = new WSResult();
			vFieldData = new List<FieldData>();

			if (m_SqlConnect != null)
			{
				SQLiteCommand sqlReader_Command = new SQLiteCommand(strQuery, m_SqlConnect);
				sqlReader_Command.CommandType = CommandType.Text;

				try
				{
					SQLiteDataReader sqlReader = sqlReader_Command.ExecuteReader();

					int LabelID;
					string ContactID;
					bool bDelete;
					string CategoryID;

					int FieldType;
					int FieldID;
					string Value;
					FieldData aFD;

					while (sqlReader.Read())
					{
						LabelID = sqlReader.GetInt32(0);
						CategoryID = sqlReader.GetString(1);
						bDelete = sqlReader.GetBoolean(2);
						ContactID = sqlReader.GetString(3);
						FieldType = sqlReader.GetInt32(4);
						FieldID = sqlReader.GetInt32(5);
						Value = sqlReader.GetString(6);
						aFD = new FieldData();
						aFD.ContactID = ContactID;
						aFD.FieldID = FieldID;
						aFD.FieldType = FieldType;
						aFD.Value = Value;
						vFieldData.Add(aFD);
					}
					sqlReader.Close();
					rel.Success = true;
				}
				catch (Exception ex)
				{
					rel.Success = false;
					rel.RetMsg = ex.Message;
					rel.RetCode = RetCodeDef.RetCode_Unknow;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				rel.RetMsg = "Db isn't connected.";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
			}

			return rel;
		}

		#endregion

		/// <summary>
		/// Both returns go through a WSResult. DBTreeview is null in the uninitialised case.
		/// </summary>
		public WSResult GetCategoryTree(int LabelID, out WCTreeView DBTreeview)
		{
			WSResult rel = new WSResult();
			if (m_Category != null)
			{
				return m_Category.GetCategoryTree(LabelID, out DBTreeview);
			}
			else
			{
				rel.Success = false;
				rel.RetMsg = "Initial DB failed.";
				rel.RetCode = RetCodeDef.RetCode_DBNotInitial;
				DBTreeview = null;
				return rel;
			}
		}

		/// <summary>
		/// Runs a statement that returns no rows. On an exception, RetMsg is set but RetCode is
		/// not, unlike the not-connected case.
		/// </summary>
		public WSResult ExCuteComand(string szSqlCommand)
		{
			WSResult rel = new WSResult();

			if (m_SqlConnect != null)
			{
				SQLiteCommand SQLCommand = new SQLiteCommand(szSqlCommand, m_SqlConnect);
				try
				{
					SQLCommand.ExecuteNonQuery();
					rel.Success = true;
					return rel;
				}
				catch (Exception ex)
				{
					rel.Success = false;
					rel.RetMsg = ex.Message;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
					return rel;
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				rel.RetMsg = "Db isn't connected.";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
		}

		/// <summary>
		/// Meant for single-value queries such as Count(*). nCount stays 0 when no row comes back
		/// or the query fails.
		/// </summary>
		public WSResult ExCuteComand(string szSqlCommand, out int nCount)
		{
			nCount = 0;
			WSResult rel = new WSResult();

			if (m_SqlConnect != null)
			{
				SQLiteCommand SQLCommand = new SQLiteCommand(szSqlCommand, m_SqlConnect);
				try
				{
					SQLiteDataReader sqlReader = SQLCommand.ExecuteReader();

					if (sqlReader.Read())
					{
						nCount = sqlReader.GetInt32(0);
					}
					// Closing the reader ends its read, so the file is not left locked after CloseFile.
					sqlReader.Close();

					rel.Success = true;
					return rel;
				}
				catch (System.Exception ex)
				{
					rel.Success = false;
					rel.RetMsg = ex.Message;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
					return rel;
				}
			}
			else
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				rel.RetMsg = "Db isn't connected.";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
		}

		/// <summary>
		/// The transaction returned must later go to EndTransaction or Rollback, which commit or
		/// roll back and then dispose it. Neither checks SqlTransHD for null.
		/// </summary>
		public WSResult BeginTransaction(ref SQLiteTransaction SqlTransHD)
		{
			WSResult rel = new WSResult();

			if (m_SqlConnect != null)
			{
				SqlTransHD = m_SqlConnect.BeginTransaction();
				rel.Success = true;
				return rel;
			}
			else
			{
				rel.RetMsg = "Db isn't Connected.";
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
		}

		public WSResult EndTransaction(ref SQLiteTransaction SqlTransHD)
		{
			WSResult rel = new WSResult();

			if (m_SqlConnect != null)
			{
				SqlTransHD.Commit();
				SqlTransHD.Dispose();
				rel.Success = true;
				return rel;
			}
			else
			{
				rel.RetMsg = "Db isn't Connected.";
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
		}

		public WSResult Rollback(ref SQLiteTransaction SqlTransHD)
		{
			WSResult rel = new WSResult();

			if (m_SqlConnect != null)
			{
				SqlTransHD.Rollback();
				SqlTransHD.Dispose();
				rel.Success = true;
				return rel;
			}
			else
			{
				rel.RetMsg = "Db isn't Connected.";
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
		}


		//其實會有很多不同的Label
		public WSResult CreateFile(string szFolder, string szFileName, List<DBLabel> vDBLabel)
		{
			WSResult rel = new WSResult();

			string szPath;
			try
			{
				szPath = Path.Combine(szFolder, szFileName);
				if (!File.Exists(szPath))
				{
					SQLiteConnection.CreateFile(szPath);
				}
				else
				{
					rel.Success = true;
					return rel;		//已经存在不用再create
				}
			}
			catch (Exception ex)
			{
				rel.RetMsg = ex.Message;
				rel.RetCode = RetCodeDef.RetCode_CreateDBError;
				rel.Success = false;
				return rel;
			}

			if (File.Exists(szPath))
			{
				SQLiteConnection SqlConnect = new SQLiteConnection("Data Source=" + szPath + ";");
				if (SqlConnect != null)
				{
					SqlConnect.Open();
					m_SqlConnect = SqlConnect;
				}

				//sql 
				StreamReader sr;
				try
				{
					// The relative name is resolved against the process's current directory.
					sr = new StreamReader("WCSQL.sql");
				}
				catch (Exception ex)
				{
					// The new connection is closed again, so a failed create leaves nothing open.
					SqlConnect.Close();
					m_SqlConnect = null;
					rel.RetMsg = ex.Message;
					rel.Success = false;
					rel.RetCode = RetCodeDef.RetCode_CreateDBError;
					return rel;
				}

				//read sql
				string line = "";
				string createsql = "";
				// Lines are joined with no separator until a line containing ';', and then the
				// gathered text is run as one statement. For example, "CREATE TABLE A (" and "x
				// INT);" become "CREATE TABLE A (x INT);". A ';' inside a literal also ends the
				// statement, and text after the last ';' is never run.
				while ((line = sr.ReadLine()) != null)
				{
					createsql += line;
					if (line.Contains(";"))
					{
						//執行Sql
						SQLiteCommand sqlite_command = new SQLiteCommand(createsql, SqlConnect);
						try
						{
							sqlite_command.ExecuteNonQuery();
							createsql = "";
						}
						catch (Exception ex)
						{
							sr.Close();
							SqlConnect.Close();
							m_SqlConnect = null;
							rel.RetMsg = ex.Message;
							rel.RetCode = RetCodeDef.RetCode_CreateDBError;
							rel.Success = false;
							return rel;
						}
					}
				}
				// The InitialTable result becomes the return value, and the connection is closed
				// whether or not that succeeded.
				sr.Close();
				//建立初始類別
				rel = InitialTable(vDBLabel);

				//釋放
				SqlConnect.Close();
				m_SqlConnect = null;
			}
			else
			{
				rel.RetMsg = "CreateFile failed.";
				rel.RetCode = RetCodeDef.RetCode_CreateDBError;
				rel.Success = false;
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
			}

			return rel;
		}

		/// <summary>
		/// One Category object is reused and its fields overwritten for each category added.
		/// </summary>
		private WSResult InitialTable(List<DBLabel> vDBLabel)
		{

			WSResult rel = new WSResult();

			if (vDBLabel == null)
			{
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBLabelNotInitialized;
				rel.RetMsg = "DBLabel is not initialized.";
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}

			// For each label the root category is added first and the others after it, each with
			// the label's root as parent. The first category that can't be added, such as one of a
			// label without a root entry, ends the creation with its error.
			foreach (DBLabel aDBLabel in vDBLabel)
			{
				Category aCategory = new Category(null, null);
				aCategory.LabelID = (int)aDBLabel.LabelID;
				Int32 c = aDBLabel.Count;
				Int32 i;

				for (i = 0; i < c; i++)
				{
					WCSpecCategory WSCate = aDBLabel[i];
					if (WSCate.GetID() == WCSpecCategory.GetRoot(aDBLabel.LabelID))
					{
						aCategory.CategoryID = WSCate.ToString();
						// The label's root hangs under the global ROOT ID.
						aCategory.ParentID = WCSpecCategory.ConvertID2String(WCSpecCate.WCSpecCate_ROOT);
						aCategory.CategoryName = WSCate.Name;
						rel = m_Category.AddCategory(aCategory);
						if (!rel.Success)
							return rel;
						break;
					}
				}


				for (i = 0; i < c; i++)
				{
					WCSpecCategory WSCate = aDBLabel[i];
					if (WSCate.GetID() != WCSpecCategory.GetRoot(aDBLabel.LabelID))
					{
						aCategory.CategoryID = WSCate.ToString();
						aCategory.ParentID = WCSpecCategory.ConvertID2String(WCSpecCategory.GetRoot(aDBLabel.LabelID));
						aCategory.CategoryName = WSCate.Name;
						rel = m_Category.AddCategory(aCategory);
						if (!rel.Success)
							return rel;
					}
				}

			}
			// Success is reported once every category is added.
			rel.RetCode = RetCodeDef.RetCode_OK;
			rel.Success = true;

			return rel;
		}


		/// <summary>
		/// A read-only file still opens, with Success true and RetCode_OK_DBReadOnly. m_SqlConnect
		/// and m_DBPath are set before Open, so after a failed Open they still hold the new
		/// connection and path.
		/// </summary>
		public WSResult OpenFile(string szFileName)
		{
			WSResult rel = new WSResult();

			if (!File.Exists(szFileName))
			{
				rel.RetMsg = "OpenFile failed. Db isn't exist.";
				rel.Success = false;
				rel.RetCode = RetCodeDef.RetCode_DBNotExist;
				WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
				return rel;
			}
			else
			{
				if ((File.GetAttributes(szFileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					m_bReadOnly = true;
					rel.RetMsg = "File is read only.";
					rel.Success = true;
					rel.RetCode = RetCodeDef.RetCode_OK_DBReadOnly;
				}
				else
				{
					m_bReadOnly = false;
					rel.RetMsg = "Open DB successed";
					rel.Success = true;
					rel.RetCode = RetCodeDef.RetCode_OK;
				}

				SQLiteConnection Sqlite = new SQLiteConnection("Data Source=" + szFileName + ";");
				if (Sqlite != null)
				{
					m_SqlConnect = Sqlite;
					m_DBPath = szFileName;

					try
					{
						Sqlite.Open();
						return rel;
					}
					catch (Exception ex)
					{
						rel.RetMsg = ex.Message;
						rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
						rel.Success = false;
						WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
						return rel;
					}
				}
				else
				{
					rel.RetMsg = "DB isn't connected";
					rel.RetCode = RetCodeDef.RetCode_DBNotConnected;
					rel.Success = false;
					WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.LOG_ERROR, rel.RetMsg);
					return rel;
				}
			}
		}

		/// <summary>
		/// Returns true only if an open connection was closed. The reference is kept, so other
		/// methods pass their null check afterwards and fail when the command runs on the closed
		/// connection.
		/// </summary>
		public bool CloseFile()
		{
			if (m_SqlConnect != null)
			{
				try
				{
					if (m_SqlConnect.State == System.Data.ConnectionState.Open)
					{
						m_SqlConnect.Close();
						return true;
					}
				}
				finally
				{
				}
				return false;
			}
			else
				return false;
		}
	}
}
