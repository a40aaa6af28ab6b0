/*
 * Provides the functoid configuration screen and the view models behind it, for editing a
 * functoid's static parameters. StaticParamsVM exposes the functoid's name and its
 * StaticParameters collection. Accept closes the dialog only when the functoid reports no
 * validation error for "StaticParameters". Cancel always closes it. ChangesAccepted records which
 * of the two closed the dialog. StaticParmVM pairs one parameter definition with an editable
 * string value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.Tools;
using SELLELIN.Tools.ViewModels;
using SELLELIN.Tools.Services;

namespace SELLELIN.valreNo.ConfigTool.Mapper.StaticFunctoidConfig
{
    /// <summary>
    /// Interaction logic for FunctoidConfigScreen.xaml
    /// </summary>
    public partial class FunctoidConfigScreen : UserControl
    {
        public FunctoidConfigScreen()
        {
            InitializeComponent();
        }
    }

    public class StaticParamsVM : ViewModelBase
    {
        private RelayCommand m_acceptCmd;
        private RelayCommand m_cancelCmd;

        public FunctoidViewModel Functoid { get; private set; }

        List<StaticParmVM> m_params = new List<StaticParmVM>();

        /// <summary>
        /// The close and notify behaviors are created here because the accept and cancel commands
        /// use them.
        /// </summary>
        public StaticParamsVM(FunctoidViewModel functoid)
        {
            ClosableBehavior = new ClosableBehavior(this);
            NotifyBehavior = new NotifyBehavior(this);
            Functoid = functoid;
            DisplayName = "Functoid Configuration";
        }

        public string FunctoidName
        {
            get
            {
                return Functoid.TypeName;
            }
        }

        public IEnumerable<StaticParmVM> Parameters
        {
            get
            {
                return Functoid.StaticParameters;
            }
        }

        /// <summary>
        /// Stays null until one of the commands runs. Accept sets it to true and Cancel sets it to
        /// false, so the caller can tell the outcome after the close.
        /// </summary>
        public bool? ChangesAccepted { get; set; }

        public ICommand AcceptCmd
        {
            get
            {
                if (m_acceptCmd == null)
                {
                    m_acceptCmd = new RelayCommand(AcceptChanges);
                }
                return m_acceptCmd;
            }
        }

        /// <summary>
        /// A null or empty message from the validation behavior means the parameters are valid.
        /// Otherwise a failure notice is shown, the dialog stays open and ChangesAccepted is left
        /// unchanged.
        /// </summary>
        private void AcceptChanges(object param)
        {
            var error = Functoid.ValidationBehavior["StaticParameters"];
            if (string.IsNullOrEmpty(error))
            {
                ChangesAccepted = true;
                ClosableBehavior.Close();
            }
            else
            {
                NotifyBehavior.OnNotify(false, "Validation Failed", error);
            }
        }

        public ICommand CancelCmd
        {
            get
            {
                if (m_cancelCmd == null)
                {
                    // Cancel runs no validation and always closes the dialog.
                    m_cancelCmd = new RelayCommand(
                        param =>
                        {
                            ChangesAccepted = false;
                            ClosableBehavior.Close();
                        });
                }
                return m_cancelCmd;
            }
        }
    }

    public class StaticParmVM
    {
        #region Ctor
        /// <summary>
        /// The value starts at the parameter's default, so an untouched entry holds DefaultValue.
        /// </summary>
        public StaticParmVM(SELLELIN.valreNo.EditModel.Functoids.StaticParm parm)
        {
            Parm = parm;
            Value = parm.DefaultValue;
        }
        #endregion Ctor

        public SELLELIN.valreNo.EditModel.Functoids.StaticParm Parm { get; private set; }

        public string Name
        {
            get
            {
                return Parm.Name;
            }
        }

        public string Description
        {
            get
            {
                return Parm.Desc;
            }
        }

        public string Value { get; set; }

        /// <summary>
        /// The object initializer runs after the constructor, so the copy shares the same Parm but
        /// holds the current Value instead of the default.
        /// </summary>
        public StaticParmVM Duplicate()
        {
            return new StaticParmVM(Parm)
            {
                Value = Value
            };
        }
    }
}
