/*
 * Shows its Text as a series of Runs and gives the parts matched by a regular expression their own
 * style. A change to SearchText, CaseSensitive, HighlightStyle or Text queues HighlightText on the
 * dispatcher. HighlightText clears Inlines and rebuilds them from the matches. The m_processing
 * flag is set for the whole rebuild, so change callbacks raised during it queue nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using SELLELIN.Tools;

namespace SELLELIN.Controls {
  public class HighlightTextBlock : TextBlock {

      /// <summary>
      /// The properties are registered here so OnUpdateSearch can be shared. Overriding the Text
      /// metadata makes plain text changes refresh the highlighting too, and Text keeps two-way
      /// binding by default.
      /// </summary>
      static HighlightTextBlock() {
          SearchTextProperty = DependencyProperty.Register("SearchText", typeof(string),
                                                           typeof(HighlightTextBlock),
                                                           new UIPropertyMetadata(null, OnUpdateSearch));
          CaseSensitiveProperty = DependencyProperty.Register("CaseSensitive", typeof(bool),
                                                              typeof(HighlightTextBlock),
                                                              new UIPropertyMetadata(false, OnUpdateSearch));
          HighlightStyleProperty = DependencyProperty.Register("HighlightStyle", typeof(Style), 
              typeof(HighlightTextBlock), new UIPropertyMetadata(null, OnUpdateSearch));
          TextProperty.OverrideMetadata(typeof(HighlightTextBlock),
                                        new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                                      OnUpdateSearch));
      }

      public static readonly DependencyProperty SearchTextProperty;
      public static readonly DependencyProperty CaseSensitiveProperty;
      public static readonly DependencyProperty HighlightStyleProperty;

      private static void OnUpdateSearch(DependencyObject obj, DependencyPropertyChangedEventArgs args)
      {
          HighlightTextBlock htb = obj as HighlightTextBlock;
          if (!htb.m_processing)
          {
              // BeginInvoke defers the rebuild until the current property work has finished. Each
              // change while idle queues its own call, and each call rebuilds from the current
              // values.
              htb.Dispatcher.BeginInvoke(new Action(htb.HighlightText),
                                         DispatcherPriority.Normal,
                                         null);
          }
      }

      public string SearchText {
          get { return (string)GetValue(SearchTextProperty); }
          set { SetValue(SearchTextProperty, value); }
      }


      public bool CaseSensitive {
          get { return (bool)GetValue(CaseSensitiveProperty); }
          set { SetValue(CaseSensitiveProperty, value); }
      }

      public Style HighlightStyle {
          get { return (Style)GetValue(HighlightStyleProperty); }
          set { SetValue(HighlightStyleProperty, value); }
      }

      private bool m_processing = false;
      private void HighlightText() {
          // When Text counts as empty, the method returns before Inlines.Clear, so the earlier
          // inlines stay.
          if (m_processing || StringUtility.IsEmpty(Text))
              return;

          m_processing = true;
          string txt = Text;
          Inlines.Clear();
          if (StringUtility.IsEmpty(SearchText)) {
              AddRun(txt, false);
              m_processing = false;
              return;
          }
          Regex rex;
          // SearchText is treated as a pattern, not literal text. If the pattern can't be parsed,
          // the whole text is shown as one plain run.
          try {
              if (CaseSensitive) {
                  rex = new Regex(SearchText);
              } else {
                  rex = new Regex(SearchText, RegexOptions.IgnoreCase);
              }
          } catch (ArgumentException) {
              // We couldn't process the expression.
              AddRun(txt, false);
              m_processing = false;
              return;
          }
          var matches = rex.Matches(txt);
          if (matches.Count > 0) {
              int lastPos = 0;
              // Each match first adds the plain gap before it, then the matched part. For example,
              // text "abcab" with pattern "b" gives the runs "a", "b"(styled), "c", "b"(styled)
              // and then a trailing "".
              foreach (Match match in matches) {
                  int matchStart = match.Index;
                  string nonMatch = txt.Substring(lastPos, matchStart - lastPos);
                  AddRun(nonMatch, false);
                  string matched = txt.Substring(match.Index, match.Length);
                  AddRun(matched, true);

                  lastPos = matchStart + match.Length;
              }
              // lastPos never passes the text's end, so a trailing plain run is always added; it
              // is empty when the last match ends the text.
              if (lastPos <= txt.Length) {
                  var end = txt.Substring(lastPos);
                  AddRun(end, false);
              }
          } else {
              AddRun(txt, false);
          }
          m_processing = false;
      }

      private void AddRun(string str, bool highlight) {
          Run run = new Run(str);
          if (highlight) {
              run.Style = HighlightStyle;
          }
          Inlines.Add(run);
      }
  }
}
