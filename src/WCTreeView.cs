/*
 * A Windows Forms tree of categories for one label that keeps its nodes in step with the Category
 * table. Each edit goes to m_DB.category first and is copied onto the nodes only when the database
 * call succeeds. Nodes are found by FindNodeInHierarchy, which also selects them, so each edit
 * method works on SelectedNode right after a successful search. When the database change succeeds
 * but no node is found, the method reports TREENODE_ISNT_FOUND even though the row has already
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WSBKernel;
using System.Windows.Forms;
using System.Data;
namespace WCSQLDB
{
    public class WCTreeView : TreeView
    {
        SQLiteDB m_DB;
        int m_Label = 0;
        public WCTreeView(int LabelID, SQLiteDB aDB)
        {
            m_Label = LabelID;
            m_DB = aDB;
        }

        /// <summary>
        /// Depth-first search that matches node Name (the category ID) case-insensitively as a
        /// whole and selects the first hit. Callers rely on SelectedNode being the found node
        /// after a true result.
        /// </summary>
        private bool FindNodeInHierarchy(TreeNodeCollection nodes, string strSearchValue)
        {
            for (int i = 0; i < nodes.Count; i++)      // check if the current nodes contains the item
            {
                if (nodes[i].Name.ToUpper() == strSearchValue.ToUpper())
                {
                    this.SelectedNode = nodes[i];
                    // Select activates the control, so every search also changes which node the
                    // user sees as selected.
                    this.Select();
                    return true;
                }

                // check the nodes of the current node
                if (FindNodeInHierarchy(nodes[i].Nodes, strSearchValue))
                    return true;
            }

            return false;
        }

        public WSResult AddCategoryNode(Category aCategory)
        {
            // m_DB.category is the Category instance on the shared database, and its checks decide
            // whether a node is added at all.
            WSResult errInfo = m_DB.category.AddCategory(aCategory);
            if (errInfo.Success)
            {
                TreeNode aNode = new TreeNode();
                aNode.Text = aCategory.CategoryName;
                aNode.Name = aCategory.CategoryID;

                // If the parent has no node, the inserted row stays in the table and the result is
                // still a failure.
                if (FindNodeInHierarchy(Nodes, aCategory.ParentID))
                {
                    SelectedNode.Nodes.Add(aNode);
                }
                else
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = "Can't find parent node";
                    errInfo.RetCode = (int)WSErrCode.TREENODE_ISNT_FOUND;
                }
            }

            return errInfo;
        }
        public bool IsCategoryExist(string szCategoryID)
        {
            return m_DB.category.IsCategoryExist(szCategoryID);
        }
        public bool IsCategoryNameExist(string strCategoryName, int LabelID)
        {
            return m_DB.category.IsCategoryNameExist(strCategoryName, LabelID);
        }
        //获取分类名称
        public string GetCategoyName(string szCategoryID)
        {
            return m_DB.category.GetCategoryName(szCategoryID); 
        }
        //获取分类中相同名称得记录数
        public int GetCategoryNumber(int LabelID, string szCategoryName)
        {
            int nCount;
            // Counts the names that start with szCategoryName, as a prefix LIKE; a failed query
            // gives 0.
            WSResult errInfo = m_DB.category.GetCategoryCount(LabelID, szCategoryName, out nCount);
            if (errInfo.Success)
            {
                return nCount;
            }
            else
                return 0;
        }
        public WSResult SetCategoryName(int LabelID, string szCategoryID, string szCategoryName)
        {
            WSResult errInfo = m_DB.category.SetCategoryName(LabelID, szCategoryID, szCategoryName);
            if (errInfo.Success)
            {
                if (FindNodeInHierarchy(this.Nodes, szCategoryID))
                    SelectedNode.Text = szCategoryName;
                else
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = "Can't find TreeNode";
                    errInfo.RetCode = (int)WSErrCode.TREENODE_ISNT_FOUND;
                }
            }

            return errInfo;
        }
        public WSResult SetCategoryParentID(string szCategory, string szParentID)
        {
            WSResult errInfo = m_DB.category.SetCategoryParentID(szCategory, szParentID);
            if (errInfo.Success)
            {
                TreeNode aNode = new TreeNode();
                if (FindNodeInHierarchy(this.Nodes, szCategory))
                {
                    // The node object is kept before Remove so the same node, together with its
                    // child nodes, can be re-attached under the new parent. If the new parent's
                    // node is not found, the moved node stays detached from the tree.
                    aNode = SelectedNode;
                    SelectedNode.Remove();
                    if (FindNodeInHierarchy(this.Nodes, szParentID))
                        SelectedNode.Nodes.Add(aNode);
                    else
                    {
                        errInfo.Success = false;
                        errInfo.RetMsg = "Can't find parent node";
                        errInfo.RetCode = (int)WSErrCode.TREENODE_ISNT_FOUND;
                    }
                }
                else
                {
                    errInfo.Success = false;
                    errInfo.RetMsg = "Can't find TreeNode";
                    errInfo.RetCode = (int)WSErrCode.TREENODE_ISNT_FOUND;
                }
            }
            return errInfo;
        }
        public WSResult DeleteCategory(string szCategoryID)
        {
            WSResult errInfo = new WSResult();                        
            // Default categories are refused here, in addition to the special-category check
            // inside Category.DeleteCategory.
            if (!WCSpecCategory.IsDefaultCategory(szCategoryID))
            {
                errInfo = m_DB.category.DeleteCategory(szCategoryID);
                if (errInfo.Success)
                {
                    // If no node is found after a successful delete, this is not reported and the
                    // result stays successful.
                    if (FindNodeInHierarchy(this.Nodes, szCategoryID))
                    {
                        SelectedNode.Remove();
                    }
                }
            }
            else
            {
                errInfo.Success = false;
                errInfo.RetCode = (int)WSErrCode.CATEGORY_READONLY;
                errInfo.RetMsg = "Category is ready only";
            }
            return errInfo;
        }
    }
}
