/*
 * Holds a project's name, run state and a word of state bits, and reports changes to any of them
 * through PropertyChanged. The XML constructor and Import read the same three attributes that
 * Export writes, so an exported element can be loaded back. The state bits are changed only
 * through the SetStateBit overloads or the StateBits property. The AllowedToRun and *Enabled
 * properties decode that word by comparing it with masks defined on Project. Each instance
 * overload forwards to a static overload, so callers can apply the same bit logic to a raw uint
 * without a ProjectStatus.
 */
using System;
using System.ComponentModel;
using System.Xml;
using SELLELIN.valreNo.EditModel.EvriRoUtils;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace SELLELIN.valreNo.EditModel
{
    public class ProjectStatus : INotifyPropertyChanged, IXMLConvertable, IXMLExportable
    {
        private String _projectName;

        public event PropertyChangedEventHandler PropertyChanged;
        public String ProjectName
        {
            get { return _projectName; }
            set
            {
                _projectName = value;
                OnPropertyChanged("ProjectName");
            }
        }

        ProjectState _mState;
        uint _stateBits;

        /// <summary>
        /// A new default status starts Stopped with no state bits set.
        /// </summary>
        public ProjectStatus()
        {
            _mState = ProjectState.Stopped;
        }

        /// <summary>
        /// Sets the fields directly, so no change notifications are raised while the object is
        /// being built.
        /// </summary>
        public ProjectStatus(string projectName, ProjectState state, uint stateBits)
        {
            this._projectName = projectName;
            this._stateBits = stateBits;
            this._mState = state;
        }

        public ProjectStatus(string projectName)
        {
            this._projectName = projectName;
        }

        public ProjectStatus(XmlElement elem)
        {
            Import(elem);
        }


        /// <summary>
        /// The state is written as its enum name and the bits as an invariant-culture decimal
        /// number, which is the form Import parses.
        /// </summary>
        public XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = doc.CreateElement("ProjectStatus");
            elem.SetAttribute("ProjectName", _projectName);
            elem.SetAttribute("State", _mState.ToString());
            elem.SetAttribute("StateBits", _stateBits.ToString(CultureInfo.InvariantCulture.NumberFormat));

            return elem;
        }

        /// <summary>
        /// The State attribute is required, because Enum.Parse throws if it does not name a
        /// ProjectState member. The StateBits attribute is optional: if it is absent or empty, the
        /// current bits are kept.
        /// </summary>
        public void Import(XmlElement elem)
        {
            _projectName = elem.GetAttribute("ProjectName");
            _mState = (ProjectState)Enum.Parse(typeof(ProjectState), elem.GetAttribute("State"));
            string stateBitsStr = elem.GetAttribute("StateBits");
            if (!String.IsNullOrEmpty(stateBitsStr))
            {
                StateBits = uint.Parse(stateBitsStr, CultureInfo.InvariantCulture);
            }
            // State is assigned to the field directly, so its notification is raised here by hand.
            // StateBits raises its own notification through the property setter.
            OnPropertyChanged("State");
        }

        public ProjectState State
        {
            get { return _mState; }
            set
            {
                _mState = value;
                OnPropertyChanged("State");
            }
        }

        public uint StateBits
        {
            get { return _stateBits; }
            set
            {
                _stateBits = value;
                OnPropertyChanged("StateBits");
            }
        }
        public enum StatusBitsEnum : uint
        {
            Enabled = 1
        }

        /// <summary>
        /// Only Running sets the bit; every other state clears it.
        /// </summary>
        public void SetStateBit(uint bit, ProjectState state)
        {
            SetStateBit(bit, state == ProjectState.Running);
        }


        /// <summary>
        /// Going through the StateBits property means a change to a single bit raises a StateBits
        /// notification.
        /// </summary>
        public void SetStateBit(uint bit, bool value)

        {
            StateBits = SetStateBit(StateBits, bit, value);
        }

        public static uint SetStateBit(uint bits, uint bit, ProjectState state)
        {
            return SetStateBit(bits, bit, state == ProjectState.Running);
        }

        /// <summary>
        /// Sets the bit with OR or clears it with AND of the complement. Other bits are left as
        /// they are. For example, bits 0b0101 with bit 0b0100 and value false gives 0b0001. The bit
        /// argument may hold several bits, and all of them are changed together.
        /// </summary>
        public static uint SetStateBit(uint bits, uint bit, bool value)
        {
            if (value)
            {
                bits |= bit;
            }
            else
            {
                bits &= ~bit;
            }
            return bits;
        }

        public bool AllowedToRun
        {
            get
            {
                return GetAllowedToRun(StateBits);
            }
        }

        /// <summary>
        /// True only when the bits equal Project.ALL_STATE_BITS exactly. A missing bit gives false,
        /// and so does an extra bit outside that mask.
        /// </summary>
        public static bool GetAllowedToRun(uint bits)
        {
            return (bits == Project.ALL_STATE_BITS);
        }


        public bool ApplianceEnabled
        {
            get
            {
                return GetApplianceEnabled(StateBits);
            }
        }

        /// <summary>
        /// True only when every bit of the mask is set. For a mask of several bits, a partial match
        /// gives false.
        /// </summary>
        public static bool GetApplianceEnabled(uint bits)
        {
            return ((bits & Project.APPLIANCE_ENABLE_BIT) == Project.APPLIANCE_ENABLE_BIT);
        }

        public bool ControllerEnabled
        {
            get
            {
                return GetControllerEnabled(StateBits);
            }
        }

        public static bool GetControllerEnabled(uint bits)
        {
            return ((bits & Project.PLC_ENABLE_BIT) == Project.PLC_ENABLE_BIT);
        }


        public bool UIEnabled
        {
            get
            {
                return GetUIEnabled(StateBits);
            }
        }

        public static bool GetUIEnabled(uint bits)
        {
            return ((bits & Project.UI_ENABLE_BIT) == Project.UI_ENABLE_BIT);
        }

        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propName));
            }
        }

    }
}
