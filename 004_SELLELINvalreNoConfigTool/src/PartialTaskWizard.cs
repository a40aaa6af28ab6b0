/*
 * Wizard that records whether its task has finished: Finished sets Complete, and Start clears it
 * again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Colors = System.Windows.Media.Colors;

namespace SELLELIN.valreNo.ConfigTool
{
    public class PartialTaskWizard : TaskWizard
    {
        #region Events
        public event EventHandler ResetTask;
        #endregion

        #region Data members
        private bool m_complete = false;
        #endregion

        #region Properties
        public bool Complete
        {
            get
            {
                return m_complete;
            }
            set
            {
                // ResetTask fires only on a change from true to false, such as Start on a wizard
                // that finished earlier. Setting false while already false, or setting true,
                // raises nothing.
                if (m_complete && !value)
                {
                    if (ResetTask != null)
                    {
                        ResetTask(this, new EventArgs());
                    }
                }

                m_complete = value;
            }
        }
        #endregion

        public PartialTaskWizard()
            : base()
        {
        }

        #region Public methods
        public override void Start()
        {
            base.Start();

            Complete = false;
        }

        public override void Finished()
        {
            // Complete is set before base.Finished, so Completed handlers already see it as true.
            Complete = true;

            base.Finished();
        }
        #endregion
    }
}
