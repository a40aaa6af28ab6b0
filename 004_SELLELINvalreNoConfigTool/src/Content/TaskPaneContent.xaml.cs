/*
 * Drives a task pane of toggle buttons, each paired with a wizard that is built once the control
 * has loaded. The field m_last remembers which wizard was last started from a button. Clicking
 * that wizard's button again flips its Running state. Clicking another button first stops the last
 * wizard if it is still running, then starts the new one. The format wizard is given the source
 * and destination wizards, and the create-flow wizard is given all three. Wizard events feed back
 * into the buttons: Started checks a button, Aborted unchecks it, and Completed puts the three
 * data buttons into their third state until the task is reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.ConfigTool.ViewModels;
using SELLELIN.valreNo.EditModel.UISchemas;
using System.Windows.Shell;
using SELLELIN.valreNo.ConfigTool.Dialogs;

namespace SELLELIN.valreNo.ConfigTool.Content
{
	public partial class TaskPaneContent : ConfigToolContent
    {

        /// <summary>
        /// Set from AppContainer.configWindow at construction and not reassigned in this class.
        /// </summary>
        ConfigWindow m_parent;

        /// <summary>
        /// The wizard most recently started from a button, or null before any click. It decides
        /// whether a click toggles the current wizard or switches to another, and it keeps pointing
        /// at a wizard after that wizard completes or aborts.
        /// </summary>
        TaskWizard m_last;

        /// <summary>
        /// All six wizards stay null until UserControl_Loaded runs InitializeContents, so every
        /// click handler relies on the control having loaded first.
        /// </summary>
        DataFromWizard m_dataFromWiz;
        DataFormatWizard m_dataFormatWiz;
        DataToWizard m_dataToWiz;
        CreateFlowWizard m_createFlowWiz;
        TriggerFlowWizard m_triggerFlowWiz;
        MonitorWizard m_monitorWiz;

        public TaskPaneContent()
        {
            this.InitializeComponent();
            m_parent = AppContainer.configWindow;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Background = SystemColors.AppWorkspaceBrush;

            // Building the wizards here rather than in the constructor means ActualHeight already
            // holds the laid-out height that each YOffset is computed from.
            InitializeContents();
        }

        private void InitializeContents()
        {
            m_dataFromWiz = new DataFromWizard();
            // Each wizard is offset to the pane's rendered height plus 29; for a pane 400 high
            // that gives 429.
            m_dataFromWiz.YOffset = ActualHeight + 29;
            m_dataFromWiz.Completed += new EventHandler(DataFrom_Completed);
            m_dataFromWiz.Aborted += new EventHandler(DataFrom_Aborted);
            m_dataFromWiz.Started += new EventHandler(m_dataFromWiz_Started);

            m_dataToWiz = new DataToWizard();
            m_dataToWiz.YOffset = ActualHeight + 29;
            m_dataToWiz.Completed += new EventHandler(DataTo_Completed);
            m_dataToWiz.Aborted += new EventHandler(DataTo_Aborted);
            m_dataToWiz.Started += new EventHandler(m_dataToWiz_Started);

            // The format wizard receives the source and destination wizards, so those two must be
            // created before this line.
            m_dataFormatWiz = new DataFormatWizard(m_dataFromWiz, m_dataToWiz);
            m_dataFormatWiz.YOffset = ActualHeight + 29;
            m_dataFormatWiz.Completed += new EventHandler(DataFormat_Completed);
            m_dataFormatWiz.Aborted += new EventHandler(DataFormat_Aborted);
            m_dataFormatWiz.Started += new EventHandler(m_dataFormatWiz_Started);

            // Built after the three data wizards because it takes all of them. It gets no Started
            // handler here, and its Completed and Aborted handlers are attached in
            // CreateFlow_Click.
            m_createFlowWiz = new CreateFlowWizard(m_dataFromWiz, m_dataFormatWiz, m_dataToWiz);
            m_createFlowWiz.YOffset = ActualHeight + 29;

            m_triggerFlowWiz = new TriggerFlowWizard();
            m_triggerFlowWiz.YOffset = ActualHeight + 29;

            m_monitorWiz = new MonitorWizard();
            m_monitorWiz.YOffset = ActualHeight + 29;
        }

        /// <summary>
        /// Checks the button whenever the wizard raises Started, whatever started it, so the button
        /// follows the wizard and not only this pane's clicks.
        /// </summary>
        void m_dataFromWiz_Started(object sender, EventArgs e)
        {
            DataFrom.IsChecked = true;
        }

        void m_dataFormatWiz_Started(object sender, EventArgs e)
        {
            DataFormat.IsChecked = true;
        }

        void m_dataToWiz_Started(object sender, EventArgs e)
        {
            DataTo.IsChecked = true;
        }

        private void CreateFlow_Click(object sender, RoutedEventArgs e)
        {
            // Same wizard as last time, so the click toggles Running and the button mirrors the
            // result. A click on a running wizard sets Running to false and unchecks the button,
            // and the next click sets both back.
            if (m_createFlowWiz == m_last)
            {
                m_createFlowWiz.Running = !m_createFlowWiz.Running;
                CreateFlow.IsChecked = m_createFlowWiz.Running;
            }
            else
            {
                // A different wizard: stop the previous one only if it is still running, then make
                // this one current and start it.
                if (m_last != null && m_last.Running) m_last.Stop();
                m_last = m_createFlowWiz;
                CreateFlow.IsChecked = true;
                m_createFlowWiz.Start();
                // Completed and Aborted both route to CreateFlow_Done, so the button is cleared
                // however the run ends.
                m_createFlowWiz.Completed += new EventHandler(CreateFlow_Done);
                m_createFlowWiz.Aborted += new EventHandler(CreateFlow_Done);
            }
            // Marks the routed Click as handled so it does not bubble on to parent elements.
            e.Handled = true;
        }

        void CreateFlow_Done(object sender, EventArgs e)
        {
            CreateFlow.IsChecked = false;
        }

        private void DataFrom_Click(object sender, RoutedEventArgs e)
        {
            // While the task is not Complete, the click follows the same toggle-or-switch rule as
            // CreateFlow_Click.
            if (!m_dataFromWiz.Complete)
            {
                if (m_dataFromWiz == m_last)
                {
                    m_dataFromWiz.Running = !m_dataFromWiz.Running;
                    DataFrom.IsChecked = m_dataFromWiz.Running;
                }
                else
                {
                    if (m_last != null && m_last.Running) m_last.Stop();
                    m_last = m_dataFromWiz;
                    DataFrom.IsChecked = true;
                    m_dataFromWiz.Start();
                }
            }
            else
            {
                // A click on a completed task clears the check and the third state and marks the
                // wizard incomplete without starting it. The next click then starts it or toggles
                // it.
                DataFrom.IsChecked = false;
                DataFrom.ThirdState = false;
                m_dataFromWiz.Complete = false;
            }
            e.Handled = true;
        }

        void DataFrom_Completed(object sender, EventArgs e)
        {
            // ThirdState marks the task as done. The reset handler is attached only at this point,
            // so a ResetTask raised before completion leaves the button alone.
            DataFrom.ThirdState = true;
            m_dataFromWiz.ResetTask += new EventHandler(m_dataFromWiz_ResetTask);
        }

        void m_dataFromWiz_ResetTask(object sender, EventArgs e)
        {
            // Detaches itself first so each completion yields one reset. A freshly built delegate
            // removes the earlier one because delegates with the same target and method compare
            // equal.
            m_dataFromWiz.ResetTask -= new EventHandler(m_dataFromWiz_ResetTask);
            DataFrom.IsChecked = false;
            DataFrom.ThirdState = false;
        }

        void DataFrom_Aborted(object sender, EventArgs e)
        {
            // An aborted wizard only loses its check; ThirdState is left as it was.
            DataFrom.IsChecked = false;
        }

        private void DataFormat_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as DataFrom_Click: an incomplete task toggles or switches, and a
            // complete one is cleared back to incomplete.
            if (!m_dataFormatWiz.Complete)
            {
                if (m_dataFormatWiz == m_last)
                {
                    m_dataFormatWiz.Running = !m_dataFormatWiz.Running;
                    DataFormat.IsChecked = m_dataFormatWiz.Running;
                }
                else
                {
                    if (m_last != null && m_last.Running) m_last.Stop();
                    m_last = m_dataFormatWiz;
                    DataFormat.IsChecked = true;
                    m_dataFormatWiz.Start();
                }
            }
            else
            {
                DataFormat.IsChecked = false;
                DataFormat.ThirdState = false;
                m_dataFormatWiz.Complete = false;
            }
            e.Handled = true;
        }

        void DataFormat_Completed(object sender, EventArgs e)
        {
            // As in DataFrom_Completed, the button shows the done state and waits for the wizard's
            // ResetTask.
            DataFormat.ThirdState = true;
            m_dataFormatWiz.ResetTask += new EventHandler(m_dataFormatWiz_ResetTask);
        }

        void m_dataFormatWiz_ResetTask(object sender, EventArgs e)
        {
            m_dataFormatWiz.ResetTask -= new EventHandler(m_dataFormatWiz_ResetTask);
            DataFormat.IsChecked = false;
            DataFormat.ThirdState = false;
        }

        void DataFormat_Aborted(object sender, EventArgs e)
        {
            DataFormat.IsChecked = false;
        }

        private void DataTo_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as DataFrom_Click, applied to the destination wizard and the DataTo
            // button.
            if (!m_dataToWiz.Complete)
            {
                if (m_dataToWiz == m_last)
                {
                    m_dataToWiz.Running = !m_dataToWiz.Running;
                    DataTo.IsChecked = m_dataToWiz.Running;
                }
                else
                {
                    if (m_last != null && m_last.Running) m_last.Stop();
                    m_last = m_dataToWiz;
                    DataTo.IsChecked = true;
                    m_dataToWiz.Start();
                }
            }
            else
            {
                DataTo.IsChecked = false;
                DataTo.ThirdState = false;
                m_dataToWiz.Complete = false;
            }
            e.Handled = true;
        }

        void DataTo_Completed(object sender, EventArgs e)
        {
            DataTo.ThirdState = true;
            m_dataToWiz.ResetTask += new EventHandler(m_dataToWiz_ResetTask);
        }

        void m_dataToWiz_ResetTask(object sender, EventArgs e)
        {
            m_dataToWiz.ResetTask -= new EventHandler(m_dataToWiz_ResetTask);
            DataTo.IsChecked = false;
            DataTo.ThirdState = false;
        }

        void DataTo_Aborted(object sender, EventArgs e)
        {
            DataTo.IsChecked = false;
        }

        private void TriggerFlow_Click(object sender, RoutedEventArgs e)
        {
            // Toggles or switches like CreateFlow_Click; TriggerFlow_Done clears the button when
            // the wizard completes or aborts.
            if (m_triggerFlowWiz == m_last)
            {
                m_triggerFlowWiz.Running = !m_triggerFlowWiz.Running;
                TriggerFlow.IsChecked = m_triggerFlowWiz.Running;
            }
            else
            {
                if (m_last != null && m_last.Running) m_last.Stop();
                m_last = m_triggerFlowWiz;
                TriggerFlow.IsChecked = true;
                m_triggerFlowWiz.Start();
                m_triggerFlowWiz.Completed += new EventHandler(TriggerFlow_Done);
                m_triggerFlowWiz.Aborted += new EventHandler(TriggerFlow_Done);
            }
            e.Handled = true;
        }

        void TriggerFlow_Done(object sender, EventArgs e)
        {
            TriggerFlow.IsChecked = false;
        }

        private void Monitor_Click(object sender, RoutedEventArgs e)
        {
            // Same toggle-or-switch rule; Monitor_Done clears the button when the wizard completes
            // or aborts.
            if (m_monitorWiz == m_last)
            {
                m_monitorWiz.Running = !m_monitorWiz.Running;
                Monitor.IsChecked = m_monitorWiz.Running;
            }
            else
            {
                if (m_last != null && m_last.Running) m_last.Stop();
                m_last = m_monitorWiz;
                Monitor.IsChecked = true;
                m_monitorWiz.Start();
                m_monitorWiz.Completed += new EventHandler(Monitor_Done);
                m_monitorWiz.Aborted += new EventHandler(Monitor_Done);
            }
            e.Handled = true;
        }

        void Monitor_Done(object sender, EventArgs e)
        {
            Monitor.IsChecked = false;
        }

        private void Troubleshoot_Click(object sender, RoutedEventArgs e)
        {
        }

        private void ConfigApp_Click(object sender, RoutedEventArgs e)
        {
        }

		private void configPane_Closed(object sender, RoutedEventArgs e)
        {
        }

        private void ConfigApp_Unchecked(object sender, RoutedEventArgs e)
        {
          
        }
    }

    
}
