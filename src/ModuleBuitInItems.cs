/*
 * Supplies fixed lookup tables of built-in notifier class names, notifier mask names, shell key
 * names, applet type flags and privileges, all taken from XmlConstants. Each getter builds a new
 * collection on every call, so callers may modify the result without affecting later calls. The
 * two ref helpers build on those tables. One rewrites a mask name into its decimal value, and the
 * other rewrites a built-in notifier class name into an eight-digit hex string. Input that matches
 * no entry is left untouched.
 */
using System.Collections.Generic;

namespace ResourceCore
{
    /// <summary>
    /// Utility Class to get consolidated set of BREW Built-In Notifiers & 
    /// their Notifier Masks based on BREW SDK version.
    /// </summary>
    public class ModuleBuitInItems
    {

        /// <summary>
        /// Built-In Notifier Class IDs.
        /// </summary>
        public static Dictionary<string, int> GetBuiltInNotifiers()
        {
            // Keys are the class names a user writes, and values are the numeric class IDs.
            // GetNotifierClassTypeValue resolves names through this table.
            Dictionary<string, int> brewBuiltInNotifiers = new Dictionary<string, int>
            {
                {"AEECLSID_NET", XmlConstants.AEECLSID_NET_VALUE},
                {"AEECLSID_SHELL", XmlConstants.AEECLSID_SHELL_VALUE},
                {"AEECLSID_TAPI", XmlConstants.AEECLSID_TAPI_VALUE}
            };

            // A new dictionary is returned each time, so adding or removing entries does not
            // change what the next caller sees.
            return brewBuiltInNotifiers;
        }

        /// <summary>
        /// Notifier Mask Values for NET Notifier.
        /// </summary>
        public static Dictionary<string, int>GetNetNotifierMasks()
        {
            // Mask names here, in the SHELL table and in the TAPI table are distinct, which lets
            // GetMaskValueString search all three without ambiguity.
            Dictionary<string, int> brewNotifierNotifierMasks = new Dictionary<string, int>()
            {
                {"NMASK_CLOSED", XmlConstants.NMASK_CLOSED},
                {"NMASK_IDLE", XmlConstants.NMASK_IDLE},
                {"NMASK_OPENED", XmlConstants.NMASK_OPENED},
                {"NMASK_ASLEEP", XmlConstants.NMASK_ASLEEP}
            };

            return brewNotifierNotifierMasks;
        }

        /// <summary>
        /// Notifier Mask Values for SHELL Notifier.
        /// </summary>
        public static Dictionary<string, int> GetShellNotifierMasks()
        {
            // Collection initialisers call Add, so a repeated key in this list would make every
            // call throw ArgumentException.
            Dictionary<string, int> shellNotifierMasks = new Dictionary<string, int>
                                                             {
                                                                 {"NMASK_SHELL_INIT", XmlConstants.NMASK_SHELL_INIT},
                                                                 {"NMASK_SHELL_START_STATUS", XmlConstants.NMASK_SHELL_START_STATUS},
                                                                 {"NMASK_SHELL_APP_EXPIRED", XmlConstants.NMASK_SHELL_APP_EXPIRED},
                                                                 {"NMASK_SHELL_APP_LICENSE_CHANGED", XmlConstants.NMASK_SHELL_APP_LICENSE_CHANGED},
                                                                 {"NMASK_SHELL_MOD_LIST_CHANGED", XmlConstants.NMASK_SHELL_MOD_LIST_CHANGED},
                                                                 {"NMASK_SHELL_SYS_ERROR", XmlConstants.NMASK_SHELL_SYS_ERROR},
                                                                 {"NMASK_SHELL_KEY", XmlConstants.NMASK_SHELL_KEY},
                                                                 {"NMASK_SHELL_APP_INIT_BEGIN", XmlConstants.NMASK_SHELL_APP_INIT_BEGIN},
                                                                 {"NMASK_SHELL_APP_ENDED", XmlConstants.NMASK_SHELL_APP_ENDED},
                                                                 {"NMASK_SHELL_APP_SUSPENDED", XmlConstants.NMASK_SHELL_APP_SUSPENDED},
                                                                 {"NMASK_SHELL_APP_RESUMED", XmlConstants.NMASK_SHELL_APP_RESUMED},
                                                             };
            return shellNotifierMasks;
        }

