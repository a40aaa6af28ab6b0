/*
 * Represents an Ethernet port as a container of driver instances, passing device updates and
 * device-name uniqueness checks on to each of them.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.CommBase.DeviceModel;
namespace SELLELIN.valreNo.CommBase.HWModel
{
  public class EthernetPort : DrvInst
  {
    public static uint nPorts;
    private ObsConfigObjCollection<DrvInst> drvInsts = new ObsConfigObjCollection<DrvInst>();

    public ObsConfigObjCollection<DrvInst> DrvInsts
    {
      get
      {
        return this.drvInsts;
      }
    }

    public EthernetPort(string name)
      : base(name)
    {
    }

    public override void UpdateDevices(IAsyncCommInterfaceInfo commInterfaceInfo)
    {
      foreach (DrvInst drvInst in this.DrvInsts)
        drvInst.UpdateDevices(commInterfaceInfo);
    }

    /// <summary>
    /// A name is unique only if no contained driver instance rejects it, so an empty port accepts
    /// any name.
    /// </summary>
    public override bool IsDeviceNameUnique(string name)
    {
      foreach (DrvInst drvInst in this.DrvInsts)
      {
        if (!drvInst.IsDeviceNameUnique(name))
          return false;
      }
      return true;
    }
  }
}
