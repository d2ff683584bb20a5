/*
 * Holds one row of the Fields table (field id, owning contact id, field type, text value) and also
 * acts as the gateway that writes and reads such rows through an optional SQLiteDB. An instance
 * built with a database works on other Fields instances passed to it, and those need no database
 * of their own. Insert, update and delete build SQL text with single quotes doubled in string
 * values and pass it to the database's ExCuteComand, returning its WSResult unchanged.
 * GetAllFields instead fills a DataSet through an SQLite adapter on the open connection. Without a
 * database, each method returns an RTC_DB_CONNECTION_ERROR result.
 */
using System;

namespace WCSQLDB.WSDBCARD
{
    public class Fields : IDisposable
    {
        #region Fields

        private int m_Field = 0;
        private String m_ContactID = null;
        private int m_FieldType = 0;
        private String m_strValue = null;
        /// <summary>
        /// Stays null when the constructor gets no database; every method then returns
        /// RTC_DB_CONNECTION_ERROR instead of running SQL.
        /// </summary>
        private SQLiteDB m_DB = null;

        #endregion

        #region Properties

        public int FieldID
        {
            get { return m_Field; }
            set { m_Field = value; }
        }

        public String ContactID
        {
            get { return m_ContactID; }
            set { m_ContactID = value; }
        }

        public int FieldType
        {
            get { return m_FieldType; }
            set { m_FieldType = value; }
        }

        public String strValue
        {
            get { return m_strValue; }
            set { m_strValue = value; }
        }

        #endregion

        #region Construct Method

        /// <summary>
        /// A null aDB leaves m_DB null, so the instance can only serve as a row value handed to
        /// another instance's methods.
        /// </summary>
        public Fields(SQLiteDB aDB = null)
        {
            if (aDB != null)
                m_DB = aDB;

            FieldID = 0;
            FieldType = 0;
        }

        #endregion

        #region IDisposable Members

        private bool isDisposed = false;
        /// <summary>
        /// Only records that disposal happened; the instance releases nothing and does not close
        /// m_DB.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                if (disposing)
                {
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

        #region addfields

        /// <summary>
        /// ToString is called on ContactID and strValue before m_DB is checked, so both must be
        /// non-null even when no database is set. Single quotes are doubled so a value such as it's
        /// becomes the literal 'it''s'.
        /// </summary>
        public WSResult AddFields(Fields aFields)
        {
            WSResult result = new WSResult();

            String strComand = "Insert Into Fields ( FieldID, ContactID, FieldType, Value ) Values ('" + 
                                aFields.FieldID.ToString() + "','" + aFields.ContactID.ToString().Replace("'", "''") + "','" + 
                                aFields.FieldType.ToString() +  "', '" + aFields.strValue.ToString().Replace("'", "''") + "');";

            if (m_DB != null)
                return m_DB.ExCuteComand(strComand);
            else
            {
                result.Success = false;
                result.RetMsg = "DB isn't connected.";
                result.RetCode = (int)RT_CODE.RTC_DB_CONNECTION_ERROR;

                return result;
            }
        }

        public WSResult AddPicField(int FieldID, String strContactID, String strFileName)
        {
            WSResult result = new WSResult();

            // A null or empty file name fails with RTC_FAIL before any row is built.
            if (strFileName != null && strFileName.Length > 0)
            {
                // This helper row has no database; the insert runs through this instance's
                // AddFields and its m_DB.
                Fields field = new Fields();
                field.FieldID = FieldID;
                // The type is derived by integer division: FieldID 35 gives FieldType 2, and any
                // FieldID from 0 to 15 gives 0.
                field.FieldType = field.FieldID / 16;
                field.strValue = strFileName;
                field.ContactID = strContactID;

                return result = AddFields(field);
            }
            else
            {
                result.Success = false;
                result.RetCode = (int)RT_CODE.RTC_FAIL;
                result.RetMsg = "Picture path is invalid";
                return result;
            }
        }
        #endregion

        #region GetFields

        public WSResult GetAllFields(out System.Data.DataSet dataSet)
        {
            WSResult result = new WSResult();
            // Assigned before any check, so the out parameter is a DataSet, possibly empty, on
            // every return path.
            dataSet = new System.Data.DataSet();

            // Unlike the write methods, this also requires the SqlConnect connection object to be
            // non-null.
            if (m_DB != null && m_DB.SqlConnect != null)
            {
                String strComand = "Select * From Fields;";

                System.Data.SQLite.SQLiteCommand sqlComand = new System.Data.SQLite.SQLiteCommand(strComand, m_DB.SqlConnect);
                sqlComand.CommandType = System.Data.CommandType.Text;
                System.Data.SQLite.SQLiteDataAdapter dataAdapter = new System.Data.SQLite.SQLiteDataAdapter(sqlComand);

                if (dataSet != null)
                {
                    try
                    {
                        // Rows go into a table named "Fields" inside the DataSet. Any exception
                        // becomes Success false with RetCode -1, a value outside RT_CODE, and the
                        // message is copied into RetMsg.
                        dataAdapter.Fill(dataSet, "Fields");
                        result.Success = true;
                    }
                    catch (System.Exception e)
                    {
                        result.Success = false;
                        result.RetCode = -1;
                        result.RetMsg = e.Message;
                    }
                }
                else
                {
                    result.Success = false;
                    result.RetCode = (int)RT_CODE.RTC_MEMORY_ERROR;
                    result.RetMsg = "Create DataSet Error.";
                }
            }
            else
            {
                result.Success = false;
                result.RetMsg = "DB isn't connected";
                result.RetCode = (int)RT_CODE.RTC_DB_CONNECTION_ERROR;
            }

            return result;
        }
        #endregion

        #region SetFields

        public WSResult SetFields(Fields aField)
        {
            WSResult result = new WSResult();

            // Only Value is changed; rows are matched on ContactID and FieldID, and
            // aField.FieldType is not used.
            String strComand = "Update Fields Set Value = '" + aField.strValue.ToString().Replace("'", "''") +
                               "' Where ContactID = '" + aField.ContactID.ToString().Replace("'", "''") + 
                               "' And FieldID = '" + aField.FieldID.ToString() + "';";


            if (m_DB != null)
                return m_DB.ExCuteComand(strComand);
            else
            {
                result.Success = false;
                result.RetMsg = "DB isn't connected.";
                result.RetCode = (int)RT_CODE.RTC_DB_CONNECTION_ERROR;

                return result;
            }
        }
        #endregion

        #region delete Field

        public WSResult DeleteFields(Fields aField)
        {
            WSResult result = new WSResult();

            // Matching uses only ContactID and FieldID, so strValue may be null here, unlike in
            // AddFields and SetFields.
            String strComand = "Delete From Fields Where ContactID = '" + aField.ContactID.ToString().Replace("'", "''") + 
                               "' And FieldID = '" + aField.FieldID.ToString() + "';";

            if (m_DB != null)
                return m_DB.ExCuteComand(strComand);
            else
            {
                result.Success = false;
                result.RetMsg = "DB isn't connected.";
                result.RetCode = (int)RT_CODE.RTC_DB_CONNECTION_ERROR;

                return result;
            }
        }
        #endregion
    }
}
