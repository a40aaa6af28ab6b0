/*
 * Wraps a Subnet for binding and mirrors its appliance collection as ApplianceImageViewModel
 * items. Change events from the subnet are translated into this class's property names, often
 * widened to every property that depends on them. Collection events on the subnet's appliances
 * add, remove or rebuild the wrappers. Selection is tracked here rather than on the subnet and is
 * reported through SelectionChanged, and disposing this view model disposes the wrapped subnet.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.ManagerObjects;
using SELLELIN.valreNo.valreNoManager.Services;

namespace SELLELIN.valreNo.valreNoManager.ViewModels
{
    public class SubnetViewModel : ViewModelBase
    {
        #region Private members

        Subnet m_subnet;
		IMainServices m_services;
		Dispatcher m_dispatcher;
		bool m_isSelected;
		private ObservableCollection<ApplianceImageViewModel> m_appliances = new ObservableCollection<ApplianceImageViewModel>();

		#endregion

        #region ctor/dtor

        public SubnetViewModel( Subnet subnet, IMainServices services, Dispatcher dispatcher )
        {
            // A null subnet is rejected at once, since every property reads through it.
            if (subnet == null)
            {
                throw new ArgumentNullException("subnet");
            }

            m_subnet = subnet;
            subnet.PropertyChanged += Subnet_PropertyChanged;

			// The appliance collection may be null. It is watched only when present, and the
			// "Appliances" property event subscribes any replacement collection.
			if (m_subnet.Appliances != null)
			{
				m_subnet.Appliances.CollectionChanged += SubnetAppliances_CollectionChanged;
			}
			m_services = services;
			m_dispatcher = dispatcher;

			InitAppliances();
        }

		/// <summary>
		/// This view model owns the subnet's lifetime, so disposing it disposes the subnet as well.
		/// </summary>
		protected override void OnDispose()
		{
			m_subnet.Dispose();
		}

        #endregion

        #region Subnet observable wrapper

        private void Subnet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Name":
                    OnPropertyChanged("Name");
                    break;

                case "AddressString":
                    OnPropertyChanged("AddressString");
                    break;

				case "SecondAddressString":
					OnPropertyChanged("SecondAddressString");
					break;

                // Scan progress is exposed only as the rounded percentage and its text, so both
                // are raised.
                case "ScanProgress":
                    OnPropertyChanged("ScanPercentage");
                    OnPropertyChanged("ScanPercentageText");
                    break;

                case "Scanning":
                    OnPropertyChanged("NotScanning");
                    OnPropertyChanged("Scanning");
                    OnPropertyChanged("ShowScanning");
                    break;

                // The subnet's DisplayName flag drives the visibility of the name, the address and
                // the second address, so every dependent property is raised.
                case "DisplayName":
                    OnPropertyChanged("IsNameDisplayed");
                    OnPropertyChanged("ShowName");
                    OnPropertyChanged("ShowAddress");
					OnPropertyChanged("ShowSecondAddressString");
                    break;

				case "IsSecondAddressString":
					OnPropertyChanged("ShowSecondAddressString");
					break;

                // A replaced collection is subscribed and the wrappers are rebuilt from it.
                case "Appliances":
					if (m_subnet.Appliances != null)
					{
						m_subnet.Appliances.CollectionChanged += SubnetAppliances_CollectionChanged;
					}
					InitAppliances();
                    break;
            }
        }

        #endregion

        #region Selectable

        public event Action<SubnetViewModel, bool> SelectionChanged;

        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Raises only on a real change, and SelectionChanged receives the sender and the
                // new value.
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged("IsSelected");

                    if (SelectionChanged != null)
                    {
                        SelectionChanged(this, m_isSelected);
                    }
                }
            }
        }

		#endregion

		#region Appliances

		public ObservableCollection<ApplianceImageViewModel> Appliances
		{
			get
			{
				return m_appliances;
			}
		}

		private void InitAppliances()
		{
			// Rebuilt from scratch. Each appliance gets a wrapper tied to the subnet's collection,
			// the main window, the dispatcher and the message-box query service.
			m_appliances.Clear();

			if (m_subnet.Appliances != null)
			{
				foreach (var appl in m_subnet.Appliances)
				{
					var vm = new ApplianceImageViewModel(appl, m_subnet.Appliances, App.MainWindow, m_dispatcher);
					vm.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
					m_appliances.Add(vm);
				}
			}
		}

		private void SubnetAppliances_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Reset carries no item lists, so the wrappers are rebuilt from the subnet's
			// collection.
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				InitAppliances();
				return;
			}

			// Removals run before additions, so a Replace event swaps the wrapper. First expects a
			// wrapper for every removed image and throws if none matches.
			if (e.OldItems != null)
			{
				foreach (ApplianceImage img in e.OldItems)
				{
					m_appliances.Remove(m_appliances.First(a => a.Image == img));
				}
			}

			if (e.NewItems != null)
			{
				// New wrappers are appended at the end, whatever index the event gives.
				foreach (ApplianceImage img in e.NewItems)
				{
					var vm = new ApplianceImageViewModel(img, m_subnet.Appliances, App.MainWindow, m_dispatcher);
					vm.QueryBehavior.QueryService = MessageBoxQueryService.GetService();
					m_appliances.Add(vm);
				}
			}
		}

		#endregion

		#region Data Properties

		public Subnet Subnet
        {
            get
            {
                return m_subnet;
            }
        }

        public string Name
        {
            get
            {
                return m_subnet.Name;
            }
            set
            {
                // Bindings see the new name only if the subnet raises its own "Name" event;
                // IsNameDisplayed likewise depends on the subnet raising "DisplayName".
                m_subnet.Name = value;
            }
        }

        public bool Scanning
        {
            get
            {
                return m_subnet.Scanning;
            }
        }

        public bool NotScanning
        {
            get
            {
                return !m_subnet.Scanning;
            }
        }

        public bool IsNameDisplayed
        {
            get
            {
                return m_subnet.DisplayName;
            }
            set
            {
                m_subnet.DisplayName = value;
            }
        }

        public string AddressString
        {
            get
            {
                return m_subnet.AddressString;
            }
        }

        public string SecondAddressString
        {
            get
            {
                return m_subnet.SecondAddressString;
            }
        }

        public int ScanPercentage
        {
            get
            {
                // Math.Round rounds halves to even, so a progress of 42.5 gives 42 and 43.5 gives
                // 44.
                return (int)Math.Round(m_subnet.ScanProgress);
            }
        }

        /// <summary>
        /// Built from the rounded value, so 42 becomes "42%".
        /// </summary>
        public string ScanPercentageText
        {
            get
            {
                return string.Format( "{0}%", ScanPercentage );
            }
        }

        public Visibility ShowScanning
        {
            get
            {
                return m_subnet.Scanning ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ShowName
        {
            get
            {
                return m_subnet.DisplayName ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ShowAddress
        {
            get
            {
                return !m_subnet.DisplayName ? Visibility.Visible : Visibility.Collapsed;
            }
        }

		public Visibility ShowSecondAddressString
		{
			get
			{
				// Parsed as (!DisplayName && IsSecondAddressString), so the second address shows
				// only while addresses rather than the name are displayed and the subnet has a
				// second address.
				return !m_subnet.DisplayName 
					&& m_subnet.IsSecondAddressString ? Visibility.Visible : Visibility.Collapsed;
			}
		}

        #endregion
    }
}
