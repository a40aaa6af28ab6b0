/*
 * Edits a functoid's static parameters through the mapper's config display as an undoable action.
 * Do snapshots duplicates of the current parameters into OldSettings and opens the config at the
 * functoid view's position in mapper coordinates. The FunctoidConfigComplete callback marks
 * Complete only when the user accepted and some value differs from the snapshot. Undo swaps the
 * snapshot with the functoid's live parameter list, so redo is the same swap.
 */
using SELLELIN.Tools;
using SELLELIN.valreNo.ConfigTool.Mapper.StaticFunctoidConfig;
using SELLELIN.valreNo.ConfigTool.Mapper.View;
using SELLELIN.valreNo.ConfigTool.Mapper.ViewModel;
using System.Collections.Generic;
using System.Windows;

namespace SELLELIN.valreNo.ConfigTool.Mapper.MapActions
{
	public class EditFunctoidAction : SimpleMapAction
	{
        #region Properties
        public View.Mapper Mapper {get; private set; }
        public FunctoidView View { get; private set; }
        public FunctoidViewModel Functoid { get; private set; }
        #endregion

        #region Fields
        /// <summary>
        /// Created lazily through OldSettings; holds either the snapshot or, after an undo, the
        /// parameters that were swapped out.
        /// </summary>
        private List<StaticParmVM> m_oldSettings;
        #endregion

        #region Construction
        public EditFunctoidAction(View.Mapper mapper, FunctoidView view)
            : base(mapper.ViewModel)
        {
            Mapper = mapper;
            View = view;
            Functoid = view.ViewModel;
        }
		#endregion

		#region Methods
		#region Abstract Methods
		public override void Do()
		{
			VerifyNotComplete();

            if (Functoid.HasStaticParams)
            {
                OldSettings.Clear();
                // Duplicates are stored rather than the same objects, so later changes to the live
                // parameters' values do not alter the snapshot and the comparison in the callback
                // can see them.
                OldSettings.AddAll(Functoid.StaticParameters, param => param.Duplicate());

                // TranslatePoint of the origin gives the view's top-left corner in Mapper's
                // coordinates.
                Mapper.DisplayFunctoidConfig(Functoid, View.TranslatePoint(new Point(), Mapper), FunctoidConfigComplete);
            }
        }

        private void FunctoidConfigComplete(bool result)
        {
            if (result)
            {
                // CompareAll with value equality returning false means at least one parameter
                // value changed.
                if (!OldSettings.CompareAll(Functoid.StaticParameters, (first, second) => first.Value == second.Value))
                {
                    Complete = true;
                    return;
                }
            }

            // A rejected config or unchanged values drop the snapshot and leave the action
            // incomplete.
            Complete = false;
            OldSettings.Clear();
        }

        protected override void OnUndo()
        {
            // The snapshot is copied first because OldSettings is cleared on the next line.
            // Afterwards the functoid holds the snapshot objects, and OldSettings holds the
            // instances that had been live.
            var newSettings = new List<StaticParmVM>();
            newSettings.AddAll(OldSettings);

            OldSettings.Clear();
            OldSettings.AddAll(Functoid.StaticParameters);

            Functoid.StaticParameters.Clear();
            Functoid.StaticParameters.AddAll(newSettings);
        }

        protected override void OnRedo()
        {
            Undo();
        }
		#endregion

		#region Internal Methods
		private List<StaticParmVM> OldSettings
		{
			get
			{
				if (m_oldSettings == null)
				{
					m_oldSettings = new List<StaticParmVM>();
				}

				return m_oldSettings;
			}
		}
		#endregion
		#endregion
	}    
}
