/*
 * Represents special categories as numbers of the form label × 16 + kind, where GetRoot adds 1,
 * GetUnFiled adds 2 and GetRecycle adds 3. They are stored as 10-digit uppercase hex strings. The
 * string predicates parse a stored ID back and test its lowest hex digit. DBLabel keeps an
 * indexable list of WCSpecCategory for one label.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using WSBKernel;
using WSBUtility;


namespace WCSQLDB
{
    public class WCSpecCategory
    {
        WCSpecCate m_spcate;
        string m_strName;

        public WCSpecCategory(WCSpecCate nCate)
        {
            m_spcate = nCate;
        }

        public WCSpecCate GetID()
        {
            return m_spcate;
        }

        public override String ToString()
        {
            // X10 pads to ten uppercase hex digits, e.g. 0x12 becomes "0000000012".
            // ConvertID2String uses the same format.
            string strCate = string.Format("{0:X10}", (UInt64)m_spcate);

            return strCate;
        }

        public static string ConvertID2String(WCSpecCate nCate)
        {
            string strCate = string.Format("{0:X10}", (UInt64)nCate);

            return strCate;
        }

        // to string
        public static string ToSpecString(WCSpecCate nCate)
        {
            return ConvertID2String(nCate);
        }

        // string to ul
        public static UInt64 ToSpecCate(string strSpecCate)
        {
            try
            {
                // Only strings of exactly ten characters are parsed. Any other input, a parse
                // error, or a value too large for UInt32 (which makes Parse throw) gives 0, and
                // the predicates treat 0 as not special.
                if (strSpecCate != null && strSpecCate.Length == 10)
                {
                    UInt32 num = UInt32.Parse(strSpecCate, NumberStyles.HexNumber, CultureInfo.CurrentCulture);
                    return num;
                }

                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static bool IsDefaultCategory(string strCategoryID)
        {
            return IsSpecCate(strCategoryID);
        }

        // check if it is a spec ul
        public static bool IsSpecCate(string strID)
        {
            UInt64 num = ToSpecCate(strID);
            // Special only if nonzero and below 0x1000, e.g. "0000000012" is 18 and counts, while
            // "0000001000" does not.
            if ((num != 0) && (num < 0x1000))
            {
                return true;
            }
            return false;
        }

        public static bool IsRoot(string strCateID)
        {
            UInt64 num = ToSpecCate(strCateID);
            if (num != 0)
            {
                // The lowest hex digit must be 1. Example: "0000000011" parses to 17, and 17 % 16
                // = 1.
                UInt64 sum = num % 0x10;
                if (sum == 1)
                    return true;
            }
            return false;
        }

        public static bool IsRoot(WCSpecCate aCate)
        {
            UInt64 sum = (UInt64)aCate % 0x10;
            if (sum == 1)
                return true;
            return false;
        }

        public static WCSpecCate GetUnFiled(WCLabelID nLabelID)
        {
            // Example: label 2 gives 2 × 16 + 2 = 34, which formats as "0000000022".
            return (WCSpecCate)((int)nLabelID * 0x10 + 2);
        }
        public static WCSpecCate GetRecycle(WCLabelID nLabelID)
        {
            return (WCSpecCate)((int)nLabelID * 0x10 + 3);
        }
        public static WCSpecCate GetRoot(WCLabelID nLabelID)
        {
            return (WCSpecCate)((int)nLabelID * 0x10 + 1);
        }

        public static bool IsRecycle(string strCateID)
        {
            UInt64 num = ToSpecCate(strCateID);
            if (num != 0)
            {
                UInt64 sum = num % 0x10;
                if (sum == 3)
                    return true;
            }
            return false;
        }

        public static bool IsUnFiled(string strCateID)
        {
            UInt64 num = ToSpecCate(strCateID);
            if (num != 0)
            {
                UInt64 sum = num % 0x10;
                if (sum == 2)
                    return true;
            }
            return false;
        }

        public static bool IsRecycle(WCSpecCate aCate)
        {
            UInt64 sum = (UInt64)aCate % 0x10;
            if (sum == 3)
                return true;
            return false;
        }
        public static bool IsUnFiled(WCSpecCate aCate)
        {
            UInt64 sum = (UInt64)aCate % 0x10;
            if (sum == 2)
                return true;
            return false;
        }

        public String Name
        {
            get
            {
                // With no name set, the name is the enum member name with "SPCATE_" removed and
                // lowercased. It is rebuilt on every read.
                if (m_strName == null)
                {
                    string strFullName = m_spcate.ToString();
                    WSUtility.ReplaceString("SPCATE_", "", ref strFullName);

                    strFullName = strFullName.ToLower();

                    return strFullName;
                }

                return m_strName;
            }

            set
            {
                m_strName = value;
            }
        }
    };


    public class DBLabel
    {
        List<WCSpecCategory> m_List = new List<WCSpecCategory>();

        public WCLabelID LabelID;

        public int Count
        {
            get
            {
                return m_List.Count;
            }
        }

        public DBLabel(WCLabelID nLabel)
        {
            LabelID = nLabel;
        }

        public void Add(WCSpecCategory rCate)
        {
            m_List.Add(rCate);
        }

        public void Clear()
        {
            m_List.Clear();
        }

        public WCSpecCategory this[int nIdx]
        {
            get
            {
                // An index outside 0 to Count − 1 returns null instead of throwing.
                if (nIdx < 0 || nIdx >= Count)
                    return null;
                return m_List[nIdx];
            }
        }
        
    }
}
