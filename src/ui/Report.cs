/*
 * Builds a printable calculations report from the panel data in @global.facp and
 * db.tblPanelOptCard, then sends it to a printer. PrepareReport clears the static report list and
 * refills it with TextLine rows. The order is title page, battery capacity, ratings check, device
 * and relay isolator tables, cable lengths and disclaimer, and null entries stand for page breaks.
 * Print then hooks OnPrintPage to a PrintDocument, resets the shared line_no cursor and starts
 * printing. Each PrintPage call draws rows from line_no down the page until the bottom margin or a
 * null, and asks for another page while rows remain.
 */
using System;
using System.Data;
using System.Collections;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using talverio.logic;

namespace talverio.ui
{
	internal static class Report
	{

#region Member Variables

		/// <summary>
		/// Shared fonts, created once and passed by reference into each TextLine. The Courier ones
		/// are fixed-width, so PadLeft and PadRight counts line up as columns.
		/// </summary>
		public  static Font      courier8    = new Font( "Courier New", 8 , FontStyle.Regular, GraphicsUnit.Point , 0 ) ;
		public  static Font      courier8b   = new Font( "Courier New", 8 , FontStyle.Bold	 , GraphicsUnit.Point , 0 ) ;
		public	static Font      courier10   = new Font( "Courier New", 10, FontStyle.Regular, GraphicsUnit.Point, 0 ) ;
		public	static Font      courier10b  = new Font( "Courier New", 10, FontStyle.Bold	 , GraphicsUnit.Point, 0 ) ;

		public	static Font      arial10     = new Font( "Arial"      , 10, FontStyle.Regular, GraphicsUnit.Point , 0 ) ;
		public	static Font      arial10b    = new Font( "Arial"      , 10, FontStyle.Bold	 , GraphicsUnit.Point , 0 ) ;
		public	static Font      arial12     = new Font( "Arial"      , 12, FontStyle.Regular, GraphicsUnit.Point , 0 ) ;
		public	static Font      arial12b    = new Font( "Arial"      , 12, FontStyle.Bold	 , GraphicsUnit.Point , 0 ) ;
		public	static Font      arial14     = new Font( "Arial"      , 14, FontStyle.Regular, GraphicsUnit.Point , 0 ) ;
		public	static Font      arial14b    = new Font( "Arial"      , 14, FontStyle.Bold	 , GraphicsUnit.Point , 0 ) ;
		public	static Font      arial14ub   = new Font( "Arial"      , 14, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point , 0 ) ;
		/// <summary>
		/// Underlined as well as bold, despite the name; it is used for the Report heading.
		/// </summary>
		public	static Font	     arial16b    = new Font( "Arial"      , 16, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Point , 0 ) ;
		    	static Font      arial26     = new Font( "Arial"      , 26, FontStyle.Bold , GraphicsUnit.Point , 0 ) ;

			/// <summary>
			/// One report row: its text, its font, its horizontal alignment between the margins,
			/// and whether it starts a new row.
			/// </summary>
			class TextLine
			{
				public string			text;
				public Font				font_used;
				public StringAlignment	align;
				/// <summary>
				/// When false, the row is drawn at the same height as the row before it. A label
				/// and its value can share one printed row this way, as on the title page and in
				/// the battery totals.
				/// </summary>
				public bool				new_line;
		
				public TextLine( string the_text, ref Font the_font, StringAlignment the_align, bool _new_line )
				{
					text		= the_text;
					font_used	= the_font;
					align		= the_align;
					new_line	= _new_line;
				}
			}

		    /// <summary>
		    /// This one instance is added for every blank row. It draws nothing and moves down by
		    /// one Arial 14 line height.
		    /// </summary>
		    static TextLine blank_line		= new TextLine( "", ref arial14 , StringAlignment.Center, true );
		    /// <summary>
		    /// A null in the report list forces a page break, because OnPrintPage ends the page
		    /// when it reaches one.
		    /// </summary>
		    static TextLine page_break		= null;

			/// <summary>
			/// Rows in print order, each a TextLine or null. PrepareReport rebuilds it and
			/// OnPrintPage reads it.
			/// </summary>
			static ArrayList report		= new ArrayList();

			static byte		pages_printed	= 0;
			/// <summary>
			/// Index of the next row to print. It lasts between PrintPage calls so each page
			/// resumes where the last one stopped, and Print must reset it to 0 before printing.
			/// </summary>
			static int		line_no			= 0;

#endregion

#region Private Methods

