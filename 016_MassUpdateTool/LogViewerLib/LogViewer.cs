using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace LogViewerLib
{
    /// <summary>
    /// How a line is shown: nl a plain line, modname a heading line (bold), error in red, ex (an
    /// exception or failure with its reason) in bold dark red.
    /// </summary>
    public enum StringStyleEnum
    {
        nl,
        modname,
        error,
        ex
    }

    /// <summary>
    /// A read-only, scrolling list of log lines. WriteLine and Clear may be called from any thread;
    /// the change is made on the control's dispatcher and the view follows the last line.
    /// </summary>
    public class LogViewer : UserControl
    {
        private readonly RichTextBox m_box;
        private readonly Paragraph m_paragraph;

        public LogViewer()
        {
            m_paragraph = new Paragraph();
            m_box = new RichTextBox(new FlowDocument(m_paragraph));
            m_box.IsReadOnly = true;
            m_box.FontFamily = new FontFamily("Consolas");
            m_box.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            m_box.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            Content = m_box;
        }

        public void WriteLine(string text, StringStyleEnum style)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)(() => WriteLine(text, style)));
                return;
            }
            Run run = new Run(text);
            switch (style)
            {
                case StringStyleEnum.modname:
                    run.FontWeight = FontWeights.Bold;
                    break;
                case StringStyleEnum.error:
                    run.Foreground = Brushes.Red;
                    break;
                case StringStyleEnum.ex:
                    run.Foreground = Brushes.DarkRed;
                    run.FontWeight = FontWeights.Bold;
                    break;
            }
            m_paragraph.Inlines.Add(run);
            m_paragraph.Inlines.Add(new LineBreak());
            m_box.ScrollToEnd();
        }

        public void Clear()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke((Action)Clear);
                return;
            }
            m_paragraph.Inlines.Clear();
        }
    }
}
