/*
 * Describes a mapper endpoint that links to other items through MapEntryViewModel entries and is
 * navigable through INavigable. Each item carries a path, name, DataType, value type, index,
 * owning MapItemViewModel and visual offset. Inputs and outputs are handled in the same way on
 * each side. Can and AllowMultiple flags describe which links the item accepts. Add and Remove
 * return success, and their boolean argument chooses whether to also connect or disconnect.
 * InputItems and OutputItems expose the linked items themselves.
 */
using System.Collections.Generic;
using System.Windows;
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.valreNo.EditModel;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Services
{
    public interface IConnectItem : INavigable<IConnectItem>
    {
        string Path { get; }
        string Name { get; }
        DataType Type { get; }
        ItemValueType ValueType { get; }
        int Index { get; }
        MapItemViewModel MapItem { get; }
        Vector VisualOffset { get;}

        void Attach();
        void Detach();

        bool CanInConnect { get; }
        bool AllowMultipleInputs { get; }
        IEnumerable<MapEntryViewModel> Inputs { get; } 
        bool AddInput( MapEntryViewModel item, bool connect );
        bool RemoveInput( MapEntryViewModel item, bool disconnect );
        void ClearInputs( bool disconnect );

        bool HasInputs { get; }

        bool CanOutConnect { get; }
        bool AllowMultipleOutputs { get; }
        IEnumerable<MapEntryViewModel> Outputs { get; }
        bool AddOutput( MapEntryViewModel item, bool connect );
        bool RemoveOutput(MapEntryViewModel item, bool disconnect);
        void ClearOutputs( bool disconnect );

        bool HasOutputs { get; }

        IEnumerable<IConnectItem> InputItems { get; }
        IEnumerable<IConnectItem> OutputItems { get; }

    }
}