		/// <summary>
		/// Works out x from the alignment and places the text's top one font height above ypos, so
		/// the row ends at ypos. Example for Center with margins 100 and 750 and text 200 wide: 100
		/// + 325 - 100 = 325.
		/// </summary>
		private static void DrawString( PrintPageEventArgs e, float left_margin, float right_margin, float ypos, TextLine line, StringFormat format )
		{
            float xpos;

			switch ( line.align )
			{
				case StringAlignment.Center : xpos = left_margin + ( right_margin - left_margin ) / 2 - e.Graphics.MeasureString( line.text, line.font_used ).Width / 2 ; break ;
				case StringAlignment.Far	: xpos = right_margin - e.Graphics.MeasureString( line.text, line.font_used ).Width ;							break ;
				default						: xpos = left_margin ;																							break ;
			}
        
			e.Graphics.DrawString( line.text, line.font_used, Brushes.Black, xpos, ypos - line.font_used.GetHeight(e.Graphics), format ) ;
		}

		/// <summary>
		/// PrintDocument calls this once per page. ypos is the bottom of the last drawn row. A row
		/// with new_line first moves ypos down by its font height and is drawn only if it still
		/// fits above the bottom margin.
		/// </summary>
		static void OnPrintPage( object sender, PrintPageEventArgs e ) 
		{
			float		left_margin		= e.MarginBounds.Left ;
			float		right_margin	= e.MarginBounds.Right ;
			float		bottom_margin	= e.MarginBounds.Bottom ;
			float		ypos			= e.MarginBounds.Top;
			bool		more_pages		= false ;
			StringFormat format = new StringFormat() ;
	
			// The test is strict, so the page also ends once ypos lands exactly on the bottom
			// margin.
			while ( line_no < report.Count && ypos < bottom_margin && !more_pages )
			{
				// A page break: it is counted as used, and the page ends here.
				if ( report[ line_no ] == null )
				{
					more_pages = true ;
					++line_no ;
					continue ;
				}			

				TextLine	line	= (TextLine)report[ line_no ] ;		
				
				// The text is placed by its top-left point, so it is never shifted vertically.
				format.LineAlignment	= StringAlignment.Near ;

				if ( line.new_line )
					ypos			+= line.font_used.GetHeight( e.Graphics ) ;

				// A row that would cross the margin stays at line_no. ypos is now past the margin,
				// so the loop ends and that row opens the next page.
				if ( ypos <= bottom_margin )
				{
					DrawString( e, left_margin, right_margin, ypos, line, format ) ;
					++line_no ;
				}
			}

			// A page break right after a page that ended on the margin has nothing left to end.
			if ( !more_pages && line_no < report.Count && report[ line_no ] == null )
				++line_no ;
			format.Dispose() ;

			// PrintDocument calls this handler again only while rows remain after the cursor.
			e.HasMorePages = ( report.Count > line_no ) ;
			++pages_printed ;
		}