        /// <summary>
        /// Notifier Mask Values for TAPI Notifier.
        /// </summary>
        public static Dictionary<string, int> GetTAPINotifierMasks()
        {
            // This is the third and last table searched by GetMaskValueString.
            Dictionary<string, int> tapiNotifierMasks = new Dictionary<string, int>
            {
                {"NMASK_TAPI_STATUS", XmlConstants.NMASK_TAPI_STATUS},
                {"NMASK_TAPI_SMS_TEXT", XmlConstants.NMASK_TAPI_SMS_TEXT},
                {"NMASK_TAPI_SMS_TS", XmlConstants.NMASK_TAPI_SMS_TS},
                {"NMASK_TAPI_WAP_PUSH", XmlConstants.NMASK_TAPI_WAP_PUSH}
            };

            return tapiNotifierMasks;
        }

       /// <summary>
        /// AVKType -  Hard, soft, function keys, other speficied keys.
        ///</summary>
        public static Dictionary<string, int> GetSHELL_KEYMaskValues()
        {
            // Maps key names, plus the wildcard entry VAL_ANY, to their values. Unlike the three
            // mask tables, this table is not consulted by GetMaskValueString.
            Dictionary<string, int> shellKeyMaskValues = new Dictionary<string, int>() 
            {
                {"AVK_0", XmlConstants.SHELL_KEY_VALUE_AVK0},
                {"AVK_1", XmlConstants.SHELL_KEY_VALUE_AVK1},
                {"AVK_2", XmlConstants.SHELL_KEY_VALUE_AVK2},
                {"AVK_3", XmlConstants.SHELL_KEY_VALUE_AVK3},
                {"AVK_4", XmlConstants.SHELL_KEY_VALUE_AVK4},
                {"AVK_5", XmlConstants.SHELL_KEY_VALUE_AVK5},
                {"AVK_6", XmlConstants.SHELL_KEY_VALUE_AVK6},
                {"AVK_7", XmlConstants.SHELL_KEY_VALUE_AVK7},
                {"AVK_8", XmlConstants.SHELL_KEY_VALUE_AVK8},
                {"AVK_9", XmlConstants.SHELL_KEY_VALUE_AVK9},
                {"AVK_STAR", XmlConstants.SHELL_KEY_VALUE_AVKSTAR},
                {"AVK_POUND", XmlConstants.SHELL_KEY_VALUE_AVKPOUND},
                {"AVK_POWER", XmlConstants.SHELL_KEY_VALUE_AVKPOWER},
                {"AVK_END", XmlConstants.SHELL_KEY_VALUE_AVKEND},
                {"AVK_SEND", XmlConstants.SHELL_KEY_VALUE_AVKSEND},
                {"AVK_CLR", XmlConstants.SHELL_KEY_VALUE_AVKCLR},
                {"AVK_UP", XmlConstants.SHELL_KEY_VALUE_AVKUP},
                {"AVK_DOWN", XmlConstants.SHELL_KEY_VALUE_AVKAVKDOWN},
                {"AVK_LEFT", XmlConstants.SHELL_KEY_VALUE_AVKLEFT},	
                {"AVK_RIGHT", XmlConstants.SHELL_KEY_VALUE_AVKRIGHT},	
                {"AVK_SELECT", XmlConstants.SHELL_KEY_VALUE_AVKSELECT},	
                {"AVK_SOFT1", XmlConstants.SHELL_KEY_VALUE_AVKSOFT1},	
                {"AVK_SOFT2", XmlConstants.SHELL_KEY_VALUE_AVKSOFT2},	
                {"AVK_SOFT3", XmlConstants.SHELL_KEY_VALUE_AVKSOFT3},	
                {"AVK_SOFT4", XmlConstants.SHELL_KEY_VALUE_AVKSOFT4},	
                {"AVK_FUNCTION1", XmlConstants.SHELL_KEY_VALUE_AVKFUNCTION1},	
                {"AVK_FUNCTION2", XmlConstants.SHELL_KEY_VALUE_AVKFUNCTION2},	
                {"AVK_FUNCTION3", XmlConstants.SHELL_KEY_VALUE_AVKFUNCTION3},	
                {"AVK_FUNCTION", XmlConstants.SHELL_KEY_VALUE_AVKFUNCTION},	
                {"AVK_MENU", XmlConstants.SHELL_KEY_VALUE_AVKMENU},	
                {"AVK_INFO", XmlConstants.SHELL_KEY_VALUE_AVKINFO},	
                {"AVK_SHIFT", XmlConstants.SHELL_KEY_VALUE_AVKSHIFT},		
                {"AVK_MESSAGE", XmlConstants.SHELL_KEY_VALUE_AVKMESSAGE},	
                {"AVK_MUTE", XmlConstants.SHELL_KEY_VALUE_AVKMUTE},	
                {"AVK_STORE", XmlConstants.SHELL_KEY_VALUE_AVKSTORE},		
                {"AVK_RECALL", XmlConstants.SHELL_KEY_VALUE_AVKRECALL},	
                {"AVK_PUNC1", XmlConstants.SHELL_KEY_VALUE_AVKPUNC1}, 	
                {"AVK_PUNC2", XmlConstants.SHELL_KEY_VALUE_AVKPUNC2}, 	
                {"AVK_VOLUME_UP", XmlConstants.SHELL_KEY_VALUE_AVKVOLUMEUP},	
                {"AVK_VOLUME_DOWN", XmlConstants.SHELL_KEY_VALUE_AVKVOLUMEDOWN},	
                {"AVK_WEB_ACCESS", XmlConstants.SHELL_KEY_VALUE_AVKWEBACESS},	
                {"AVK_VOICE_MEMO", XmlConstants.SHELL_KEY_VALUE_AVKVOICEMEMO},	
                {"AVK_SPEAKER", XmlConstants.SHELL_KEY_VALUE_AVKSPEAKER},	
                {"AVK_TAP", XmlConstants.SHELL_KEY_VALUE_AVKTAP},	
                {"AVK_PTT", XmlConstants.SHELL_KEY_VALUE_AVKPTT},	
                {"AVK_LSHIFT", XmlConstants.SHELL_KEY_VALUE_AVKLSHIFT},	
                {"AVK_RSHIFT", XmlConstants.SHELL_KEY_VALUE_AVKRSHIFT},	
                {"AVK_LCTRL", XmlConstants.SHELL_KEY_VALUE_AVKLCTRL},	
                {"AVK_RCTRL", XmlConstants.SHELL_KEY_VALUE_AVKRCTRL},	
                {"AVK_LALT", XmlConstants.SHELL_KEY_VALUE_AVKLALT},	
                {"AVK_RALT", XmlConstants.SHELL_KEY_VALUE_AVKRALT},	
                {"AVK_CAPLK", XmlConstants.SHELL_KEY_VALUE_AVKCAPLK},	
                {"AVK_SCRLK", XmlConstants.SHELL_KEY_VALUE_AVKSCRLK},	
                {"AVK_NUMLK", XmlConstants.SHELL_KEY_VALUE_AVKNUMLK},	
                {"AVK_LNGHANGUL", XmlConstants.SHELL_KEY_VALUE_AVKLNGHANGUL},	
                {"AVK_LNGJUNJA", XmlConstants.SHELL_KEY_VALUE_AVKLNGJUNJA},	
                {"AVK_LNGFIN", XmlConstants.SHELL_KEY_VALUE_AVKLNGFIN},	
                {"AVK_LNGHANJA", XmlConstants.SHELL_KEY_VALUE_AVKLNGHANJA},	
                {"AVK_PRSCRN", XmlConstants.SHELL_KEY_VALUE_AVKPRSCRN},	
                {"AVK_BREAK", XmlConstants.SHELL_KEY_VALUE_AVKBREAK},	
                {"AVK_TXINSERT", XmlConstants.SHELL_KEY_VALUE_AVKTXTINSERT},	
                {"AVK_TXDELETE", XmlConstants.SHELL_KEY_VALUE_AVKDELETE},	
                {"AVK_TXHOME", XmlConstants.SHELL_KEY_VALUE_AVKHOME},	
                {"AVK_TXEND", XmlConstants.SHELL_KEY_VALUE_AVKTXEND},	
                {"AVK_TXPGUP", XmlConstants.SHELL_KEY_VALUE_AVKTXPGUP},	
                {"AVK_TXPGDOWN", XmlConstants.SHELL_KEY_VALUE_AVKTXPGDOWN}, 	
                {"AVK_GP_1", XmlConstants.SHELL_KEY_VALUE_AVKGP1},	
                {"AVK_GP_2", XmlConstants.SHELL_KEY_VALUE_AVKGP2},	
                {"AVK_GP_3", XmlConstants.SHELL_KEY_VALUE_AVKGP3},	
                {"AVK_GP_4", XmlConstants.SHELL_KEY_VALUE_AVKGP4},	
                {"AVK_GP_5", XmlConstants.SHELL_KEY_VALUE_AVKGP5},	
                {"AVK_GP_6", XmlConstants.SHELL_KEY_VALUE_AVKGP6},	
                {"AVK_GP_SL", XmlConstants.SHELL_KEY_VALUE_AVKGPSL},	
                {"AVK_GP_SR", XmlConstants.SHELL_KEY_VALUE_AVKGPSR},			
                {"VAL_ANY", XmlConstants.NOTIFIER_VAL_ANY},	
            };
            // Values may repeat between keys, because only the string keys must be unique.
            return shellKeyMaskValues;
        }

