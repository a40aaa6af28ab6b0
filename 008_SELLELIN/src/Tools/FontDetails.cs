/*
 * Holds five WPF font settings (family, style, weight, stretch and size) in one value type, each
 * exposed through a property backed by a plain field.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace SELLELIN.Tools
{
    /// <summary>
    /// Font details as a structure (fields instead of properties)
    /// for speeding up speed of some operations
    /// </summary>
    public struct FontDetails
    {
        private FontFamily m_family;
        private FontStyle m_style;
        private FontWeight m_weight;
        private FontStretch m_stretch;
        private double m_size;


        public FontFamily FontFamily { get { return m_family; } set { m_family = value; } }
        public FontStyle FontStyle { get { return m_style; } set { m_style = value; } }
        public FontWeight FontWeight { get { return m_weight; } set { m_weight = value; } }
        public FontStretch FontStretch { get { return m_stretch; } set { m_stretch = value; } }
        public double FontSize { get { return m_size; } set { m_size = value; } }

        /// <summary>
        /// Being a struct, each copy is independent; a default instance has a null family and size
        /// zero, while this constructor sets all five at once.
        /// </summary>
        public FontDetails(FontFamily family, FontStyle style, FontWeight weight, FontStretch stretch, double size)
        {
            m_family = family; m_style = style; m_weight = weight; m_stretch = stretch; m_size = size;
        }
    }
}
