namespace ResourceCore
{
    ///<summary>
    ///Contains information about Class IDs. 
    ///</summary>
    public class ClassIDInfo
    {
        public ClassIDInfo()
        {
        }

        /// <summary>
        /// Comment is not set here and stays empty until assigned.
        /// </summary>
        public ClassIDInfo(string className, string classValue, string fileName)
        {
            _classIDName = className;
            _classIDValue = classValue;
            _fileName = fileName;
        }

        /// <summary>
        /// Fields default to empty rather than null, so callers can use them without a null check.
        /// </summary>
        string _classIDName = string.Empty;
        /// <summary>
        /// Class ID Name.
        /// </summary>
        public string ClassIDName
        {
            get { return _classIDName; }
            set { _classIDName = value; }
        }

        string _classIDValue = string.Empty;
        /// <summary>
        /// Class ID Value.
        /// </summary>
        public string ClassIDValue
        {
            get { return _classIDValue; }
            set { _classIDValue = value; }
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

        string _fileName = string.Empty;
        /// <summary>
        /// Class ID Header File Name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }
    }
}
