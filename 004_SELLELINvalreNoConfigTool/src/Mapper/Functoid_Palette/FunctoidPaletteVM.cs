/*
 * Turns either a functoid palette or a dictionary of user functoids into a list of functoid view
 * models for display, each built from a FunctoidEntry created by type name with its references
 * resolved. Both constructors fill a list and hand it to Init, which stores it and selects the
 * first entry. Setting SelectedFunctoid also sets ActiveFunctoid, which raises property-change
 * notifications and the ActiveFunctoidChanged event with this palette as argument. Update finds an
 * entry by type name and asks it to refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using SELLELIN.Tools.ViewModels;
using SELLELIN.valreNo.EditModel.Functoids;

namespace SELLELIN.valreNo.ConfigTool.Mapper.Functoid_Palette
{
    public class FunctoidPaletteVM :ViewModelBase
    {
        public FunctoidPalette Palette { get; private set; }

        private string m_name;
        
        public FunctoidPaletteVM(FunctoidPalette palette)
        {
            Palette = palette;
            Name = Palette.Name;
            DisplayName = Name;

            var list = new List<FunctoidViewModel>();
            foreach (var type in palette.Functoids)
            {
                // The message from ResolveReferences is not read, so every entry is added to the
                // list whatever the resolution reports, each with null as the view model's first
                // argument.
                string msg;
                var functEntry = new FunctoidEntry(type.Name);
                functEntry.ResolveReferences(out msg);
                list.Add(new FunctoidViewModel(null, functEntry));
            }
            Init(list);
        }

        public FunctoidPaletteVM(Dictionary<string, UserFunctoid> userFunctoids)
        {
            Name = "User Functoids";
            DisplayName = Name;
            // This list is an ObservableCollection while the other constructor uses a List; both
            // reach Init and Functoids only as IList.
            var list = new ObservableCollection<FunctoidViewModel>();
            foreach (var func in userFunctoids.Values)
            {
                string msg;
                // The name is read through the IFunctoidType interface, and the dictionary keys
                // are not used.
                var functEntry = new FunctoidEntry(((IFunctoidType)func).Name);
                functEntry.ResolveReferences(out msg);
                list.Add(new FunctoidViewModel(null, functEntry));
            }
            Init(list);
        }

        public void Update(string functoidName)
        {
            // Only the first entry with a matching TypeName is updated, and an unknown name does
            // nothing.
            var viewModel = Functoids.FirstOrDefault(functoid => functoid.TypeName == functoidName);
            if (viewModel != null)
            {
                viewModel.Update();
            }
        }

        private void Init(IList<FunctoidViewModel> functoids)
        {
            Functoids = functoids;
            // With an empty list no entry is selected, so SelectedFunctoid and ActiveFunctoid stay
            // null and no events fire.
            if (functoids.Any())
            {
                SelectedFunctoid = functoids[0];
            }
        }

        public string Name
        {
            get { return m_name; }
            private set { m_name = value; }
        }
        
        public IList<FunctoidViewModel> Functoids { get; private set; }

        private FunctoidViewModel m_selFunc;

        public FunctoidViewModel SelectedFunctoid
        {
            get{ return m_selFunc; }
            set
            {
                if (m_selFunc != value)
                {
                    m_selFunc = value;
                    // Selecting also makes the entry active, so ActiveFunctoid's notification and
                    // event fire before the SelectedFunctoid notification; ActiveFunctoid can be
                    // set alone and then differs until the next selection change.
                    ActiveFunctoid = SelectedFunctoid;
                    OnPropertyChanged("SelectedFunctoid");
                }
            }
        }

        private FunctoidViewModel m_activeFunc;

        public FunctoidViewModel ActiveFunctoid
        {
            get { return m_activeFunc; }
            set
            {
                if (m_activeFunc != value)
                {
                    m_activeFunc = value;
                    OnPropertyChanged("ActiveFunctoid");
                    // The null check covers the case with no subscribers.
                    if (ActiveFunctoidChanged != null)
                    {
                        ActiveFunctoidChanged(this);
                    }
                }
            }
        }
        public event Action<FunctoidPaletteVM>ActiveFunctoidChanged;
    }
}
