using System;
using SELLELIN.AppliancePluginLibrary.Navigation;
using System.ComponentModel;
using MvvmPearls.ViewModels;
using SELLELIN.Tools;
using MvvmPearls.ViewModels.Behaviors;

namespace SELLELIN.AppliancePluginLibrary.StatusComponents.LogViewer
{
    /// <summary>
    /// Checks to see if the log entry's timestamp lies within a date range.
    /// </summary>
    public class DateFilter : ViewModelBase, ILogFilter, IDisplayItem
    {
        private static PropertyChangedEventArgs _startDateArgs = ObservableHelper.CreateArgs<DateFilter>(x => x.StartDateString);
        private string m_startDate;
        private static PropertyChangedEventArgs _endDateArgs = ObservableHelper.CreateArgs<DateFilter>(x => x.EndDateString);
        private string m_endDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="DateFilter"/> class.
        /// </summary>
        public DateFilter()
            : base()
        {
            OnChangeValidationBehavior<DateFilter> validator = new OnChangeValidationBehavior<DateFilter>(this);
            // These rules check the raw text. The DateTime properties keep their last good value
            // while the text is invalid.
            validator.AddRule(vm => vm.StartDateString, dateStr => dateStr.IsDateTime(), "Start date is not a valid date");
            validator.AddRule(vm => vm.EndDateString, dateStr => dateStr.IsDateTime(), "End date is not a valid date");
            ValidationBehavior = validator;
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public string StartDateString
        {
            get
            {
                return m_startDate;
            }
            set
            {
                if (m_startDate != value)
                {
                    m_startDate = value;
                    DateTime date;
                    // Unparseable text leaves StartDate as it was, and the validation rule marks
                    // the filter invalid.
                    if (DateTime.TryParse(value, out date))
                    {
                        StartDate = date;
                    }
                    RaisePropertyChanged(_startDateArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public string EndDateString
        {
            get
            {
                return m_endDate;
            }
            set
            {
                if (m_endDate != value)
                {
                    m_endDate = value;
                    DateTime date;
                    if (DateTime.TryParse(value, out date))
                    {
                        EndDate = date;
                    }
                    RaisePropertyChanged(_endDateArgs);
                }
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>The start date.</value>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>The end date.</value>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Filter the specified entry.
        /// </summary>
        /// <param name="entry">The entry.</param>
        /// <returns></returns>
        public bool Filter(LogEntry entry)
        {
            // While either date text is invalid, the filter rejects every entry and the list shows
            // nothing.
            if (this.ValidationBehavior.IsValid == false)
            {
                return false;
            }

            // Only the dates are compared, so both ends are inclusive over whole days. With start
            // and end both 3 March, an entry at 23:59 that day passes.
            return (entry.TimeStamp.Date >= StartDate.Date) && (entry.TimeStamp.Date <= EndDate.Date);
        }

        /// <summary>
        /// Gets a string that identifies the item to the user.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return "Date filter";
            }
        }

        /// <summary>
        /// Gets a string that represents the function of the view in the application.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return "Filter log messages by the date in the message timestamp";
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has an icon associated with it.
        /// </summary>
        /// <value><c>true</c> if this instance has an icon; otherwise, <c>false</c>.</value>
        public bool HasIcon
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a small icon associated with it.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance has a small icon; otherwise, <c>false</c>.
        /// </value>
        public bool HasSmallIcon
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the small icon.
        /// </summary>
        /// <value>The small icon.</value>
        public object SmallIcon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a large icon associated with it.
        /// </summary>
        /// <value><c>true</c> if this instance has a large icon; otherwise, <c>false</c>.</value>
        public bool HasLargeIcon
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the large icon.
        /// </summary>
        /// <value>The large icon.</value>
        public object LargeIcon
        {
            get
            {
                return null;
            }
        }
    }
}
