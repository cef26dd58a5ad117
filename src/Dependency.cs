namespace ResourceCore
{
    /// <summary>
    /// One class that the module depends on: a class id name, its value, or both.
    /// </summary>
    public class Dependency
    {
        public Dependency(string name, string value)
        {
            _clsidName = name;
            _clsidValue = value;
        }

        string _clsidName = string.Empty;
        /// <summary>
        /// Class ID Name.
        /// </summary>
        public string CLSIDName
        {
            get { return _clsidName; }
            set { _clsidName = value; }
        }

        string _clsidValue = string.Empty;
        /// <summary>
        /// Class ID Value.
        /// </summary>
        public string CLSIDValue
        {
            get { return _clsidValue; }
            set { _clsidValue = value; }
        }

        string _fileName = string.Empty;
        /// <summary>
        /// The include file that declares the class id.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        string _comment = string.Empty;
        /// <summary>
        /// Class ID Comment.
        /// </summary>
        public string Comment
        {
            get { return _comment; }
            set { _comment = value; }
        }
    }
}
