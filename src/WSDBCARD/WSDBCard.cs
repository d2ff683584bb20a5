/*
 * Stores and updates cards in SQLite, using one Contact row per card and Fields rows keyed by the
 * same ContactID. An instance built with a database does the writing through its myContact and
 * myField helpers, while the WSDBCard passed to each method carries the card and its delete flag.
 * Each public write starts a transaction on m_DB and commits at the end, or rolls back at the
 * first failed step and returns that step's WSResult. Before a card is written, its category list
 * is normalized (root, recycle, or unfiled mixed with others all become the label's unfiled
 * category), and SetCardCategory resolves IDs to names or creates categories by name.
 * ModifyCardCategory calls ModifyCardFields, which begins and ends its own transaction while the
 * outer one is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using WSBKernel;
using WSBUtility;


namespace WCSQLDB.WSDBCARD
{
    /// <summary>
    /// Holds one WSCard and a delete flag. An instance constructed with a database is the writer,
    /// and the WSDBCard passed as an argument is the card to write; several methods change that
    /// argument's category list and flag in place.
    /// </summary>
    public class WSDBCard : IDisposable
    {
        /// <summary>
        /// Delete flag that is written to the contact's bDel. AddCard and SetCard set it to true
        /// when the card lists a recycle category, and DeleteCardFromCategory sets it before
        /// calling SetCard.
        /// </summary>
        private bool m_bDel;
        public WSCard m_Card;

        public bool bDel
        {
            get
            {
                return m_bDel;
            }
            set
            {
                m_bDel = value;
            }
        }

        /// <summary>
        /// Shared with myContact and myField. It is null for an instance constructed without a
        /// database, and the write methods use it directly, so they need an instance built with
        /// one.
        /// </summary>
        private SQLiteDB m_DB;

        private Contact myContact = null;
        private Fields myField = null;

        #region IDisposable Members
        private bool isDisposed = false;

        /// <summary>
        /// With a database, both helpers are bound to it; otherwise they use their parameterless
        /// constructors. In both cases the card starts null and the flag false.
        /// </summary>
        public WSDBCard(SQLiteDB aDB = null)
        {
            if (aDB != null) 
            {
                this.m_DB = aDB;
                myContact = new Contact(aDB);
                myField = new Fields(aDB);
            }
            else
            {
                this.m_DB = null;
                myContact = new Contact();
                myField = new Fields();
            }

            m_Card = null;
            m_bDel = false;
        }

        /// <summary>
        /// Disposes only the two helpers. m_DB came from the caller and is left open. isDisposed
        /// makes repeated calls do nothing.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
                    if (myContact != null) myContact.Dispose();
                    if (myField != null) myField.Dispose();
                }
                isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        // Doubles single quotes so a value can be placed inside a quoted SQL literal
        private static string EscapeSqlValue(string strValue)
        {
            // A null value is returned as is, and string concatenation then puts nothing between
            // the quotes. Example: it's becomes it''s.
            if (strValue == null)
                return null;
            return strValue.Replace("'", "''");
        }

        //   Modify Card
        //   Param:
        //   aCard:	  Change Condiction 
        //   Return Value: WSResult
        public WSResult ModifyCardCategory(WSDBCard aCard)
        {
            WSResult wsRet = new WSResult();
            SQLiteTransaction strans = null;

            // An empty category list is rejected with RTC_CATEGORY_IS_NOT_EXIST before any
            // database work. Otherwise the steps run in order: modification time, contact row,
            // then a CATEGORY field holding the same serialized list. Any failure rolls back all
            // three.
            if (aCard.m_Card.Category.Count > 0)
            {
                m_DB.BeginTransaction(ref strans);
                Contact cntCard = new Contact();
                cntCard.CategoryID = aCard.m_Card.Category.ToDBString();
                cntCard.ContactID = aCard.m_Card.CardID;
                // The contact is always written as not deleted, so changing the categories this
                // way also clears a stored delete flag.
                cntCard.bDel = false;
                cntCard.LabelID = (int)aCard.m_Card.LabelID;

                // Writes the card's existing TIMEMODIFIED value. It does not refresh the time, so
                // the caller must update it on the card first if it should change.
                wsRet = UpdateMdyTimeField(aCard);

                if (wsRet.Success)
                    wsRet = myContact.SetContact(cntCard);
                if (wsRet.Success)
                {
                    WSField categoryField = new WSField(WCFieldID.CATEGORY, aCard.m_Card.Category.ToDBString());
                    List<WSField> arrFields = new List<WSField>();
                    arrFields.Add(categoryField);
                    // The category is stored twice, in the contact's CategoryID and as a field, so
                    // readers of either stay consistent.
                    wsRet = ModifyCardFields(aCard.m_Card.CardID, arrFields);

                    if (!wsRet.Success)
                    {
                        m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, wsRet.RetMsg);
                        m_DB.Rollback(ref strans);
                    }
                    else
                        m_DB.EndTransaction(ref strans);
                }
                else
                    m_DB.Rollback(ref strans);
                return wsRet;
            }
            else
            {
                wsRet.Success = false;
                wsRet.RetCode = (int)RT_CODE.RTC_CATEGORY_IS_NOT_EXIST;
                wsRet.RetMsg = "Category is invalid";

                return wsRet;
            }
        }

        /// <summary>
        /// Requires a non-empty list and a non-empty CardID, otherwise returns RTC_CARD_INVALID; a
        /// null CardID throws on Length. Fields are written in list order. The first failure rolls
        /// back every earlier field and returns that result, and on success the last field's result
        /// is returned.
        /// </summary>
        public WSResult ModifyCardFields(string CardID, List<WSField> vField)
        {
            WSResult wsRet = new WSResult();
            if ((vField.Count > 0) && (CardID.Length > 0))
            {
                SQLiteTransaction strans = null;
                m_DB.BeginTransaction(ref strans);

                foreach (WSField fld in vField)
                {
                    Fields field = new Fields();
                    field.ContactID = CardID;
                    field.FieldID = (int)fld.FieldID;
                    // The field type is the field ID divided by 16 with integer division, e.g.
                    // FieldID 35 gives type 2. AddCard and SetCard derive it the same way.
                    field.FieldType = (field.FieldID / 16);
                    field.strValue = fld.ToDBString();

                    wsRet = myField.SetFields(field);
                    if (!wsRet.Success)
                    {
                        m_DB.Rollback(ref strans);

                        return wsRet;
                    }
                }
                m_DB.EndTransaction(ref strans);
            }
            else
            {
                wsRet.Success = false;
                wsRet.RetCode = (int)RT_CODE.RTC_CARD_INVALID;
                wsRet.RetMsg = "ModifyCardField failed.";
            }

            return wsRet;
        }

        /// <summary>
        /// Writes TIMEMODIFIED through SetFields without opening a transaction, so it relies on the
        /// caller's transaction for rollback.
        /// </summary>
        private WSResult UpdateMdyTimeField(WSDBCard aCard)
        {
            WSResult wsRet = new WSResult();
            Fields fld = new Fields();

            fld.FieldID = (int)WCFieldID.TIMEMODIFIED;
            fld.FieldType = (fld.FieldID / 16);
            fld.ContactID = aCard.m_Card.CardID;
            fld.strValue = aCard.m_Card.GetField(WCFieldID.TIMEMODIFIED).ToDBString();

            wsRet = myField.SetFields(fld);

            return wsRet;
        }

        //   Set Card Category
        private WSResult SetCardCategory(WSDBCard aCard)
        {
            // Runs inside the caller's transaction and changes aCard's category entries in place.
            // An entry with an ID must already exist, and its stored name is copied onto it. An
            // entry with only a name gets a new category, created under the card's label, if that
            // name is not yet present. An entry whose name already exists keeps its empty ID, and
            // an entry with neither ID nor name is skipped. The first unknown ID or failed
            // AddCategory returns failure, and the caller rolls back.
            WSResult wsRet = new WSResult();

            for (int i = 0; i < aCard.m_Card.Category.Count; i++)
            {
                string strCategoryID = aCard.m_Card.Category[i].ID;

                string strCategoryName = "";
                if (strCategoryID != null && strCategoryID.Length > 0)
                {
                    // should exist in categorylist
                    strCategoryName = m_DB.category.GetCategoryName(strCategoryID);
                    // An empty name from GetCategoryName means the ID is not in the category list.
                    if (strCategoryName.Length <= 0)
                    {
                        // not exist, invalid
                        wsRet.Success = false;
                        wsRet.RetCode = (int)RT_CODE.RTC_CATEGORY_IS_NOT_EXIST;
                        wsRet.RetMsg = "Category is not exist";
                        return wsRet;
                    }
                    else
                    {
                        aCard.m_Card.Category[i].Name = strCategoryName;
                    }
                }
                else
                {
                    if (aCard.m_Card.Category[i].Name != null && aCard.m_Card.Category[i].Name.Length > 0)
                    {
                        strCategoryName = aCard.m_Card.Category[i].Name;
                        // if category name not exist
                        if (!m_DB.category.IsCategoryNameExist(strCategoryName, (int)aCard.m_Card.LabelID))
                        {
                            // add the category
                            Category category = new Category();
                            // A freshly generated ID. It is copied back to the card entry only
                            // after AddCategory succeeds.
                            category.CategoryID = WSUtility.GetWCID();
                            category.CategoryName = strCategoryName;
                            category.LabelID = (int)aCard.m_Card.LabelID;
                            // ParentID depends on the label. Private and public cards hang under
                            // their root categories. ACT and Outlook labels show a message box and
                            // leave ParentID unset. Any other label is only logged. In every case
                            // the category is still added.
                            switch (aCard.m_Card.LabelID)
                            {
                                case WCLabelID.ACT_CARD:
                                    {
                                        System.Windows.Forms.MessageBox.Show("Act category not defined!");
                                    }
                                    break;

                                case WCLabelID.OUTLOOK_CARD:
                                    {
                                        System.Windows.Forms.MessageBox.Show("OutLook category not defined!");
                                    }
                                    break;
                                    
                                case WCLabelID.PRIVATE_CARD:
                                    {
                                        category.ParentID = WCSpecCategory.ConvertID2String(WCSpecCate.SPECCATE_LETSCAN_ROOT);
                                    }
                                    break;

                                case WCLabelID.PUBLIC_CARD:
                                    {
                                        category.ParentID = WCSpecCategory.ConvertID2String(WCSpecCate.SPECCATE_PUBLIC_ROOT);
                                    }
                                    break;
                                    
                                default:
                                    {
                                        if (m_DB != null)
                                            m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "LabelID is not defined!");
                                    }
                                    break;

                            }
                            wsRet = m_DB.category.AddCategory(category);
                            if (!wsRet.Success) return wsRet;

                            aCard.m_Card.Category[i].ID = category.CategoryID;
                        }
                    }
                }
            }

            wsRet.Success = true;
            return wsRet;
        }

        //   Add Card
        //   Param:
        //   aCard:	  A Card about to be added
        //   Return Value: WSResult
        public WSResult AddCard(WSDBCard aCard)
        {
            // Scans the categories and stops at the first entry that triggers a reset: a root
            // entry, an unfiled entry in a list longer than one, or a recycle entry, which also
            // marks the card deleted. A reset replaces the whole list with the label's unfiled
            // category. Example: label 1 with root "0000000011" becomes "0000000012". A list
            // holding only the unfiled category is kept.
            bool bNeedSet = false;
            // set category
            // should not add root-category
            for (int i = 0; i < aCard.m_Card.Category.Count; i++)
            {
                if (WCSpecCategory.IsRoot(aCard.m_Card.Category[i].ID))
                {
                    bNeedSet = true;
                    m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have root set category be unfiled");
                    break;
                }

                if (WCSpecCategory.IsUnFiled(aCard.m_Card.Category[i].ID))
                {
                    if (aCard.m_Card.Category.Count > 1)
                    {
                        bNeedSet = true;
                        m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have unfile set category be unfiled");
                        break;
                    }
                }
                else
                {
                    // should not add recyclebin category
                    if (WCSpecCategory.IsRecycle(aCard.m_Card.Category[i].ID))
                    {
                        bNeedSet = true;
                        aCard.bDel = true;
                        m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have recyclebin set category be unfiled");

                        break;
                    }
                }
            }
            if (bNeedSet)
            {
                aCard.m_Card.Category.RemoveAll();

                aCard.m_Card.Category.AddCate(WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(aCard.m_Card.LabelID)));
            }

            WSResult wsRet = new WSResult();
            SQLiteTransaction strans = null;
            // The transaction begins after normalization, so changes to aCard's categories and
            // flag remain on the caller's object even if the write later rolls back.
            m_DB.BeginTransaction(ref strans);
            Contact cntCard = new Contact();
            cntCard.ContactID = aCard.m_Card.CardID;
            cntCard.LabelID = (int)aCard.m_Card.LabelID;

            // An empty list is stored as the label's unfiled ID without calling SetCardCategory,
            // and aCard's own list stays empty.
            if (aCard.m_Card.Category.Count > 0)
            {
                wsRet = SetCardCategory(aCard);
                if (!wsRet.Success)
                {
                    m_DB.Rollback(ref strans);
                    return wsRet;
                }

                // Serialized after SetCardCategory so that IDs created for name-only entries are
                // included.
                cntCard.CategoryID = aCard.m_Card.Category.ToDBString();
            }
            else
            {
                cntCard.CategoryID = WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(aCard.m_Card.LabelID));
            }

            cntCard.bDel = aCard.bDel;


            // Fields are written only after the contact row exists. Any field failure rolls back
            // the contact row too. A new contact starts not deleted, so bDel is set afterwards.
            wsRet = myContact.AddContact(cntCard);
            if (wsRet.Success && cntCard.bDel)
                wsRet = myContact.SetContact(cntCard);
            if (wsRet.Success)
            {
                List<WCFieldID> arrID = new List<WCFieldID>();
                // GetAllFieldID fills arrID with every field the card holds.
                aCard.m_Card.GetAllFieldID(ref arrID);

                foreach (WCFieldID fieldID in arrID)
                {
                    string cardID = aCard.m_Card.CardID;

                    Fields field = new Fields();
                    field.ContactID = cardID;
                    field.FieldID = (int)fieldID;
                    field.FieldType = (field.FieldID / 16);
                    field.strValue = aCard.m_Card.GetField(fieldID).ToDBString();

                    // Fields whose database string is null are not written, while an empty string
                    // is still stored.
                    if (field.strValue != null)
                    {
                        wsRet = myField.AddFields(field);
                        if (!wsRet.Success)
                        {
                            m_DB.Rollback(ref strans);
                            return wsRet;
                        }
                    }
                }

                m_DB.EndTransaction(ref strans);
            }
            else
            {
                m_DB.Rollback(ref strans);
            }

            return wsRet;
        }

        //   Move Card To recyclebin
        //   Param:
        //   aCard:   Card
        //   Return Value: WSResult
        public WSResult DeleteCardFromCategory(WSDBCard aCard)
        {
            // Does not remove rows. It sets the delete flag and calls SetCard, which writes the
            // card's categories and fields as well. When UserFor is CARD_FOR_ACT, SetCard stores
            // bDel as false.
            WSResult wsRet = new WSResult();

            aCard.bDel = true;
            wsRet = SetCard(aCard);

            return wsRet;
        }

        //   Delete card really
        //   Param:
        //   aCard:    Card Information
        //   Return Value: WSResult
        public WSResult DeleteCard(string strCardID)
        {
            // Deletes the fields first, then the contact, in one transaction. If either step
            // fails, the transaction rolls back and the result gets RTC_FAIL with a message naming
            // the failed step.
            WSResult wsret = new WSResult();

            SQLiteTransaction strans = null;
            m_DB.BeginTransaction(ref strans);
            
            // Delete Fields
            string strCmd = "Delete From Fields Where ContactID = '" + EscapeSqlValue(strCardID) + "';";
            
            wsret = m_DB.ExCuteComand(strCmd);
            if(wsret.Success)
            {
                // Delete Contact
                strCmd = "Delete From Contact Where ContactID = '" + EscapeSqlValue(strCardID) + "';";
                wsret = m_DB.ExCuteComand(strCmd);
                if (wsret.Success)
                {
                    m_DB.EndTransaction(ref strans);
                }
                else
                {
                    wsret.RetMsg = "Delete contact failed.";
                    wsret.RetCode = (int)RT_CODE.RTC_FAIL;
                    m_DB.Rollback(ref strans);
                }
            }
            else
            {
                wsret.RetMsg = "Delete fields failed.";
                wsret.RetCode = (int)RT_CODE.RTC_FAIL;
                m_DB.Rollback(ref strans);
            }

            return wsret;
        }

        //   Restore Card
        public WSResult RestoreCards(List<string> vCardIDs)
        {
            // Only bDelete is cleared, and the stored category is untouched. All IDs share one
            // transaction, and the result of the last update decides whether it is committed or
            // rolled back. An empty list commits nothing and succeeds.
            WSResult wsRet = new WSResult();
            wsRet.Success = true;

            SQLiteTransaction strans = null;
            m_DB.BeginTransaction(ref strans);
            foreach (string CardID in vCardIDs)
            {
                // The card ID is escaped before it is placed in the quoted literal.
                string strCmd = "Update Contact Set bDelete = 0 Where ContactID = '" + EscapeSqlValue(CardID) + "';";
                if (m_DB != null)
                    wsRet = m_DB.ExCuteComand(strCmd);
                else
                { m_DB.Rollback(ref strans); wsRet.Success = false; wsRet.RetMsg = "DB isn't connected."; wsRet.RetCode = (int)RT_CODE.RTC_DB_CONNECTION_ERROR; return wsRet; }
            }

            if (wsRet.Success)
            {
                m_DB.EndTransaction(ref strans);
            }
            else
                m_DB.Rollback(ref strans);
            return wsRet;
        }

        //   Modify Card
        //   Param:
        //   aCard:	  Change Condiction 
        //   Return Value: WSResult
        public WSResult SetCard(WSDBCard aCard)
        {
            // A null card or a null category list returns RTC_CARD_INVALID before the database is
            // touched.
            WSResult wsRet = new WSResult();

            // 安全判断
            if (aCard.m_Card == null)
            {
                wsRet.Success = false;
                wsRet.RetMsg = "Card is invaild";
                wsRet.RetCode = (int)RT_CODE.RTC_CARD_INVALID;
                return wsRet;
            }

            if (aCard.m_Card.Category == null)
            {
                wsRet.Success = false;
                wsRet.RetMsg = "Card is invaild";
                wsRet.RetCode = (int)RT_CODE.RTC_CARD_INVALID;
                return wsRet;
            }

            // Same category normalization as AddCard, applied to the caller's card before the
            // remaining validation.
            bool bNeedSet = false;
            // set category
            // should not add root-category
            for (int i = 0; i < aCard.m_Card.Category.Count; i++)
            {
                if (WCSpecCategory.IsRoot(aCard.m_Card.Category[i].ID))
                {
                    bNeedSet = true;
                    m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have root set category be unfiled");
                    break;
                }

                if (WCSpecCategory.IsUnFiled(aCard.m_Card.Category[i].ID))
                {
                    if (aCard.m_Card.Category.Count > 1)
                    {
                        bNeedSet = true;
                        m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have unfile set category be unfiled");
                        break;
                    }
                }
                else
                {
                    // should not add recyclebin category
                    if (WCSpecCategory.IsRecycle(aCard.m_Card.Category[i].ID))
                    {
                        bNeedSet = true;
                        aCard.bDel = true;
                        m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "Card ID: " + aCard.m_Card.CardID + ", categoryID have recyclebin set category be unfiled");
                        break;
                    }
                }
            }
            if (bNeedSet)
            {
                aCard.m_Card.Category.RemoveAll();

                aCard.m_Card.Category.AddCate(WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(aCard.m_Card.LabelID)));
            }

            // Unlike AddCard, an empty category list here is rejected rather than defaulted to
            // unfiled.
            if (aCard.m_Card.Category.Count <= 0)
            {
                wsRet.Success = false;
                wsRet.RetMsg = "Card is invaild";
                wsRet.RetCode = (int)RT_CODE.RTC_CARD_INVALID;
                return wsRet;
            }

            if (aCard.m_Card.Category[0].ID.Length < 0)
            {
                wsRet.Success = false;
                wsRet.RetMsg = "Card is invalid";
                wsRet.RetCode = (int)RT_CODE.RTC_CARD_INVALID;
                return wsRet;
            }
            // SetCardCategory runs inside this transaction, so categories it creates are rolled
            // back along with a failed card update.
            SQLiteTransaction strans = null;
            m_DB.BeginTransaction(ref strans);

            wsRet = SetCardCategory(aCard);
            if (!wsRet.Success)
            {
                m_DB.Rollback(ref strans);
                m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "SetCard Failed! Category is invalid");
                return wsRet;
            }

            // The two branches write differently. For CARD_FOR_ACT cards, the stored card is
            // looked up by ID and label, its contact is rewritten as not deleted, and all of its
            // fields are deleted and added again. Otherwise the contact is updated with the card's
            // delete flag, and each field is written through SetFields without clearing the others
            // first.
            if (aCard.m_Card.UserFor == CARD_USE_FOR.CARD_FOR_ACT)
            {
                //先查出这张名片
                QueryCondiction queryCon = new QueryCondiction("ContactID = '"
                    + EscapeSqlValue(aCard.m_Card.CardID.ToString())
                    + "' And LabelID = '"
                    + (int)aCard.m_Card.LabelID + "'");
                List<WSCard> wsCard = new List<WSCard>();
                m_DB.GetCard(queryCon, out wsCard);

                // No stored card matches the ID and label, so the update fails with
                // RTC_CONTACT_IS_NOT_EXIST and the transaction rolls back.
                if (wsCard.Count <= 0)
                {
                    //修改失败
                    wsRet.Success = false;
                    wsRet.RetCode = (int)RT_CODE.RTC_CONTACT_IS_NOT_EXIST;
                    wsRet.RetMsg = "Contact isn't exist.";

                    m_DB.Rollback(ref strans);
                    m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, wsRet.RetMsg);
                    return wsRet;
                }
                else if (wsCard[0] != null) // 这张名片存在
                {
                    // The stored card's ID is used as the key for both the contact and the fields.
                    string strContactID = wsCard[0].CardID;
                    // 修改Lable表内的名片
                    Contact cntCard = new Contact();

                    cntCard.ContactID = strContactID;
                    cntCard.LabelID = (int)aCard.m_Card.LabelID;
                    cntCard.CategoryID = aCard.m_Card.Category.ToDBString();
                    cntCard.bDel = false;
                    wsRet = myContact.SetContact(cntCard);
                    if (!wsRet.Success)
                    {
                        m_DB.Rollback(ref strans);
                        return wsRet;
                    }

                    // 删除Field中的信息
                    string strCmd = "Delete From Fields where ContactID = '" + EscapeSqlValue(strContactID) + "';";
                    // Every existing field row is removed, so after the AddFields loop only fields
                    // the card currently holds remain.
                    wsRet = m_DB.ExCuteComand(strCmd);
                    if (!wsRet.Success)
                    {
                        m_DB.Rollback(ref strans);
                        return wsRet;
                    }

                    // 重新Set
                    List<WCFieldID> arrID = new List<WCFieldID>();
                    aCard.m_Card.GetAllFieldID(ref arrID);
                    foreach (WCFieldID fieldID in arrID)
                    {
                        if (fieldID != WCFieldID.PNAME ||
                            fieldID != WCFieldID.LINKMAN ||
                            fieldID != WCFieldID.COMXD_GUID ||
                            fieldID != WCFieldID.CONTACTPIC ||
                            fieldID != WCFieldID.LOGO)
                        {
                            Fields field = new Fields();
                            field.ContactID = strContactID;
                            field.FieldID = (int)fieldID;
                            field.FieldType = (field.FieldID / 16);

                            // An empty TIMEMODIFIED is filled by UpdateTime(false) and read again
                            // before it is stored. A null value stays null and is not written.
                            if (fieldID == WCFieldID.TIMEMODIFIED)
                            {
                                string strValue = aCard.m_Card.GetField(fieldID).ToDBString();
                                if (strValue != null)
                                {
                                    if (strValue.Length <= 0) // 如果没有 设成缺省时间
                                    {
                                        aCard.m_Card.UpdateTime(false);
                                        strValue = aCard.m_Card.GetField(WCFieldID.TIMEMODIFIED).ToDBString();
                                    }
                                    field.strValue = strValue;
                                }
                            }
                            else
                                field.strValue = aCard.m_Card.GetField(fieldID).ToDBString();
                            if (field.strValue != null)
                            {
                                wsRet = myField.AddFields(field);
                                if (!wsRet.Success)
                                {
                                    m_DB.Rollback(ref strans);
                                    return wsRet;
                                }
                            }
                                
                        }
                    }
                    m_DB.EndTransaction(ref strans);
                }
            }
            else  // 修改LabelCard表
            {
                // The ID comes from the card itself; unlike the branch above, it is not looked up
                // first.
                Contact cntCard = new Contact();

                cntCard.LabelID = (int)aCard.m_Card.LabelID;
                cntCard.CategoryID = aCard.m_Card.Category.ToDBString();
                cntCard.ContactID = aCard.m_Card.CardID.ToString();
                cntCard.bDel = aCard.bDel;
                wsRet = myContact.SetContact(cntCard);
                if (!wsRet.Success)
                {
                    m_DB.Rollback(ref strans);
                    return wsRet;
                }

                List<WCFieldID> arrID = new List<WCFieldID>();
                aCard.m_Card.GetAllFieldID(ref arrID);
                foreach (WCFieldID fieldID in arrID)
                {
                    if (fieldID != WCFieldID.PNAME ||
                        fieldID != WCFieldID.LINKMAN)
                    {
                        Fields field = new Fields();
                        field.ContactID = aCard.m_Card.CardID.ToString();
                        field.FieldID = (int)fieldID;
                        field.FieldType = (field.FieldID / 16);

                        if (fieldID == WCFieldID.TIMEMODIFIED)
                        {
                            string strValue = aCard.m_Card.GetField(fieldID).ToDBString();
                            if (strValue != null)
                            {
                                if (strValue.Length <= 0) // 如果没有 设成缺省时间
                                {
                                    aCard.m_Card.UpdateTime(false);
                                    strValue = aCard.m_Card.GetField(WCFieldID.TIMEMODIFIED).ToDBString();
                                }
                                field.strValue = strValue;
                            }
                        }
                        else
                            field.strValue = aCard.m_Card.GetField(fieldID).ToDBString();
                        if (field.strValue != null)
                        {
                            // A failure shows a message box and logs the error before rolling
                            // back, so the caller also receives the failed result.
                            wsRet = myField.SetFields(field);
                            if (!wsRet.Success)
                            {
                                System.Windows.Forms.MessageBox.Show("SetFields Error:" + wsRet.RetMsg);
                                if (m_DB != null)
                                    m_DB.WriteLog("WSDBCard", LOG_LEVEL.WARNING, "SetFields Error:" + wsRet.RetMsg);
                                
                                m_DB.Rollback(ref strans);
                                return wsRet;
                            }
                        }
                    }
                }

                if (wsRet.Success)
                {
                    m_DB.EndTransaction(ref strans);
                }
            }
            return wsRet;
        }

        //   Delete CategoryID in Card
        //   Param:
        //   aCard:	  Change Condiction 
        //   CategoryID:  CategoryID
        //   Return Value: WSResult
		public WSResult DeleteCategoryInCard(WSDBCard aCard, string CategoryID)
		{
            WSResult wsRet = new WSResult();
            // Removes only the first entry whose ID equals CategoryID, using ordinal string
            // equality. If that leaves the list empty, the label's unfiled category is added.
            // ModifyCardCategory then persists the list, even when no entry matched.
            int count = aCard.m_Card.Category.Count;
            for(int i = 0; i < count; ++i)
            {
                if(aCard.m_Card.Category[i].ID == CategoryID)
                {
                    aCard.m_Card.Category.RemoveItem(i);
                    break;
                }
            }
            if(aCard.m_Card.Category.Count == 0)
            {
                string strCategoryID = WCSpecCategory.ConvertID2String(WCSpecCategory.GetUnFiled(aCard.m_Card.LabelID));

                aCard.m_Card.Category.AddCate(strCategoryID);
            }

            wsRet = ModifyCardCategory(aCard);

            return wsRet;
		}
    }
}
