using System;
using System.Windows;
using System.Windows.Controls;

namespace SELLELIN.Tools.Services
{
	/// <summary>
	/// Class used to encapsulate parameters for displaying.
	/// </summary>
	public class DisplayArgs
	{
	    /// <summary>
	    /// Whether the display can be resized by the user.
	    /// </summary>
	    public Boolean AllowResize { get; set; }
	
	    /// <summary>
	    /// Whether a custom horizontal alignment should be used.
	    /// </summary>
	    public Boolean HasHorizontalAlignment { get; set; }
	
	    /// <summary>
	    /// Horizontal alignment.
	    /// </summary>
	    public HorizontalAlignment HorizontalAlignment
        {
            get
            {
                return m_hAlign;
            }
            set
            {
                m_hAlign = value;
                // Any assignment turns the flag on, even assigning the default Left. To drop the
                // custom alignment, reset HasHorizontalAlignment afterwards.
                HasHorizontalAlignment = true;
            }
        }
	
	    /// <summary>
	    /// Whether a custom vertical alignment should be used.
	    /// </summary>
	    public Boolean HasVerticalAlignment { get; set; }
	
	    /// <summary>
	    /// Vertical alignment.
	    /// </summary>
	    public VerticalAlignment VerticalAlignment
        {
            get
            {
                return m_vAlign;
            }
            set
            {
                m_vAlign = value;
                // As with the horizontal case, even assigning Top marks the vertical alignment as
                // custom.
                HasVerticalAlignment = true;
            }
        }
	
	    /// <summary>
	    /// Whether automatic positioning should be used. If not, <see cref="X"/> and
	    /// <see cref="Y"/> should be provided.
	    /// </summary>
	    public Boolean AutoPosition { get; set; }
	
	    /// <summary>
	    /// X coordinate to move the display to.
	    /// </summary>
	    public Double X { get; set; }
	
	    /// <summary>
	    /// Y coordinate to move the display to.
	    /// </summary>
	    public Double Y { get; set; }
	
	    /// <summary>
	    /// Whether the display should automatically be sized based on its contents.
	    /// This will generally override your <see cref="AllowResize"/> setting.
	    /// </summary>
	    public Boolean AutoSize { get; set; }
	
	    /// <summary>
	    /// Width to resize the display to.
	    /// </summary>
	    public Double Width { get; set; }
	
	    /// <summary>
	    /// Height to resize the display to.
	    /// </summary>
	    public Double Height { get; set; }

        /// <summary>
        /// Template to use for displayed window.
        /// </summary>
        public String Template { get; set; }

        private HorizontalAlignment m_hAlign;
        private VerticalAlignment m_vAlign;

	    /// <summary>
	    /// Default constructor.
	    /// </summary>
	    public DisplayArgs()
        {
            // Defaults: no custom alignment and automatic position and size. X, Y, Width and
            // Height stay 0, AllowResize false and Template null.
            HasHorizontalAlignment = false;
            HasVerticalAlignment = false;
            AutoPosition = true;
            AutoSize = true;
        }
	
	    /// <summary>
	    /// Creates a <see cref="DisplayArgs"/> with the provided size and
	    /// position parameters.
	    /// </summary>
	    public DisplayArgs(Boolean autoPos, Double x, Double y, Boolean autoSize, Double w, Double h)
        {
            HasHorizontalAlignment = false;
            HasVerticalAlignment = false;
            // AllowResize and Template are not set here and keep false and null.
            AutoPosition = autoPos;
            X = x;
            Y = y;
            AutoSize = autoSize;
            Width = w;
            Height = h;
        }
	
	    /// <summary>
	    /// Creates a <see cref="DisplayArgs"/> with the provided alignment, size,
	    /// and position parameters.
	    /// </summary>
	    public DisplayArgs(HorizontalAlignment hAlign, VerticalAlignment vAlign, Boolean autoPos, Double x, Double y, Boolean autoSize, Double w, Double h)
		: this(autoPos, x, y, autoSize, w, h)
        {
            // Assigned through the properties after the chained constructor, so both Has flags end
            // up true.
            HorizontalAlignment = hAlign;
            VerticalAlignment = vAlign;
        }
	}
}
