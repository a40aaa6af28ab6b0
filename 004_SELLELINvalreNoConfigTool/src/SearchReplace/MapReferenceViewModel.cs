/*
 * Base view model for a reference that sits inside a map, recording the referenced element's old
 * path, type, validity and index plus the map it came from. InitCommon fills these and marks the
 * usage as linked-from for an input or linked-to for an output. The ConnectedItems setter then
 * derives the displayed usage reason from that usage. Changes to NewPath are re-raised as
 * NewMapName so bindings to the map name refresh.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Visitors;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace SELLELIN.valreNo.ConfigTool.SearchReplace
{
    public abstract class MapReferenceViewModel : ReferenceViewModel
    {
        public MapReferenceViewModel(string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput)
        {
            InitCommon(itemPath, itemElem, map, mapObj, itemIsInput);
        }

        /// <summary>
        /// ConnectedItems is assigned after InitCommon because its setter reads Usage. The reason
        /// it sets then replaces the unlinked reason from initialisation.
        /// </summary>
        public MapReferenceViewModel(string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput, IEnumerable<ConnectedItem> items)
        {
            InitCommon(itemPath, itemElem, map, mapObj, itemIsInput);
            ConnectedItems = items;
        }

        protected MapReferenceViewModel()
        {
            PropertyChanged += HandlePropertyChanged;
        }

        protected void InitCommon(string itemPath, MapElement itemElem, string map, ConfigObject mapObj, bool itemIsInput)
        {
            OldPath = itemPath;
            OldType = itemElem.Type;
            IsOldValid = itemElem.IsValid;
            ReasonOldInvalid = itemElem.ReasonInvalid;
            ReferencedFromObject = mapObj; 
            ReferenceFromPath = map;
            ReferenceFromType = ReferenceType.Map;
            Index = itemElem.Index;

            if (itemIsInput)
            {
                Usage = ReferenceUsage.LinkedFrom;
                ItemIsInput = true;
            }
            else
            {
                Usage = ReferenceUsage.LinkedTo;
                ItemIsInput = false;
            }

            // When the constructors above call this, no items have been assigned yet, so the
            // reason starts as unlinked until ConnectedItems is set.
            if (!IEnumerableUtility.AnyExist(ConnectedItems))
            {
                UsageReason = "Unlinked in map";
            }

            PropertyChanged += HandlePropertyChanged;
            InitProjectPath();
        }

        private void HandlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "NewPath")
            {
                OnPropertyChanged("NewMapName");
            }
        }

        public virtual string OldMapName 
        {
            get { return OldPath; } 
        }

        public virtual string NewMapName 
        {
            get { return NewPath; } 
        }

        public int Index { get; protected set; }

        /// <summary>
        /// The element's index, boxed, stands for the related object rather than the element
        /// itself.
        /// </summary>
        public override object RelatedObject
        {
            get
            {
                return Index;
            }
        }

        private IEnumerable<ConnectedItem> m_connectedItems;
        
        public IEnumerable<ConnectedItem> ConnectedItems
        {
            get { return m_connectedItems; }
            // Only a different collection instance updates the reason and raises the change;
            // reassigning the same instance does nothing. With items present, an input reads as a
            // linked input and an output as a linked output.
            set
            {
                if (m_connectedItems != value)
                {
                    m_connectedItems = value;
                    if (IEnumerableUtility.AnyExist(value))
                    {
                        UsageReason = Usage == ReferenceUsage.LinkedFrom ? "Linked input map item" : "Linked output map item";
                    }
                    else
                    {
                        UsageReason = "Unlinked in map";
                    }
                    OnPropertyChanged("ConnectedItems");
                }
            }
        }

        public bool ItemIsInput { get; protected set; }

        /// <summary>
        /// Only output items are checked. If the map already returns an element for NewName, the
        /// rename is refused with that message and the old type. Otherwise, including for every
        /// input, it succeeds with NewType.
        /// </summary>
        public override bool ValidateItem(object item, out DataType type, out string msg)
        {
            var map = ReferencedFromObject as Map;
            if (!ItemIsInput)
            {
                if (map.GetElement(NewName, false) != null)
                { 
                    msg = "This item is already in use as an output"; 
                    type = OldType; 
                    return false; 
                }
            }
            msg = null;
            type = NewType;
            return true;
        }
    }
}
