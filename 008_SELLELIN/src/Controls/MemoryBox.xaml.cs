using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.IO;

#if !SILVERLIGHT
using SELLELIN.Tools;
#endif

namespace SELLELIN.Controls
{
    /// <summary>
    /// A ComboBox that remembers user data for a specified number of entries.
    /// </summary>
    public class MemoryBox : ComboBox
#if !SILVERLIGHT
        , IXMLConvertable
#endif
    {
        /// <summary>
        /// Property specifying the number of entries to remember.
        /// </summary>
        public uint MemorySize
        {
            get
            {
                return (uint)GetValue(MemorySizeProperty);
            }
            set
            {
                SetValue(MemorySizeProperty, value);
            }
        }

        private static void OnMemorySizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MemoryBox memBox = obj as MemoryBox;
            String curText = memBox.Text;
            for (int i = memBox.Items.Count; i > memBox.MemorySize; --i)
            {
                memBox.Items.RemoveAt(i - 1);
            }
            memBox.Text = curText;
        }

        public static readonly DependencyProperty MemorySizeProperty = DependencyProperty.Register("MemorySize",
            typeof(uint), typeof(MemoryBox), new FrameworkPropertyMetadata(5U, OnMemorySizeChanged));

        /// <summary>
        /// Create a MemoryBox that is also editable.
        /// </summary>
        public MemoryBox()
            : base()
        {
            IsEditable = true;
        }

        /// <summary>
        /// File to save/load stored items to/from.
        /// </summary>
        public string File
        {
            get
            {
                return m_fileName;
            }
            set
            {
                m_fileName = value;
                if (!String.IsNullOrEmpty(m_fileName))
                {
                    // Initial load from file.
                    LoadItems();
                    if (Items.Count > 0)
                    {
                        SelectedIndex = 0;
                    }
                }
            }
        }

        protected override void OnDropDownOpened(EventArgs e)
        {
            if (!String.IsNullOrEmpty(File))
            {
                // Merge file and current contents to allow multiple
                // entities sharing a storage file.
                LoadItems();
            }
            base.OnDropDownOpened(e);
        }

        private void LoadItems()
        {
            FileStream stream = null;
            try
            {
                stream = new FileStream(File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                StreamReader reader = new StreamReader(stream);
                Items.Clear();
                String line = reader.ReadLine();
                while (line != null)
                {
                    Items.Add(line);
                    line = reader.ReadLine();
                }
            }
            catch (Exception) { }
            finally
            {
                if (stream != null) stream.Close();
            }
        }

        /// <summary>
        /// Saves the selected item by keeping only the last <see cref="MemorySize"/>.
        /// </summary>
        public void SaveSelection()
        {
            String curText = Text;
            Items.Remove(curText);
            Items.Insert(0, curText);
            int count = Items.Count;
            if (count > MemorySize)
            {
                Items.RemoveAt(count - 1);
            }
            Text = curText;

            if (!String.IsNullOrEmpty(File))
            {
                FileStream stream = null;
                try
                {
                    stream = new FileStream(File, FileMode.Create, FileAccess.Write, FileShare.Read);
                    StreamWriter writer = new StreamWriter(stream);
                    foreach (String item in Items)
                    {
                        writer.WriteLine(item);
                    }
                    writer.Flush();
                }
                catch (Exception) { }
                finally
                {
                    if (stream != null) stream.Close();
                }
            }
        }

        public void ClearSelection()
        {
            String curText = Text;
            Items.Remove(Text);
            Text = curText;
        }

        private string m_fileName;

#if !SILVERLIGHT
        #region IXMLConvertable membership
        public void Import(IXmlElement elem)
        {
            MemorySize = UInt32.Parse(elem.GetAttribute("MemSize"), CultureInfo.InvariantCulture);
            IXmlNodeList nodes = elem.SelectNodes("Item");
            foreach (IXmlElement item in nodes)
            {
                Items.Add(item.GetAttribute("Value"));
            }   
        }

        public IXmlElement Export(IXmlDocument doc)
        {
            IXmlElement retVal = doc.CreateElement("MemoryBox");
            retVal.SetAttribute("MemSize", MemorySize.ToString());
            IXmlElement currElement;
            foreach (Object item in Items)
            {
                currElement = doc.CreateElement("Item");
                currElement.SetAttribute("Value", item as string);
                retVal.AppendChild(currElement);
            }
            return retVal;
        }
        #endregion
#endif
    }
}
