/*
 * Carries one stored value of one contact as plain public fields; the constructor starts each
 * field at an empty string or zero instead of null.
 */
using System.Windows.Forms;
using WSBKernel;
using System.Data.SQLite;
using WSBUtility;

namespace WCSQLDB
{
    public class FieldData
    {
        public string ContactID;//--联系人ID
        public int FieldType;//--字段类型0-为属性 1-为自定义因子
        public int FieldID;//--属性或自定义因子
        public string Value;//--值

        public FieldData()
        {
            ContactID = "";
            FieldType = 0;
            FieldID = 0;
            Value = "";
        }
    } 
}
