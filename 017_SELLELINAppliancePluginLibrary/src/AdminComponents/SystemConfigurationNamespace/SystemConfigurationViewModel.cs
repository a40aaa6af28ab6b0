using MvvmPearls.Commands;
using MvvmPearls.ViewModels;
using MvvmPearls.Metadata;

using SELLELIN.Tools;
using SELLELIN.Tools.DataStructures;
using SELLELIN.Tools.Services;
using SELLELIN.Tools.Tasking;
using SELLELIN.Tools.ValidationRules;
using SELLELIN.Tools.ViewModels;
using SELLELIN.AppliancePluginLibrary.Appliance;
using SELLELIN.valreNo.CommBase;
using SELLELIN.valreNo.CommBase.Security;
namespace SELLELIN.AppliancePluginLibrary.AdminComponents.SystemConfigurationNamespace
{
    using System.Windows;

    using MvvmPearls.Metadata;

    using SELLELIN.AppliancePluginLibrary.Appliance;
    using SELLELIN.Tools.Services;
    using SELLELIN.Tools.Tasking;
    using SELLELIN.Tools.ViewModels;
}
