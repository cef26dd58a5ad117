/*
 * Represents one selectable privilege: its name, ID text, comment and header file name. Only
 * IsSelected raises PropertyChanged, so bindings see selection changes but not edits to the other
 * properties.
 */
using System.ComponentModel;

namespace ResourceCore
{
    public class Privilege : INotifyPropertyChanged
    {
        private bool _isSelected;

        public Privilege(string name, string clsid)
        {
            _privilegeName = name;
            _clsid = clsid;
        }

        string _privilegeName = string.Empty;
        public string PrivilegeName
        {
            get { return _privilegeName; }
            set { _privilegeName = value; }
        }

        /// <summary>
        /// The only constructor overwrites this default, so a new instance holds whatever clsid was
        /// passed, including null.
        /// </summary>
        string _clsid = "0x0000";
        public string PrivilegeCLSID
        {
            get { return _clsid; }
            set { _clsid = value; }
        }

        string _comment = string.Empty;
        public string PrivilegeComment
        {
            get { return _comment; }
            set { _comment = value; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The event is raised only on an actual change, so setting the same value again
                // notifies nobody.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged(this, "IsSelected");
                }
            }
        }

        string _fileName = string.Empty;
        /// <summary>
        /// Privilege Header File Name.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set { _fileName = value; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The sender argument is passed through as given, so subclasses can raise the event on
        /// behalf of another object.
        /// </summary>
        protected virtual void OnPropertyChanged(object sender, string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(sender, new PropertyChangedEventArgs(name));
        }
    }
}
