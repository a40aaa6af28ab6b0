/*
 * Checks whether a tag path can serve as a status tag. The tag must exist, have an accepted base
 * type, not be an array and be configured as writeable. The two entry points differ only in which
 * base-type check they hand to the shared routine. Every result comes back as a bool together with
 * a message for the user.
 */
namespace SELLELIN.valreNo.ConfigTool
{
    using System;
    using SELLELIN.valreNo.EditModel;
    using SELLELIN.valreNo.EditModel.UISchemas;
    using SELLELIN.valreNo.EditModel.Exceptions;
    using BaseType = SELLELIN.valreNo.EditModel.Config.BaseType;

    public static class ProjectEditorUtil
    {
        /// <summary>
        /// Signature of the base-type checks plugged into ValidateStatusTagCommon; each one sets
        /// msg whether it passes or fails.
        /// </summary>
        public delegate bool ValidateBaseTypeDelegate(BaseType type, out string msg);

        public static bool ValidateStatusBaseType(BaseType type, out string msg)
        {
            if (type != BaseType.BIT &&
                type != BaseType.INT16)
            {
                msg = "The status tag must be of type INT32 or INT16.";
                return false;
            }
            msg = "";
            return true;
        }

        public static bool ValidateStatusTag(string tagPath, out string msg)
        {
            return ValidateStatusTagCommon(tagPath, ValidateStatusBaseType, out msg);
        }

        public static bool Validate32BitStatusBaseType(BaseType type, out string msg)
        {
            if (type != BaseType.BIT)
            {
                msg = "The status tag must be of type INT32.";
                return false;
            }
            msg = "";
            return true;
        }

        public static bool Validate32BitStatusTag(string tagPath, out string msg)
        {
            return ValidateStatusTagCommon(tagPath, Validate32BitStatusBaseType, out msg);
        }

        public static bool ValidateStatusTagCommon(string tagPath, ValidateBaseTypeDelegate validateBaseType, out string msg)
        {
            try
            {
                // A missing tag shows up either as a null result, which fails on the dereference
                // below, or as an InvalidObjectException; both are reported as not existing.
                UITagSchema uiTagEntry = AppContainer.Config.validateTag(tagPath);

                // Checks run in order and the first failure wins: base type, then array
                // dimensions, then writeability. On a base-type failure, msg keeps the check's own
                // message.
                if (!validateBaseType(uiTagEntry.TagInst.Type.BaseType, out msg))
                {
                    return false;
                }
                else if (uiTagEntry.TagInst.Type.ArrayDims != null)
                {
                    msg = "The status tag cannot be an array.";
                    return false;
                }
                else if (!uiTagEntry.TagInst.Writeable)
                {
                    msg = "The status tag specified has not been configured as a writeable tag.\n" +
                        "To make it writeable, go to the Tag List, right-click on the tag and select \"Make tag writeable\".";
                    return false;
                }

                msg = "Validation successful";
                return true;
            }
            catch (ValidationException e)
            {
                // A validation failure passes its own message through unchanged.
                msg = e.Message;
                return false;
            }
            catch (System.NullReferenceException)
            {
                msg = "The specified status tag does not exist.";
                return false;
            }
            catch (InvalidObjectException)
            {
                msg = "The specified status tag does not exist.";
                return false;
            }
        }
    }
}
