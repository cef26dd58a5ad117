using System;
using System.Collections.Generic;
using CSCommon;

namespace ResourceCore
{
    public class CifCarValidator
    {
        private static string[] _keywordList =
            new string[]   {   
                "ModRsc", "FS_Quota", "Class", "SysRsc", "Dependencies", 
                "FS_ACL_Grant", "FIFO_ACL_Grant", "Applet", "Notifier", "Singleton", 
                "Program", "Server", "Service", "Interface", "PrivLevel",
                "AppletHost", "type", "id", "name", "data", "max_files", 
                "max_space", "classid", "privileged", "newfunc", "groups",
                "perms", "path", "appletid", "resbaseid", "applethostid", "flags", "privs", "clstype", "clsnotify", "mask"
            };

        /// <summary>
        /// This method checks whether all the resource code has fields which are valid
        /// </summary>
        /// <param name="isCar">Whether the code is of a car module. This is used in mandatory field check for name field 
        /// of modrsc</param>
        /// <param name="contentsToValidate">LuaTable List of the code to be validated</param>
        /// <param name="invokingInstance">Which created the invocation for checking</param>
        /// <param name="errorCode">If code not valid, then this custom error code will contain the error message</param>
        /// <returns></returns>
        public static bool AreAllValidContents(bool isCar, List<LuaTable> contentsToValidate, object invokingInstance, out string errorCode)
        {
            errorCode = string.Empty;
            foreach (LuaTable table in contentsToValidate)
            {
                if (!IsValidResource(table, isCar, invokingInstance, out errorCode))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Types with no field lists (Dependencies, PrivLevel, or a brace-wrapped Singleton-family
        /// table) leave both arrays null, so only the leftover-line and brace-shape checks apply to
        /// them.
        /// </summary>
        private static bool IsValidResource(LuaTable table, bool isCar, object invokingInstance, out string errorCode)
        {
            errorCode = string.Empty;
            string[] mandatoryFields = null;
            string[] optionalFields = null;
            string[] allFields = null;

            switch (table.Type)
            {
                case "ModRsc":
                    mandatoryFields = ModRes.MandatoryFields;
                    optionalFields = ModRes.OptionalFields;
                    break;

                case "FS_Quota":
                    mandatoryFields = FSQuota.MandatoryFields;
                    optionalFields = FSQuota.OptionalFields;
                    break;

                case "Class":
                    mandatoryFields = ExportedClass.MandatoryFields;
                    optionalFields = ExportedClass.OptionalFields;
                    break;

                case "SysRsc":
                    mandatoryFields = SysRsc.MandatoryFields;
                    optionalFields = SysRsc.OptionalFields;
                    break;

                case "Dependencies":
                case "PrivLevel":
                    break;

                case "FS_ACL_Grant":
                case "FIFO_ACL_Grant":
                    mandatoryFields = AccessControl.MandatoryFields;
                    optionalFields = AccessControl.OptionalFields;
                    break;

                case "Applet":
                    mandatoryFields = Applet.MandatoryFields;
                    optionalFields = Applet.OptionalFields;
                    break;

                case "Notifier":
                    mandatoryFields = Notifier.MandatoryFields;
                    optionalFields = Notifier.OptionalFields;
                    break;

                case "Singleton":
                case "Program":
                case "Server":
                case "Service":
                case "Interface":
                case "AppletHost":
                case "ExtDeps":
                    // The text after the first occurrence of the type name must be a brace-wrapped
                    // body; if it is not, the switch falls through to the generic checks, which
                    // will then reject the resource.
                    string code = table.TableCode.Substring(table.TableCode.IndexOf(table.Type) + table.Type.Length).Trim();
                    if (code.StartsWith("{") && (code.EndsWith("}") || code.EndsWith("};")))
                    {
                        // A well-formed table of this type needs no further field check
                        return true;
                    }
                    break;

                default:
                    // Unknown types, including parser-produced Undefined, comment and local
                    // declaration entries, are accepted without any check.
                    return true;

            }

            // For a CIF module, name is moved from mandatory to optional so its absence passes but
            // a present name still needs a value.
            if (!isCar && string.Equals(table.Type, "ModRsc") && mandatoryFields != null)
            {
                //For CIF the name field is not mandatory.
                //Hence we move it from the mandatory to the optional fields here.
                List<string> fieldsToCheck = new List<string>(mandatoryFields);
                if (fieldsToCheck.Contains(ResourceConst.FieldModRscName))
                {
                    fieldsToCheck.Remove(ResourceConst.FieldModRscName);
                    mandatoryFields = fieldsToCheck.ToArray();
                }

                // A one-slot array of null keeps the List constructor working; the null slot is
                // stripped again by the loop below.
                if (optionalFields == null) optionalFields = new string[1];
                List<string> optionalFieldsToCheck = new List<string>(optionalFields);
                if (!optionalFieldsToCheck.Contains(ResourceConst.FieldModRscName))
                {
                    optionalFieldsToCheck.Insert(0, ResourceConst.FieldModRscName);
                    // Removes null or empty entries so later StartsWith checks never run against
                    // an empty field, which would match every line.
                    int i = 0;
                    while (i < optionalFieldsToCheck.Count)
                    {
                        if (string.IsNullOrEmpty(optionalFieldsToCheck[i]))
                        {
                            optionalFieldsToCheck.RemoveAt(i);
                        }
                        else
                        {
                            i++;
                        }
                    }
                    optionalFields = optionalFieldsToCheck.ToArray();
                }
            }
            

            if (null != mandatoryFields)
            {
                // Mandatory fields are checked before optional ones, so a missing required field
                // is reported ahead of a malformed optional one.
                if (!AreAllFieldsValid(table, mandatoryFields, true, isCar, out errorCode))
                {
                    return false;
                }
            }

            if (null != optionalFields)
            {
                if (!AreAllFieldsValid(table, optionalFields, false, isCar, out errorCode))
                {
                    return false;
                }
            }

            //Combine all fields
            int allFieldsCount = 0;
            if (null != mandatoryFields) allFieldsCount += mandatoryFields.Length;
            if (null != optionalFields) allFieldsCount += optionalFields.Length;
            if (allFieldsCount > 0)
            {
                allFields = new string[allFieldsCount];
                int index = 0;
                if (null != mandatoryFields)
                {
                    mandatoryFields.CopyTo(allFields, index);
                    index = mandatoryFields.Length;
                }
                if (null != optionalFields)
                {
                    optionalFields.CopyTo(allFields, index);
                }
            }

            // A null allFields still passes the type name itself as a valid line, so a table with
            // any other content line fails here.
            if (!IsResourceHavingValidFieldsOnly(table, allFields))
            {
                //Invalid fields in resource
                errorCode = string.Format(Properties.Resources.msgInvalidResourceFields, table.Type);
                return false;
            }

            if (string.Equals(ResourceConst.ResourceTypePrivLevel, table.Type))
            {
                //Check for valid BREW privileges in PrivLevel resource
                if (!CheckForBrewPrivileges(table, invokingInstance))
                {
                    errorCode = Properties.Resources.msgInvalidEntriesInPrivLevel;
                    return false;
                }
            }

            //check if the resource is not of undefined type and it is used incorrectly
            if (!string.Equals("Undefined", table.Type))
            {
                // A name and brace on separate lines are accepted, since the extracted text is
                // trimmed and starts with the brace.
                string code = table.TableCode.Substring(table.TableCode.IndexOf(table.Type) + table.Type.Length).Trim();
                if (!code.StartsWith("{") || (!code.EndsWith("}") && !code.EndsWith("};")))
                {                    
                    // The above check is to ensure that no field is added in resource name.
                    // for e.g.
                    //    ModRsc
                    //    var_name = 0x8462384{
                    // This code is invalid. So if something is written between resource name and opening of bracket --> throw error.
                    errorCode = string.Format(Properties.Resources.msgInvalidResourceFields, table.Type);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Method to checkif the given resource has fields.  It takes the resource
        /// and checks its string equivalent agains the field list given.  Based
        /// upon the value of areMandatoryFields, error out accordingly.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="fieldsToValidate"></param>
        /// <param name="areMandatoryFields"></param>
        /// <param name="isCar"></param>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        private static bool AreAllFieldsValid(LuaTable table, string[] fieldsToValidate, bool areMandatoryFields, bool isCar, out string errorCode)
        {
            // Each found field first sets errorCode to the invalid-value message, so any early
            // false return carries that message; it is cleared only on full success.
            errorCode = string.Empty;
            if (null == fieldsToValidate)
            {
                //No field check required
                return true;
            }

            string resourceName = table.Type;
            char[] separators = new char[] { '\r', '\n' };
            string[] lines = table.TableCode.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            List<string> linesToCheck = new List<string>(lines);

            foreach (string field in fieldsToValidate)
            {
                //Check if field exists in table code
                int lineIndex = linesToCheck.FindIndex(
                    delegate(string line)
                    {
                        line = line.Trim();
                        // Matching is a prefix test on the trimmed line, so a field name that is a
                        // prefix of another (for example name and names) matches the first such
                        // line.
                        return line.StartsWith(field);
                    });

                if (-1 == lineIndex)
                {
                    if (!areMandatoryFields)
                    {
                        //Optional field is not present, its fine continue
                        continue;
                    }

                    errorCode = string.Format(Properties.Resources.msgFieldMissing, field, resourceName);
                    return false;
                }

                string fieldLine = linesToCheck[lineIndex];
                errorCode = string.Format(Properties.Resources.msgFieldValueInvalid, field, resourceName);

                //Check if field has value
                int equalsIndex = fieldLine.IndexOf("=", field.Length);
                if (-1 == equalsIndex)
                {
                    //This is case where we have field but no value for it
                    //It may be like "name"                        
                    return false;
                }

                string val = fieldLine.Substring(equalsIndex + 1, fieldLine.Length - (equalsIndex + 1)).Trim();
                int commentIndex = val.IndexOf("--");
                if (-1 < commentIndex)
                {
                    //Check if it is a comment
                    //For instance name = 0x110 --comments
                    val = val.Remove(commentIndex).Trim();
                }

                // A value made of a lone comma counts as empty, as in "name = ,".
                if (0 >= val.Length || (1 == val.Length && ',' == val[0]))
                {
                    //This is case where we have field but no value for it
                    //It may be like "name ="
                    return false;
                }

                // Trailing commas are stripped only after any comment has been removed, so "0x1,
                // -- x" becomes "0x1".
                val = val.TrimEnd(new char[] { ',' }).Trim();

                //Do the custom validation for modrsc related to CIF
                if (string.Equals(resourceName, ResourceConst.ResourceTypeModRsc))
                {
                    if (!IsValidModRscResourceField(resourceName, field, val, isCar))
                    {
                        return false;
                    }
                }
            }

            errorCode = string.Empty;
            return true;
        }

        private static bool IsValidModRscResourceField(string resourceName, string field, string fieldVal, bool isCar)
        {
            if (!string.Equals(resourceName, ResourceConst.ResourceTypeModRsc))
            {
                // A non-ModRsc caller is always rejected, so this must only be called for ModRsc
                // tables.
                return false;
            }

            // For a car module the name value needs two distinct quotes with at least one
            // character between them; "" and a single quote are both rejected.
            if (isCar && ResourceConst.FieldModRscName.Equals(field))
            {
                //In Car module rrc, we have one more differnce for modrsc being validated:
                //Resource name is a non-empty quoted string
                int firstInstanceOfQuote = fieldVal.IndexOf('\"');
                int lastInstanceOfQuote = fieldVal.LastIndexOf('\"');
                if (-1 == firstInstanceOfQuote || -1 == lastInstanceOfQuote || firstInstanceOfQuote >= lastInstanceOfQuote || firstInstanceOfQuote == lastInstanceOfQuote - 1)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsResourceHavingValidFieldsOnly(LuaTable table, string[] fieldsOfResource)
        {
            string resourceName = table.Type;
            string resourceTableCode = table.TableCode.Trim();

            List<string> validFields = new List<string>();
            // The type name is matched first so the header line is consumed before any field is
            // searched.
            validFields.Add(resourceName);
            if (null != fieldsOfResource)
            {
                //Add all other fields
                validFields.InsertRange(1, fieldsOfResource);
            }


            //Check for all valid fields in given resource and remove the line of each field found
            //We will eventually end up with a resource having all fields validated
            char[] separators = new char[] { '\n', '\r' };
            string[] lines = resourceTableCode.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            List<string> linesToCheck = new List<string>(lines);

            // Each field consumes at most one line, so a field written twice leaves a line behind
            // and the table fails at the end.
            foreach (string currentField in validFields)
            {
                int i = 0;
                while (i < linesToCheck.Count)
                {
                    //Skip comments and lines having only separators
                    string tempString = linesToCheck[i].Trim();
                    if (tempString.StartsWith("--") ||
                        tempString.Equals(",") ||
                        tempString.Equals("{") ||
                        tempString.Equals("}") ||
                        tempString.Equals("},") ||
                        tempString.Equals("};"))
                    {
                        i++;
                        continue;
                    }

                    //Check if the current line has the specified field
                    if (tempString.StartsWith(currentField))
                    {
                        // Only these field and type pairs may carry a brace-enclosed value spread
                        // over several lines.
                        if ((resourceName.Equals(ResourceConst.ResourceTypeApplet) && currentField.Equals("privs")) ||
                            (resourceName.Contains("ACL_Grant") && currentField.Equals("groups")) ||
                            (resourceName.Equals(ResourceConst.ResourceTypeDependencies) && currentField.Equals(ResourceConst.ResourceTypeDependencies)) ||
                            (resourceName.Equals(ResourceConst.ResourceTypePrivLevel) && currentField.Equals(ResourceConst.ResourceTypePrivLevel)))
                        {
                            if (!tempString.EndsWith("}") && !tempString.EndsWith("},"))
                            {
                                //special checks for fields like privs, groups and etc.. which may have
                                //their values spread over several lines
                                linesToCheck.RemoveAt(i);
                                // Continuation lines are consumed until one ends in } or },; a
                                // comment inside the block is dropped.
                                while (i < linesToCheck.Count)
                                {
                                    tempString = linesToCheck[i].Trim();
                                    if (tempString.StartsWith("--"))
                                    {
                                        linesToCheck.RemoveAt(i);
                                        continue;
                                    }

                                    if (tempString.EndsWith("}") || tempString.EndsWith("},"))
                                    {
                                        //end of the values, break the loop
                                        break;
                                    }

                                    // Meeting a known keyword means the list was never closed and
                                    // a new field has begun.
                                    if (IsStartingWithAnyKeyword(tempString))
                                    {
                                        //Another field starts before the values are closed
                                        return false;
                                    }

                                    linesToCheck.RemoveAt(i);
                                }

                                if (!tempString.EndsWith("}") && !tempString.EndsWith("},"))
                                {
                                    //Invalid code format
                                    return false;
                                }
                            }
                        }

                        // After a multi-line value, index i points at the closing line, which is
                        // removed here together with the value.
                        if (i < linesToCheck.Count)
                        {
                            linesToCheck.RemoveAt(i);
                        }
                        break;
                    }

                    i++;
                }
            }

            // Separator-only and comment lines are dropped so that only unmatched content lines
            // are counted.
            for (int i = 0; i < linesToCheck.Count; )
            {
                string tempString = linesToCheck[i].Trim();
                if (tempString.StartsWith("--") || 
                    tempString.Equals(",") ||
                    tempString.Equals("{") ||
                    tempString.Equals("}") ||
                    tempString.Equals("},") ||
                    tempString.Equals("};"))
                {
                    linesToCheck.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }

            //We have more lines left which do not belong to any valid field
            if (linesToCheck.Count > 0)
            {
                return false;
            }
            
            return true;
        }

        private static bool IsStartingWithAnyKeyword(string token)
        {
            foreach (string s in _keywordList)
            {
                // A prefix test, so a value like "types" still matches "type".
                if (token.Trim().StartsWith(s))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool CheckForBrewPrivileges(LuaTable table, object invokingInstance)
        {
            if (null == table ||
                !string.Equals(table.Type.Trim(), ResourceConst.ResourceTypePrivLevel))
            {
                //We handle only PrivLevel requirement here
                return true;
            }

            // Only the text between the first '{' and the next '}' is read as the privilege list.
            int indexOfBrace = table.TableCode.IndexOf('{');
            string code = table.TableCode.Remove(0, indexOfBrace + 1).Trim();
            int endBraceIndex = code.IndexOf('}');
            code = code.Remove(endBraceIndex, code.Length - endBraceIndex).Trim();
            string[] privs = code.Split(new char[] {','}, StringSplitOptions.RemoveEmptyEntries);

            List<Privilege> brewPrivileges = ModuleBuitInItems.GetBrewPrivileges();
            foreach (string priv in privs)
            {
                bool isBrewPrivilege = IsBrewPrivilege(brewPrivileges, priv);

                // A bare name that is not a known privilege is looked up in the CIF declarations,
                // global ones first and local ones second.
                if (!isBrewPrivilege && !priv.Trim().ToLower().StartsWith("0x") &&
                    null != invokingInstance)
                {
                    //we can encounter values declared in CIF file.
                    //Get the hexadecimal value
                    if (invokingInstance is ModuleCIF)
                    {
                        ModuleCIF module = invokingInstance as ModuleCIF;
                        string declaredName = priv.Trim();
                        if (module.Declarations.ContainsKey(declaredName))
                        {
                            isBrewPrivilege = IsBrewPrivilege(brewPrivileges, module.Declarations[declaredName]);
                        }
                        else if(module.LocalDeclarations.ContainsKey(declaredName))
                        {
                            isBrewPrivilege = IsBrewPrivilege(brewPrivileges, module.LocalDeclarations[declaredName]);
                        }
                    }
                }

                // A single unknown entry fails the whole PrivLevel resource.
                if (!isBrewPrivilege)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsBrewPrivilege(List<Privilege> brewPrivileges, string privValue)
        {
            bool isBrewPrivilege = false;
            // A hex value is compared by its integer value, so different spellings of one number
            // count as equal; names are compared case-insensitively.
            if (privValue.Trim().ToLower().StartsWith("0x"))
            {
                //Get Privilege details
                isBrewPrivilege = brewPrivileges.Exists(delegate(Privilege instance)
                {
                    int valueInPriv = StringUtilities.HexStringToInt(privValue);
                    int valueInCurrentBrewPriv = StringUtilities.HexStringToInt(instance.PrivilegeCLSID);
                    return valueInPriv == valueInCurrentBrewPriv;
                });                
            }
            else
            {
                isBrewPrivilege = brewPrivileges.Exists(
                    delegate(Privilege instance)
                    {
                        return instance.PrivilegeName.Equals(privValue.Trim(), StringComparison.OrdinalIgnoreCase);
                    });
            }
            return isBrewPrivilege;
        }
    }
}
