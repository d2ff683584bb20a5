/*
 * Maps contacts to rows of the Contact table, each holding an ID, a category, a label and a
 * deleted flag, through a SQLiteDB wrapper. Each method builds a text SQL command and returns a
 * WSResult. AddContact inserts a contact with bDelete 0, SetContact moves it or marks it deleted,
 * and DeleteContact removes it completely by deleting its Fields rows and then its Contact row in
 * one transaction. Like Category, the class is both a data holder and the query object, and quoted
 * text values pass through Category.EscapeSql.
 */
using System;
using WSBKernel;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;

namespace WCSQLDB.WSDBCARD
{
    public class Contact : IDisposable
    {
        public string ContactID     //	联系人ID
        {
            get { return m_ContactID; }
            set { m_ContactID = value; }
        }
        public string CategoryID    //	所属分类
        {
            get { return m_CategoryID; }
            set { m_CategoryID = value; }
        }
        public int LabelID
        {
            get { return m_LabelID; }
            set { m_LabelID = value; }
        }
        public bool bDel
        {
            get { return m_bDel; }
            set { m_bDel = value; }
        }
        private string m_ContactID;        
        private string m_CategoryID;
        private int m_LabelID;
        private bool m_bDel;
        /// <summary>
        /// Stays null when the constructor gets no database; AddContact and SetContact then return
        /// DB_ISNOT_CONNECTED.
        /// </summary>
        SQLiteDB m_DB;

        #region IDisposable 成员
        private bool isDisposed = false;
        #endregion

        //using resource finalization and disposal
        public Contact(SQLiteDB aDB = null)
        {
            if (aDB != null)
                m_DB = aDB;
            // A new contact starts with label 0 and is not marked deleted.
            this.LabelID = 0;
            this.bDel = false;
        }

        /// <summary>
        /// Nothing is released here; the call only sets isDisposed, and later calls do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!this.isDisposed)
            {
                if (disposing)
                {
                }
                this.isDisposed = true;
            }
        }
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        //添加联系人
        public WSResult AddContact(Contact aContact)
        {
            WSResult errInfo = new WSResult();
            //判断数据的正确性             
            if (!(aContact.ContactID.Length > 0 && aContact.CategoryID.Length > 0 && aContact.LabelID.ToString().Length > 0))
            {
                // An empty ContactID or CategoryID makes the contact invalid, e.g. a CategoryID of
                // "" returns DATA_INVALID before any SQL runs.
                errInfo.Success = false;
                errInfo.RetMsg = "Data is invalid.";
                errInfo.RetCode = (int)WSErrCode.DATA_INVALID;
                return errInfo;
            }
            // New contacts always start with bDelete 0, so they count as active.
            string strCommand = @"Insert into Contact ( ContactID, CategoryID, LabelID, bDelete) Values ('" + Category.EscapeSql(aContact.ContactID) + @"', '"
                + Category.EscapeSql(aContact.CategoryID) + "','" + aContact.LabelID.ToString() + @"', 0);";
            if (m_DB != null)
                return m_DB.ExCuteComand(strCommand);
            else
            {
                errInfo.Success = false;
                errInfo.RetMsg = "DB isn't connected.";
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                return errInfo;
            }
        }
        public WSResult GetAllContact(out DataSet dataSet)
        {
            WSResult errInfo = new WSResult();
            dataSet = new DataSet();
            // Reading needs both the wrapper and its connection to be present.
            if (m_DB != null && m_DB.SqlConnect != null)
            {
                // Returns every contact, across all labels and including those marked deleted,
                // into a table named Contact.
                string strCommand = @"Select * From Contact;";
                SQLiteCommand myCom = new SQLiteCommand(strCommand, m_DB.SqlConnect);
                myCom.CommandType = CommandType.Text;
                SQLiteDataAdapter myDa = new SQLiteDataAdapter(myCom);
                if (dataSet != null)
                {
                    try
                    {
                        myDa.Fill(dataSet, "Contact");
                        errInfo.Success = true;
                    }
                    catch (System.Exception err)
                    {
                        errInfo.Success = false;
                        errInfo.RetCode = (int)WSErrCode.SQL_EXCUTE_ERR;
                        errInfo.RetMsg = err.Message;
                    }
                    return errInfo;
                }
                else
                {
                    errInfo.Success = false;
                    errInfo.RetCode = (int)WSErrCode.CREATE_DATATABLE_FAILED;
                    errInfo.RetMsg = "Create DataSet Error.";
                    return errInfo;
                }
            }
            else
            {
                errInfo.Success = false;
                errInfo.RetMsg = "DB isn't connected";
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                return errInfo;
            }
        }
        public WSResult SetContact(Contact aContact)
        {
            WSResult errInfo = new WSResult();
            // bDel becomes the integer flag 1 or 0, so setting bDel and calling this method marks
            // the contact deleted while leaving its Fields rows in place.
            int nDel = 0;
            if (aContact.bDel)
                nDel = 1;
            // Only CategoryID and bDelete change. The row is matched on both ContactID and
            // LabelID, so a LabelID that does not match updates nothing.
            string strCommand = @"Update Contact Set CategoryID = '" + Category.EscapeSql(aContact.CategoryID) + "', bDelete = " + nDel.ToString() + @" Where ContactID = '" + Category.EscapeSql(aContact.ContactID) + @"' And LabelID = '" + aContact.LabelID + @"';";  
            if (m_DB != null)
                return m_DB.ExCuteComand(strCommand);
            else
            {
                errInfo.Success = false;
                errInfo.RetMsg = "DB isn't connected.";
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                return errInfo;
            }
        }

        //删除联系人
        public WSResult DeleteContact(Contact aContact)
        {
            WSResult errInfo = new WSResult();
            System.Data.SQLite.SQLiteTransaction myTran = null;
            // The Fields rows are deleted first and the contact row second; a failure in either
            // step rolls back both.
            m_DB.BeginTransaction(ref myTran);
            string strCommand = @"Delete From Fields Where ContactID = '" + Category.EscapeSql(aContact.ContactID) + @"';";
            errInfo = m_DB.ExCuteComand(strCommand);
            if (errInfo.Success)
            {
                strCommand = @"Delete From Contact Where ContactID = '" + Category.EscapeSql(aContact.ContactID) + @"';";
                if (m_DB != null)
                {
                    errInfo = m_DB.ExCuteComand(strCommand);
                    if (errInfo.Success)
                        m_DB.EndTransaction(ref myTran);
                    else
                        m_DB.Rollback(ref myTran);
                }
                else
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = "DB isn't connected.";
                    errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                    return errInfo;
                }
            }
            else
            {
                m_DB.Rollback(ref myTran);
            }
            return errInfo;
        }        
    }
}
