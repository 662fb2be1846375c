/*
 * Shows a grid whose columns come from field definitions in its XML node, and loads and saves its
 * rows as XML files. The constructor wraps the grid in a FlexControl, then has a FlexRow read the
 * field list. Populate turns each field into a typed column and each row element's attributes into
 * cell values. Save writes the cells back as attributes named after the fields. Column, cell and
 * field positions must agree, because Save and NotifyRowEvent find a cell's field by its index.
 * Each cell edit raises a rowchanged event that carries the whole row.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;

using FlexInterop;
using FlexXML;

namespace FlexControl
{
	/// <summary>
	/// Summary description for FlexDataGridView.
	/// </summary>
	public class FlexDataGridView : DataGridView
	{
		public const string EVENT_ROWCHANGED = "rowchanged";

		/// <summary>
		/// created a FlexControl data-type
		/// </summary>
		private FlexControl m_flexControl= null;
		private FlexRow m_flexRow = null;

		public FlexControl FlexControl 
		{
			get { return this.m_flexControl; }
			set { ; }
		}

		public FlexDataGridView(
			XPathNodeIterator iter,
			FlexControl parent,
			IFlexControl iFlexControl)
		{
			try {
				// The FlexControl is created before the FlexRow loads because FlexField and
				// FlexRow report their errors through this grid's FlexControl property.
				this.m_flexControl= new FlexControl(iter, this, true, parent, iFlexControl, false);

				this.CellValueChanged += new DataGridViewCellEventHandler(OnCellValueChanged);
				this.m_flexRow = new FlexRow(this);
				this.m_flexRow.Load(iter);
			}
			catch(Exception e) {
				throw e;
			}
		}

		/// <summary>
		/// Adds columns and rows to dagView from the given field list and file; the file's root
		/// must be a flexgui element with row children. Returns true in every case, including a
		/// missing file or a failure, which goes to OnError instead.
		/// </summary>
		public bool Populate(string file, FlexRow flexRow, DataGridView dagView)
		{
			try 
			{
				if(File.Exists(file)) 
				{
					XPathDocument 	doc = new XPathDocument(file);
					XPathNavigator 	nav = doc.CreateNavigator();
					XPathNodeIterator 	iter = nav.Select("flexgui");
					if(iter.MoveNext()) 
					{
						XPathNodeIterator iterRow;
						object[] row;
						int i;

						DataGridViewColumn column;
						DataGridViewComboBoxColumn comboBoxColumn;

						// Columns are added in field order, so column k belongs to FieldList[k]; a
						// field whose type has no case here gets no column.
						foreach(FlexField field in flexRow.FieldList) 
						{
							column = null;
							switch(field.Type) 
							{
								case FIELD_TYPE.BUTTON:
									column = new DataGridViewButtonColumn();
									break;

								case FIELD_TYPE.CHECKBOX:
									column = new DataGridViewCheckBoxColumn();
									break;

								case FIELD_TYPE.IMAGE:
									column = new DataGridViewImageColumn();
									break;

								case FIELD_TYPE.LINK:
									column = new DataGridViewLinkColumn();
									break;

								case FIELD_TYPE.TEXTBOX:
									column = new DataGridViewTextBoxColumn();
									break;

								case FIELD_TYPE.LABEL:
									column = new DataGridViewTextBoxColumn();
									break;

								case FIELD_TYPE.DATETIME:
									column = new DataGridViewTextBoxColumn();
									break;

								case FIELD_TYPE.COMBOBOX:
									comboBoxColumn = new DataGridViewComboBoxColumn();
									comboBoxColumn.ReadOnly = false;

									foreach(string s in field.DataList)
									{
										comboBoxColumn.Items.Add(s);
									}

									column = comboBoxColumn;
									break;
							}

							if(column != null) 
							{
								column.Name = field.Name;
								column.HeaderText = field.Text;
                                column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
								// FillWeight is relative, so widths of 100 and 200 give the second
								// column two thirds of the fill space.
								column.FillWeight = (float)field.Width;
								dagView.Columns.Add(column);
							}
						}

						// Each row element supplies one attribute per field name, and a missing
						// attribute reads as an empty string.
						iterRow = iter.Current.Select("row");
						while(iterRow.MoveNext())
						{
							row = new object[flexRow.FieldList.Count];
							i = 0;

							foreach(FlexField field in flexRow.FieldList) 
							{
								switch(field.Type) 
								{
									case FIELD_TYPE.CHECKBOX:
										bool isChecked;
										// TryParse ignores case and leaves false for a missing or
										// unreadable value, so True gives a ticked box and yes an
										// empty one. Save writes a bool as True or False, which
										// reads back the same.
										bool.TryParse(
											FlexXML.FlexXML.GetAttributeString(iterRow, field.Name, ""), out isChecked);
										row[i] = isChecked;
										break;

									default:
										row[i] = 
											FlexXML.FlexXML.GetAttributeString(iterRow, field.Name, "");
										break;
								}
								i++;
							}

							dagView.Rows.Add(row);
						}
					}
				}
			}
			catch(Exception e)
			{
				this.FlexControl.IFlexControl.OnError(this.FlexControl, e);
			}
			return true;
		}

		/// <summary>
		/// Writes each row as a row element under flexgui, with one attribute per cell named after
		/// the field at the same position; null values become empty strings. Returns true after
		/// closing the file and false if anything threw.
		/// </summary>
		public bool Save(string file, FlexRow flexRow, DataGridView dagView)
		{
			try {
				FileInfo fileInfo= new FileInfo(file);
				string path= fileInfo.DirectoryName;
				if(!Directory.Exists(path)) Directory.CreateDirectory(path);

				XmlTextWriter xmlWriter= new XmlTextWriter(file, System.Text.Encoding.UTF8);
				xmlWriter.Formatting= System.Xml.Formatting.Indented;
				xmlWriter.WriteStartDocument();
				// The stylesheet instruction is written raw right after the XML declaration so
				// that it comes before the root element.
				xmlWriter.WriteRaw("\n<?xml-stylesheet type=\"text/xsl\" href=\".\\trex_session.xsl\"?>");
				xmlWriter.WriteStartElement("flexgui");

				// The last row is left out; with the grid's default AllowUserToAddRows that row is
				// the empty new-row entry.
				for(int i= 0; i < dagView.Rows.Count-1; i++) 
				{
					xmlWriter.WriteStartElement("row");

					int j= 0;
					foreach(DataGridViewCell cell in dagView.Rows[i].Cells) 
					{
						if(cell != null) 
						{
							if(cell.Value != null) 
							{
								xmlWriter.WriteAttributeString(
									((FlexField)flexRow.FieldList[j]).Name,
									cell.Value.ToString());
							}
							else 
							{
								xmlWriter.WriteAttributeString(
									((FlexField)flexRow.FieldList[j]).Name,
									"");
							}
						}
						j++;
					}

					xmlWriter.WriteEndElement();
				}

				xmlWriter.WriteEndElement();
				xmlWriter.Close();
				return true;
			}
			catch(Exception e) 
			{
				this.FlexControl.IFlexControl.OnError(this.FlexControl, e);
			}
			return false;
		}

		/// <summary>
		/// Sends rowEvent with one argument per field, named after the field and holding the text
		/// of the cell at the same index, or an empty string for a null cell or value. A null row
		/// sends nothing.
		/// </summary>
		public void NotifyRowEvent(FlexRow flexRow, string rowEvent, DataGridViewRow row)
		{
			try
			{
				if(row == null || row.Cells == null) 
				{
					return;
				}

				FlexArgList args= new FlexArgList();
				int i= 0;
				foreach(FlexField field in flexRow.FieldList)
				{
					if(row.Cells[i] == null || row.Cells[i].Value == null)
					{
						args.Add(field.Name, "");
					}
					else 
					{
						args.Add(field.Name, row.Cells[i].Value.ToString());
					}
					i++;
				}
				
				this.FlexControl.IFlexControl.HandleEvent(m_flexControl, null, rowEvent, args, "Row state has changed.", true);
			}
			catch(Exception e) 
			{
				this.FlexControl.IFlexControl.OnError(this.FlexControl, e);
			}
		}
		
		private void OnCellValueChanged(object sender, DataGridViewCellEventArgs e)
		{
			if(Rows != null)
			{
				this.NotifyRowEvent(m_flexRow, EVENT_ROWCHANGED, Rows[e.RowIndex]);
			}
		}
	}
}
