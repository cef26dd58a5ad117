/*
 * Holds one access-control entry: four permission flags, two for the path itself and two for its
 * subtree, and a list of group names. It is filled from the perms and groups strings of a Lua ACL
 * block and written back in the same shape by ToString. A setter or group method that really
 * changes something marks it dirty.
 */
#region Namespace definitions
using System;
using System.Collections.Generic;
using System.Linq;
#endregion

namespace ResourceCore
{
    public class AccessRight
    {
        //fields
        private bool _isExactWritable;
        private bool _isExactReadable;
        private bool _isSubTreeWritable;
        private bool _isSubTreeReadable;
        private bool _isDirty;
        /// <summary>
        /// AddGroup keeps these names free of duplicates, compared without case; the parsing
        /// constructor does not check for them.
        /// </summary>
        private List<string> _group = new List<string>(); 

        // Constructor
        public AccessRight(string perms, string groups)
        {
            // perms = "wr/rw";
            string[] perm = perms.Split('/');
            // The text before '/' sets the exact flags and the text after it the subtree flags, by
            // whether 'r' or 'w' appears, in any order. For example "rw/r" sets both exact flags
            // and subtree read only. With no '/', or more than one, all four flags stay false.
            if (2 == perm.Length)
            {
                if (perm[0].Contains("r"))
                {
                    _isExactReadable = true;
                }
                if (perm[0].Contains("w"))
                {
                    _isExactWritable = true;
                }
                if (perm[1].Contains("r"))
                {
                    _isSubTreeReadable = true;
                }
                if (perm[1].Contains("w"))
                {
                    _isSubTreeWritable = true;
                }
            }

            // groups = "g1,g2,g3" ,
            string[] groupArray = groups.Split(',');
            // Names are trimmed and empty pieces dropped, so "g1 , ,g2" gives g1 and g2.
            foreach (string g in groupArray)
            {
                if (!String.IsNullOrEmpty(g.Trim()))
                {
                    _group.Add(g.Trim());
                }
            }
        }

        public AccessRight()
        {
        }

        /// <summary>
        /// Only a setter or group method that changes something sets this to true; construction
        /// leaves it false.
        /// </summary>
        public bool IsDirty 
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        // Properties
        public bool ExactWritable
        {
            get { return _isExactWritable; }
            set 
            {
                if (_isExactWritable != value)
                {
                    _isDirty = true; 
                }
                _isExactWritable = value; 
            }
        }

        public bool ExactReadable
        {
            get { return _isExactReadable; }
            set 
            {
                if (_isExactReadable != value)
                {
                    _isDirty = true;
                }
                _isExactReadable = value; 
            }
        }

        public bool SubTreeWritable
        {
            get { return _isSubTreeWritable; }
            set 
            {
                if (_isSubTreeWritable != value)
                {
                    _isDirty = true;
                }
                _isSubTreeWritable = value; 
            }
        }

        public bool SubTreeReadable
        {
            get { return _isSubTreeReadable; }
            set 
            {
                if (_isSubTreeReadable != value)
                {
                    _isDirty = true;
                }
                _isSubTreeReadable = value; 
            }
        }

        public List<string> Group
        {
            get { return _group; }
        }

        public bool AddGroup(string group)
        {
            foreach (string item in _group)
            {
                if (String.Equals(item, group, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            _group.Add(group);
            _isDirty = true;
            return true;
        }

        /// <summary>
        /// Removes the first match, compared without case, and returns at once, so the foreach
        /// never goes on over the changed list.
        /// </summary>
        public bool RemoveGroup(string group)
        {
            foreach (string item in _group)
            {
                if (String.Equals(item, group, StringComparison.OrdinalIgnoreCase))
                {
                    _group.Remove(item);
                    _isDirty = true;
                    return true;
                }
            } 
            return false;
        }

        /// <summary>
        /// Writes two indented lines, each ending in CRLF. Groups g1 and g2 with exact read-write
        /// and subtree read give groups = {g1 ,g2}, and perms = "rw/r". 'r' always comes before
        /// 'w', so the output parses back to the same flags.
        /// </summary>
        public override string ToString()
        {
            string access = "      groups = {";
            for(int i = 0; i < _group.Count; i++)
            {
                access += _group[i];
                if (i != (_group.Count -1))
                {
                    access += " ,";
                }
            }
            access += "}, \r\n";

            string perms = "\"";
            if (_isExactReadable)
            {
                perms += "r";
            }
            if (_isExactWritable)
            {
                perms += "w";
            }
            perms += "/";
            if (_isSubTreeReadable)
            {
                perms += "r";
            }
            if (_isSubTreeWritable)
            {
                perms += "w";
            }
            access += "      perms = ";
            access += perms;
            access += "\"\r\n";
            return access;
        }
    }
}
