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
            // Each call builds a new dictionary, so callers may change the result without
            // affecting other callers.
            Dictionary<string, int> brewBuiltInNotifiers = new Dictionary<string, int>
            {
                {"AEECLSID_NET", 16781358},
                {"AEECLSID_SHELL", 16781312},
                {"AEECLSID_TAPI", 16781319}
            };

            return brewBuiltInNotifiers;
        }

        /// <summary>
        /// Notifier Mask Values for NET Notifier.
        /// </summary>
        public static Dictionary<string, int>GetNetNotifierMasks()
        {
            // Each value is a single bit, so several masks can be ORed together into one notifier
            // mask.
            Dictionary<string, int> brewNotifierNotifierMasks = new Dictionary<string, int>()
            {
                {"NMASK_CLOSED", 2},
                {"NMASK_IDLE", 4},
                {"NMASK_OPENED", 1},
                {"NMASK_ASLEEP", 8}
            };

            return brewNotifierNotifierMasks;
        }

        /// <summary>
        /// Notifier Mask Values for SHELL Notifier.
        /// </summary>
        public static Dictionary<string, int> GetShellNotifierMasks()
        {
            Dictionary<string, int> shellNotifierMasks = new Dictionary<string, int>
                                                             {
                                                                 {"NMASK_SHELL_INIT", 0x0001},
                                                                 {"NMASK_SHELL_START_STATUS", 0x0002},
                                                                 {"NMASK_SHELL_APP_EXPIRED", 0x0004},
                                                                 {"NMASK_SHELL_APP_LICENSE_CHANGED", 0x0008},
                                                                 {"NMASK_SHELL_MOD_LIST_CHANGED", 0x0010},
                                                                 {"NMASK_SHELL_SYS_ERROR", 0x0020},
                                                                 {"NMASK_SHELL_KEY", 0x0040},
                                                                 {"NMASK_SHELL_APP_INIT_BEGIN", 0x0080},
                                                                 {"NMASK_SHELL_APP_ENDED", 0x0100},
                                                                 {"NMASK_SHELL_APP_SUSPENDED", 0x0200},
                                                                 {"NMASK_SHELL_APP_RESUMED", 0x0400},
                                                             };
            return shellNotifierMasks;
        }

        /// <summary>
        /// Notifier Mask Values for TAPI Notifier.
        /// </summary>
        public static Dictionary<string, int> GetTAPINotifierMasks()
        {
            // 0x0008 is not used, so the TAPI bits are not contiguous.
            Dictionary<string, int> tapiNotifierMasks = new Dictionary<string, int>
            {
                {"NMASK_TAPI_STATUS", 0x0001},
                {"NMASK_TAPI_SMS_TEXT", 0x0002},
                {"NMASK_TAPI_SMS_TS", 0x0004},
                {"NMASK_TAPI_WAP_PUSH", 0x0010}
            };

            return tapiNotifierMasks;
        }

       /// <summary>
        /// AVKType -  Hard, soft, function keys, other speficied keys.
        ///</summary>
        public static Dictionary<string, int> GetSHELL_KEYMaskValues()
        {
            // Key codes run one after another from 57377 (0xE021) to 57450 (0xE06A); VAL_ANY is
            // 65535 (0xFFFF).
            Dictionary<string, int> shellKeyMaskValues = new Dictionary<string, int>() 
            {
                {"AVK_0", 57377},
                {"AVK_1", 57378},
                {"AVK_2", 57379},
                {"AVK_3", 57380},
                {"AVK_4", 57381},
                {"AVK_5", 57382},
                {"AVK_6", 57383},
                {"AVK_7", 57384},
                {"AVK_8", 57385},
                {"AVK_9", 57386},
                {"AVK_STAR", 57387},
                {"AVK_POUND", 57388},
                {"AVK_POWER", 57389},
                {"AVK_END", 57390},
                {"AVK_SEND", 57391},
                {"AVK_CLR", 57392},
                {"AVK_UP", 57393},
                {"AVK_DOWN", 57394},
                {"AVK_LEFT", 57395},	
                {"AVK_RIGHT", 57396},	
                {"AVK_SELECT", 57397},	
                {"AVK_SOFT1", 57398},	
                {"AVK_SOFT2", 57399},	
                {"AVK_SOFT3", 57400},	
                {"AVK_SOFT4", 57401},	
                {"AVK_FUNCTION1", 57402},	
                {"AVK_FUNCTION2", 57403},	
                {"AVK_FUNCTION3", 57404},	
                {"AVK_FUNCTION", 57405},	
                {"AVK_MENU", 57406},	
                {"AVK_INFO", 57407},	
                {"AVK_SHIFT", 57408},		
                {"AVK_MESSAGE", 57409},	
                {"AVK_MUTE", 57410},	
                {"AVK_STORE", 57411},		
                {"AVK_RECALL", 57412},	
                {"AVK_PUNC1", 57413}, 	
                {"AVK_PUNC2", 57414}, 	
                {"AVK_VOLUME_UP", 57415},	
                {"AVK_VOLUME_DOWN", 57416},	
                {"AVK_WEB_ACCESS", 57417},	
                {"AVK_VOICE_MEMO", 57418},	
                {"AVK_SPEAKER", 57419},	
                {"AVK_TAP", 57420},	
                {"AVK_PTT", 57421},	
                {"AVK_LSHIFT", 57422},	
                {"AVK_RSHIFT", 57423},	
                {"AVK_LCTRL", 57424},	
                {"AVK_RCTRL", 57425},	
                {"AVK_LALT", 57426},	
                {"AVK_RALT", 57427},	
                {"AVK_CAPLK", 57428},	
                {"AVK_SCRLK", 57429},	
                {"AVK_NUMLK", 57430},	
                {"AVK_LNGHANGUL", 57431},	
                {"AVK_LNGJUNJA", 57432},	
                {"AVK_LNGFIN", 57433},	
                {"AVK_LNGHANJA", 57434},	
                {"AVK_PRSCRN", 57435},	
                {"AVK_BREAK", 57436},	
                {"AVK_TXINSERT", 57437},	
                {"AVK_TXDELETE", 57438},	
                {"AVK_TXHOME", 57439},	
                {"AVK_TXEND", 57440},	
                {"AVK_TXPGUP", 57441},	
                {"AVK_TXPGDOWN", 57442}, 	
                {"AVK_GP_1", 57443},	
                {"AVK_GP_2", 57444},	
                {"AVK_GP_3", 57445},	
                {"AVK_GP_4", 57446},	
                {"AVK_GP_5", 57447},	
                {"AVK_GP_6", 57448},	
                {"AVK_GP_SL", 57449},	
                {"AVK_GP_SR", 57450},			
                {"VAL_ANY", 65535},	
            };
            return shellKeyMaskValues;
        }

        /// <summary>
        /// Keys are bit flags, so one applet can combine types, for example Game plus Hidden is
        /// 0x0011.
        /// </summary>
        public static Dictionary<int, string> GetAppletTypes()
        {
            Dictionary<int, string> appletTypes = new Dictionary<int, string>()
            {
                {0x0010, "Game"},
                {0x0008, "Tools"},
                {0x0020, "PIM"},
                {0x0040, "Web Applet"},
                { 0x0001, "Hidden"}
            };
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
                new Privilege("AEEPRIVID_PLFile", "0x0001"),
                new Privilege("AEEPRIVID_PLNetwork", "0x0002"),
                new Privilege("AEEPRIVID_PLWeb", "0x0008"),
                new Privilege("AEEPRIVID_PLTapi", "0x0004"),
                new Privilege("AEEPRIVID_PLPosLocation", "0x0080"),
                new Privilege("AEEPRIVID_PLRinger", "0x0100"),
                new Privilege("AEEPRIVID_PLSharedWrite", "0x0040"),
                new Privilege("AEEPRIVID_PLSectorInfo", "0x0400"),
                new Privilege("AEEPRIVID_PLAddrBook", "0x0200"),
                new Privilege("AEEPRIVID_PLSystem", "0xffff"),
                new Privilege("AEEPRIVID_PLDownload", "0x0020"),
            };

            return brewPrivileges;
        }

        /// <summary>
        /// Turns a known NET, SHELL or TAPI mask name into its decimal value, for example
        /// "NMASK_SHELL_KEY" becomes "64". Unknown names are left unchanged.
        /// </summary>
        public static void GetMaskValueString(ref string mask)
        {
            int maskVal = -1;
            // The lists are checked in order, and the first hit wins if a name ever appeared in
            // more than one list.
            if (GetNetNotifierMasks().TryGetValue(mask, out maskVal) ||
                GetShellNotifierMasks().TryGetValue(mask, out maskVal) ||
                GetTAPINotifierMasks().TryGetValue(mask, out maskVal))
            {
                mask = maskVal.ToString();
            }
        }


        /// <summary>
        /// Turns a built-in notifier name into eight-digit upper-case hex, for example
        /// "AEECLSID_SHELL" becomes "0x01001000". Other strings are left unchanged.
        /// </summary>
        public static void GetNotifierClassTypeValue(ref string clsType)
        {
            int val = -1;

            if (GetBuiltInNotifiers().TryGetValue(clsType, out val))
            {
                clsType = "0x" + val.ToString("X").PadLeft(8, '0');
            }
        }
    }
}
