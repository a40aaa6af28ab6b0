/*
 * A mutable value type that bundles the family, style, weight, stretch and size describing a WPF
 * font, so they can be stored or passed as one value. Each property reads or writes its own field,
 * and copies of the struct are independent.
 */
using System.Windows;
using System.Windows.Media;


namespace SELLELIN.Tools
{
  public struct FontDetails
  {
    private FontFamily m_family;  public FontFamily FontFamily { get { return m_family; } set { m_family = value; } }
    private FontStyle  m_style;   public FontStyle  FontStyle  { get { return m_style; } set { m_style = value; } }
    private FontWeight m_weight;  public FontWeight FontWeight { get { return m_weight; } set { m_weight = value; } }
    private FontStretch m_stretch;public FontStretch FontStretch{ get { return m_stretch; } set { m_stretch = value; } }
    private double m_size;        public double     FontSize   { get { return m_size; } set { m_size = value; } }

    /// <summary>
    /// Size is stored exactly as given, with no range check.
    /// </summary>
    public FontDetails(FontFamily family, FontStyle style, FontWeight weight, FontStretch stretch, double size)
    {
      m_family = family;
      m_style = style;
      m_weight = weight;
      m_stretch = stretch;
      m_size = size;
    }
  }
}
