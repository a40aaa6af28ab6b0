using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using SELLELIN.Tools;

namespace SELLELIN.Controls
{
    /// <summary>
    /// A TextBlock that highlight the specified words with the specified style.
    /// </summary>
    public class HighlightTextBlock : TextBlock
    {
        public static readonly DependencyProperty SearchTextProperty;

        public static readonly DependencyProperty CaseSensitiveProperty;

        public static readonly DependencyProperty HighlightStyleProperty;

        /// <summary>
        /// All four properties, Text included, report changes to OnUpdateSearch, so changing any of
        /// them rebuilds the runs.
        /// </summary>
        static HighlightTextBlock()
        {
            //First param indicates the name of the property.
            //Second param indicates what type the property will hold.
            //Third param indicates what type owns the property.

            SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string), typeof(HighlightTextBlock),
                new UIPropertyMetadata(null, OnUpdateSearch));

            CaseSensitiveProperty = DependencyProperty.Register("CaseSensitive", typeof(bool), typeof(HighlightTextBlock),
                new UIPropertyMetadata(false, OnUpdateSearch));

            HighlightStyleProperty = DependencyProperty.Register("HighlightStyle", typeof(Style), typeof(HighlightTextBlock),
                new UIPropertyMetadata(null, OnUpdateSearch));

            //Overrides the Text dependency property to set it's bind mode. This is a trick to avoid
            //forcing the developer for always specifing TextBlock.Text binding with Mode=OneWay.            
            TextProperty.OverrideMetadata(typeof(HighlightTextBlock),
                    new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUpdateSearch));
        }

        /// <summary>
        /// Set while the inlines are being rebuilt, so changes raised during that time do not queue
        /// another pass.
        /// </summary>
        bool m_processing = false;

        /// <summary>
        /// Fires the HighlightText method.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="args"></param>
        static void OnUpdateSearch(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var myobj = obj as HighlightTextBlock;
            if (!myobj.m_processing)
            {
                // The rebuild is queued rather than run inline. It reads the values current when
                // it runs, and each property change queues its own pass.
                myobj.Dispatcher.BeginInvoke(new Action(myobj.HighlightText), DispatcherPriority.Normal);
            }
        }

        /// <summary>
        /// The SearchText property to highlight.
        /// </summary>
        public string SearchText
        {
            get { return (string)GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        /// <summary>
        /// Indicates if searching is case sensitive or not.
        /// </summary>
        public bool CaseSensitive
        {
            get { return (bool)GetValue(CaseSensitiveProperty); }
            set { SetValue(CaseSensitiveProperty, value); }
        }

        /// <summary>
        /// The style to use for the search text.
        /// </summary>
        public Style HighlightStyle
        {
            get { return (Style)GetValue(HighlightStyleProperty); }
            set { SetValue(HighlightStyleProperty, value); }
        }

        /// <summary>
        /// Call in response to text changed or property changed.
        /// </summary>
        void HighlightText()
        {
            // Returning here leaves the existing inlines in place.
            if (m_processing || StringUtility.IsEmpty(Text))
            {
                return;
            }
            m_processing = true;

            // Text is copied before the inlines are cleared, and every substring below is taken
            // from this copy.
            string currentText = Text;
            this.Inlines.Clear();

            if (StringUtility.IsEmpty(SearchText))
            {
                AddRun(currentText, false);
                m_processing = false;
                return;
            }

            // SearchText is a regular expression, not literal text: "a.b" also matches "axb". An
            // invalid pattern throws ArgumentException, and the text is then shown without
            // highlighting.
            Regex rx;
            try
            {
                if (CaseSensitive)
                {
                    rx = new Regex(SearchText);
                }
                else
                {
                    rx = new Regex(SearchText, RegexOptions.IgnoreCase);
                }

            }
            catch (System.ArgumentException)
            {
                AddRun(currentText, false);
                m_processing = false;
                return;
            }

            var matches = rx.Matches(currentText);
            if (matches.Count > 0)
            {
                var prvEndingIndex = 0;
                // Matches come in increasing, non-overlapping order, so each gap from the previous
                // match end to the next start is plain text. A zero-length match adds empty runs.
                foreach (Match nextMatch in matches)
                {
                    var startingIndex = nextMatch.Index;

                    var nonMatchingText = currentText.Substring(prvEndingIndex, startingIndex - prvEndingIndex);
                    AddRun(nonMatchingText, false);

                    var matchingText = currentText.Substring(nextMatch.Index, nextMatch.Length);
                    AddRun(matchingText, true);

                    prvEndingIndex = startingIndex + nextMatch.Length;
                }
                // A match never ends past the text. When the last match reaches the end, an empty
                // trailing run is added.
                if (prvEndingIndex <= currentText.Length)
                {
                    var nonMatchingText = currentText.Substring(prvEndingIndex);
                    AddRun(nonMatchingText, false);
                }
            }
            else
            {
                AddRun(currentText, false);
            }

            m_processing = false;
        }

        /// <summary>
        /// Adds a run to the inline collection.
        /// </summary>
        /// <param name="str"></param>
        /// <param name="highlight"></param>
        void AddRun(string str, bool highlight)
        {
            var run = new Run(str);
            if (highlight)
            {
                // With a null HighlightStyle, matched runs look like the rest of the text.
                run.Style = HighlightStyle;
            }
            this.Inlines.Add(run);
        }
    }
}