		/// <summary>
		/// Adds the battery section: loop and option card currents, panel totals, standby and alarm
		/// times, the capacity formula and its result. It also adds a warning when the result
		/// reaches the maximum battery size, and the overall design verdict.
		/// </summary>
		static void AddBatteryCapacityToReport()
		{
			// The totals are in mA, as the Total row shows, so dividing by 1000 gives amps for the
			// formula line. The alarm time is converted from minutes to hours.
			float q = @global.facp.Ibq / 1000f;
			float a = @global.facp.Iba / 1000f;
			float t = @global.facp.BatteryATimeInMinutes / 60f;

			report.Add( new TextLine( ML.Tr("Minimum Battery Capacity")									, ref arial14b	, StringAlignment.Near , true ) ) ;
			report.Add( blank_line ) ;
			report.Add( new TextLine( ML.Tr("Name").PadRight(30) + ML.Tr("Normal Current at 24V").PadRight(25) + ML.Tr("Alarm Current at 24V"), ref courier10b, StringAlignment.Near , true ) ) ;

			// Loop numbers run from 1 to Count inclusive, matching the 1-based per-loop current
			// lookups.
			for ( byte i = 1; i <= @global.facp.Loop.Count; i++ )
				report.Add( new TextLine( ( ML.Tr("Loop") + " " + i + " " + ML.Tr("(including loop card)")).PadRight(35) + @global.facp.Loop.GetCurrentAt24VInQuiescentForLoop( i ).ToString("F2").PadLeft(7) + " " + ML.Tr("mA").PadRight(17) + @global.facp.Loop.GetCurrentAt24VInAlarmForLoop( i ).ToString("F2").PadLeft(7) + " " + ML.Tr("mA"), ref courier10, StringAlignment.Near , true ) ) ;

			// Option card currents are stored as text. An empty value prints as 0.00 mA, padded to
			// the same 7-character width that F2 with PadLeft(7) gives, so the columns stay
			// aligned.
			foreach( DataRow rowPOC in db.tblPanelOptCard.Rows )
			{
				string name = (string) rowPOC["Name"];
				string Iqsum = (string) rowPOC["Iqsum"];
				string Iasum = (string) rowPOC["Iasum"];

				// MaxQty must hold a byte for this unboxing cast to work. Cards allowed more than
				// once get (s) added to their name.
				if ( (byte) rowPOC["MaxQty"] > 1 )
					name += "(s)";

				if ( string.IsNullOrEmpty( Iqsum ) )
				{
					Iqsum = "   0.00 " + ML.Tr("mA");
				}
				else
				{
					// float.Parse uses the current culture and throws on text that is not a
					// number.
					float IqsumF = float.Parse( Iqsum );
					Iqsum = IqsumF.ToString("F2").PadLeft(7) + " " + ML.Tr("mA");
				}

				if ( string.IsNullOrEmpty( Iasum ) )
				{
					Iasum = "   0.00 " + ML.Tr("mA");
				}
				else
				{
					float IasumF = float.Parse( Iasum );
					Iasum = IasumF.ToString("F2").PadLeft(7) + " " + ML.Tr("mA");
				}

				report.Add( new TextLine( name.PadRight(35) + Iqsum.PadRight(25) + Iasum, ref courier10, StringAlignment.Near , true ) ) ;
			}

			report.Add( new TextLine(	(@global.facp.Name + " " + ML.Tr("Base Card")).PadRight(35) + @global.facp.BaseIq.ToString("F2").PadLeft(7) + " " + ML.Tr("mA").PadRight(17) + @global.facp.BaseIa.ToString("F2").PadLeft(7) + " " + ML.Tr("mA") , ref courier10, StringAlignment.Near , true ) ) ;
			report.Add( new TextLine(	"----------".PadLeft(45).PadRight(60) + "----------"																												, ref courier10, StringAlignment.Near , true ) ) ;
			report.Add( new TextLine(	ML.Tr("Total").PadLeft(34)                                                                                                                                                  , ref courier10b, StringAlignment.Near , true ) ) ;
			// Printed with new_line false, so the totals sit on the Total label's row, to its
			// right.
			report.Add( new TextLine(	@global.facp.Ibq.ToString("F2").PadLeft(42) + " " + ML.Tr("mA").PadRight(16) + @global.facp.Iba.ToString("F2").PadLeft(8) + " " + ML.Tr("mA")											                , ref courier10, StringAlignment.Near , false ) ) ;
			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Time in normal operation").PadRight(25) + "= " + @global.facp.BatteryQTimeInHours.ToString().PadRight(4) + " (" +  ML.Tr("hours") + ")"		                                                                ,  ref courier10, StringAlignment.Near , true ) ); 
			report.Add( new TextLine(	ML.Tr("Time in alarm").PadRight(25)            + "= " + t.ToString().PadRight(4)                    + " (" +  ML.Tr("hours") + ")"		                                                                ,  ref courier10, StringAlignment.Near , true ) );
			// Only the formula is shown here; the figure comes from MinimumBatteryCapacity.
			// Example: 0.25000 A over 24 h plus 1.50000 A over 0.5 h gives (6 + 0.75) * 1.25 =
			// 8.4375 Ah.
			report.Add( new TextLine(	(ML.Tr("Minimum battery capacity")).PadRight(25) + "= (" + q.ToString("F5") + " * " + @global.facp.BatteryQTimeInHours.ToString() + " + " + a.ToString("F5") + " * " + t.ToString() + ") * 1.25"	, ref courier10, StringAlignment.Near , true ) );
			report.Add( new TextLine(	"=".PadLeft(26)																																				                                                    , ref courier10, StringAlignment.Near , true ) );
			// Shares the row of the = sign above it.
			report.Add( new TextLine(	"".PadLeft(27) + @global.facp.MinimumBatteryCapacity() + " " + ML.Tr("Ah")																								                , ref courier10b, StringAlignment.Near , false ) );

			// The warning block is added when the result equals or exceeds MaxBatteryCapacity.
			if ( @global.facp.MinimumBatteryCapacity() >= @global.facp.MaxBatteryCapacity )
			{
				report.Add( blank_line );
				report.Add( new TextLine( (ML.Tr("The calculated value exceeds the maximum battery capacity of ")).PadLeft(25) + @global.facp.MaxBatteryCapacity.ToString() + " Ah!", ref courier10b, StringAlignment.Near , false ) ) ;
				report.Add( blank_line );
				report.Add( new TextLine( ML.Tr("Warning"), ref courier8b, StringAlignment.Near , true ) ) ;
				report.Add( new TextLine( ML.Tr("It will not be possible to recharge the battery to at least 80% of rated capacity within 24 hours."), ref courier8, StringAlignment.Near , true ) )  ;
				report.Add( new TextLine( ML.Tr("This is a requirement of EN54-4: 5.3.1b (1997)."), ref courier8, StringAlignment.Near , true ) )  ;
			}

			report.Add( blank_line ) ;

			// Only pass, fail and warning add a verdict row; any other state adds none.
			switch ( @global.facp.State )
			{
				case TCondition.pass    : report.Add( new TextLine( (ML.Tr("Overall System Design: ")) + ML.Tr("Pass")   , ref arial14ub, StringAlignment.Center, true ) ) ; break ;
				case TCondition.fail    : report.Add( new TextLine( (ML.Tr("Overall System Design: ")) + ML.Tr("Fail")   , ref arial14ub, StringAlignment.Center, true ) ) ; break ;
				case TCondition.warning : report.Add( new TextLine( (ML.Tr("Overall System Design: ")) + ML.Tr("Warning"), ref arial14ub, StringAlignment.Center, true ) ) ; break ;
			}

		}

