/*
 * Reads and writes rows of the Category table through a shared SQLiteDB wrapper, each row holding
 * a category ID, a name, a parent ID and a label ID, and turns those rows into a Windows Forms
 * tree. Each method that changes data first refuses the special categories recognised by
 * WCSpecCategory, then uses count queries to check for a missing parent or a name clash, and
 * finally runs a text SQL command. Outcomes come back as a WSResult rather than as exceptions.
 * DeleteCategory removes the category from every matching card and then deletes the row, all
 * inside one transaction. GetCategoryTree loads every row for a label into a DataTable, and
 * AddRoot and AddNodes then follow ParentID links recursively to build the nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WSBKernel;
using System.Windows.Forms;
using System.Data;
using System.Data.SQLite;
using WSBUtility;
namespace WCSQLDB
{
    /// <summary>
    /// Serves both as a plain row value through its four properties and as the query object that
    /// holds the database; the rows built by GetAllCategory get no database reference.
    /// </summary>
    public class Category : IDisposable 
    {
        #region prop
        public string CategoryID       //分类ID
        {
            get { return m_CategoryID; }
            set { m_CategoryID = value; }
        }
        public string CategoryName      //分类名称
        {
            get { return m_CategoryName; }
            set { m_CategoryName = value; }
        }
        public string ParentID      //父分类ID
        {
            get { return m_ParentID; }
            set { m_ParentID = value; }
        }
        public int LabelID      //标签ID
        {
            get { return m_LabelID; }
            set { m_LabelID = value; }
        } 
        private string m_CategoryID;        
        private string m_CategoryName;
        private string m_ParentID;
        private int m_LabelID;
        #endregion prop

        /// <summary>
        /// The connection wrapper that every query method uses; it stays null when the constructor
        /// is given none.
        /// </summary>
        SQLiteDB m_DB;
        /// <summary>
        /// Read only by DeleteCategory to write an error log entry; when it is null, that logging
        /// is skipped.
        /// </summary>
        EnviObj m_enviObj;
        #region IDisposable 成员
        private bool isDisposed = false;
        #endregion

        //using resource finalization and disposal
        public Category(SQLiteDB aDB = null, EnviObj enviObj = null)
        {
            // Both arguments are optional so the class can be created as a bare row value; a null
            // argument leaves the matching field unset.
            if (aDB != null)
                m_DB = aDB;
            if (enviObj != null)
                m_enviObj = enviObj;
        }

        /// <summary>
        /// Nothing is released here because the disposing branch is empty; the call only marks the
        /// object as disposed, and later calls do nothing.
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
        //转义SQL字符串中的单引号
        internal static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, e.g.
            // it's becomes it''s; a null value comes back as null. Contact uses this helper too.
            if (value == null)
                return null;
            return value.Replace("'", "''");
        }
        //添加分类
        public WSResult AddCategory(Category aCategory)
        {
            // This result is replaced by the result of each database call, so once a query runs,
            // the returned object comes from ExCuteComand.
            WSResult errInfo = new WSResult();
            //判断父分类是否存在
            string strCommand;
            // A parent equal to the root ID skips both checks and goes straight to the insert, so
            // no duplicate-name check runs on that branch. Any other parent must already exist
            // under the same label, and the new name must be unused among that parent's children.
            if (aCategory.ParentID.CompareTo(WCSpecCategory.ConvertID2String(WCSpecCate.ROOT)) != 0)
            {
                // The parent is matched on CategoryID with LIKE, and LabelID is compared as its
                // decimal text; the row count comes back through the out parameter.
                strCommand = "Select count(*) from Category Where CategoryID like '" + EscapeSql(aCategory.ParentID.ToString()) + "' And LabelID = '" + aCategory.LabelID.ToString() + "';";
                int nCount = 0;
                errInfo = m_DB.ExCuteComand(strCommand, out nCount);
                if (!errInfo.Success)
                {
                    return errInfo;
                }
                // Zero rows means the parent does not exist under this label, e.g. parent X with
                // label 2 when X exists only under label 1.
                if (nCount <= 0)
                {
                    errInfo.RetMsg = "Parent Category isn't exist";
                    errInfo.Success = false;
                    errInfo.RetCode = (int)WSErrCode.PARENT_CATEGORY_ISNT_EXIST;
                    return errInfo;
                }
                else
                {
                    // The duplicate check covers siblings only, so the same name under a different
                    // parent or a different label is allowed.
                    strCommand = "Select count(*) from Category Where CategoryName = '" + EscapeSql(aCategory.CategoryName) + "' And ParentID = '" + EscapeSql(aCategory.ParentID) + "' And LabelID = '" + aCategory.LabelID.ToString() + "';";
                    errInfo = m_DB.ExCuteComand(strCommand, out nCount);
                    if (!errInfo.Success)
                    {
                        errInfo.RetMsg = "Parent Category isn't exist";
                        errInfo.Success = false;
                        errInfo.RetCode = (int)WSErrCode.PARENT_CATEGORY_ISNT_EXIST;
                        return errInfo;
                    }
                    if (nCount == 0)
                    {
                        //添加新分类
                        strCommand = "Insert into Category (LabelId,CategoryID, CategoryName, ParentID) Values ('" + aCategory.LabelID.ToString() + "', '" + EscapeSql(aCategory.CategoryID.ToString()) + "', '" + EscapeSql(aCategory.CategoryName) + "', '" + EscapeSql(aCategory.ParentID) + "');";
                        // The insert uses the caller's CategoryID as given; this method does not
                        // create IDs.
                        return m_DB.ExCuteComand(strCommand);
                    }
                    else
                    {
                        //分类已经存在
                        errInfo.RetMsg = "Category is exist";
                        errInfo.Success = false;
                        errInfo.RetCode = (int)WSErrCode.CATEGORY_EXIST;
                        return errInfo;
                    }
                }
            }
            else
            {
                //添加新分类
                strCommand = "Insert into Category (LabelId,CategoryID, CategoryName, ParentID) Values ('" + aCategory.LabelID.ToString() + "', '" + EscapeSql(aCategory.CategoryID.ToString()) + "', '" + EscapeSql(aCategory.CategoryName) + "', '" + EscapeSql(aCategory.ParentID) + "');";
                return m_DB.ExCuteComand(strCommand);
            }
        }
        //修改分类名称
        public WSResult SetCategoryName(int LabelID, string szCategoryID, string szCategoryName)
        {
            WSResult errInfo = new WSResult();
            // Categories that WCSpecCategory.IsSpecCate reports as special cannot be renamed.
            if (WCSpecCategory.IsSpecCate(szCategoryID))
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_READONLY;
                errInfo.RetMsg = "Category is read only";
                return errInfo;
            }
            //执行修改
            string strCommand = "Select count(*) from Category Where CategoryName = '" + EscapeSql(szCategoryName) + "' And LabelID = '" + LabelID.ToString() + "';";
            int nCount = 0;
            // Name uniqueness here is checked across the whole label, which is wider than
            // AddCategory's per-parent check. Renaming a category to its current name also counts
            // as a clash and returns CATEGORY_EXIST.
            errInfo = m_DB.ExCuteComand(strCommand, out nCount);
            if(!errInfo.Success)
                return errInfo;
            if (nCount > 0)
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_EXIST;
                errInfo.RetMsg = "Category is exist.";
                return errInfo;
            }

            // The update finds the row by CategoryID alone and does not filter on LabelID.
            strCommand = "Update Category Set CategoryName = '" + EscapeSql(szCategoryName) + "' where CategoryID like '" + EscapeSql(szCategoryID) + "';";                        
            SQLiteCommand cmd = new SQLiteCommand(strCommand, m_DB.SqlConnect);
            cmd.CommandType = CommandType.Text;
            SQLiteDataReader dr;
            try
            {
                // ExecuteReader runs the UPDATE, and the reader is closed straight away because no
                // rows come back. Any exception turns into SQL_EXCUTE_ERR carrying the exception's
                // message.
                dr = cmd.ExecuteReader();
                dr.Close();
                errInfo.Success = true;
            }
            catch (Exception e)
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.SQL_EXCUTE_ERR;
                errInfo.RetMsg = e.Message;
            }
            return errInfo;
        }
        //修改父分类
        public WSResult SetCategoryParentID(string szCategoryID, string szParentID)
        {
            WSResult errInfo = new WSResult();
            // Special categories cannot be moved.
            if (WCSpecCategory.IsSpecCate(szCategoryID))
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_READONLY;
                errInfo.RetMsg = "Category is read only";
                return errInfo;
            }

            {
                // The new parent is written without being looked up first;
                // WCTreeView.SetCategoryParentID then looks for its node in the tree after this
                // returns.
                string strCommand = "Update Category Set ParentID = '" + EscapeSql(szParentID) + "' Where CategoryID like '" + EscapeSql(szCategoryID) + "';";
                SQLiteCommand cmd = new SQLiteCommand(strCommand, m_DB.SqlConnect);
                cmd.CommandType = CommandType.Text;
                SQLiteDataReader dr;
                try
                {
                    dr = cmd.ExecuteReader();
                    dr.Close();
                    errInfo.Success = true;
                }
                catch (Exception e)
                {
                    errInfo.Success = false;
                    errInfo.RetCode = (int)WSErrCode.SQL_EXCUTE_ERR;
                    errInfo.RetMsg = e.Message;
                }
            }
            return errInfo;
        }
        //删除分类
        public WSResult DeleteCategory(string szCategoryID)
        {
            WSResult errInfo = new WSResult();
            // Special categories cannot be deleted.
            if (WCSpecCategory.IsSpecCate(szCategoryID))
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_READONLY;
                errInfo.RetMsg = "Category is read only";
                return errInfo;
            }

            // LabelID stays 0 when no row matches or when the connection is null, and that 0 is
            // then taken to mean the category does not exist.
            int LabelID = 0;
            string strCommand = @"Select LabelID From Category Where CategoryID like '" + EscapeSql(szCategoryID) + @"';";
            SQLiteCommand myCom = new SQLiteCommand(strCommand, m_DB.SqlConnect);
            SQLiteDataReader myReader;
            // Only InvalidOperationException is caught in this lookup, and the result it returns
            // has no RetCode set.
            if (m_DB.SqlConnect != null)
            {
                try
                {
                    myReader = myCom.ExecuteReader();
                    if (myReader.Read())
                    {
                        LabelID = myReader.GetInt32(0);
                    }
                    myReader.Close();
                }
                catch (InvalidOperationException errIn)
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = errIn.Message;
                    return errInfo;
                }
            }
            if (LabelID == 0)
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_ISNT_EXIST;
                errInfo.RetMsg = "Category isn't exist.";
                return errInfo;
            }
            SQLiteTransaction trans = null;
            // One transaction covers both the card updates and the row delete, so a failure in
            // either step rolls back both.
            m_DB.BeginTransaction(ref trans);
            // Cards are found by a substring match on their CategoryID text, so '%abc%' selects
            // any card under this label whose CategoryID contains abc.
            string condiction = "CategoryID like '%" + EscapeSql(szCategoryID.ToString()) + "%' And LabelID = '" + LabelID.ToString() + "'";
            QueryCondiction cond = new QueryCondiction(condiction);
            List<WSCard> myCards;
            m_DB.GetCard(cond, out myCards);
            if (myCards.Count > 0)
            {
                foreach (WSCard myCard in myCards)
                {
                    // The loop stops at the first card that fails; errInfo then holds that
                    // failure, and the Category row is left in place.
                    errInfo = m_DB.DeleteCategoryInCard(myCard, szCategoryID);
                    if (!errInfo.Success)
                        break;
                }
                if (errInfo.Success)
                {
                    strCommand = "Delete From Category Where CategoryID like '" + EscapeSql(szCategoryID.ToString()) + "' And LabelID = '" + LabelID.ToString() + "';";
                    errInfo = m_DB.ExCuteComand(strCommand);
                    if (errInfo.Success)
                        m_DB.EndTransaction(ref trans);
                    else
                        m_DB.Rollback(ref trans);
                }
                else
                {
                    // The failure is written to the log only when an environment object was passed
                    // to the constructor.
                    if (m_enviObj != null)
                    {
                        WSLog.WriteLog(m_enviObj, "SQLiteDB", LOG_LEVEL.ERROR, errInfo.RetMsg);
                    }

                    m_DB.Rollback(ref trans);
                }
            }
            else
            {
                // No cards refer to the category, so only the row delete runs inside the
                // transaction.
                strCommand = "Delete From Category Where CategoryID like '" + EscapeSql(szCategoryID.ToString()) + "' And LabelID = '" + LabelID.ToString() + "';";
                errInfo = m_DB.ExCuteComand(strCommand);
                if (errInfo.Success)
                    m_DB.EndTransaction(ref trans);
                else
                    m_DB.Rollback(ref trans);
            }
            return errInfo;
        }

        //取得分类数量
        public WSResult GetCategoryCount(int LabelID, out int nCount)
        {
            // Counts every Category row under the label.
            string strCommand = "Select Count(CategoryID) From Category Where LabelID = '" + LabelID.ToString() + "';";
            return m_DB.ExCuteComand(strCommand, out nCount);
        }
        //分类是否存在
        public bool IsCategoryNameExist(string strCategoryName, int LabelID)
        {
            int nCount;
            // A failing query returns false, the same answer as "not found".
            string strCommand = "Select Count(*) From Category Where CategoryName = '" + EscapeSql(strCategoryName) + "' And LabelID = '" + LabelID.ToString() + "';";
            WSResult errInfo = m_DB.ExCuteComand(strCommand, out nCount);
            if (errInfo.Success)
            {
                if (nCount > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        //分类是否存在
        public bool IsCategoryExist(string strCategoryID)
        {
            int nCount;
            // This is an exact match on CategoryID with no label filter, unlike the LIKE matches
            // used by the update and delete methods.
            string strCommand = "Select Count(CategoryID) From Category Where CategoryID = '" + EscapeSql(strCategoryID) + "';";
            WSResult errInfo = m_DB.ExCuteComand(strCommand, out nCount);
            if (errInfo.Success)
            {
                if (nCount > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }
        //获票分类名称
        public string GetCategoryName(string strCategoryID)
        {
            // Exceptions from ExecuteReader are not caught and reach the caller. When no row
            // matches, the method returns an empty string, and the using block disposes the
            // reader.
            string strCommand = "Select CategoryName From Category Where CategoryID = '" + EscapeSql(strCategoryID) + "';";
            SQLiteCommand cmd = new SQLiteCommand(strCommand, m_DB.SqlConnect);
            cmd.CommandType = CommandType.Text;
            using (SQLiteDataReader dr = cmd.ExecuteReader())
            {
                if (dr.Read())
                {
                    return dr.GetString(0);
                }
            }
            return "";
        }
        //取得分类数量
        public WSResult GetCategoryCount(int LabelID, string strCategoryName, out int nCount)
        {
            string strCommand;
            // This is a prefix match: with the name Work, LIKE 'Work%' also counts Work 2 and
            // Workshop.
            strCommand = "Select Count(CategoryID) From Category Where LabelID = '" + LabelID.ToString() + "' And CategoryName like '" + EscapeSql(strCategoryName) + "%';";
            return m_DB.ExCuteComand(strCommand, out nCount);
        }
        public  WSResult GetAllCategory(int LabelID, ref List<Category> vCategory)
        {
            WSResult errInfo = new WSResult();
            // Rows are appended to the caller's list without clearing it first, so calling this
            // twice with the same list gives every category twice.
            if (m_DB.SqlConnect != null)
            {
                string strCommand = @"Select * From Category Where LabelID = '" + LabelID.ToString() + @"';";
                SQLiteCommand myCom = new SQLiteCommand(strCommand, m_DB.SqlConnect);
                myCom.CommandType = CommandType.Text;
                SQLiteDataAdapter myDa = new SQLiteDataAdapter(myCom);
                DataSet myDs = new DataSet();

                myDa.Fill(myDs, "Category");
                foreach (DataRow myRow in myDs.Tables["Category"].Rows)
                {
                    Category aCategory = new Category();
                    aCategory.CategoryID = myRow["CategoryID"].ToString();
                    aCategory.CategoryName = myRow["CategoryName"].ToString();
                    aCategory.ParentID = myRow["ParentID"].ToString();
                    // LabelID is parsed from its text form; a value that is not numeric throws
                    // FormatException, which is not caught here.
                    aCategory.LabelID = Int32.Parse(myRow["LabelID"].ToString());
                    vCategory.Add(aCategory);
                }
                errInfo.Success = true;
                return errInfo;
            }
            else
            {
                errInfo.Success = false;
                errInfo.RetMsg = "DB isn't connected";
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                return errInfo;
            }
        }

        public WSResult GetAllCategory(int LabelID, ref DataTable myTable)
        {
            WSResult errInfo = new WSResult();
            if (m_DB.SqlConnect != null)
            {
                string strCommand = @"Select * From Category Where LabelID = '" + LabelID.ToString() + "';";
                SQLiteCommand myCom = new SQLiteCommand(strCommand, m_DB.SqlConnect);
                myCom.CommandType = CommandType.Text;
                SQLiteDataAdapter myDa = new SQLiteDataAdapter(myCom);
                try
                {
                    if (myDa != null)
                    {
                        // Fill adds rows to the caller's table. AddRoot and AddNodes read columns
                        // 0 and 1 of these rows by position, as the ID and the name, so they
                        // depend on the table's column order.
                        myDa.Fill(myTable);
                    }
                }
                catch (System.Exception err)
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = err.Message;
                    errInfo.RetCode = (int)WSErrCode.UNKNOWN;
                    return errInfo;
                }
                errInfo.Success = true;
                return errInfo;
            }
            else
            {
                errInfo.Success = false;
                errInfo.RetMsg = "DB isn't connected";
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                return errInfo;
            }
        }

        private WSResult AddRoot(ref WCTreeView myTreeView, ref DataTable dt)
        {
            WSResult errInfo = new WSResult();
            try
            {
                //取出根节点中的数据信息
                string strExpression = "ParentID = '" + WCSpecCategory.ConvertID2String(WCSpecCate.ROOT) + "'";
                // Rows whose ParentID equals the root ID become top-level nodes, and each one then
                // pulls in its own subtree through AddNodes.
                DataRow[] foundRow = dt.Select(strExpression);
                // GetUpperBound(0) is -1 for an empty array, so this test means at least one row
                // matched.
                if (foundRow.GetUpperBound(0) >= 0)
                {
                    foreach (DataRow row in foundRow)
                    {
                        TreeNode aNode = new TreeNode();
                        string strID = row[0].ToString();
                        aNode.Text = row[1].ToString();
                        // Name holds the category ID so that WCTreeView.FindNodeInHierarchy can
                        // find the node again later.
                        aNode.Name = row[0].ToString();
                        myTreeView.Nodes.Add(aNode);
                        AddNodes(ref aNode, strID, ref dt);
                    }
                    foundRow = null;
                    errInfo.Success = true;
                    return errInfo;
                }
                //没有找到根节点
                errInfo.RetMsg = "Can't Find Root Category.";
                errInfo.RetCode = (int)WSErrCode.ROOT_CATEGORY_ISNT_FOUND;
                errInfo.Success = false;
                return errInfo;
            }
            catch(Exception e)
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.UNKNOWN;
                errInfo.RetMsg = e.Message;
                return errInfo;
            }
        }
        private bool AddNodes(ref TreeNode tNode, string PID, ref DataTable dt)
        {
            try
            {
                // The recursion stops at a category with no children: Select returns an empty
                // array and the method returns false. Neither caller uses the return value.
                string strExpression = "ParentID = '" + PID + "'";
                DataRow[] foundRow = dt.Select(strExpression);
                if (foundRow.GetUpperBound(0) >= 0)
                {
                    foreach (DataRow row in foundRow)
                    {
                        TreeNode aNode = new TreeNode();
                        string strID = row[0].ToString();
                        aNode.Text = row[1].ToString();
                        aNode.Name = row[0].ToString();
                        tNode.Nodes.Add(aNode);
                        AddNodes(ref aNode, strID, ref dt);
                    }
                    foundRow = null;
                    return true;
                }
                else
                {
                    foundRow = null;
                    return false;
                }
            }
            catch
            {
                // Any exception while recursing just returns false, so the nodes already added for
                // this subtree stay in place.
                return false;
            }
        }
        //查询根节点
        public WSResult GetCategoryTree(int LabelID, out WCTreeView DBTreeview)
        {
            // The view is created before any loading, so the caller always receives a view, which
            // is empty when loading fails. Passing m_DB lets the view call back into m_DB.category
            // for later edits.
            DBTreeview = new WCTreeView(LabelID, this.m_DB);
            DataTable myTable = new DataTable();
            WSResult errInfo = GetAllCategory(LabelID, ref myTable);
            if (errInfo.Success)
            {
                errInfo = AddRoot(ref DBTreeview, ref myTable);
            }
            myTable = null;
            return errInfo;
        }
        public WSResult GetCategoryName(int LabelID, Guid gCategoryID, out string szCategoryName)
        {
            WSResult errInfo = new WSResult();
            szCategoryName = "";
            if (m_DB.SqlConnect != null)
            {
                // The ID is compared as the lower-case hyphenated text that Guid.ToString()
                // produces. When no row matches, szCategoryName stays empty and the result still
                // reports success.
                string strCommand = @"Select CategoryName From Category where CategoryID = '" + gCategoryID.ToString() + @"' And LabelID = '" + LabelID.ToString() + @"';";
                SQLiteCommand myCom = new SQLiteCommand(strCommand, m_DB.SqlConnect);
                myCom.CommandType = CommandType.Text;
                SQLiteDataAdapter myDa = new SQLiteDataAdapter(myCom);
                DataSet myDs = new DataSet();
                if (myDa.Fill(myDs, "Category") > 0)
                {
                    szCategoryName = myDs.Tables["Category"].Rows[0]["CategoryName"].ToString();
                }
                errInfo.Success = true;
                return errInfo;
            }
            else
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.DB_ISNOT_CONNECTED;
                errInfo.RetMsg = "DB isn't connected";
                return errInfo;
            }
        }
    }
}
