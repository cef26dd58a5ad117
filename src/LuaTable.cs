/*
 * Holds a table's source text and a kind label, both settable and null until assigned.
 */
namespace ResourceCore
{
    public class LuaTable 
    {
        string _tableCode;
        public string TableCode
        {
            get { return _tableCode; }
            set { _tableCode = value; }
        }

        string _type;
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