		/// <summary>
		/// Returns s with newlines inserted so that no piece is longer than width, breaking at a
		/// space when the window holds one. Each pass scans the next width characters backwards for
		/// a space and then a non-space. Example, aaa bbb ccc at width 5: the window aaa b breaks
		/// after aaa and resumes at index 4, the window bbb c gives bbb, and ccc fits, so the
		/// result is three lines.
		/// </summary>
		static string WordWrap( string s, int width )
		{
			string result	= "" ;
			int j ;
			int start		= 0 ;

			int length		= s.Length ;
			bool not_found	= false ;

			while ( length > width )
			{
				int end = start + Math.Min( length, width ) - 1 ;

				j = end ;
				for ( ; j >= start; j-- )
				{
					// not_found becomes true once a space is seen. The first non-space met after
					// that ends the piece at that character, dropping the spaces after it.
					if ( s.Substring( j, 1 ) == " " )	not_found = true ;
					else
					if ( not_found )	
					{
						result += s.Substring( start, 1 + j - start ) + "\n" ;
						break ;
					}
				}
				
				// No usable space in the window: cut hard at width characters, and add a newline
				// only if text remains.
				if ( !not_found ) 
				{
					result += s.Substring( start, 1 + end - start ) ;
					if ( end + 1 < s.Length )	result += "\n" ;
					start = end + 1 ;
				}
				else
				{
					// Skips one character, the space after the kept piece.
					start = j + 2 ;
					not_found = false ;
				}

				length = s.Length - start ;
			}

			result += s.Substring( start, length );
			return result ;
		}

		/// <summary>
		/// Turns a current measured against its rating into a translated Pass, Warning or Fail. A
		/// ratio below WARNING_CONDITION passes, a ratio up to and including FAIL_CONDITION warns,
		/// and a higher ratio fails. With a zero rating, a zero or positive current gives a NaN or
		/// infinite float ratio, and both come out as Fail.
		/// </summary>
		static string GetResult( short rating, float current )
		{
			string result ;

			float ratio = current / rating ;
			if ( ratio <= TPanel.FAIL_CONDITION )
			{
				if ( ratio < TPanel.WARNING_CONDITION )
					result = "Pass" ;
				else
					result = "Warning" ;
			}
			else
			{
				result = "Fail" ;
			}

			return ML.Tr( result ) ;
		}

