/*
 * Models one functoid parameter as a connectable node in the mapping view. The input or output
 * role is fixed when the object is built, and only the matching entry collection is created; the
 * other stays null. Add, Remove and Clear change that collection and can also set each entry's
 * back-reference to this parameter. Attach and Detach set or drop those back-references for all
 * held entries at once. Path, Index, Viewing and VisualOffset come from the parent functoid, and
 * collection changes refresh HasInputs or HasOutputs for binding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using SELLELIN.Tools;
using SELLELIN.valreNo.EditModel;
using static SELLELIN.valreNo.EditModel.Config;
using SELLELIN.valreNo.EditModel.Functoids;

using SELLELIN.valreNo.ConfigTool.Mapper.Services;
using SELLELIN.valreNo.ConfigTool.Mapper.View;

namespace SELLELIN.valreNo.ConfigTool.Mapper.ViewModel
{
   public class FunctoidParamVM : IConnectItem, INavigable<IConnectItem>, INotifyPropertyChanged
   {
      /// <summary>
      /// Assigned from outside; when present, the RightToLeftMap setter copies its value onto this
      /// view.
      /// </summary>
      public FunctoidParamView View;

      private bool rightToLeftMap;
      /// <summary>
      /// The setter copies the value onto View when one is attached and raises no PropertyChanged
      /// event.
      /// </summary>
      public bool RightToLeftMap
      {
         get { return rightToLeftMap; }
         set
         {
            rightToLeftMap = value;
            if (View != null)
            {
               View.RightToLeftMap = rightToLeftMap;
            }
         }
      }

      private void OnPropertyChanged(string prop)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(prop));
         }
      }

      #region P

      private Brush m_textColor = Brushes.Black;

      public event PropertyChangedEventHandler PropertyChanged;
      #endregion

      public FunctoidParm Param { get; private set; }
      public bool InputParam { get; private set; }

      private FunctoidViewModel m_parent;

      public bool Viewing
      {
         get { return m_parent.Viewing; }
      }

      #region C+D

      /// <summary>
      /// The input flag chooses the one collection this parameter owns, and its CollectionChanged
      /// handler keeps HasInputs or HasOutputs in step from the start.
      /// </summary>
      public FunctoidParamVM(FunctoidParm param, FunctoidViewModel parent, int paramIndex, bool input)
      {
         Param = param;

         m_parent = parent;
         ParamIndex = paramIndex;

         InputParam = input;
         if (InputParam)
         {
            m_inputs = new ObservableCollection<MapEntryViewModel>();
            m_inputs.CollectionChanged += InputsChanged;
         }
         else
         {
            m_outputs = new ObservableCollection<MapEntryViewModel>();
            m_outputs.CollectionChanged += OutputsChanged;
         }
      }
      #endregion

      /// <summary>
      /// Runs on every add, remove or clear; after ClearInputs, for example, Any() is false, so
      /// HasInputs becomes false and notifies only if it was true before.
      /// </summary>
      private void InputsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         HasInputs = m_inputs.Any();
      }
      private void OutputsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
      {
         HasOutputs = m_outputs.Any();
      }

      /// <summary>
      /// Inputs that accept several sources draw white; otherwise the colour depends on map
      /// direction, and each read parses the hex string into a new brush.
      /// </summary>
      public Brush InConnectStroke
      {
         get
         {
            if (RightToLeftMap)
            {
               return AllowMultipleInputs
                  ? Brushes.White
                  : new BrushConverter().ConvertFrom("#00aa00") as SolidColorBrush;
            }
            else
            {
               return AllowMultipleInputs
                  ? Brushes.White
                  : new BrushConverter().ConvertFrom("#00aaff") as SolidColorBrush;
            }
         }
      }

      #region U

      public string ToolTip
      {
         get
         {
            var binary = Type as BinaryDataType;
            // Only binary string types show their element size (their length), e.g. a type
            // printing as "X" with ElementSize 4 gives "X[4]".
            if (binary != null && Type.BaseType == BaseType.STRING)
            {
               return $"{Type}[{binary.ElementSize}]";
            }

            return $"{Type}";
         }
      }

      /// <summary>
      /// The order of checks decides the glyph: array dimensions win, so an INT32 array shows "[
      /// ]"; a named struct then shows "UDT"; only after that does the base type count, and
      /// unlisted base types give an empty string.
      /// </summary>
      public string TypeDescription
      {
         get
         {
            if (Type.ArrayDims != null)
            {
               return "[ ]";
            }

            if (!StringUtility.IsEmpty(Type.StructName))
            {
               return "UDT";
            }
            
            switch(Type.BaseType)
            {
               case BaseType.INT32:
               case BaseType.UINT8:
               case BaseType.UINT16:
               case BaseType.UINT32:
               case BaseType.INT8:
               case BaseType.INT16:
                  return "123";
               case BaseType.DATETIME:
                  return "0..1";
               case BaseType.BOOL:
                  return "T/F";
               case BaseType.STRING:
                  return "abc";
               case BaseType.FLOAT32:
                  return "0.12";
               case BaseType.BLOB:
                  return "</>";
               case BaseType.STRUCT:
                  return "UDT";
               default:
                  return "";
            }
         }
      }

      /// <summary>
      /// Compares by brush reference, so an equal colour in a different brush instance still
      /// notifies.
      /// </summary>
      public Brush TextColor
      {
         get { return m_textColor; }
         set
         {
            if (m_textColor != value)
            {
               m_textColor = value;
               OnPropertyChanged("TextColor");
            }
         }
      }

      #endregion

      #region IM
      /// <summary>
      /// The dotted Path is the display text, which makes parameters of different functoids
      /// distinguishable.
      /// </summary>
      public override string ToString()
      {
         return Path;
      }
      #endregion

      #region INI

      /// <summary>
      /// A parent named "Add" with a parameter "A" gives "Add.A".
      /// </summary>
      public string Path
      {
         get { return $"{m_parent.Name}.{Name}"; }
      }

      public string Name
      {
         get { return Param.Name; }
      }
      public DataType Type
      {
         get { return Param.Type; }
      }
      public ItemValueType ValueType
      {
         get { return ItemValueType.Parameter; }
      }

      private int m_paramIndex;
      /// <summary>
      /// Index is derived from ParamIndex, so a change raises notifications for both names.
      /// </summary>
      public int ParamIndex
      {
         get { return m_paramIndex; }
         set
         {
            if (m_paramIndex != value)
            {
               m_paramIndex = value;
               OnPropertyChanged("ParamIndex");
               OnPropertyChanged("Index");
            }
         }
      }
      /// <summary>
      /// With a parent Index of 10, ParamIndex 0 gives 11, which numbers the parameters directly
      /// after their functoid.
      /// </summary>
      public int Index
      {
         // we start with 1 rather than the parent MapItem
         get { return m_parent.Index + ParamIndex + 1; }
      }

      public MapItemViewModel MapItem
      {
         get { return m_parent; }
      }

      /// <summary>
      /// Points every held entry back at this parameter: input parameters become the entry's
      /// Output, and output parameters become its Input.
      /// </summary>
      public void Attach()
      {
         if(InputParam)
         {
            if(Inputs.Any())
            {
               foreach (var input in Inputs)
               {
                  input.Output = this;
               }
            }
         }
         else
         {
            if (Outputs.Any())
            {
               foreach (var output in Outputs)
               {
                  output.Input = this;
               }
            }
         }
      }
      /// <summary>
      /// Clears the back-references but keeps the entries in the collection, so a later Attach can
      /// restore the same links.
      /// </summary>
      public void Detach()
      {
         if (InputParam)
         {
            if (Inputs.Any())
            {
               foreach (var input in Inputs)
               {
                  input.Output = null;
               }
            }
         }
         else
         {
            if (Outputs.Any())
            {
               foreach (var output in Outputs)
               {
                  output.Input = null;
               }
            }
         }
      }
      #endregion
      #region IC

      public Vector VisualOffset
      {
         get { return m_parent.VisualOffset; }
      }

      public MapColumn Column { get; set; }
      #endregion

      #region IMC
      public bool CanInConnect
      {
         get { return InputParam; }
      }
      /// <summary>
      /// Only input parameters whose FunctoidParm allows it accept several entries.
      /// </summary>
      public bool AllowMultipleInputs
      {
         get { return InputParam && Param.AllowMultiple; }
      }

      #region Inputs
      private ObservableCollection<MapEntryViewModel> m_inputs;
      public IEnumerable<MapEntryViewModel> Inputs
      {
         get { return m_inputs; }
      }
      /// <summary>
      /// An output parameter returns false and leaves the collection unchanged. No duplicate check
      /// is made, so adding the same entry twice stores it twice.
      /// </summary>
      public bool AddInput(MapEntryViewModel input, bool connect)
      {
         if (CanInConnect)
         {
            m_inputs.Add(input);
            if (connect)
            {
               input.Output = this;
            }
            return true;
         }
         return false;
      }
      /// <summary>
      /// Removes one occurrence; when the entry is absent it returns false and leaves the entry's
      /// Output untouched.
      /// </summary>
      public bool RemoveInput(MapEntryViewModel input, bool disconnect)
      {
         if (m_inputs.Remove(input))
         {
            if (disconnect)
            {
               input.Output = null;
            }
            return true;
         }
         return false;
      }
      /// <summary>
      /// Back-references are cleared before Clear, while the entries can still be enumerated.
      /// </summary>
      public void ClearInputs(bool disconnect)
      {
         if (disconnect)
         {
            Inputs.ForEach(entry => { entry.Output = null; });
         }
         m_inputs.Clear();
      }

      private bool m_hasInputs;
      public bool HasInputs
      {
         get { return m_hasInputs; }
         private set
         {
            if (value != m_hasInputs)
            {
               m_hasInputs = value;
               OnPropertyChanged("HasInputs");
            }
         }
      }
      #endregion
      #region Outputs
      public bool CanOutConnect
      {
         get { return !InputParam; }
      }
      /// <summary>
      /// Output parameters always accept any number of outgoing entries.
      /// </summary>
      public bool AllowMultipleOutputs
      {
         get { return !InputParam; }
      }

      private ObservableCollection<MapEntryViewModel> m_outputs;
      public IEnumerable<MapEntryViewModel> Outputs
      {
         get { return m_outputs; }
      }
      /// <summary>
      /// Mirrors AddInput: input parameters are rejected with false, and connect sets the entry's
      /// Input to this parameter.
      /// </summary>
      public bool AddOutput(MapEntryViewModel output, bool connect)
      {
         if (CanOutConnect)
         {
            m_outputs.Add(output);
            if (connect)
            {
               output.Input = this;
            }
            return true;
         }
         return false;
      }
      public bool RemoveOutput(MapEntryViewModel output, bool disconnect)
      {
         if (m_outputs.Remove(output))
         {
            if (disconnect)
            {
               output.Input = null;
            }
            return true;
         }
         return false;
      }
      /// <summary>
      /// As in ClearInputs, the entries are released before the collection is emptied.
      /// </summary>
      public void ClearOutputs(bool disconnect)
      {
         if (disconnect)
         {
            Outputs.ForEach(entry => { entry.Input = null; });
         }
         m_outputs.Clear();
      }

      private bool m_hasOutputs;
      public bool HasOutputs
      {
         get { return m_hasOutputs; }
         private set
         {
            if (value != m_hasOutputs)
            {
               m_hasOutputs = value;
               OnPropertyChanged("HasOutputs");
            }
         }
      }
      #endregion
      #endregion

      #region IN

      /// <summary>
      /// Every parameter reports the largest possible priority value.
      /// </summary>
      public int ConnectionPriority { get { return int.MaxValue; } }

      /// <summary>
      /// For an input parameter, yields the source item of each incoming entry and skips entries
      /// with no source. For an output parameter, yields the parent's input parameters, so
      /// navigation passes back through the functoid.
      /// </summary>
      public IEnumerable<IConnectItem> InputItems
      {
         get
         {
            if (InputParam)
            {
               return from input in Inputs where input.Input != null select input.Input;
            }
            else
            {
               return m_parent.InputParams.Cast<IConnectItem>();
            }
         }
      }

      /// <summary>
      /// Symmetric to InputItems: an input parameter leads forward to the parent's output
      /// parameters, and an output parameter yields the target of each outgoing entry that has one.
      /// </summary>
      public IEnumerable<IConnectItem> OutputItems
      {
         get
         {
            if (InputParam)
            {
               return m_parent.OutputParams.Cast<IConnectItem>();
            }
            else
            {
               return from output in Outputs where output.Output != null select output.Output;
            }
         }
      }
      #endregion

      #region IN<>
      /// <summary>
      /// Each call builds a new navigator rooted at this parameter.
      /// </summary>
      public INavigator<IConnectItem> GetNavigator()
      {
         return new MapNavigator(this);
      }
      #endregion
   }
}
