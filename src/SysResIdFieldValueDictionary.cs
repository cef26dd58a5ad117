/*
 * Holds seven shared static tables, each mapping a string key to an int value; since none is
 * created here, each field stays null until other code assigns it a dictionary.
 */
using System.Collections.Generic;

namespace ResourceCore
{
    internal class SysResIdFieldValueDictionary
    {
        internal static Dictionary<string, int> PendingReqCertFieldValues;
        internal static Dictionary<string, int> PendingReqOpTypeFieldValues;
        internal static Dictionary<string, int> PendingReqSecureTrustFieldValues;
        internal static Dictionary<string, int> SecPermIssuerMissingFieldValues;
        internal static Dictionary<string, int> SecPermGroupStdFieldValues;
        internal static Dictionary<string, int> SecPermSignedEquipmentIDFieldValues;
        internal static Dictionary<string, int> SecPrivilegeOEMFieldValues;
    }
}
