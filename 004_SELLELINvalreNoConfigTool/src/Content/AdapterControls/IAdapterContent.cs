/*
 * Declares editing contracts for adapter panels and trigger panels. IAdapterContent and
 * IConnectionAdapterContent share read-only, validation, help-ID and XML export members, but each
 * binds to a different parent control. Only IAdapterContent can save, report invalid fields
 * through an out message, and turn a given EditCommand into an adapter-specific one for a Config.
 * ITriggerContent loads a Trigger, checks it with an out message, then applies the changes.
 */
using System.Xml;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Adapters;
using SELLELIN.valreNo.EditModel.EditCommands;

namespace SELLELIN.valreNo.ConfigTool.Content.AdapterControls
{
    public interface IAdapterContent 
    {
        bool ReadOnly { get; set; }
        void InitializeSpecificContent(Adapter adap, BaseAdapterControl parent);
        void ValidateSpecificContent();
        bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }
        void Save();
        bool IsInvalidFields(out string msg);
        EditCommand CreateAdapterSpecificCommand(Config config, EditCommand cmd);
        int GetContextHelpID();
        XmlElement ExportEditableObject(XmlDocument xmlDoc);                    
    }

    public interface IConnectionAdapterContent
    {
        bool ReadOnly { get; set; }
        void InitializeSpecificContent(Adapter adap, ConnectionAdapterControl parent);
        void ValidateSpecificContent();
        bool CheckForAdapterChangeInPathsAndEndpoints { get; set; }
        int GetContextHelpID();
        XmlElement ExportEditableObject(XmlDocument xmlDoc);
    }

    public interface ITriggerContent
    {
        bool ReadOnly { get; set; }
        void Load(Trigger trigger);
        bool Valid(out string message);
        void ApplyChanges();
    }
}
