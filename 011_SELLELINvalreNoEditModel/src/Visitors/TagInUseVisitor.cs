/*
 * Finds where one or more tags are referenced in the configuration: in the supervisory control
 * settings, triggers, endpoints, maps, and the where maps of SQL message paths. Each match adds a
 * NeedsEditInfo that names the object and gives a reason quoting the tag path, and it sets
 * bIsUsed. Results only accumulate, so one instance serves one search. The same object can appear
 * several times in usedByList when several listed tags are used in it.
 */
using System;
using System.Collections.Generic;

using SELLELIN.valreNo.EditModel.Adapters;


namespace SELLELIN.valreNo.EditModel.Visitors
{
    public class TagInUseVisitor : Visitor
    {
        
        /// <summary>
        /// Passed to each object's CheckForTagUsed; the control-status check in preVisit(Config)
        /// ignores it and compares paths exactly.
        /// </summary>
        private bool bExactMatch = false;
        private List<TagInst> tagList;
        public bool bIsUsed = false;

        public List<NeedsEditInfo> usedByList = new List<NeedsEditInfo>();
   

        public TagInUseVisitor(TagInst tagInst, bool bExactMatch)
        {
            tagList = new List<TagInst>();
            tagList.Add(tagInst);
            this.bExactMatch = bExactMatch;
        }

        /// <summary>
        /// The caller's list is kept by reference, so changing it before the walk changes what is
        /// searched; an empty list finds nothing.
        /// </summary>
        public TagInUseVisitor(List<TagInst> tagList, bool bExactMatch)
        {
            this.tagList = tagList;
            this.bExactMatch = bExactMatch;
        }

       

        public override void preVisit(Config config)
        {
            // Only tag-based control is checked, and a null ControlStatus skips the check
            // entirely.
            if (config.ControlStatus!= null && config.ControlStatus.Method == ControlStatus.ControlMethod.TAG)
            {
                foreach (TagInst tagInst in this.tagList)
                {
                    var tagPath = tagInst.ShortPath;

                    // Empty control and status paths are skipped, and a tag that matches both
                    // paths still adds only a single entry.
                    if ((!string.IsNullOrEmpty(config.ControlStatus.ControlTagPath) && config.ControlStatus.ControlTagPath == tagPath) ||
                        (!string.IsNullOrEmpty(config.ControlStatus.StatusTagPath) && config.ControlStatus.StatusTagPath == tagPath))
                    {
                        string reason = "The tag '" + tagPath + "' is used in the Supervisory Controller settings.";

                        NeedsEditInfo info = new NeedsEditInfo(config.ControlStatus, reason);
                        this.usedByList.Add(info);
                        this.bIsUsed = true;
                    }
                }
            }
        }

        /// <summary>
        /// Tags are identified by ShortPath; whether a reference counts as a match, exact or
        /// partial, is decided by the trigger's own check.
        /// </summary>
        public override void visit(Trigger trig)
        {
            foreach (TagInst tagInst in this.tagList)
            {
                var tagPath = tagInst.ShortPath;

                if (trig.CheckForTagUsed(tagPath, this.bExactMatch) == true)
                {
                    string reason = "The tag '" + tagPath + "' is used in this trigger.";

                    NeedsEditInfo info = new NeedsEditInfo(trig, reason);
                    this.usedByList.Add(info);
                    this.bIsUsed = true;
                }
            }
        }

        public override void visit(Endpoint endpt)
        {
            foreach (TagInst tagInst in this.tagList)
            {
                var tagPath = tagInst.ShortPath;

                if (endpt.CheckForTagUsed(tagPath, this.bExactMatch) == true)
                {
                    string reason = "The tag '" + tagPath + "' is used in this endpoint.";

                    NeedsEditInfo info = new NeedsEditInfo(endpt, reason);
                    this.usedByList.Add(info);
                    this.bIsUsed = true;
                }
            }
        }


        public override void visit(Map map)
        {
            foreach (TagInst tagInst in this.tagList)
            {
                var tagPath = tagInst.ShortPath;

                if (map.CheckForTagUsed(tagPath, this.bExactMatch) == true)
                {
                    string reason = "The tag '" + tagPath + "' is used in this map.";

                    NeedsEditInfo info = new NeedsEditInfo(map, reason);
                    this.usedByList.Add(info);
                    this.bIsUsed = true;
                }
            }
        }

        public override void visit(MessagePath path)
        {
            foreach (TagInst tagInst in this.tagList)
            {
                var tagPath = tagInst.ShortPath;

                // Only SQL select and update paths are inspected, and only through a where map
                // whose source schema path is the Automation schema; other message path types are
                // never reported.
                if (path.Type == MessagePathType.SQLSelect || path.Type == MessagePathType.SQLUpdate)
                {
                    if (path.WhereMap != null && path.WhereMap.SrcSchemaPath == "\\Automation")
                    {
                        if (path.WhereMap.CheckForTagUsed(tagPath, this.bExactMatch) == true)
                        {
                            string reason = "The tag '" + tagPath + "' is used in this message path.";

                            NeedsEditInfo info = new NeedsEditInfo(path, reason);
                            this.usedByList.Add(info);
                            this.bIsUsed = true;
                        }
                    }
                }
            }
        }
    }
}
