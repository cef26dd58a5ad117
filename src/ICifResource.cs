using System;

namespace ResourceCore
{
    /// <summary>
    /// Cif resource interface.
    /// </summary>
    public interface ICifResource
    {
        /// <summary>
        /// A user-defined string identifier which uniquely identifies this
        /// resource.
        /// </summary>
        string ID
        {
            // The id must be unique among resources.
            get;
            set;
        }

        /// <summary>
        /// The identifier which groups and categorizes this resource with its
        /// own "type."  Also known as the token.
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// The type that identifies which class this resource belongs to,
        /// either applet, binary, or string.
        /// </summary>
        UInt16 ResourceType
        {
            // The type code is one of the XmlConstants resource type values.
            get;
        }

        /// <summary>
        /// The resource string of this resource.
        /// </summary>
        LuaTable ResourceTable
        {
            get;
            // The Lua table holds the resource's text form.
            set;
        }

        /// <summary>
        /// Checks if the resource has been modified.
        /// </summary>
        bool IsDirty
        {
            // This is set when a field changes and reset by the owner after saving.
            get;
            set;
        }
    }
}