		/// <summary>
		/// Adds the ratings check: loops, booster, option cards with manual currents and power
		/// supply, each with percentage, current, limit and result. After a note come the per-loop
		/// device details and the relay isolator counts.
		/// </summary>
		static void AddRatingsToReport()
		{
			report.Add( new TextLine(	ML.Tr("Ratings Check")																		,ref arial14b	,StringAlignment.Near, true	) ) ;	
			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Name").PadRight(28) + ML.Tr("Maximum Current Used").PadRight(22) + ML.Tr("Rating").PadRight(10) + ML.Tr("Result"),ref courier10b,StringAlignment.Near, true	) ) ;
			
			foreach ( TLoop loop in @global.facp.Loop )
			{
				// An unfitted loop shows 0 mA here, whatever its Ia holds.
				float la = loop.Fitted ? loop.Ia : 0f ;	
				string result;
				// Any state other than pass or warning prints Fail.
				switch ( loop.State )
				{
					case TCondition.pass :	result = ML.Tr("Pass");		break;
					case TCondition.warning:result = ML.Tr("Warning");	break;
					default:				result = ML.Tr("Fail");		break;
				}
				report.Add( new TextLine(	( ML.Tr("Loop") + " " + loop.Id.ToString() ).PadRight(28) + loop.PercentageOfAvailableIaUsed.ToString("F1").PadLeft(5) + "% (" + la.ToString("F2").PadLeft(7) + " " + (ML.Tr("mA") + ")").PadRight(6) + loop.Spec.Imax.ToString().PadLeft(4) + " " + ML.Tr("mA at") + " " + loop.Spec.Vs.ToString("F1") + "V".PadRight(3) + result ,ref courier10,StringAlignment.Near, true	) ) ;
			}

			// The booster limit is checked against the loop current IMax from @global.facp.Loop.
			string checkresult = GetResult( (short)@global.facp.IBoostLimit, @global.facp.Loop.IMax ) ;

			report.Add( new TextLine(	(ML.Tr("Loop Supply Booster")).PadRight(28) + @global.facp.LpBoostMaxIPercentage.ToString("F1").PadLeft(5) + "% (" + @global.facp.Loop.IMax.ToString("F2").PadLeft(7) + " " + (ML.Tr("mA") + ")").PadRight(6) + @global.facp.IBoostLimit.ToString().PadLeft(4) + (" " + ML.Tr("mA at") + " 24.0V").PadRight(13)+ checkresult , ref courier10, StringAlignment.Near , true ) ) ;
			
			foreach( DataRow rowPOC in db.tblPanelOptCard.Rows )
			{
				// Only cards flagged ManCurrent get a row.
				if ( (bool) rowPOC["ManCurrent"] )
				{
					short  Ilimit	= (short)rowPOC["Ilimit"];
					float  Iq		= 0F;
					float  Ia		= 0F;
		
					string Iqsum = (string) rowPOC["Iqsum"];
					string Iasum = (string) rowPOC["Iasum"];

					if (!string.IsNullOrEmpty(Iqsum)) Iq = float.Parse( Iqsum );
					if (!string.IsNullOrEmpty(Iasum)) Ia = float.Parse( Iasum );

					// The larger of the two currents is checked. Example: Iq 40, Ia 30 and Ilimit
					// 200 give Ia 40, which prints 20.0% and passes a ratio of 0.2 to GetResult.
					if (Iq > Ia) Ia = Iq;
					float percent = Ia / Ilimit * 100F;
					checkresult	= GetResult( Ilimit, Ia );
					report.Add( new TextLine(((string)rowPOC["Name"]).PadRight(28) + percent.ToString("F1").PadLeft(5) + "% (" + Ia.ToString("F2").PadLeft(7) + (" " + ML.Tr("mA") + ")").PadRight(6) + Ilimit.ToString().PadLeft(5) + (" " + ML.Tr("mA at") + " 24.0V").PadRight(14) + checkresult , ref courier10, StringAlignment.Near , true ) ) ;
				}
			}

			// The limit is floored to a whole number for the check but printed unrounded, so
			// 1500.7 is checked as 1500.
			checkresult	= GetResult( (short)Math.Floor( @global.facp.ILimit ), @global.facp.MaxI ) ;
			report.Add( new TextLine(	(ML.Tr("Power Supply")).PadRight(28) + @global.facp.MaxIPercent.ToString("F1").PadLeft(5) + "% (" + @global.facp.MaxI.ToString("F2").PadLeft(7) + (" " + ML.Tr("mA") + ")").PadRight(5) + @global.facp.ILimit.ToString().PadLeft(6) + (" " + ML.Tr("mA at") + " 24.0V").PadRight(14) + checkresult , ref courier10, StringAlignment.Near , true ) ) ;

			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Note:")																			, ref courier10b, StringAlignment.Near , true ) );
			// The margin between the warning and fail thresholds that GetResult uses prints as 10%.
			string s = ML.Tr("A result of warning means that the current taken is within") + " " + ( TPanel.FAIL_CONDITION - TPanel.WARNING_CONDITION ) * 100 + "% "+ML.Tr("of the rated maximum")+".";
			// Cut into rows of at most 80 characters.
			SplitLines(s, 80);

			report.Add( blank_line ) ;

			report.Add( new TextLine(	ML.Tr("Device Details")																	, ref arial14b, StringAlignment.Near , true ) ) ;	
			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Device Type").PadRight(50) + ML.Tr("Qty").PadRight(5) + ML.Tr("In Fire").PadRight(8) + ML.Tr("Current In Alarm").PadRight(10)	, ref courier10b, StringAlignment.Near , true ) ) ;

			foreach ( TLoop loop in @global.facp.Loop )
			{
				report.Add( new TextLine(	ML.Tr("Loop") + " " +  loop.Id.ToString() , ref courier10, StringAlignment.Near , true ) );

				// One row per device on the loop, with its quantity, quantity in alarm and alarm
				// current to three decimals.
				foreach( TDevice device in loop.GetDeviceList() )
					report.Add( new TextLine( device.GetName.PadRight(50) + device.Quantity.ToString().PadRight(7) + device.QuantityInAlarm.ToString().PadRight(10) + device.Ia.ToString("F3").PadRight(5) + ML.Tr("mA") , ref courier10, StringAlignment.Near , true ) );
					
				report.Add( blank_line ) ;
			}

			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Number of Relay Isolators/Loop")		, ref arial14b, StringAlignment.Near, true ) ) ;	
			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Loop").PadRight(10) + ML.Tr("Qty of Relay Isolators").PadRight(25)	, ref courier10b, StringAlignment.Near , true ) ) ;

			foreach ( TLoop loop in @global.facp.Loop )
			{
				report.Add( new TextLine(	(ML.Tr("Loop")) + " " + loop.Id.ToString().PadRight(10) + " " + loop.RelayIsolator.Quantity.ToString().PadRight(25) , ref courier10, StringAlignment.Near , true ) );
			}
		}

