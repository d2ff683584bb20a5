// Stand-in for the maker's WSBKernel assembly, which no registry serves. It holds only the
// members that WCSQLDB calls, written from those callers: the card, its fields and the IDs
// that the storage layer files them under.
using System;
using System.Collections.Generic;
using System.Globalization;
using WSBUtility;

namespace WSBKernel
{
    public enum WSErrCode
    {
        UNKNOWN = 100,
        DB_ISNOT_CONNECTED,
        DATA_INVALID,
        SQL_EXCUTE_ERR,
        CREATE_DATATABLE_FAILED,
        CATEGORY_EXIST,
        CATEGORY_ISNT_EXIST,
        CATEGORY_READONLY,
        PARENT_CATEGORY_ISNT_EXIST,
        ROOT_CATEGORY_ISNT_FOUND,
        TREENODE_ISNT_FOUND,
    }

    /// <summary>
    /// Labels are flags of at most 0xFF, so that label * 0x10 + 1..3 stays below 0x1000. Private
    /// and public cards are stored under the Contact and Organization labels.
    /// </summary>
    [Flags]
    public enum WCLabelID
    {
        Contact = 0x01,
        Organization = 0x02,
        MyName = 0x04,
        CategoryName = 0x08,
        ACT_CARD = 0x10,
        OUTLOOK_CARD = 0x20,
        PRIVATE_CARD = Contact,
        PUBLIC_CARD = Organization,
    }

    /// <summary>
    /// ROOT is the parent of every label's root category. Any label * 0x10 + n is cast to this
    /// type; the private and public labels' roots are named.
    /// </summary>
    public enum WCSpecCate
    {
        ROOT = 0,
        WCSpecCate_ROOT = ROOT,
        SPECCATE_LETSCAN_ROOT = (int)WCLabelID.PRIVATE_CARD * 0x10 + 1,
        SPECCATE_PUBLIC_ROOT = (int)WCLabelID.PUBLIC_CARD * 0x10 + 1,
    }

    /// <summary>
    /// A field's type is its FieldID / 16, so each type owns 16 field IDs.
    /// </summary>
    public enum WSFieldType
    {
        TypeName = 1,
        TypeName1,
        TypeOrganization,
        TypeEmail,
        TypeEmailType,
        TypeEmailDisp,
        EndTag,
    }

    /// <summary>
    /// FIRSTNAME, LASTNAME, COMPANY and EMAIL are the first of their type's 16 IDs; entry i of a
    /// card's list is stored under that ID + i.
    /// </summary>
    public enum WCFieldID
    {
        ID = 1,
        WCFieldID_CONTACT_ID = ID,
        CATEGORY,
        TIMEMODIFIED,
        PNAME,
        LINKMAN,
        COMXD_GUID,
        CONTACTPIC,
        LOGO,
        FIRSTNAME = WSFieldType.TypeName * 16,
        LASTNAME = WSFieldType.TypeName1 * 16,
        COMPANY = WSFieldType.TypeOrganization * 16,
        EMAIL = WSFieldType.TypeEmail * 16,
    }

    public enum WSDataType
    {
        TEXT,
        DATE,
        CHAR,
    }

    public enum CARD_USE_FOR
    {
        LIST_CARD,
        CARD_USE_FOR_QUERY,
        CARD_FOR_ACT,
    }

    public class WSField
    {
        /// <summary>
        /// A DATE value is stored in this form, which sorts in time order as text.
        /// </summary>
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        private WCFieldID m_FieldID;
        private string m_Value;

        public WSField(WCFieldID fieldID)
        {
            m_FieldID = fieldID;
        }

        public WSField(WCFieldID fieldID, string value)
        {
            m_FieldID = fieldID;
            m_Value = value;
        }

        public WCFieldID FieldID
        {
            get { return m_FieldID; }
        }

        public WSDataType CateID
        {
            get { return m_FieldID == WCFieldID.TIMEMODIFIED ? WSDataType.DATE : WSDataType.TEXT; }
        }

        public void SetValue(string value)
        {
            m_Value = value;
        }

        public void SetStringFromDB(string value)
        {
            m_Value = value;
        }

        /// <summary>
        /// Null for a field with no value, which is not written.
        /// </summary>
        public string ToDBString()
        {
            return m_Value;
        }

        public override string ToString()
        {
            return m_Value == null ? "" : m_Value;
        }
    }

    public class WSCardName
    {
        public string FirstName = "";
        public string LastName = "";
    }

    public class WSCardOrganization
    {
        public string Company = "";
    }

    public class WSCardEMail
    {
        public string Address = "";

        public override string ToString()
        {
            return Address;
        }
    }

    public class WSCardCategory
    {
        public string ID;
        public string Name;
    }

    public class WSCardCategoryList : List<WSCardCategory>
    {
        public void AddCate(string id)
        {
            Add(new WSCardCategory { ID = id });
        }

