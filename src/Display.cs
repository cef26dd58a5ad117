namespace ResourceCore
{
    /// <summary>
    /// One ';'-separated entry, such as "name=value", of an applet's display string resource.
    /// </summary>
    public class Display
    {
        private string _displayString = string.Empty;
        private string _displayName = string.Empty;

        /// <summary>
        /// Makes a display from its entry text.
        /// </summary>
        public Display(string displayString)
        {
            GetDisplayFromString(displayString);
        }

        /// <summary>
        /// Gets the text before the first '=', trimmed.
        /// </summary>
        public string DisplayName
        {
            get { return _displayName; }
        }

        /// <summary>
        /// Takes a new entry text for this display.
        /// </summary>
        public void GetDisplayFromString(string displayString)
        {
            _displayString = displayString ?? string.Empty;
            int index = _displayString.IndexOf('=');
            _displayName = ((index < 0) ? _displayString : _displayString.Substring(0, index)).Trim();
        }

        /// <summary>
        /// Gives the entry text back as it was taken.
        /// </summary>
        public string DisplayToString()
        {
            return _displayString;
        }
    }
}
