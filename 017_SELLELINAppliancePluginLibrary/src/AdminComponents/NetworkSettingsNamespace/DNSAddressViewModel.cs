/*
 * Represents one DNS server address as a selectable list item. Its move-up, move-down and remove
 * commands hand the item to its parent list, which performs the change and decides whether a move
 * is allowed.
 */
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.NetworkSettingsNamespace {
  using MvvmPearls.Commands;
  using MvvmPearls.Utilities;

  using SELLELIN.Tools.ViewModels;

  public class DNSAddressViewModel : ViewModelBase {
    public string Address { get; private set; }

    public DNSAddressViewModel(IChildArrangeable<DNSAddressViewModel> parent, string address) {
      SelectableBehavior = new SelectableBehavior(this);
      Address = address;

      // The can-execute lambdas read m_parent when they are evaluated, not when they are created,
      // so the parent assigned after the commands are built is still the one they use.
      m_upCmd = new DelegateCommand(Up, () => m_parent.CanMoveUp(this), true);
      m_downCmd = new DelegateCommand(Down, () => m_parent.CanMoveDown(this), true);
      m_removeCmd = new DelegateCommand(Remove, false);
      m_parent = parent;
    }

    /// <summary>
    /// Returns the address, so a list that shows items by their text shows the address.
    /// </summary>
    public override string ToString() {
      return Address;
    }

    #region Commands
    public System.Windows.Input.ICommand UpCmd {
      get {
        return m_upCmd;
      }
    }

    public void Up() {
      m_parent.MoveUp(this);
    }

    public System.Windows.Input.ICommand DownCmd {
      get {
        return m_downCmd;
      }
    }

    public void Down() {
      m_parent.MoveDown(this);
    }

    public System.Windows.Input.ICommand RemoveCmd {
      get {
        return m_removeCmd;
      }
    }

    public void Remove() {
      m_parent.Remove(this);
    }
    #endregion

    DelegateCommand m_upCmd;
    DelegateCommand m_downCmd;
    DelegateCommand m_removeCmd;

    IChildArrangeable<DNSAddressViewModel> m_parent;
  }
}
