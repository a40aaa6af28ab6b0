using System.ComponentModel;
using System.Linq;

namespace SELLELIN.Controls
{
	/// <summary>
	/// Joins a fixed number of string parts with a spacer. Each part is a bindable value
	/// (GetCompounderValue); whenever a part changes, CompiledString is rebuilt and announced.
	/// </summary>
	public class StringCompounder : INotifyPropertyChanged
	{
		/// <summary>
		/// One part of the compound string, bound through its Value property.
		/// </summary>
		public class CompounderValue : INotifyPropertyChanged
		{
			private string m_value = string.Empty;

			public event PropertyChangedEventHandler PropertyChanged;

			public string Value
			{
				get { return m_value; }
				set
				{
					if (m_value != value)
					{
						m_value = value;
						PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
					}
				}
			}
		}

		private readonly CompounderValue[] m_values;

		public event PropertyChangedEventHandler PropertyChanged;

		public StringCompounder(int count)
		{
			Spacer = string.Empty;
			m_values = new CompounderValue[count];
			for (int i = 0; i < count; i++)
			{
				m_values[i] = new CompounderValue();
				m_values[i].PropertyChanged += Value_PropertyChanged;
			}
		}

		/// <summary>
		/// Put between two parts.
		/// </summary>
		public string Spacer { get; set; }

		public CompounderValue GetCompounderValue(int index)
		{
			return m_values[index];
		}

		public string CompiledString
		{
			get { return string.Join(Spacer, m_values.Select(v => v.Value)); }
		}

		private void Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CompiledString)));
		}
	}
}