        public void RemoveItem(int i)
        {
            RemoveAt(i);
        }

        public void RemoveAll()
        {
            Clear();
        }

        /// <summary>
        /// All the IDs in one string, so that LIKE '%id%' finds each of them.
        /// </summary>
        public string ToDBString()
        {
            return string.Join(";", ConvertAll(c => c.ID).ToArray());
        }

        public void FromDBString(string s)
        {
            Clear();
            foreach (string id in s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                AddCate(id);
        }
    }

    public class WSCard
    {
        private const int SlotCount = 16;

        private Dictionary<WCFieldID, WSField> m_Fields = new Dictionary<WCFieldID, WSField>();
        private bool m_bWasted = false;

        public CARD_USE_FOR UserFor;
        public WCLabelID LabelID;
        public WSCardCategoryList Category = new WSCardCategoryList();
        public List<WSCardName> Name = new List<WSCardName>();
        public List<WSCardOrganization> Organization = new List<WSCardOrganization>();
        public List<WSCardEMail> EMail = new List<WSCardEMail>();

        /// <summary>
        /// A new card has a fresh ID and an empty modified time, which SetCard fills in.
        /// </summary>
        public WSCard(CARD_USE_FOR userFor)
        {
            UserFor = userFor;
            m_Fields[WCFieldID.ID] = new WSField(WCFieldID.ID, WSUtility.GetWCID());
            m_Fields[WCFieldID.TIMEMODIFIED] = new WSField(WCFieldID.TIMEMODIFIED, "");
        }

        public string CardID
        {
            get { return GetField(WCFieldID.ID).ToDBString(); }
        }

        public DateTime LastModifytime
        {
            get
            {
                DateTime time;
                if (DateTime.TryParseExact(GetField(WCFieldID.TIMEMODIFIED).ToDBString(), WSField.DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    return time;
                return DateTime.MinValue;
            }
        }

        public void SetField(ref WSField field)
        {
            m_Fields[field.FieldID] = field;
        }

        /// <summary>
        /// An unset field comes back empty, so its ToDBString is null.
        /// </summary>
        public WSField GetField(WCFieldID fieldID)
        {
            WSField field;
            if (m_Fields.TryGetValue(fieldID, out field))
                return field;
            return new WSField(fieldID);
        }

        public void GetAllFieldID(ref List<WCFieldID> vFieldID)
        {
            foreach (WSField field in m_Fields.Values)
            {
                if (field.ToDBString() != null)
                    vFieldID.Add(field.FieldID);
            }
        }

        public bool IsValidate()
        {
            return !string.IsNullOrEmpty(CardID);
        }

        public void UpdateTime(bool bCreate)
        {
            m_Fields[WCFieldID.TIMEMODIFIED] = new WSField(WCFieldID.TIMEMODIFIED, DateTime.Now.ToString(WSField.DateFormat, CultureInfo.InvariantCulture));
        }

        public void WasteCard()
        {
            m_bWasted = true;
        }

        /// <summary>
        /// Writes Name, Organization and EMail into their fields before the card is stored.
        /// </summary>
        public void PackExtraInfo()
        {
            PackSlots(WCFieldID.FIRSTNAME, Name.ConvertAll(n => n.FirstName));
            PackSlots(WCFieldID.LASTNAME, Name.ConvertAll(n => n.LastName));
            PackSlots(WCFieldID.COMPANY, Organization.ConvertAll(o => o.Company));
            PackSlots(WCFieldID.EMAIL, EMail.ConvertAll(m => m.ToString()));
        }

        /// <summary>
        /// Rebuilds Name, Organization and EMail from the fields after the card is read.
        /// </summary>
        public void RestoreExtraInfo()
        {
            Name.Clear();
            Organization.Clear();
            EMail.Clear();
            for (int i = 0; i < SlotCount; i++)
            {
                string first = GetField(WCFieldID.FIRSTNAME + i).ToDBString();
                string last = GetField(WCFieldID.LASTNAME + i).ToDBString();
                string company = GetField(WCFieldID.COMPANY + i).ToDBString();
                string mail = GetField(WCFieldID.EMAIL + i).ToDBString();
                if (first != null || last != null)
                    Name.Add(new WSCardName { FirstName = first ?? "", LastName = last ?? "" });
                if (company != null)
                    Organization.Add(new WSCardOrganization { Company = company });
                if (mail != null)
                    EMail.Add(new WSCardEMail { Address = mail });
            }
        }

        private void PackSlots(WCFieldID first, List<string> values)
        {
            for (int i = 0; i < SlotCount; i++)
            {
                if (i < values.Count && !string.IsNullOrEmpty(values[i]))
                    m_Fields[first + i] = new WSField(first + i, values[i]);
                else
                    m_Fields.Remove(first + i);
            }
        }
    }
}