		/// <summary>
		/// Maps Kse to five bands 0.125 wide. The offset is 1 - 0.125 * 4.5 = 0.4375 and the step
		/// is 0.5 / 4 = 0.125. Kse 0.8 gives floor(0.3625 / 0.125) = 2, Average, and 1.0 gives 4,
		/// Excellent. Values outside the range are clamped to Bad or Excellent.
		/// </summary>
		static string GetDistributionText( TLoop the_loop )
		{
			string[] text = { "Bad", "Poor", "Average", "Good", "Excellent" } ;
			int num_text = text.Length ;

			int index = (int)Math.Floor( ( the_loop.Kse - (float)( 1.0 - 0.5 / ( num_text - 1 ) * ( num_text - 0.5 ) ) ) / (float)( 0.5 / ( num_text - 1 ) ) ) ;

			if ( index < 0 )				index = 0 ;
			else
			if ( index >= num_text )	index = num_text - 1 ;

			return ML.Tr( text[ index ] ) ;
		}

		/// <summary>
		/// Adds qty references to the shared blank_line; zero adds nothing.
		/// </summary>
		static void AddBlankLines( byte qty )
		{
			while ( qty > 0 )
			{
				--qty;
				report.Add( blank_line ) ;
			}
		}

		/// <summary>
		/// Adds one row per loop with cable size, distribution rating and maximum length, then the
		/// definitions of the five ratings.
		/// </summary>
		static void AddMaximumCableLengthsToReport()
		{
			report.Add( new TextLine(	ML.Tr("Maximum Cable Length")																					,ref arial14b	,StringAlignment.Near, true	) ) ;	
			report.Add( blank_line ) ;
			report.Add( new TextLine(	ML.Tr("Name").PadRight(13) + ML.Tr("Cable Type").PadRight(19) + ML.Tr("Device Distribution").PadRight(28) + ML.Tr("Maximum Length")	,ref courier10b,StringAlignment.Near, true	) ) ;
	
			foreach ( TLoop loop in @global.facp.Loop )
				report.Add( new TextLine(  (ML.Tr("Loop")) + " " + loop.Id.ToString().PadRight(9) + loop.Cable.CrossSectionalArea.ToString("F1").PadLeft(3)+ " " + (ML.Tr("mm²")).PadRight(19) + GetDistributionText( loop ).PadRight(25) + loop.MaximumLengthInMeters().ToString().PadLeft(4) + " " + ML.Tr("metres") ,ref courier10,StringAlignment.Near, true	) ) ; 

			report.Add( blank_line ) ;
			report.Add( blank_line ) ;
			report.Add( new TextLine(  ML.Tr("Device Distribution Definitions:")	, ref courier10b, StringAlignment.Near , true ) ) ;
			report.Add( blank_line ) ;
			string s = ML.Tr("Excellent").PadRight(12) + "- " + ML.Tr("All devices are evenly spaced along the cable."); SplitLines(s, 80);
			s = ML.Tr("Good").PadRight(12) + "- " + ML.Tr("Most devices are evenly spaced along the cable."); SplitLines(s, 80);
			s = ML.Tr("Average").PadRight(12) + "- " + ML.Tr("Some devices are evenly spaced along the cable."); SplitLines(s, 80);
			s = ML.Tr("Poor").PadRight(12) + "- " + ML.Tr("Few devices are evenly spaced along the cable."); SplitLines(s, 80);
			s = ML.Tr("Bad").PadRight(12) + "- " + ML.Tr("No devices are evenly spaced along the cable."); SplitLines(s, 80);
		}

