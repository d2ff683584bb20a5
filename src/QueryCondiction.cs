/*
 * Holds a SQL WHERE fragment as text, either passed to the constructor or built by SetCondiction
 * from a field and a comparison, and hands it out through ToString. Callers such as DeleteCategory
 * pass it on to SQLiteDB.GetCard.
 */
using WSBKernel;

namespace WCSQLDB
{
    //查询条件
    public class QueryCondiction
    {
        private string m_QueryString;
        public QueryCondiction(string query = null)
        {
            this.m_QueryString = query;
        }
        public void SetCondiction(WSField aField, Compare_Condiction compare)
        {
            string cont = "";
            //判断field类型
            if (aField.CateID == WSBKernel.WSDataType.DATE || aField.CateID == WSBKernel.WSDataType.CHAR)
            {
                // Date and text fields support equal, at-least and at-most, all compared as quoted
                // strings, so the ordering follows the text that ToDBString produces.
                cont = "FieldID = '" + ((int)aField.FieldID).ToString() + @"' And ";
                switch (compare)
                {
                    case Compare_Condiction.EQUAL:
                        cont += "Value = '";
                        cont += aField.ToDBString();
                        cont += @"'";
                        break;
                    case Compare_Condiction.GERATER:
                        cont += "Value >= '";
                        cont += aField.ToDBString();
                        cont += @"'";
                        break;
                    case Compare_Condiction.SMALLER:
                        cont += "Value <= '";
                        cont += aField.ToDBString();
                        cont += @"'";
                        break;
                }
                this.m_QueryString = cont;
            }
            else if(aField.FieldID == WCFieldID.CATEGORY)
            {
                // For the category field the compare argument is ignored. Root selects every card
                // not marked deleted, Recycle selects the deleted ones, and any other category is
                // matched by substring within CategoryID among cards not marked deleted.
                if (WCSpecCategory.IsRoot(aField.ToString()))
                {
                    this.m_QueryString = "bDelete = 0";
                }
                else if (WCSpecCategory.IsRecycle(aField.ToString()))
                {
                    this.m_QueryString = "bDelete = 1";
                }
                else
                {
                    this.m_QueryString = "CategoryID like '%" + aField.ToDBString() + "%' And bDelete = 0";
                }
            }
            else
            {
                // Other field types support only equality and LIKE; a LIKE pattern gets no added
                // wildcards, so any wildcards must come from the field's own text.
                cont = "FieldID = '" + ((int)aField.FieldID).ToString() + @"' And ";
                switch (compare)
                {
                    case Compare_Condiction.EQUAL:
                        cont += "Value = '";
                        cont += aField.ToDBString();
                        cont += @"'";
                        break;
                    case Compare_Condiction.LIKE:
                        cont += "Value like '";
                        cont += aField.ToDBString();
                        cont += @"'";
                        break;
                }
                m_QueryString = cont;
            }
        }
        public override string ToString()
        {
            // Returns null when the object was built without a query and SetCondiction was never
            // called.
            return this.m_QueryString;
        }
    }
}
