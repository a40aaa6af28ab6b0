/*
 * Holds a link to a message path: the path string, a handshake mode and a status tag name, plus
 * resolved MessagePath and TagInst objects. It raises PropertyChanged so bound views refresh.
 * MessagePathPath is a backslash-separated path; DisplayMessagePathPath shortens it to its last
 * segment when the linked path's project is active and, when set, turns a relative name into a
 * full path under ProjectName. CMessagePathLinks is an observable collection of links with a
 * Writeable flag that notifies on change.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SELLELIN.valreNo.EditModel
{
    /// <summary>
    /// Runtime object for message path links.
    /// </summary>
    public class CMessagePathLink : INotifyPropertyChanged, System.ICloneable
    {
        private string messagePathPath;
        public string ProjectName;

        public string MessagePathPath
        {
            get
            {
                return messagePathPath;
            }
            set
            {
                messagePathPath = value;
                OnPropertyChanged("MessagePathPath");
                // DisplayMessagePathPath is derived from this field, so it is notified too;
                // otherwise views showing the short form would go stale.
                OnPropertyChanged("DisplayMessagePathPath");
            }
        }

        public string DisplayMessagePathPath
        {
            get
            {
                // Example: with an active project, \P\Folder\MP displays as MP; otherwise the full
                // path is shown. A non-null messagePath must also have a non-null Project here.
                if (messagePath != null && messagePath.Project.IsActive)
                {
                    var segments = messagePathPath.Split('\\');
                    return segments[segments.Length - 1];
                }
                return messagePathPath;
            }
            set
            {
                // A value starting with a backslash is taken as a full path; any other is
                // prefixed, so MP with ProjectName P becomes \P\MP. An empty string throws here
                // because value[0] is out of range.
                if (value[0] == '\\')
                    MessagePathPath = value;
                else
                    MessagePathPath = "\\" + ProjectName + "\\" + value;
            }
        }
        private MessagePath messagePath;
        public MessagePath MessagePath
        {
            get
            {
                return messagePath;
            }
            set
            {
                // Unlike the string-valued properties, the MessagePath and StatusTag setters raise
                // no notification.
                messagePath = value;
            }
        }
        private EHandshakeMode handshakeMode;

        public EHandshakeMode HandshakeMode
        {
            get
            {
                return handshakeMode;
            }
            set
            {
                handshakeMode = value;
                OnPropertyChanged("HandshakeMode");
            }
        }

        private string statusTagName;

        public string StatusTagName
        {
            get
            {
                return statusTagName;
            }
            set
            {
                statusTagName = value;
                OnPropertyChanged("StatusTagName");
            }
        }

        private TagInst statusTag;

        public TagInst StatusTag
        {
            get
            {
                return statusTag;
            }
            set
            {
                statusTag = value;
            }
        }

        public CMessagePathLink(string messagePathPath, EHandshakeMode handshakeMode, string statusTagName)
        {
            // Fields are assigned directly, so no PropertyChanged fires during construction.
            this.messagePathPath = messagePathPath;
            this.handshakeMode = handshakeMode;
            this.statusTagName = statusTagName;
        }

        // NotifyPropertyChanged implementation
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public object Clone()
        {
            // Shallow copy: the clone shares the MessagePath and StatusTag objects and carries the
            // original's current PropertyChanged subscribers.
            return this.MemberwiseClone();
        }
    }

    public class CMessagePathLinks : ObservableCollection<CMessagePathLink>
    {
        private bool writeable = true;

        public bool Writeable
        {
            get
            {
                return writeable;
            }
            set
            {
                writeable = value;
                // Uses ObservableCollection's protected OnPropertyChanged overload, which raises
                // the collection's own INotifyPropertyChanged event.
                this.OnPropertyChanged(new PropertyChangedEventArgs("Writeable"));
            }
        }
    }
}
