/*
 * A base view model for one reference found by search and replace. It keeps the referenced item's
 * old path, type and validity, and works out a new path, legality and validity as the user types
 * search and replace text. SearchString is turned into a regular expression with wildcards, and
 * RegexSearchString compiles it and sets IsMatch against OldPath. A non-empty ReplaceString runs
 * UpdateReplacement, which rewrites the path and checks it through abstract hooks that a derived
 * class supplies. Both the old and new paths are held as a parent part and a name part, and
 * project names for both ends of the reference come from the first path segment.
 */
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public abstract class ReferenceViewModel : ViewModelBase, ISearchReplaceEdit
    {
        #region protected members
        /// <summary>
        /// Fills all reference data through Init and starts as matching, so with no search text
        /// every reference is listed.
        /// </summary>
        public ReferenceViewModel(string path, DataType type, bool valid, string reasonInvalid, string referencePath, ConfigObject referenceObj, 
            ReferenceType referenceType, string usage, ReferenceUsage usageType)
        {
            Init(path, type, valid, reasonInvalid, referencePath, referenceObj, referenceType, usage, usageType);
            IsMatch = true;
            SelectableBehavior = new SelectableBehavior(this);
        }

        /// <summary>
        /// Leaves the reference data unset, so a derived class has to fill it, for example through
        /// Init, before the data is used.
        /// </summary>
        protected ReferenceViewModel()
        {
            IsMatch = true;
            SelectableBehavior = new SelectableBehavior(this);
        }

        /// <summary>
        /// OldPath and ReferenceFromPath must be set before InitProjectPath runs, because it reads
        /// both.
        /// </summary>
        protected void Init(string path, DataType type, bool valid, string reasonInvalid, string referencePath, ConfigObject referenceObj,
            ReferenceType referenceType, string usage, ReferenceUsage usageType)
        {
            OldPath = path;
            OldType = type;
            IsOldValid = valid;
            ReasonOldInvalid = reasonInvalid;
            ReferencedFromObject = referenceObj;
            ReferenceFromPath = referencePath;
            ReferenceFromType = referenceType;
            UsageReason = usage;
            Usage = usageType;

            InitProjectPath();
        }

        /// <summary>
        /// The pattern takes the word characters between a leading backslash and the next
        /// backslash. For example, "\Sales\Schemas\Order" gives "Sales", while a path that doesn't
        /// start that way gives null.
        /// </summary>
        protected void InitProjectPath()
        {
            Regex reProject = new Regex(@"^\\(?<project>\w*)\\");
            Match matchProject = reProject.Match(OldPath);
            if(matchProject.Success)
                Project = matchProject.Groups["project"].Value;
            else
                Project = null;

            matchProject = reProject.Match(ReferenceFromPath);
            if(matchProject.Success)
                ReferencedProject = matchProject.Groups["project"].Value;
            else
                ReferencedProject = null;
        }
        #region Project
        private string m_project;
        public string Project
        {
            get
            {
                return m_project;
            }
            set
            {
                if(m_project != value)
                {
                    m_project = value;
                    OnPropertyChanged("Project");
                }
            }
        }
        #endregion Project

        #region ReferencedProject
        private string m_refProject;
        public string ReferencedProject
        {
            get
            {
                return m_refProject;
            }
            set
            {
                if(m_refProject != value)
                {
                    m_refProject = value;
                    OnPropertyChanged("ReferencedProject");
                }
            }
        }
        #endregion ReferencedProject

        #region OldPath
        private string m_oldpath;
        /// <summary>
        /// The getter rebuilds the path as OldParentPath, a backslash and OldName, then caches it;
        /// the setter only splits the value and clears the cache. With both parts null, the rebuilt
        /// path is a lone backslash.
        /// </summary>
        public virtual string OldPath
        {
            get
            {
                if(m_oldpath == null)
                    m_oldpath = string.Format("{0}\\{1}", OldParentPath, OldName);

                return m_oldpath;
            }
            protected set
            {
                if(value != null)
                {
                    // StringUtility.SplitLast with a backslash separator supplies the parent part
                    // and the name part.
                    Pair<string, string> names = StringUtility.SplitLast(value, "\\");
                    OldParentPath = names.First;
                    OldName = names.Second;
                }
                else
                {
                    OldParentPath = null;
                    OldName = null;
                }
                m_oldpath = null;   // force re-evaluation
            }
        }
        #endregion OldPath

        #region SearchString
        /// <summary>
        /// Holds the compiled search pattern, or null when there is no effective search;
        /// ReplacePath depends on it.
        /// </summary>
        private Regex m_curRegex;
        private string m_searchStr;
        /// <summary>
        /// User-entered search text. Each change converts it with MakeWildOrLiteral and passes the
        /// result to RegexSearchString, which does the matching.
        /// </summary>
        public string SearchString
        {
            get
            {
                return m_searchStr;
            }
            set
            {
                if(m_searchStr != value)
                {
                    m_searchStr = value;
                    RegexSearchString = MakeWildOrLiteral(m_searchStr);
                    OnPropertyChanged("SearchString");
                }
            }
        }
        #endregion SearchString

        #region RegexSearchString
        protected string m_regexSearchStr;
        public string RegexSearchString
        {
            get
            {
                return m_regexSearchStr;
            }
            set
            {
                if(m_regexSearchStr != value)
                {
                    // After trimming, a pattern made only of '*', '?' and '.' matches anything, so
                    // it is stored as empty and no filter applies. For example, the search "*"
                    // becomes ".*?" and then "". A null value stays null.
                    if(value == null || !AllWild(value))
                        m_regexSearchStr = value;
                    else
                        m_regexSearchStr = "";

                    if(!StringUtility.IsEmpty(m_regexSearchStr))
                    {
                        try
                        {
                            // Matching ignores case, and ExplicitCapture stops unnamed groups from
                            // capturing.
                            m_curRegex = new Regex(m_regexSearchStr, RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture);
                            IsMatch = m_curRegex.IsMatch(OldPath);
                        }
                        catch(ArgumentException)
                        {
                            // A pattern that can't be compiled throws ArgumentException, and the
                            // reference then counts as not matching.
                            IsMatch = false;
                        }

                        // A reference that no longer matches is deselected through
                        // SelectableBehavior.
                        if(!IsMatch)
                            SelectableBehavior.IsSelected = false;

                        // The replacement is recomputed only when replace text exists, since a new
                        // pattern changes which parts of OldPath get replaced.
                        if(!StringUtility.IsEmpty(ReplaceString))
                            UpdateReplacement();
                    }
                    else
                    {
                        // With an empty search there is no regex, and every reference matches.
                        m_curRegex = null;
                        IsMatch = true;
                    }

                    OnPropertyChanged("RegexSearchString");
                    // HasReplace depends on the search pattern, so its listeners are notified too.
                    OnPropertyChanged("HasReplace");
                }
            }
        }
        #endregion RegexSearchString

        #region ReplaceString
        private string m_replaceStr;
        public string ReplaceString
        {
            get
            {
                return m_replaceStr;
            }
            set
            {
                // Stores the raw text and an escaped copy for RegexReplaceString, then recomputes
                // the replacement, even when the new text is empty.
                if(m_replaceStr != value)
                {
                    m_replaceStr = value;
                    m_regexReplaceStr = MakeLiteral(m_replaceStr);

                    UpdateReplacement();

                    OnPropertyChanged("ReplaceString");
                    OnPropertyChanged("RegexReplaceString");
                    OnPropertyChanged("HasReplace");
                }
            }
        }
        #endregion ReplaceString

        #region RegexReplaceString
        private string m_regexReplaceStr;
        public string RegexReplaceString
        {
            get { return m_regexReplaceStr; }
        }
        #endregion RegexReplaceString

        #region Private Methods

        /// <summary>
        /// Returns OldPath unchanged when there is no search pattern. Otherwise every match in the
        /// full old path, parent part included, is replaced by ReplaceString as typed; for example,
        /// "\P\S\Old" with search "Old" and replacement "New" gives "\P\S\New". Regex.Replace
        /// treats '$' sequences in the replacement as substitutions.
        /// </summary>
        protected string ReplacePath()
        {
            if(m_curRegex == null)
                return OldPath;

            return m_curRegex.Replace(OldPath, m_replaceStr);
        }

        /// <summary>
        /// Sets NewPath from the replacement, then settles legality and validity in a fixed order
        /// and stops at the first failing check. The order is: a parent change when CanChangeParent
        /// is false, then ValidateParent, the optional name check, GetItem returning null, and
        /// finally ValidateItem. The auto-properties set here raise no notifications themselves, so
        /// the five OnPropertyChanged calls at the end are what update the view.
        /// </summary>
        protected void UpdateReplacement()
        {
            NewPath = ReplacePath();
            OnPropertyChanged("NewPath");

            // References that can't move reject any replacement that alters the parent part. For
            // example, with parent "\P\S", a search matching "S" changes the parent and ends up
            // here.
            if(!CanChangeParent && ParentPathChanged)
            {
                IsLegal = false;
                ReasonIllegal = string.Format("Can't change {0}", ParentDescription);
                NewType = null;
                IsValid = false;
                ReasonInvalid = null;
            }
            else
            {
                string reason;
                if(!ValidateParent(out reason))
                {
                    IsLegal = false;
                    ReasonIllegal = reason;
                    NewType = null;
                    IsValid = false;
                    ReasonInvalid = string.Format("No such {0} exists.", ItemDescription);
                }
                else if(ValidateChildName && !Config.IsNameValid(NewName, out reason))
                {
                    // Reached only when ValidateChildName is true (it is false by default) and
                    // Config.IsNameValid rejects NewName; its message becomes ReasonIllegal.
                    IsLegal = false;
                    ReasonIllegal = reason;
                    NewType = null;
                    IsValid = false;
                    ReasonInvalid = string.Format("No such {0} exists.", ItemDescription);
                }
                else
                {
                    object item = GetItem();
                    // A missing target is legal only when AllowMissingItems allows it, which it
                    // does by default. It is always marked invalid and keeps the old type.
                    if(item == null)
                    {
                        IsLegal = AllowMissingItems;
                        ReasonIllegal = string.Format("No such {0} exists.", ItemDescription);
                        NewType = OldType;
                        IsValid = false;
                        ReasonInvalid = string.Format("No such {0} exists.", ItemDescription);
                    }
                    else
                    {
                        DataType type;
                        // ValidateItem decides both flags and supplies the new type, and its one
                        // message serves as both reasons.
                        IsLegal = ValidateItem(item, out type, out reason);
                        IsValid = IsLegal;
                        ReasonIllegal = reason;
                        ReasonInvalid = reason;
                        NewType = type;
                    }
                }
            }

            OnPropertyChanged("IsLegal");
            OnPropertyChanged("ReasonIllegal");
            OnPropertyChanged("NewType");
            OnPropertyChanged("IsValid");
            OnPropertyChanged("ReasonInvalid");
        }
        #endregion Private Methods

        #region IsMatch

        /// <summary>
        /// False when the current search pattern doesn't match OldPath or can't be compiled.
        /// </summary>
        public bool IsMatch
        {
            get;
            private set;
        }
        #endregion IsMatch

        #region HasReplace

        /// <summary>
        /// True only when an effective search pattern and replace text both exist; an all-wildcard
        /// search counts as no search.
        /// </summary>
        public bool HasReplace
        {
            get
            {
                return !StringUtility.IsEmpty(m_regexSearchStr) && !StringUtility.IsEmpty(ReplaceString);
            }
        }
        #endregion HasReplace

        #region IsOldValid

        public bool IsOldValid
        {
            get;
            protected set;
        }

        #endregion IsOldValid

        #region ReasonOldInvalid
        public string ReasonOldInvalid
        {
            get;
            protected set;
        }
        #endregion ReasonOldInvalid

        #region IsValid

        public bool IsValid
        {
            get;
            protected set;
        }
        #endregion IsValid

        #region ReasonInvalid

        public string ReasonInvalid
        {
            get;
            protected set;
        }
        #endregion ReasonInvalid


        #region IsLegal

        public bool IsLegal
        {
            get;
            protected set;
        }
        #endregion IsLegal

        #region ReasonIllegal

        public string ReasonIllegal
        {
            get;
            protected set;
        }
        #endregion ReasonIllegal

        #region GetRelatedReferences

        public virtual IEnumerable<ReferenceViewModel> GetRelatedReferences()
        {
            return Enumerable.Empty<ReferenceViewModel>();
        }
        #endregion GetRelatedReferences

        #region UsageReason

        public string UsageReason
        {
            get;
            protected set;
        }
        #endregion UsageReason

        #region ParentPathChanged

        /// <summary>
        /// Compares the old and new parent parts with ordinal string equality; UpdateReplacement
        /// combines it with CanChangeParent.
        /// </summary>
        public bool ParentPathChanged
        {
            get { return OldParentPath != NewParentPath; }
        }
        #endregion ParentPathChanged

        #region ReferenceFromPath

        public string ReferenceFromPath
        {
            get;
            protected set;
        }
        #endregion ReferenceFromPath

        #region ReferenceFromType

        public ReferenceType ReferenceFromType
        {
            get;
            protected set;
        }
        #endregion ReferenceFromType

        #region ReferenceObj

        public ConfigObject ReferencedFromObject
        {
            get;
            protected set;
        }
        #endregion ReferenceObj

        #region Usage

        public ReferenceUsage Usage
        {
            get;
            protected set;
        }
        #endregion Usage

        #region RelatedObject

        /// <summary>
        /// Null by default; derived classes can expose an extra object tied to the reference.
        /// </summary>
        public virtual object RelatedObject
        {
            get { return null; }
        }
        #endregion RelatedObject

        #region Writable

        /// <summary>
        /// Some references are not stored in xml and must be updated indirectly,
        /// by updating the object that is being referenced.
        /// </summary>
        public bool Writable
        {
            // True only for the five listed map and message-path usages; every other usage reports
            // false.
            get
            {
                switch(Usage)
                {
                case ReferenceUsage.MapSourceSchema:
                case ReferenceUsage.MapDestSchema:
                case ReferenceUsage.MapFunctionSchema:
                case ReferenceUsage.MessagePathMap:
                case ReferenceUsage.MessagePathReturnMap:
                    return true;

                default:
                    return false;
                }
            }
        }
        #endregion Writable

        #endregion protected members

        #region Helpers

        /// <summary>
        /// Determine if the entire regex is just containing wildcards
        /// </summary>
        /// <param name="str">the search string to check</param>
        /// <returns>true if the string contains only wildcards, false if the string contains anything else</returns>
        private bool AllWild(string str)
        {
            // Trims the string first, so surrounding spaces don't count. An empty or space-only
            // string also counts as all wildcards, because All is true for an empty sequence.
            return str.Trim().All(ch =>
                {
                    switch(ch)
                    {
                    case '*':
                    case '?':
                    case '.':
                        return true;
                    default:
                        return false;
                    }
                });
        }

        /// <summary>
        /// Escapes regex metacharacters, then maps '?' to any single character and '*' to a lazy
        /// run. The backslash is escaped first so that backslashes added later aren't doubled. '.'
        /// is escaped before '?' becomes '.', so that dot stays a wildcard. '?' is mapped before
        /// '*' so the '?' inside ".*?" survives. For example, "a*.b?" becomes "a.*?\.b.".
        /// </summary>
        private string MakeWildOrLiteral(string str)
        {
            StringBuilder sb = new StringBuilder(str);
            sb.Replace(@"\", @"\\");
            sb.Replace(@"^", @"\^");
            sb.Replace(@"$", @"\$");
            sb.Replace(@"|", @"\|");
            sb.Replace(@".", @"\.");
            sb.Replace(@"+", @"\+");
            sb.Replace(@"(", @"\(");
            sb.Replace(@")", @"\)");
            sb.Replace(@"[", @"\[");

            sb.Replace("?", @".");
            sb.Replace("*", @".*?");
            return sb.ToString();
        }

        /// <summary>
        /// Escapes the same characters as MakeWildOrLiteral plus '?' and '*', so every character is
        /// taken literally; "a*b" becomes "a\*b". Its result is exposed through RegexReplaceString.
        /// </summary>
        private string MakeLiteral(string str)
        {
            StringBuilder sb = new StringBuilder(str);
            sb.Replace(@"\", @"\\");
            sb.Replace(@"^", @"\^");
            sb.Replace(@"$", @"\$");
            sb.Replace(@"|", @"\|");
            sb.Replace(@".", @"\.");
            sb.Replace(@"?", @"\?");
            sb.Replace(@"*", @"\*");
            sb.Replace(@"+", @"\+");
            sb.Replace(@"(", @"\(");
            sb.Replace(@")", @"\)");
            sb.Replace(@"[", @"\[");

            return sb.ToString();          
        }
        #endregion Helpers

        #region Abstract Members

        /// <summary>
        /// When CanChangeParent is false, UpdateReplacement makes any change to the parent part
        /// illegal.
        /// </summary>
        public abstract bool CanChangeParent
        {
            get;
        }

        /// <summary>
        /// UpdateReplacement treats a false ValidateParent as illegal with its message, a null from
        /// GetItem as a missing item, and ValidateItem's result as both legality and validity.
        /// </summary>
        public abstract bool ValidateParent(out string msg);
        public abstract object GetItem();
        public abstract bool ValidateItem(object item, out DataType type, out string msg);

        public abstract string ItemDescription { get; }

        public abstract string ParentDescription { get; }

        public abstract ReplaceType ItemType { get; }

        /// <summary>
        /// By default no name check through Config.IsNameValid is made, and missing items stay
        /// legal.
        /// </summary>
        public virtual bool ValidateChildName { get { return false; } }

        public virtual bool AllowMissingItems { get { return true; } }
        #endregion Abstract Members

        #region OldParentPath
        private string m_oldParentPath;
        public string OldParentPath
        {
            get
            {
                return m_oldParentPath;
            }
            protected set
            {
                m_oldParentPath = value;
                m_oldpath = null;   // force re-evaluation
            }
        }
        #endregion OldParentPath

        #region OldName
        private string m_oldName;
        public string OldName
        {
            get
            {
                return m_oldName;
            }
            protected set
            {
                m_oldName = value;
                m_oldpath = null;   // force re-evaluation
            }
        }
        #endregion OldName

        #region OldType
        public DataType OldType
        {
            get;
            protected set;
        }
        #endregion OldType

        #region NewParentPath
        public string NewParentPath
        {
            get;
            protected set;
        }
        #endregion NewParentPath

        #region NewName
        public string NewName
        {
            get;
            protected set;
        }

        #endregion NewName

        #region NewType

        public DataType NewType
        {
            get;
            protected set;
        }
        #endregion NewType

        #region NewPath
        /// <summary>
        /// The getter always joins the two parts with a backslash, so a null path reads back as
        /// "\". The setter splits through the virtual SplitPath, which lets derived classes choose
        /// where the name starts. It notifies only the two parts, and UpdateReplacement raises
        /// NewPath itself.
        /// </summary>
        public string NewPath
        {
            get
            {
                return string.Format("{0}\\{1}", NewParentPath, NewName);
            }
            protected set
            {
                if(value != null)
                {
                    string parent, name;
                    SplitPath(value, out parent, out name);
                    NewParentPath = parent;
                    NewName = name;
                }
                else
                {
                    NewParentPath = null;
                    NewName = null;
                }

                OnPropertyChanged("NewParentPath");
                OnPropertyChanged("NewName");
            }
        }
        #endregion NewPath

        /// <summary>
        /// Splits with StringUtility.SplitLast on a backslash; derived classes may override this to
        /// choose a different split point.
        /// </summary>
        protected virtual void SplitPath(string path, out string first, out string second)
        {
            Pair<string, string> names = StringUtility.SplitLast(path, "\\");
            first = names.First;
            second = names.Second;
        }

    }
}
