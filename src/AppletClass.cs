namespace ResourceCore
{
    /// <summary>
    /// AppletClass models the Applet_Class_ table in a BREW cif file.
    /// </summary>
    public class AppletClass
    {
        /// <summary>
        /// Variable to hold the Name.
        /// </summary>
        private string _name = string.Empty;
        
        /// <summary>
        /// Variable to hold the Classid.
        /// </summary>
        private string _clsid = string.Empty;

        /// <summary>
        /// Variable to hold the Comment.
        /// </summary>
        private string _comment = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="AppletClass" /> class.
        /// </summary>
        /// <param name="name">name.</param>
        /// <param name="clsid">classid.</param>
        public AppletClass(string name, string clsid)
        {
            // The comment is not set here and stays empty until assigned.
            _name = name;
            _clsid = clsid;
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string AppletClassName
        {
            // Values are stored exactly as given, with no validation of the name or class ID.
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Gets or sets the classid.
        /// </summary>
        public string AppletClassID
        {
            get { return _clsid; }
            set { _clsid = value; }
        }

        /// <summary>
        /// Gets or sets the comment.
        /// </summary>
        public string AppletClassComment
        {
            get { return _comment; }
            set { _comment = value; }
        }
    }
}
