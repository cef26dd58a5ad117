using System;
using System.Collections.Generic;

namespace ResourceCore
{
    /// <summary>
    /// The Dependencies table of a module: the classes it uses, kept as a list and as table code.
    /// </summary>
    public class Dependencies
    {
        #region Private variables

        LuaTable _luaTable;
        List<Dependency> _dependencies = new List<Dependency>();

        #endregion Private variables

        #region Public Methods

        /// <summary>
        /// Creates a new, empty Dependencies table.
        /// </summary>
        public Dependencies()
        {
            _luaTable = new LuaTable();
            _luaTable.Type = ResourceConst.ResourceTypeDependencies;
            GetLuaTableCode();
        }

        /// <summary>
        /// Reads the dependencies of a parsed Dependencies table.
        /// </summary>
        public Dependencies(LuaTable luaTable)
        {
            _luaTable = luaTable;
            FromCodeToObject(luaTable.TableCode);
        }

        /// <summary>
        /// Adds a dependency unless its name or value is already listed, ignoring case.
        /// </summary>
        public bool AddDependency(Dependency dependency)
        {
            if (Find(dependency) != null)
            {
                return false;
            }

            _dependencies.Add(dependency);
            GetLuaTableCode();
            return true;
        }

        /// <summary>
        /// Removes the dependency with the same name or value, ignoring case.
        /// </summary>
        public bool RemoveDependency(Dependency dependency)
        {
            Dependency item = Find(dependency);
            if (item == null)
            {
                return false;
            }

            _dependencies.Remove(item);
            GetLuaTableCode();
            return true;
        }

        #endregion Public Methods

        #region Public Properties

        /// <summary>
        /// Gets the list of dependencies.
        /// </summary>
        public List<Dependency> DependencyList
        {
            get { return _dependencies; }
        }

        /// <summary>
        /// Gets the LuaTable of the dependencies.
        /// </summary>
        public LuaTable DependenciesLuaTable
        {
            get { return _luaTable; }
        }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Finds the listed dependency whose non-empty name or value matches, ignoring case.
        /// </summary>
        private Dependency Find(Dependency dependency)
        {
            return _dependencies.Find(delegate(Dependency item)
            {
                return (!string.IsNullOrEmpty(item.CLSIDName) && item.CLSIDName.Equals(dependency.CLSIDName, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrEmpty(item.CLSIDValue) && item.CLSIDValue.Equals(dependency.CLSIDValue, StringComparison.OrdinalIgnoreCase));
            });
        }

        /// <summary>
        /// Rebuilds the table code from the list: each dependency's name, or its value when it has
        /// no name.
        /// </summary>
        private void GetLuaTableCode()
        {
            List<string> entries = new List<string>();
            foreach (Dependency dependency in _dependencies)
            {
                entries.Add("    " + (string.IsNullOrEmpty(dependency.CLSIDName) ? dependency.CLSIDValue : dependency.CLSIDName));
            }

            _luaTable.TableCode = "Dependencies{\r\n" + string.Join(", ", entries) + "\r\n}\r\n";
        }

        /// <summary>
        /// Reads the entries between the braces: a 0x entry is a value, any other a name.
        /// </summary>
        private void FromCodeToObject(string code)
        {
            int index = code.IndexOf('{');
            int end = code.IndexOf('}', index + 1);
            if (index < 0 || end < 0)
            {
                return;
            }

            foreach (string line in code.Substring(index + 1, end - index - 1).Split('\n'))
            {
                int commentIndex = line.IndexOf("--");
                string text = (commentIndex < 0) ? line : line.Remove(commentIndex);
                foreach (string entry in text.Split(new char[] { ',', ';' }))
                {
                    string item = entry.Trim();
                    if (item.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                    {
                        _dependencies.Add(new Dependency(string.Empty, item));
                    }
                    else if (item.Length > 0)
                    {
                        _dependencies.Add(new Dependency(item, string.Empty));
                    }
                }
            }
        }

        #endregion Private Methods
    }
}
