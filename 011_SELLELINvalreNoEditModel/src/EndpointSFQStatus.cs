/*
 * Pairs one endpoint status with one SFQ status and raises PropertyChanged, named after the
 * property, whenever either reference is replaced by a different non-null object.
 */
using System.ComponentModel;

namespace SELLELIN.valreNo.EditModel
{
    // This class is not Move-Able.
    public class EndpointSFQStatus : INotifyPropertyChanged
    {
        EndpointStatus endpointStatus;
        SFQStatus sfqStatus;
        public event PropertyChangedEventHandler PropertyChanged;
        public EndpointSFQStatus(EndpointStatus endpoint, SFQStatus sfq)
        {
            endpointStatus = endpoint;
            sfqStatus = sfq;
        }

        #region Properties
        public EndpointStatus EndpointStatus
        {
            get { return endpointStatus; }

            set
            {
                // A null value is ignored, so a status can't be cleared through this setter, and
                // assigning the object already held raises no event.
                if (value != null && value != endpointStatus)
                {
                    endpointStatus = value;
                    if (PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("EndpointStatus"));
                }
            }
        }

        public SFQStatus SFQStatus
        {
            get { return sfqStatus; }
            set
            {
                // Same rule as the endpoint setter: null and the current object are skipped
                // without notification.
                if (value != null && value != sfqStatus)
                {
                    sfqStatus = value;
                    if (PropertyChanged != null)
                        this.PropertyChanged(this, new PropertyChangedEventArgs("SFQStatus"));
                }
            }
        }
        #endregion
    }
}
