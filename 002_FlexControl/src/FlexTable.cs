/*
 * Lays out a table as a tree of panels from nested "cell" elements and manages a highlighted
 * current cell. Each cell sits to the right of its parent cell, and its child cells form the next
 * column. A y offset passed by reference stacks siblings below one another, so each cell grows to
 * the height of its subtree. Rows are numbered per column through a list of counters shared by the
 * whole table. FlexTable saves the current cell's colour, paints the selection (optionally
 * spreading to descendants or ancestors by the multiselect mode) and restores the colour on
 * deselect. It also moves the selection by row or column, adds cells from a file and removes
 * controls.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Drawing;
using System.Collections;
using System.Globalization;

using FlexControl;

namespace FlexControl
{
  /// <summary>
  /// One table cell: a panel that owns its child cells in the next column and links back to the
  /// cell to its left.
  /// </summary>
  public class FlexCell : FlexPanel
	{
		private FlexCellList m_flexCellList;
		private FlexCell     m_parentCell;
		private int          m_col;
		private int          m_row;
		/// <summary>
		/// Stops Select and DeSelect from running again on a cell already in that state. This also
		/// ends the recursion into children.
		/// </summary>
		private bool         m_b_selected;

		public int Row
		{
			get 
			{				
				return m_row;
			}
			set
			{
			}
		}

		public int Column
		{
			get 
			{				
				return m_col;
			}
			set
			{
			}
		}

		public FlexCell ParentCell
		{
			get 
			{				
				return m_parentCell;
			}
			set
			{
			}
		}

		public FlexCellList CellList
		{
			get 
			{				
				return m_flexCellList;
			}
			set
			{
			}
		}

    /// <summary>
    /// y comes in as this cell's top and goes out as the bottom of this cell's whole subtree, so
    /// the caller can place the next sibling there.
    /// </summary>
    public FlexCell(XPathNodeIterator iter, FlexControl controlParent, IFlexControl iFlexControl, int x, ref int y, int col, int row, ArrayList columnRows, FlexCell parentCell) : base(iter, controlParent, iFlexControl)
    {
			try
			{
				int oldY;

				oldY = y;
				
        //set dimensions before initializing cells since initializing may contain relative positions
                 
				this.SetBounds(x, y, this.Width, this.Height );
				m_col = col;
				m_row = row;

				m_flexCellList = new FlexCellList();
				// Children start at this cell's right edge and at its top, in column col + 1, and
				// get this cell as their parent.
				m_flexCellList.Add(iter, controlParent, iFlexControl, x + this.Width, ref y, col + 1, columnRows, this );

				// For a leaf, the next sibling simply goes below this cell, e.g. top 0 and height
				// 20 gives y = 20.
				if( m_flexCellList.Count == 0 )
				{
					y += this.Height;
				}
				else
				{
					// With children, y is already past them. It is pushed further only when this
					// cell is taller: height 50 with children reaching 40 gives y = 50, children
					// reaching 60 leave y = 60.
					if( this.Height > y- oldY)
					{
						y = oldY + this.Height;
					}
				}
        
				m_parentCell = parentCell;
			}
			
			catch (Exception ex)
			{
				throw ex;
			}
    }
    
		/// <summary>
		/// Depth-first search of this cell and its subtree by row and column. Returns null if
		/// neither this cell nor any descendant matches.
		/// </summary>
		public FlexCell GetCell( int row, int col )
		{
			FlexCell cell = null;

			try
			{
				if( row == m_row && col == m_col )
				{
					return this;
				}

				cell = m_flexCellList.GetCell( row, col );
				if( cell != null )
				{
					return cell;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return null;
		}

		/// <summary>
		/// color is the highlight colour. RIGHT and ROW recurse into every descendant. LEFT and ROW
		/// only repaint ancestors, without marking them selected.
		/// </summary>
		public void Select( System.Drawing.Color color, FlexTable.MULTISELECT multiSelect )
		{
			try
			{																																												
				FlexCell p;

				if( m_b_selected )
				{
					return;
				}

				if( BackColor != color )
				{
					BackColor = color;
				}

				if(FlexTable.MULTISELECT.RIGHT == multiSelect || FlexTable.MULTISELECT.ROW == multiSelect)
				{
					foreach(FlexCell child in this.m_flexCellList)
					{
						child.Select(color, multiSelect);
					}
				}
				
				if(FlexTable.MULTISELECT.LEFT == multiSelect || FlexTable.MULTISELECT.ROW == multiSelect)
				{
					// In ROW mode each descendant repaints this same ancestor chain again as it is
					// selected.
					for( p = ParentCell; p != null; p = p.ParentCell )
					{
						if( p.BackColor != color )
						{
							p.BackColor = color;
						}
					}
				}                                 
				
				m_b_selected = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// color is the colour to restore, and the modes spread it just as Select does. The call
		/// should therefore use the same mode as the matching Select.
		/// </summary>
		public void DeSelect( System.Drawing.Color color, FlexTable.MULTISELECT multiSelect )
		{
			try
			{			
				FlexCell p;

				if( !m_b_selected )
				{
					return;
				}

				if( BackColor != color )
				{
					BackColor = color;
				}

				if(FlexTable.MULTISELECT.RIGHT == multiSelect || FlexTable.MULTISELECT.ROW == multiSelect)
				{
					foreach(FlexCell child in this.m_flexCellList)
					{
						child.DeSelect(color, multiSelect);		
					}
				}
				
				if(FlexTable.MULTISELECT.LEFT == multiSelect || FlexTable.MULTISELECT.ROW == multiSelect)
				{
					for( p = ParentCell; p != null; p = p.ParentCell )
					{
						if( p.BackColor != color )
						{
							p.BackColor = color;
						}
					}
				}       

				m_b_selected = false;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}

	/// <summary>
	/// Row counter for one column. The table keeps one instance per column, indexed by column
	/// number.
	/// </summary>
	public class FlexColumnRows
	{
		public int m_rows;

		public FlexColumnRows()
		{
			m_rows = 0;
		}
	}

	/// <summary>
	/// The list of sibling cells under one parent cell, or the top-level cells of the table.
	/// </summary>
	public class FlexCellList : ArrayList
	{
		/// <summary>
		/// Builds one cell for each "cell" child of the current node, stacking them downward from
		/// yOffset. yOffset ends below the last one.
		/// </summary>
		public void Add(XPathNodeIterator iter, FlexControl controlParent, IFlexControl iFlexControl, int xOffset, ref int yOffset, int col, ArrayList columnRowsList, FlexCell parent )
		{
			try
			{		
				FlexCell cell;
				FlexColumnRows columnRows;
				XPathNodeIterator cellIter;

			cellIter = iter.Current.Select("cell");
			
			// A counter is added when a column is reached for the first time. Column col is only
			// reached from inside a cell of column col - 1, so entries 0 to col - 1 already exist
			// and the new one lands at index col.
			if( columnRowsList.Count < col + 1 )
			{
				columnRows = new FlexColumnRows();
				columnRowsList.Add( columnRows );
			}
			else
			{
				columnRows = (FlexColumnRows)columnRowsList[col];
			}
			
      while(cellIter.MoveNext())
      {         
				// The row is the running count for the whole column, not for this parent. For
				// example, two top-level cells with two children each give column 1 the rows 0, 1,
				// 2 and 3.
				cell = new FlexCell( cellIter, controlParent, iFlexControl, xOffset, ref yOffset, col, columnRows.m_rows, columnRowsList, parent );
				columnRows.m_rows += 1;
				// The cell is stretched to cover its subtree, e.g. top 0 with children reaching 40
				// gives height 40.
				cell.SetBounds( cell.Location.X, cell.Location.Y, cell.Width, yOffset - cell.Location.Y );
				this.Add( cell );
      }
		}

		catch (Exception ex)
		{
			throw ex;
		}
}

		public FlexCell GetCell( int row, int col )
		{
			try 
			{			
				FlexCell cell;

				foreach( FlexCell item in this )
				{
					cell = item.GetCell( row, col );
					if( cell != null )
					{
						return cell;
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return null;
		}
	}	

	public class FlexTable : FlexPanel
	{
		private FlexCellList  m_flexCellList;
		/// <summary>
		/// The highlighted cell. It stays set after DeselectCell, so a later re-selection can find
		/// it again.
		/// </summary>
		private FlexCell      m_currentCell;
		/// <summary>
		/// The back colour the current cell had before it was highlighted, restored by
		/// DeselectCell.
		/// </summary>
		private Color         m_currentColor;
		private Color         m_selectColor;
		private string        m_multiSelect;
		/// <summary>
		/// Per-column row counters shared by every Initialize and AddControl call, so row numbers
		/// keep growing across them.
		/// </summary>
		private ArrayList	    m_columnRowsList;

		public enum MULTISELECT
		{
			NONE  = 0,
			LEFT  = 1,
			RIGHT = 2,
			ROW   = 3
		}

		public string MultiSelect
		{
			get 
			{				
				return m_multiSelect;
			}
			set
			{
				SetMultiSelect( value );
			}
		}

		public string SelectColor
		{
			get 
			{				
				return m_selectColor.ToArgb().ToString("x");
			}
			set
			{
				SetSelectColor( value );
			}
		}

		public FlexTable(XPathNodeIterator iter, FlexControl parent, IFlexControl iFlexControl) : base(iter, parent, iFlexControl)
    {
			try
			{			
				this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true); 
			
				this.UpdateStyles();

				m_columnRowsList = new ArrayList();
				m_flexCellList = new FlexCellList();

				Initialize(iter);

				XPathNodeIterator inc = iter.Current.Select("include");

				while(inc.MoveNext()) 
				{
					iFlexControl.ProcessIncludes(inc,new IncludeDelegate(Initialize),"gui");
				}

				m_currentCell = null;
				m_currentColor = Color.White;          
  			this.AutoScrollMargin = new System.Drawing.Size(0,0);
 
				this.AutoScroll = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// The old highlight is removed under the old mode before the mode changes, and is then
		/// reapplied under the new one.
		/// </summary>
		private void SetMultiSelect( string multiselect )
		{
			DeselectCell();
			this.m_multiSelect = multiselect;
			if( this.m_currentCell != null)
			{
				CurrentCell(this.m_currentCell.Row, this.m_currentCell.Column);
			}
		}

		private void SetSelectColor( string color )
		{
			// The colour is parsed as a hex ARGB value, e.g. "ff0000ff" gives opaque blue. The
			// getter writes it back in the same form.
			this.m_selectColor = Color.FromArgb( int.Parse(color, NumberStyles.HexNumber) );
			DeselectCell();
			if( this.m_currentCell != null)
			{
				CurrentCell(this.m_currentCell.Row, this.m_currentCell.Column);
			}
		}

		/// <summary>
		/// Each call lays out cells from y = 0 in column 0 with no parent. Included content
		/// therefore starts at the top again, while row numbers continue in the shared counters.
		/// </summary>
		private void Initialize(XPathNodeIterator iter) 
		{
			try
			{
				int yOffset;
				yOffset = 0;
				m_flexCellList.Add(iter, this.FlexControl, this.FlexControl.IFlexControl, 0, ref yOffset, 0, m_columnRowsList, null );
			}
			
			catch (Exception ex)
			{
				throw ex;
			}
		}
    
		/// <summary>
		/// The current-cell properties from here on return 0 when no cell is selected.
		/// </summary>
		public int CurrentColumn
		{
			get 
			{				
        		if( this.m_currentCell != null )
		        {
					return this.m_currentCell.Column;
				}
				return 0;
			}
		}

		public int CurrentRow
		{
			get 
			{				
		        if( this.m_currentCell != null )
		        {
					return this.m_currentCell.Row;
        }
				return 0;
			}
		}

    public int CurrentX
    {
			get 
			{				
				if( this.m_currentCell != null )
        {
					return this.m_currentCell.Location.X ;
        }
				return 0;
			}
    }

    public int CurrentY
    {
			get 
			{
				if( this.m_currentCell != null )
        {
					return this.m_currentCell.Location.Y ;
        }
				return 0;
			}
		}
         
		private FlexCell GetCell(int row, int col)
		{
			try 
			{			
				FlexCell cell;
				cell = m_flexCellList.GetCell( row, col );
				return cell;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Coordinates with no cell are ignored. The old cell is restored before the new cell's
		/// colour is saved, so the saved colour is never the highlight.
		/// </summary>
		public void CurrentCell(int row, int col)
		{
			try 
			{			
				FlexCell cell;
				cell = this.GetCell( row, col );
				if( cell != null )
				{
					DeselectCell();
					m_currentColor = cell.BackColor;
					m_currentCell = cell;
					this.m_currentCell.Select( this.m_selectColor, this.GetMultiSelect(m_multiSelect) );
					this.FlexControl.HandleEvent(null, "select", null, "Selected table cell has changed.", true );
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		private void DeselectCell()
		{			
			try 
			{							

				if( this.m_currentCell != null )
				{
					this.m_currentCell.DeSelect( this.m_currentColor, this.GetMultiSelect(m_multiSelect) );
					this.FlexControl.HandleEvent(null, "deselect", null, "Selected cell is deselected.", true );
				}
        
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// A negative jump moves left through parent cells and never goes past column 0. For
		/// example, from column 3 a jump of -2 gives one step to the parent plus one more, ending
		/// in column 1. A positive jump follows first children and stays put where none exist. A
		/// jump of 0 re-selects the current cell.
		/// </summary>
		public void NextColumn( int jump )
		{

			try 
			{			
				if( this.m_currentCell == null )
				{
					CurrentCell( 0,0);
				}
				else
				{
					FlexCell cell;
					if( jump < 0 )
					{
						jump = -jump - 1;
						// For a cell in column 0 ParentCell is null, so no move is made.
						cell = this.m_currentCell.ParentCell;
						while( jump > 0 && cell != null && cell.ParentCell != null )
						{
							cell = cell.ParentCell;
							jump--;
						}
					}
					else
					{
						cell = this.m_currentCell;
						while( jump > 0 )
						{
							if( cell.CellList != null && cell.CellList.Count != 0 )
							{
								cell = (FlexCell)cell.CellList[0];
							}
							jump--;
						}
					}
					if( cell != null )
					{
						this.CurrentCell(cell.Row, cell.Column);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Rows below 0 are clamped to 0. A row past the end finds no cell, so the selection does
		/// not change.
		/// </summary>
		public void NextRow( int jump )
		{
			try 
			{			
				if( this.m_currentCell == null )
				{
					CurrentCell( 0,0);
				}
				else
				{
					int row = this.m_currentCell.Row + jump;
					if( row < 0 )
					{
						row = 0;
					}
					CurrentCell( row, this.m_currentCell.Column );
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Maps the mode text. Unknown text or null gives NONE.
		/// </summary>
		public MULTISELECT GetMultiSelect( string multi )
		{
			try 
			{
				if( multi == "none" )
				{
					return MULTISELECT.NONE;
				}

				if( multi == "left" )
				{
					return MULTISELECT.LEFT;
				}
			
				if( multi == "right" )
				{
					return MULTISELECT.RIGHT;
				}

				if( multi == "row" )
				{
					return MULTISELECT.ROW;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return MULTISELECT.NONE;
		}
   

		/// <summary>
		/// Loads cells from the file's flexgui/gui element and adds them as top-level cells. They
		/// start at y = 0 and get the cell at row 0, column 0 as their parent, so that cell must
		/// exist.
		/// </summary>
		public void AddControl(string fileName) 
		{
			
			try 
			{			
			
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are parsed, but with no resolver no external DTD or entity is fetched.
				settings.DtdProcessing = DtdProcessing.Parse;
				settings.XmlResolver = null;
				System.Xml.XPath.XPathDocument theDocument2;
				using( XmlReader reader = XmlReader.Create(fileName, settings) )
				{
					theDocument2 = new XPathDocument(reader);
				}
				XPathNavigator navigator = theDocument2.CreateNavigator();
				XPathNodeIterator iterTable;
				iterTable = navigator.Select("flexgui");
				iterTable.MoveNext();
					
				iterTable = iterTable.Current.Select("gui");
				iterTable.MoveNext();

				
				XPathNodeIterator node =  iterTable.Current.SelectChildren(XPathNodeType.All);
 	
				int yOffset;
				yOffset = 0;
				node.MoveNext();
				m_flexCellList.Add(iterTable, this.GetCell(0,0).FlexControl, this.GetCell(0,0).FlexControl.IFlexControl, 0, ref yOffset, 0, m_columnRowsList, this.GetCell(0,0));
				this.FlexControl.IFlexControl.RootFlexControl.ActivateVariant(this.FlexControl.Variant);
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Searches the table's FlexControl tree by name. A match is removed from its WinForms
		/// parent and from its owner's child list, and that level's loop then stops.
		/// </summary>
		public void removeControl(string name)
		{
      

			IEnumerator enumer = this.FlexControl.Childs.GetEnumerator();
      FlexControl fc = null;
			while(enumer.MoveNext()) 
			{
				fc = (FlexControl)enumer.Current;
				if(fc.Name == name)
				{
					fc.Control.Parent.Controls.Remove(fc.Control);
          // The return right after the removal keeps the changed list from being enumerated
          // further.
          this.FlexControl.Childs.Remove(enumer.Current);
          return;
				}
        removeControlFromChild(fc,name);
			}

		}

    private void removeControlFromChild(FlexControl control,string name)
		{
      if(control.Childs.Count>0)
      {
    	IEnumerator enumer = control.Childs.GetEnumerator();
      FlexControl fc = null;
	      while(enumer.MoveNext()) 
	      {
		fc = (FlexControl)enumer.Current;
		if(fc.Name == name)
		{
		  fc.Control.Parent.Controls.Remove(fc.Control);
		  control.Childs.Remove(enumer.Current);
		  return;
		}
		removeControlFromChild(fc,name);
	      }
      }

		}

		/// <summary>
		/// Keeps the first child that hosts a FlexCell but empties it, and removes every other
		/// child. The enumerator restarts after each removal because the list has changed. For
		/// example, children [text, cell1, cell2] end as [cell1], with cell1 emptied.
		/// </summary>
		public void clearTable()
		{
      

			IEnumerator enumer = this.FlexControl.Childs.GetEnumerator();
      FlexControl fc = null;
      bool b = true;
      FlexControl kept = null;
			while(enumer.MoveNext()) 
			{
				fc = (FlexControl)enumer.Current;
        if(fc == kept)
        {
          continue;
        }
        if(fc.Control is FlexCell && b!=false)
        {
          clearTable((FlexCell)fc.Control);
          kept = fc;
          b = false;
        }
        else
        {
					this.FlexControl.Control.Controls.Remove(fc.Control);
					this.FlexControl.Childs.Remove(enumer.Current);
          enumer = this.FlexControl.Childs.GetEnumerator();
        }
			}

		}

    /// <summary>
    /// Removes every child of the cell, restarting the enumerator after each removal.
    /// </summary>
    private void clearTable(FlexCell control)
    {
      IEnumerator enumer = control.FlexControl.Childs.GetEnumerator();
      FlexControl fc = null;
      while(enumer.MoveNext()) 
      {
	fc = (FlexControl)enumer.Current;
	control.FlexControl.Control.Controls.Remove(fc.Control);
	control.FlexControl.Childs.Remove(enumer.Current);
	enumer = control.FlexControl.Childs.GetEnumerator();
      }
    }

  }
}