		/// <summary>
		/// Fills the title page with headings, then label rows. Each label is followed by a value
		/// row with new_line false, padded with 60 spaces, so the value lands on the label's row
		/// further right. The closing page_break starts the body on a new page.
		/// </summary>
		static void AddTitleToReport()
		{
			AddBlankLines( 6 );
		
			report.Add( new TextLine(								ML.Tr("Loop and Battery Calculator ") + @global.versionNo	,ref arial26	,StringAlignment.Center, true	) ) ;
			AddBlankLines( 2 );
			report.Add( new TextLine(								ML.Tr("Calculations Report")						,ref arial26	,StringAlignment.Center, true	) ) ;		
			
			AddBlankLines( 6 );
			
			report.Add( new TextLine( ML.Tr("Site Name:")											,ref arial14b	,StringAlignment.Near	, true	) ) ;	
			// An underscore line is printed in place of a value.
			report.Add( new TextLine( "".PadLeft(60) + "_______________"							,ref arial14	,StringAlignment.Near	, false	) ) ;
			AddBlankLines( 2 );
		
			report.Add( new TextLine( ML.Tr("Panel Location:")										,ref arial14b	,StringAlignment.Near	, true	) ) ;	
			report.Add( new TextLine( "".PadLeft(60) + "_______________"							,ref arial14	,StringAlignment.Near	, false	) ) ;
			AddBlankLines( 2 );
		
			report.Add( new TextLine( ML.Tr("Panel Type:")											,ref arial14b	,StringAlignment.Near	, true	) ) ;	
			report.Add( new TextLine( "".PadLeft(60) + @global.facp.Name							,ref arial14	,StringAlignment.Near	, false	) ) ;
			AddBlankLines( 2 );

			report.Add( new TextLine( ML.Tr("Loop Card Used:")											,ref arial14b	,StringAlignment.Near	, true	) ) ;	
			// Reads the card name from loop 1, so a loop must exist at index 1.
			report.Add( new TextLine( "".PadLeft(60) + @global.facp.Loop[1].Spec.Name + " (" + @global.facp.Loop.QuantityFitted + " " + (ML.Tr("fitted")) + ")" 							,ref arial14	,StringAlignment.Near	, false	) ) ;
			
			AddBlankLines( 2 );
		
			report.Add( new TextLine( ML.Tr("Report Issue Date:")										,ref arial14b	,StringAlignment.Near	, true	) ) ;	
			// The date is taken when the report is prepared, in the current culture's short
			// format.
			report.Add( new TextLine( "".PadLeft(60) + System.DateTime.Now.ToShortDateString()		,ref arial14	,StringAlignment.Near	, false	) ) ;
			report.Add( page_break ) ;
		}

