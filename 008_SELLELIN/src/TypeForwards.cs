using System.Runtime.CompilerServices;

// 017's XAML names ItemSelector in assembly UITools; the one copy built is 012's, in EvriRo.
[assembly: TypeForwardedTo(typeof(SELLELIN.Controls.ItemSelector))]