        /// <summary>
        /// The direction is reversed here: the integer flag is the key and the display label is the
        /// value.
        /// </summary>
        public static Dictionary<int, string> GetAppletTypes()
        {
            // The AEE_AFLAG constants are keys, so they must all differ. Two equal flags would
            // make the initialiser throw on each call.
            Dictionary<int, string> appletTypes = new Dictionary<int, string>()
            {
                {XmlConstants.AEE_AFLAG_GAME, "Game"},
                {XmlConstants.AEE_AFLAG_TOOL, "Tools"},
                {XmlConstants.AEE_AFLAG_PIM, "PIM"},
                {XmlConstants.AEE_AFLAG_WEB, "Web Applet"},
                { XmlConstants.AEE_AFLAG_HIDDEN, "Hidden"}
            };
            // Looking up a combined flag value that is not one of these five exact keys finds
            // nothing.
            return appletTypes;
        }

        /// <summary>
        /// Gets the Brew privileges along with CLSID
        /// </summary>
        public static List<Privilege> GetBrewPrivileges()
        {
            //Using Mask values from Brew2.x version. 
            List<Privilege> brewPrivileges = new List<Privilege>()
            {
                new Privilege("AEEPRIVID_PLFile", XmlConstants.AEEPRIVID_PLFile),
                new Privilege("AEEPRIVID_PLNetwork", XmlConstants.AEEPRIVID_PLNetwork),
                new Privilege("AEEPRIVID_PLWeb", XmlConstants.AEEPRIVID_PLWeb),
                new Privilege("AEEPRIVID_PLTapi", XmlConstants.AEEPRIVID_PLTapi),
                new Privilege("AEEPRIVID_PLPosLocation", XmlConstants.AEEPRIVID_PLPosLocation),
                new Privilege("AEEPRIVID_PLRinger", XmlConstants.AEEPRIVID_PLRinger),
                new Privilege("AEEPRIVID_PLSharedWrite", XmlConstants.AEEPRIVID_PLSharedWrite),
                new Privilege("AEEPRIVID_PLSectorInfo", XmlConstants.AEEPRIVID_PLSectorInfo),
                new Privilege("AEEPRIVID_PLAddrBook", XmlConstants.AEEPRIVID_PLAddrBook),
                new Privilege("AEEPRIVID_PLSystem", XmlConstants.AEEPRIVID_PLSystem),
                new Privilege("AEEPRIVID_PLDownload", XmlConstants.AEEPRIVID_PLDownload),
            };

            return brewPrivileges;
        }