		/// <summary>
		/// Joins the seven translated fragments with spaces into one paragraph. SplitLines then
		/// cuts it into 80-character rows, so the breaks follow the joined text, not the fragments.
		/// </summary>
		static private void AddDisclaimer()
		{
			report.Add( new TextLine(   ML.Tr("DISCLAIMER OF LIABILITY"),	ref courier10b	,StringAlignment.Near,true) ) ;
			string Disc1 = (ML.Tr("Except in respect of death or personal injury caused by Selrovan Systems"));
			string Disc2 = (ML.Tr("Technology Group Europe Ltd’s (“Selrovan”) negligence, neither Selrovan "));
			string Disc3 = (ML.Tr("nor any of its affiliated companies will be liable by reason of any"));
			string Disc4 = (ML.Tr("representation, implied warranty, condition or other term, or any duty"));
			string Disc5 = (ML.Tr("at common law for any consequential or indirect loss or damage, or for "));
			string Disc6 = (ML.Tr("any loss of profit or saving or any costs, expenses or other claims for"));
			string Disc7 = (ML.Tr("compensation whatsoever that may result from the use of this software."));

			string s = Disc1 + " " + Disc2 + " " + Disc3 + " " + Disc4 + " " + Disc5 + " " + Disc6 + " " + Disc7;
			SplitLines(s, 80);
		}

		/// <summary>
		/// Adds reportline as courier10 rows of at most numMaxChars characters, cut at fixed
		/// positions even in mid-word. n is the row count rounded up: 170 characters at 80 gives 2
		/// plus 1, so rows of 80, 80 and 10. Text that fits, even empty text, becomes a single row.
		/// </summary>
		static private void SplitLines(string reportline, int numMaxChars)
		{
			if (reportline.Length <= numMaxChars)
			{
				report.Add( new TextLine( reportline, ref courier10, StringAlignment.Near, true ) ) ;
				return;
			}
			int n = reportline.Length / numMaxChars;
			if (reportline.Length % numMaxChars > 0 )
				++n;
			string s;
			while (n-- > 0)
			{
				if (reportline.Length > numMaxChars)
					s = reportline.Substring(0, numMaxChars);
				else
					s = reportline.Substring(0, reportline.Length);
				report.Add( new TextLine( s, ref courier10, StringAlignment.Near, true ) ) ;
				if (reportline.Length > numMaxChars)
					reportline = reportline.Substring(numMaxChars, reportline.Length - numMaxChars);
			}
		}

		#endregion

		
#region Public Methods

		/// <summary>
		/// Clearing first keeps a second call from appending to the previous report. With more than
		/// two loops, the cable lengths start a new page and 23 blank rows come before the
		/// disclaimer. Otherwise the cable lengths follow on the same page and a page break comes
		/// before the disclaimer.
		/// </summary>
		public static void PrepareReport()
		{
			report.Clear();

			AddTitleToReport();

			report.Add( new TextLine(	ML.Tr("Report")																,ref arial16b	,StringAlignment.Center, true	) ) ;			
			AddBlankLines( 2 );

			AddBatteryCapacityToReport();
			AddBlankLines( 2 ) ;

			AddRatingsToReport();

			if (@global.facp.Loop.Count > 2)
			{
				report.Add( page_break ) ;
				AddMaximumCableLengthsToReport();			
				AddBlankLines( 23 ) ;
				AddDisclaimer();
			}
			else
			{
				AddBlankLines( 2 ) ;
				AddMaximumCableLengthsToReport();			
				report.Add( page_break ) ;
				AddDisclaimer();
			}


		}

		/// <summary>
		/// Printer settings come from the main form's print dialog. The cursor must be reset before
		/// document.Print, because OnPrintPage starts reading at line_no, which still holds its
		/// value from the last print. Only document.Print is inside the try; the report is built
		/// before it.
		/// </summary>
		public static void Print( TfrmMain sender )
		{
			PrintDocument document = new PrintDocument() ;
			document.PrintPage += new PrintPageEventHandler(OnPrintPage) ;
			document.PrinterSettings = sender.printDialog.PrinterSettings ;

			PrepareReport() ;
	
			pages_printed		= 0 ;
			line_no				= 0 ;
	
			// A failure to print is shown to the user.
			try
			{
				document.Print() ;
			}
			catch ( Exception ex )
			{
				MessageBox.Show( ML.Tr("The report could not be printed.") + "\n" + ex.Message, ML.Tr("ERROR"), MessageBoxButtons.OK, MessageBoxIcon.Error ) ;
			}
		}

#endregion
	}
}
