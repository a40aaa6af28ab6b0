/*
 * An editable combo box that keeps a most-recent-first list of entries, capped at MemorySize. The
 * list can be stored in a text file with one entry per line. Setting File loads the list and
 * selects its first entry. Opening the drop-down reloads the file so it is read fresh each time.
 * SaveSelection moves the current text to the front, trims the list and rewrites the file. Import
 * and Export carry the size and items as XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SELLELIN.Tools;
using System.Globalization;

namespace SELLELIN.Controls {
    public class MemoryBox : ComboBox, IXMLConvertable, IXMLExportable {
        public static readonly DependencyProperty MemorySizeProperty = DependencyProperty.Register(
          "MemorySize", typeof(uint), typeof(MemoryBox),
          new FrameworkPropertyMetadata((uint)5, new PropertyChangedCallback(OnMemorySizeChanged)));

        public uint MemorySize {
          get { return (uint)GetValue(MemorySizeProperty); }
          set { SetValue(MemorySizeProperty, value); }
        }

        private static void OnMemorySizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args) {
            MemoryBox mbox = obj as MemoryBox;
            string text = mbox.Text;
            // Removes items from the end until the count is within MemorySize; for example, 7
            // items with a size of 5 removes indexes 6 and 5. The edit text is saved and put back
            // around the removals.
            for (int i = mbox.Items.Count; i > mbox.MemorySize; --i) {
                mbox.Items.RemoveAt(i - 1);
            }
            mbox.Text = text;
        }

        public MemoryBox() {
          IsEditable = true;
        }

        private string m_fileName = null;
        public string File {
            get { return m_fileName; }
            set {
                m_fileName = value;
                if (!String.IsNullOrEmpty(m_fileName)) {
                    LoadItems();
                    if (Items.Count > 0)
                        SelectedIndex = 0;
                }
            }
        }

        protected override void OnDropDownOpened(EventArgs e) {
            if (!String.IsNullOrEmpty(File)) {
                LoadItems();
            }
            base.OnDropDownOpened(e);
        }

        public void LoadItems() {
            FileStream fs = null;
            try {
                // The file is opened before Items is cleared, so a file that can't be opened
                // leaves the current list as it is. FileShare.ReadWrite allows reading while
                // another handle writes.
                fs = new FileStream(File, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite);
                StreamReader sr = new StreamReader(fs);
                Items.Clear();
                string line = sr.ReadLine();
                while (line != null) {
                    Items.Add(line);
                    line = sr.ReadLine();
                }
            } catch (Exception) {
            } finally {
              if (fs != null)
                    fs.Close();
            }
        }
        public void SaveSelection() {
            string sel = Text;
            // Removing any existing copy first keeps entries unique. At most one item is added, so
            // dropping one from the end restores the cap; for example, 5 items with size 5 plus a
            // new entry gives 6, and the last is removed.
            Items.Remove(sel);
            Items.Insert(0, sel);
            int iCount = Items.Count;
            if (iCount > MemorySize)
                Items.RemoveAt(iCount - 1);
            Text = sel;

            if (!String.IsNullOrEmpty(File)) {
                FileStream fs = null;
                try {
                    // FileMode.Create truncates the file, which is then written in the list's
                    // current order, newest first.
                    fs = new FileStream(File, FileMode.Create, FileAccess.Write, FileShare.Read);
                    StreamWriter sw = new StreamWriter(fs);
                    foreach (string str in Items) {
                        sw.WriteLine(str);
                    }
                    sw.Flush();
                } catch (Exception) {
                } finally {
                    if (fs != null) {
                        fs.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Removes the entry matching the current text from the list but leaves that text in the
        /// edit box.
        /// </summary>
        public void ClearSelection() {
            string val = Text;
            Items.Remove(Text);
            Text = val;
        }

        #region IXMLConvertable Members

        public void Import(XmlElement elem) {
            MemorySize = UInt32.Parse(elem.GetAttribute("MemSize"), CultureInfo.InvariantCulture);
            // Items read from XML are added after any existing ones, not in place of them.
            foreach (XmlElement item in elem.SelectNodes("Item")) {
                Items.Add(item.GetAttribute("Value"));
            }
        }

        #endregion

        #region IXMLExportable Members

        public XmlElement Export(XmlDocument doc) {
            XmlElement e = doc.CreateElement("MemoryBox");
            e.SetAttribute("MemSize", MemorySize.ToString());
            foreach (object val in Items) {
                XmlElement item = doc.CreateElement("Item");
                item.SetAttribute("Value", val as string);
                e.AppendChild(item);
            }
            return e;
        }

        #endregion
    }
}
