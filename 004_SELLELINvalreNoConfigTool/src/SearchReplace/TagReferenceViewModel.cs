/*
 * Tag flavours of the search-and-replace reference view models. Each class hooks the parent, item
 * and missing-item checks of its base (ReferenceViewModel, MapReferenceViewModel or
 * WhereReferenceVM) to the static TagRefValidationService, passing the UIConfig it was built with.
 * A parent path passes if UIConfig resolves it, and an item path is parsed through the automation
 * schema. The parsed result must be a tag schema with a tag instance that also passes rules chosen
 * by its ReferenceUsage. Missing items are allowed only between two devices, where the new one can
 * enumerate tags and the old one can transfer tags to it.
 */
using System;
using System.Collections.Generic;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using SELLELIN.valreNo.EditModel.UISchemas;
using SELLELIN.valreNo.EditModel.Services;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.Controls.ViewPaneLibrary;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace {
    public class TagReferenceViewModel : ReferenceViewModel {
        UIConfig m_config;
        /// <summary>
        /// Set only by the MapElement constructor, to the element's Index; it stays null for the
        /// other two constructors.
        /// </summary>
        object m_relatedObj;

        /// <summary>
        /// For a path with no known tag: no type, marked invalid with a missing-definition reason.
        /// </summary>
        public TagReferenceViewModel(UIConfig config, string path, string referencePath, ConfigObject refObj, ReferenceType referenceType, string usage, ReferenceUsage usageType)
            : base(path, null, false, "Missing tag definition.", referencePath, refObj, referenceType, usage, usageType) {
            m_config = config;
        }

        /// <summary>
        /// For a resolved tag: its short path and type, marked valid.
        /// </summary>
        public TagReferenceViewModel(UIConfig config, TagInst tag, string referencePath, ConfigObject refObj, ReferenceType referenceType, string usage, ReferenceUsage usageType)
            : base(tag.ShortPath, tag.Type, true, null, referencePath, refObj, referenceType, usage, usageType) {
            m_config = config;
        }

        /// <summary>
        /// For a map element: validity and reason come from the element, and the usage text is
        /// fixed to "Unlinked in map".
        /// </summary>
        public TagReferenceViewModel(UIConfig config, MapElement elem, string referencePath, ConfigObject refObj, ReferenceType referenceType, ReferenceUsage usageType)
            : base(elem.Name, elem.Type, elem.IsValid, elem.ReasonInvalid, referencePath, refObj, referenceType, "Unlinked in map", usageType) {
            m_config = config;
            m_relatedObj = elem.Index;
        }

        public override bool CanChangeParent {
            get { return true; }
        }

        public override bool ValidateParent(out string msg) {
            return TagRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }

        /// <summary>
        /// Parses NewPath through the config's automation schema; ValidateItem then requires the
        /// result to be a UITagSchema holding a TagInst.
        /// </summary>
        public override object GetItem() {
            return TagRefValidationService.GetItem(m_config, NewPath);
        }

        /// <summary>
        /// OldType is passed so a failed lookup leaves the type unchanged; ReferencedFromObject and
        /// Usage select the tag rules.
        /// </summary>
        public override bool ValidateItem(object item, out SELLELIN.valreNo.EditModel.DataType type, out string msg) {
            return TagRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        /// <summary>
        /// Decided from the devices at OldParentPath and NewParentPath; see AllowMissingTags.
        /// </summary>
        public override bool AllowMissingItems {
            get { return TagRefValidationService.AllowMissingTags(m_config, OldParentPath, NewParentPath); }
        }

        public override string ParentDescription {
            get { return "device"; }
        }

        public override string ItemDescription {
            get { return "tag"; }
        }

        public override ReplaceType ItemType {
            get { return ReplaceType.Tag; }
        }

        public override object RelatedObject {
            get { return m_relatedObj; }
        }
    }

    public class TagHandshakingReferenceVM : TagReferenceViewModel {
        /// <summary>
        /// Always a Trigger reference with HandshakeStatusTag usage, so ValidateTag demands a
        /// writable, non-array INT32 or INT16 tag.
        /// </summary>
        public TagHandshakingReferenceVM(UIConfig config, string path, string referencePath, ConfigObject refObj, string mpPath)
            : base(config, path, referencePath, refObj, ReferenceType.Trigger, "Handshake status tag", ReferenceUsage.HandshakeStatusTag) {
            this.PathName = mpPath;
        }

        public TagHandshakingReferenceVM(UIConfig config, TagInst tag, string referencePath, ConfigObject refObj, string mpPath)
            : base(config, tag, referencePath, refObj, ReferenceType.Trigger, "Handshake status tag", ReferenceUsage.HandshakeStatusTag) {
            this.PathName = mpPath;
        }

        public string PathName { get; set; }

        /// <summary>
        /// Returns PathName instead of a map index, so RelatedObject follows later changes to that
        /// property.
        /// </summary>
        public override object RelatedObject {
            get { return this.PathName; }
        }

        public override string ParentDescription {
            get { return "device"; }
        }

        public override string ItemDescription {
            get { return "tag"; }
        }

        public override ReplaceType ItemType {
            get { return ReplaceType.Tag; }
        }
    }

    public class TagMapReferenceVM : MapReferenceViewModel {
        UIConfig m_config;
        public TagMapReferenceVM(UIConfig config, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput)
            : base(itemElem.Name, itemElem, map, mapObj, itemIsInput) {
            m_config = config;
        }

        public TagMapReferenceVM(UIConfig config, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput, IEnumerable<ConnectedItem> connectedItems)
            : base(itemElem.Name, itemElem, map, mapObj, itemIsInput, connectedItems) {
            m_config = config;
        }

        public override bool CanChangeParent {
            get { return true; }
        }

        public override bool ValidateParent(out string msg) {
            return TagRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }

        public override object GetItem() {
            return TagRefValidationService.GetItem(m_config, NewPath);
        }

        public override bool ValidateItem(object item, out SELLELIN.valreNo.EditModel.DataType type, out string msg) {
            // Base validation runs first and && short-circuits. If it fails, its type and message
            // are what the caller sees; if it passes, the tag checks overwrite both.
            return base.ValidateItem(item, out type, out msg) && TagRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override bool AllowMissingItems {
            get { return TagRefValidationService.AllowMissingTags(m_config, OldParentPath, NewParentPath); }
        }

        public override string ParentDescription {
            get { return "device"; }
        }

        public override string ItemDescription {
            get { return "tag"; }
        }

        public override ReplaceType ItemType {
            get { return ReplaceType.Tag; }
        }
    }

    public class TagWhereReferenceVM : WhereReferenceVM {
        UIConfig m_config;

        /// <summary>
        /// Built from a map element plus an operation and column; its tag checks below match those
        /// of TagReferenceViewModel.
        /// </summary>
        public TagWhereReferenceVM(UIConfig config, MapElement itemElem, string mp, ConfigObject mpObj, string operation, string column)
            : base(itemElem, mp, mpObj, operation, column) {
            m_config = config;
        }

        public override bool CanChangeParent {
            get { return true; }
        }

        public override bool ValidateParent(out string msg) {
            return TagRefValidationService.ValidateParent(m_config, NewParentPath, out msg);
        }

        public override object GetItem() {
            return TagRefValidationService.GetItem(m_config, NewPath);
        }

        public override bool ValidateItem(object item, out SELLELIN.valreNo.EditModel.DataType type, out string msg) {
            return TagRefValidationService.ValidateItem(item, OldType, ReferencedFromObject, Usage, out type, out msg);
        }

        public override bool AllowMissingItems {
            get { return TagRefValidationService.AllowMissingTags(m_config, OldParentPath, NewParentPath); }
        }

        public override string ParentDescription {
            get { return "device"; }
        }

        public override string ItemDescription {
            get { return "tag"; }
        }

        public override ReplaceType ItemType {
            get { return ReplaceType.Tag; }
        }
    }

    public static class TagRefValidationService {
        /// <summary>
        /// Only checks that the path resolves to something. Unlike AllowMissingTags, it does not
        /// require the result to be a DevInst.
        /// </summary>
        public static bool ValidateParent(UIConfig config, string path, out string msg) {
            var dev = config.ResolvePath(path);
            if (dev == null) {
                msg = "Device does not exist!";
                return false;
            }
            msg = null;
            return true;
        }

        public static object GetItem(UIConfig config, string path) {
            return config.AutomationSchema.ParseChild(path);
        }

        /// <summary>
        /// Fails with "No such tag exists." when the item is not a UITagSchema or has no TagInst,
        /// keeping oldType. Otherwise type is set to the tag's type before ValidateTag runs, so
        /// that type is reported even when the usage rules reject the tag.
        /// </summary>
        public static bool ValidateItem(object item, SELLELIN.valreNo.EditModel.DataType oldType, object referencedObj, ReferenceUsage usage, out SELLELIN.valreNo.EditModel.DataType type, out string msg) {
            var tagObj = item as UITagSchema;
            if (tagObj == null || tagObj.TagInst == null) {
                type = oldType;
                msg = "No such tag exists.";
                return false;
            }
            var tag = tagObj.TagInst;
            type = tag.Type;
            if (!ValidateTag(referencedObj, usage, tag, out msg)) {
                return false;
            }
            msg = null;
            return true;
        }

        /// <summary>
        /// Applies rules by usage and reports the first failure found. Usages without a case pass
        /// with no reason.
        /// </summary>
        public static bool ValidateTag(object referencedObj, ReferenceUsage usage, TagInst tag, out string reason) {
            switch (usage) {
                case ReferenceUsage.ProjectStatusTag:
                case ReferenceUsage.EndpointStatusTag:
                case ReferenceUsage.EndpointResponseTag:
                case ReferenceUsage.EndpointRequestTag:
                case ReferenceUsage.HandshakeStatusTag:
                    // Checks run in order: base type, then array, then writability. Example: a
                    // writable INT32 array tag passes the type check and fails with "Can't use
                    // array in this tag reference".
                    if (tag.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT32 && tag.Type.BaseType != SELLELIN.valreNo.EditModel.Config.BaseType.INT16) {
                        reason = "Tag requires type INT32 or INT16";
                        return false;
                    }
                    if (tag.Type.ArrayDims != null) {
                        reason = "Can't use array in this tag reference";
                        return false;
                    }
                    if (!tag.Writeable) {
                        reason = "Tag must be writable";
                        return false;
                    }
                    reason = null;
                    return true;
                // The advanced-status and reset-statistics usages delegate to static Endpoint or
                // Trigger validators and pass their message through as the reason.
                case ReferenceUsage.EndpointAdvStatusTag:
                    string msg = "";
                    if (!Endpoint.ValidateAdvStatusTag(tag, out msg)) {
                        reason = msg;
                        return false;
                    }
                    reason = null;
                    return true;
                case ReferenceUsage.EndpointResetStatsTag:
                    string msgText = "";
                    if (!Endpoint.ValidateResetStatsTag(tag, out msgText)) {
                        reason = msgText;
                        return false;
                    }
                    reason = null;
                    return true;
                // Condition usages expect referencedObj to be a PLCTrigger, and validateTriggerTag
                // reports a bad tag by throwing. The message of either caught exception becomes
                // the reason. With no exception, break leads to the accept at the end.
                case ReferenceUsage.TriggerConditionRef:
                case ReferenceUsage.TriggerConditionVar:
                    PLCTrigger trigger = referencedObj as PLCTrigger;
                    try {
                        trigger.validateTriggerTag(tag);
                    } catch (System.InvalidOperationException e) {
                        reason = e.Message;
                        return false;
                    } catch (ValidationException e) {
                        reason = e.Message;
                        return false;
                    }
                    break;
                case ReferenceUsage.TriggerAdvStatusTag:
                    string msgStatus = "";
                    if (!Trigger.ValidateAdvStatusTag(tag, out msgStatus)) {
                        reason = msgStatus;
                        return false;
                    }
                    reason = null;
                    return true;
                case ReferenceUsage.TriggerResetStatsTag:
                    string msgReset = "";
                    if (!Trigger.ValidateResetStatsTag(tag, out msgReset)) {
                        reason = msgReset;
                        return false;
                    }
                    reason = null;
                    return true;
            }

            // Reached by the trigger-condition cases and by any usage without a case; both accept
            // the tag.
            reason = null;
            return true;
        }

        /// <summary>
        /// True only when both paths resolve to a DevInst, the new device can enumerate tags, and
        /// the old device can transfer tags to it. Any path that does not resolve to a DevInst
        /// gives false.
        /// </summary>
        public static bool AllowMissingTags(UIConfig config, string oldPath, string newPath) {
            var oldDev = config.ResolvePath(oldPath) as DevInst;
            var newDev = config.ResolvePath(newPath) as DevInst;
            if (oldDev == null || newDev == null) {
                return false;
            }
            if (!newDev.CanEnumTags) {
                return false;
            }
            return oldDev.CanTransferTagsTo(newDev);
        }
    }
}
