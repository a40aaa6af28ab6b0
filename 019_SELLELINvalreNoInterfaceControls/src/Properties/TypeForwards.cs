using System.Runtime.CompilerServices;

// XAML of 004 and 015 names these EvriRo controls as clr-namespace:SELLELIN.Controls;assembly=valreNoInterfaceControls
// (the controls once shipped in this assembly); the XAML compiler follows the forwarders to EvriRo.
[assembly: TypeForwardedTo(typeof(SELLELIN.Controls.IPTextBox))]
[assembly: TypeForwardedTo(typeof(SELLELIN.Controls.NumericUpDown))]
[assembly: TypeForwardedTo(typeof(SELLELIN.Controls.SELLELINListView))]
[assembly: TypeForwardedTo(typeof(SELLELIN.Controls.HighlightTextBlock))]
