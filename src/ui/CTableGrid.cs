/*
 * Colour pair and row/column callback for choosing a table cell's colours.
 */
namespace talverio.ui
{
	using System.Drawing;
	using System.Windows.Forms;

	public struct TTextColor
	{			
		public Color ForeColor;
		public Color BackColor;
	};

	public delegate TTextColor delegateGetColorRowCol( int row, int col );
}