        /// <summary>
        /// Replaces a mask name with its numeric value written in decimal, leaving anything
        /// unmatched as it was. For example, "NMASK_SHELL_KEY" becomes the decimal text of
        /// XmlConstants.NMASK_SHELL_KEY.
        /// </summary>
        public static void GetMaskValueString(ref string mask)
        {
            // The initial -1 is never used: a failed TryGetValue resets the variable to 0, and it
            // is only read after a successful lookup.
            int maskVal = -1;
            // Short-circuit evaluation searches NET, then SHELL, then TAPI, and stops at the first
            // table containing the name. Each lookup builds a fresh dictionary.
            if (GetNetNotifierMasks().TryGetValue(mask, out maskVal) ||
                GetShellNotifierMasks().TryGetValue(mask, out maskVal) ||
                GetTAPINotifierMasks().TryGetValue(mask, out maskVal))
            {
                // The result is decimal text, not hex, so a name mapped to 16 becomes "16".
                mask = maskVal.ToString();
            }
        }


        /// <summary>
        /// Replaces a built-in notifier class name with its ID as "0x" plus eight uppercase hex
        /// digits. Any other text, including an existing hex string, is left unchanged.
        /// </summary>
        public static void GetNotifierClassTypeValue(ref string clsType)
        {
            // Only read after a successful lookup, so the -1 never reaches the output.
            int val = -1;

            // Matching is exact and case-sensitive, so "aeeclsid_net" stays as it is.
            if (GetBuiltInNotifiers().TryGetValue(clsType, out val))
            {
                // Formatting gives uppercase hex padded to eight digits. For example, 4102 becomes
                // "0x00001006" and -1 becomes "0xFFFFFFFF". Notifier.GetNotifyTypeValue writes the
                // same IDs in lowercase, so string comparisons between the two forms must ignore
                // case.
                clsType = "0x" + val.ToString("X").PadLeft(8, '0');
            }
        }
    }
}
