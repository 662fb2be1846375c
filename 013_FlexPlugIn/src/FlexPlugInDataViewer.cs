/*
 * Shows messages passed between plug-ins as a sequence diagram, with one colored column per named
 * plug-in and one arrow row per message. DataSink turns sender and receiver names into shared
 * clsBox objects, mirrored as items in a checkable list, and stores at most 500 transmissions
 * before appending one arrow or redrawing everything. Paint, invalidate and control events all
 * funnel into draw, which rebuilds the picture from the stored transmissions and the checked
 * boxes. While m_drawbool is set, each message is also written as an XML item to string-format
 * sink clients, framed by Start and Stop, and ViewLogFile reads such a file back into the same
 * lists.
 */
using System;


using System.Collections;

using System.Drawing;
using System.Windows.Forms;
using System.Xml;

using System.IO;

namespace FlexPlugIn
{
	public class FlexPlugInDataViewer: FlexPlugInBase
	{
		/// <summary>
		/// Received or loaded transmissions in arrival order. DataSink callers and draw share this
		/// list, so every change and every full walk holds its SyncRoot lock.
		/// </summary>
		private ArrayList m_transmitions = new ArrayList();
		/// <summary>
		/// Boxes kept index-parallel with m_lsvBoxes.Items: each path that adds a list item also
		/// adds one box, so list_ItemCheck can map an item index straight to a box.
		/// </summary>
		private ArrayList m_boxes = new ArrayList();

		private Panel m_pnlSequence = new Panel();
		private BufferedPictureBox m_picCanvas;
		private ListView m_lsvBoxes; 

		/// <summary>
		/// Overall size of the viewer area. Changing it through width or height re-lays out the
		/// controls.
		/// </summary>
		private int m_width = 300;
		private int m_height = 300;

		/// <summary>
		/// Vertical position of the next arrow row. draw resets it to 60, and each transmission
		/// between two checked boxes advances it by 20.
		/// </summary>
		private int m_yPos = 60;
		/// <summary>
		/// Left edge of the next box column. draw resets it to 5 and moves it 120 to the right for
		/// each checked box.
		/// </summary>
		private int m_xPos = 5;

		/// <summary>
		/// Graphics of the canvas, recreated on each draw call. addTransmition paints with whatever
		/// draw created last.
		/// </summary>
		private Graphics m_g;
		private Pen m_pen = new Pen(Color.White);
		private Brush m_brush = Brushes.White;

		private void SetBounds()
		{
			// With the default 300 by 300 size, the panel is 200 by 270 and the list fills the
			// remaining 100 by 270 at x = 200. The check boxes and the numeric box sit in a row at
			// y = 275.
			m_pnlSequence.Bounds = new Rectangle(0,0,m_width-100,m_height-30);
			m_picCanvas.Bounds = new Rectangle(0,0,m_pnlSequence.Width,m_pnlSequence.Height);
			m_lsvBoxes.Bounds = new Rectangle(m_pnlSequence.Width,0,m_width-m_pnlSequence.Width,m_pnlSequence.Height);

			m_chkAutoScroll.Bounds = new Rectangle(0,m_pnlSequence.Height+5,80,25);
			m_chkLines.Bounds = new Rectangle(90,m_pnlSequence.Height+5,100,25);
			m_nudLines.Bounds = new Rectangle(200,m_pnlSequence.Height+5,50,25);
		}
		private CheckBox m_chkAutoScroll;
		private CheckBox m_chkLines;
		private NumericUpDown m_nudLines;
		

		/// <summary>
		/// All controls are created and added to parentControl before SetBounds runs, because
		/// SetBounds positions every one of them. Any exception is reported through FlexPlugInError
		/// instead of being thrown.
		/// </summary>
		public FlexPlugInDataViewer(IFlexPlugIn iFlexPlugIn, Control parentControl)
			: base(iFlexPlugIn, parentControl)
		{
			try 
			{
				m_pnlSequence.AutoScroll = true;
				m_pnlSequence.BackColor = Color.Transparent;
				m_pnlSequence.BorderStyle = BorderStyle.Fixed3D;

				m_picCanvas = new BufferedPictureBox();
				m_picCanvas.BackColor = Color.Transparent;
				m_picCanvas.Paint += new PaintEventHandler(box_Paint);

				m_chkAutoScroll = new CheckBox();
				m_chkAutoScroll.Text = "AutoScroll";
				// Both options start off, so new messages are appended row by row instead of
				// forcing a full redraw.
				m_chkAutoScroll.Checked = false;
				m_chkAutoScroll.ForeColor = Color.Black;
				
				m_chkLines = new CheckBox();
				m_chkLines.Text = "Show last lines";
				m_chkLines.Checked = false;
				m_chkLines.ForeColor = Color.Black;

				m_nudLines = new NumericUpDown();
				// Default number of trailing transmissions shown when "Show last lines" is
				// checked.
				m_nudLines.Value = 100;
				m_nudLines.Increment = 5;
				m_nudLines.DecimalPlaces = 0;
				m_nudLines.ValueChanged += new EventHandler(nudLines_ValueChanged);

				m_chkAutoScroll.CheckedChanged +=new EventHandler(chkAutoScroll_CheckedChanged);

				parentControl.Controls.Add(m_chkLines);
				parentControl.Controls.Add(m_chkAutoScroll);
				parentControl.Controls.Add(m_nudLines);

				m_pnlSequence.Controls.Add(m_picCanvas);
				m_pnlSequence.Paint += new PaintEventHandler(pnlSequence_Paint);
				parentControl.Controls.Add(m_pnlSequence);
				
				m_lsvBoxes = new ListView();
				m_lsvBoxes.CheckBoxes = true;
				m_lsvBoxes.View = View.List;
				m_lsvBoxes.ItemCheck += new ItemCheckEventHandler(list_ItemCheck);
				m_lsvBoxes.BorderStyle = BorderStyle.Fixed3D;
				parentControl.Controls.Add(m_lsvBoxes);


				// Parent invalidation and paint both trigger a full redraw, because the diagram is
				// drawn straight onto the canvas and is lost when the controls repaint.
				parentControl.Invalidated += new InvalidateEventHandler(parentControl_Invalidated);

				parentControl.Paint +=new PaintEventHandler(parentControl_Paint);

				SetBounds();
			}
			catch (Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Flex plugin - DataViewer exception error",ex.ToString());	
			}
		}//FlexPlugInDataViewer

		private void chkAutoScroll_CheckedChanged(object sender, EventArgs e)
		{
			// With auto-scroll on, draw moves the canvas itself so its bottom lines up with the
			// panel, so the panel's own scrolling is turned off. Turning auto-scroll off restores
			// scrolling and returns the canvas to the top.
			if(m_chkAutoScroll.Checked)
			{
				m_pnlSequence.AutoScroll = false;
			}
			else
			{
				m_pnlSequence.AutoScroll = true;
				m_picCanvas.Top = 0;
			}
			draw();
		}

		private void nudLines_ValueChanged(object sender, EventArgs e)
		{
			draw();
		}

		private void parentControl_Paint(object sender, PaintEventArgs e)
		{
			draw();
		}

		private void parentControl_Invalidated(object sender, InvalidateEventArgs e)
		{
			draw();
		}

		private void pnlSequence_Paint(object sender, PaintEventArgs e)
		{
			draw();
		}//pnlSequence_Paint

		private void box_Paint(object sender, PaintEventArgs e)
		{
			draw();
		}//box_Paint

		private void list_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e)
		{
			// The item index selects the matching box because both collections grow in the same
			// order. Flipping m_checked hides or shows that column on the next draw.
			clsBox box = (clsBox)m_boxes[e.Index];
			box.m_checked = !box.m_checked;
			draw();
		}//list_ItemCheck

		public override string Type()
		{
			return "DataViewer";
		}//Type

		public override string Version()
		{
			return "0.01 - 2006/05/03";
		}//Version
		
		public override string Author()
		{
			return "QZ";
		}//Author
		
		public override string Description()
		{
			return "Flex plugin - DataViewer";
		}//Description

		public override bool Dispose()
		{
			try
			{
				// The closing root tag is written only while logging is active, matching the
				// opening tags written by Start.
				if(m_drawbool)
				{
					foreach(DataSinkClient dataSinkClient in m_sinkClientList)
					{
						if("string" == dataSinkClient.Format)
						{
							dataSinkClient.FlexPlugInBase.DataSink(this, new object[]{"</items>"});
						}//if
					}//foreach
				}//if

				// Returns true when every sink was closed and false if an exception was reported.
				return true;
			}//try
			catch (Exception ex)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInDataViewer exception error",ex.ToString());
			}//catch

			return false;
		}//Dispose

		public int width
		{
			get
			{
				return m_width;
			}
			set
			{
				m_width = value;
				SetBounds();
			}
		}//width

		public int height
		{
			get
			{
				return m_height;
			}
			set
			{
				m_height = value;
				SetBounds();
			}
		}//height

		public override bool DataSink(FlexPlugInBase flexPlugIn, object[] data)
		{
			// Two payload shapes are accepted: a single message string, optionally tagged
			// "string", and a four-element "communication.string" record. A null or empty array is
			// rejected.
			if(null == data || 0 == data.Length)
			{
				return false;
			}
			// When data has only one element, the short-circuit keeps data[1] from being read.
			if((1 == data.Length) || ("string" == (string)data[1]))
			{
				if(!(data[0] is string))
				{
					return false;
				}//if
				bool boxExists = false;
				// The sender plug-in is the From box. An existing box with the same name is
				// reused, so colors, check state and positions stay shared across messages.
				clsBox boxFrom = new clsBox(flexPlugIn.Name, false);
				foreach(ListViewItem box in m_lsvBoxes.Items)
				{
					if(box.Text == flexPlugIn.Name)
					{
						boxExists = true;
						foreach(clsBox myBox in m_boxes)
						{
							if(myBox.m_name == box.Text)
							{
								boxFrom = myBox;
							}//if
						}//foreach

					}//if
				}//foreach
			
					
				
				if(!boxExists)
				{
					m_lsvBoxes.Items.Add(new ListViewItem(flexPlugIn.Name));
					lock(m_boxes.SyncRoot)
					{
						m_boxes.Add(boxFrom);
					}//lock
				}//if

				try
				{
					// A message gets one arrow for each sink client of the sender, apart from this
					// viewer itself, with the receiving plug-in's name as the To box.
					foreach(DataSinkClient dataSinkClient in flexPlugIn.DataSinkClientList)
					{
						if(dataSinkClient.FlexPlugInBase != this)
						{
							boxExists = false;
							clsBox boxTo = new clsBox(dataSinkClient.FlexPlugInBase.Name, false);
							foreach(ListViewItem box in m_lsvBoxes.Items)
							{
								if(box.Text == dataSinkClient.FlexPlugInBase.Name)
								{
									boxExists = true;
									foreach(clsBox myBox in m_boxes)
									{
										if(myBox.m_name == box.Text)
										{
											boxTo = myBox;
										}//if
									}//foreach
								}//if
							}//foreach

							if(!boxExists)
							{
								m_lsvBoxes.Items.Add(new ListViewItem(dataSinkClient.FlexPlugInBase.Name));

								lock(m_boxes.SyncRoot)
								{
									m_boxes.Add(boxTo);
								}//lock
							}//if

							clstransmition trans = new clstransmition(boxFrom, boxTo, (string)data[0]);

							lock(m_transmitions.SyncRoot)
							{
								m_transmitions.Add(trans);
								
								// Keeps only the newest 500 entries. On the 501st add,
								// RemoveRange(0, 1) drops the oldest.
								if(m_transmitions.Count > 500)
								{
									m_transmitions.RemoveRange(0,m_transmitions.Count-500);
								}//if
							}//lock

							drawNewTransmition(trans);

							if(this.m_drawbool)
							{
								string date = DateTime.Now.ToShortDateString();
								string time = DateTime.Now.ToLongTimeString();

								foreach(DataSinkClient dataSinkClient_ in m_sinkClientList)
								{
									if("string" == dataSinkClient_.Format)
									{
										// Names and message text are escaped so the entry
										// parses when the log is reloaded.
										dataSinkClient_.FlexPlugInBase.DataSink(this, new object[]{"<item from=\"" + System.Security.SecurityElement.Escape(trans.m_from.m_name) + "\" to=\"" + System.Security.SecurityElement.Escape(trans.m_to.m_name) + "\" time=\"" + date + " - " + time + "\">" + System.Security.SecurityElement.Escape(trans.m_data) + "</item>"});
									}//if
								}//foreach
							}//if
						}//if
					}//foreach
				}//try
				catch (Exception ex)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Exception error",ex.ToString());
				}//catch
			}//if
			else
			{
				// Here data[0] is the message text, data[2] the direction and data[3] the peer
				// name. "tx" means the sending plug-in talks to the peer, and any other value
				// reverses the arrow. Shapes other than these two are ignored but still return
				// true.
				if("communication.string" == (string)data[1])
				{
					// A "communication.string" payload without exactly four elements, or with a
					// non-string text or peer, returns false.
					if(4 == data.Length && data[0] is string && data[3] is string)
					{
						clsBox boxFrom;
						bool exists = false;
						if((string)data[2] == "tx")
						{
							boxFrom = new clsBox(flexPlugIn.Name, false);
						}
						else
						{
							boxFrom = new clsBox((string)data[3], false);
						}//else

						// The list lookup runs on the UI thread through Invoke. Invoke waits for
						// the delegate, so the boxFrom it replaces or registers is the one used
						// below.
						m_lsvBoxes.Invoke(new EventHandler(delegate(object o, EventArgs ea)
						{
							foreach(ListViewItem box in m_lsvBoxes.Items)
							{
								if(box.Text == boxFrom.m_name)
								{
									exists = true;
									foreach(clsBox myBox in m_boxes)
									{
										if(myBox.m_name == box.Text)
										{
											boxFrom = myBox;
										}//if
									}//foreach
								}//if
							}//foreach
							
							if(!exists)
							{
								m_lsvBoxes.Items.Add(boxFrom.m_name);
								lock(m_boxes.SyncRoot)
								{
									m_boxes.Add(boxFrom);
								}//lock
							}//if
						}));

						try
						{
							clsBox boxTo;
							// The shared flag is cleared before the To lookup so that the earlier
							// From result does not carry over.
							exists = false;
							if((string)data[2] == "tx")
							{
								boxTo = new clsBox((string)data[3], false);
							}
							else
							{
								boxTo = new clsBox(flexPlugIn.Name, false);
							}//
							
							m_lsvBoxes.Invoke(new EventHandler(delegate(object o, EventArgs ea)
							{
								foreach(ListViewItem box in m_lsvBoxes.Items)
								{
									if(box.Text == boxTo.m_name)
									{
										exists = true;
										foreach(clsBox myBox in m_boxes)
										{
											if(myBox.m_name == box.Text)
											{
												boxTo = myBox;
											}//if
										}//foreach
									}//if
								}//foreach
							
								if(!exists)
								{
									m_lsvBoxes.Items.Add(new ListViewItem(boxTo.m_name));
									lock(m_boxes.SyncRoot)
									{
										m_boxes.Add(boxTo);
									}//lock
								}//if
							}));

							// From here on it matches the first payload shape: store with the 500
							// cap, draw, and log while active.
							clstransmition trans = new clstransmition(boxFrom, boxTo, (string)data[0]);

							lock(m_transmitions.SyncRoot)
							{
								m_transmitions.Add(trans);
								
								if(m_transmitions.Count > 500)
								{
									m_transmitions.RemoveRange(0,m_transmitions.Count-500);
								}//if
							}//lock

							drawNewTransmition(trans);

							if(this.m_drawbool)
							{
								string date = DateTime.Now.ToShortDateString();
								string time = DateTime.Now.ToLongTimeString();

								foreach(DataSinkClient dataSinkClient in m_sinkClientList)
								{
									if("string" == dataSinkClient.Format)
									{
										dataSinkClient.FlexPlugInBase.DataSink(this, new object[]{"<item from=\"" + System.Security.SecurityElement.Escape(trans.m_from.m_name) + "\" to=\"" + System.Security.SecurityElement.Escape(trans.m_to.m_name) + "\" time=\"" + date + " - " + time + "\">" + System.Security.SecurityElement.Escape(trans.m_data) + "</item>"});
									}//if
								}//foreach
							}//if
						}//try
						catch (Exception ex)
						{
							m_iFlexPlugIn.FlexPlugInError(this, "Exception error",ex.ToString());
						}//catch

					}//if
					else
					{
						return false;
					}//else
				}//if
			}//else

			return true;
		}//DataSink

		/// <summary>
		/// Maps a box's position to a color with each channel between 127 and 254. For example,
		/// index 1 of 4 gives red = green = 1*127/4+127 = 158 and blue = 3*127/4+127 = 222, so
		/// early boxes are bluish and later ones yellowish.
		/// </summary>
		private void GetColors(int index, int range, ref int red, ref int green, ref int blue)
		{
			red=(index*127/range + 127);
			green=(index*127/range + 127);
			blue=((range-index)*127/range + 127);
		}

		/// <summary>
		/// With neither auto-scroll nor the line limit on, the new arrow is drawn below the last
		/// one; otherwise earlier rows may shift, so the whole diagram is redrawn. Both run on the
		/// UI thread once the view has one.
		/// </summary>
		private void drawNewTransmition(clstransmition trans)
		{
			// Calls from other threads are marshalled to the UI thread before any control state is
			// read or drawn.
			if(m_lsvBoxes.InvokeRequired)
			{
				m_lsvBoxes.Invoke(new MethodInvoker(delegate { drawNewTransmition(trans); }));
				return;
			}//if
			if(!m_chkAutoScroll.Checked && !m_chkLines.Checked)
			{
				if(this.m_drawbool)
				{
					addTransmition(trans);
				}//if
			}//if
			else
			{
				draw();
			}//else
		}//drawNewTransmition

		private void addTransmition(clstransmition trans)
		{
			// Only transmissions whose two ends are both checked use a row. Others leave m_yPos
			// unchanged.
			if(trans.m_from.m_checked && trans.m_to.m_checked)
			{
				
				// A row is painted only if it falls between 40 pixels below the scrolled-off part
				// and the panel's visible height. Rows outside that band still advance m_yPos, so
				// later rows keep their places.
				if(m_yPos > Math.Abs(m_picCanvas.Top) + 40 && m_yPos < Math.Abs(m_picCanvas.Top) + m_pnlSequence.Height)
				{
					m_pen = new Pen(trans.m_from.m_clr);
					Point from = trans.m_from.m_coord;
					Point to = trans.m_to.m_coord;
					// Both ends sit 40 pixels into their box column, at the row's height shifted
					// by the canvas Top.
					from.Offset(40,25 + m_yPos + m_picCanvas.Top);
					to.Offset(40,25 + m_yPos + m_picCanvas.Top);
					m_g.DrawLine(m_pen, from, to);

					Point p0 = new Point(0,0);
					Point p1 = new Point(0,0);
					Point p2 = new Point(0,0);

					// The arrowhead is two 5-pixel strokes from the To point. They open to the
					// right when the arrow points left, and to the left otherwise.
					if(from.X > to.X)
					{
						p0 = to;
						p0.Offset(5,3);

						p1 = to;
						p1.Offset(5,-3);

						p2 = to;
					}//if
					else
					{
						p0 = to;
						p0.Offset(-5,3);

						p1 = to;
						p1.Offset(-5,-3);

						p2 = to;
					}//if
					m_g.DrawLine(m_pen,p2,p1);
					m_g.DrawLine(m_pen,p2,p0);

					// The label starts just above the line at its left end, whichever end that is.
					Point messageStart = from;
					if(from.X > to.X)
					{
						messageStart = to;
					}//if
					messageStart.Offset(5,-12);
					m_g.DrawString(trans.m_data, new Font(FontFamily.GenericSansSerif, 8), m_brush, messageStart);

				
					// Both boxes record this row's y as LifeLine before being drawn again.
					trans.m_from.LifeLine = m_yPos + m_picCanvas.Top;
					trans.m_to.LifeLine = m_yPos + m_picCanvas.Top;
				
					m_pen = new Pen(trans.m_from.m_clr);
					trans.m_from.Draw(m_g, m_pen);
					m_pen = new Pen(trans.m_to.m_clr);
					trans.m_to.Draw(m_g, m_pen);
				}//if

				// Rows are 20 pixels apart.
				m_yPos += 20;
			}//if
		}//addTransmition

		/// <summary>
		/// Set by Start, cleared by Stop, and toggled by Hold. It gates drawing in draw and
		/// addTransmition, as well as XML logging.
		/// </summary>
		bool m_drawbool = false;
		/// <summary>
		/// Re-entry guard. Events raised while a redraw is running do not start another one.
		/// </summary>
		bool m_isDrawing = false;

		private void draw()
		{
			if(!m_isDrawing)
			{
				m_isDrawing = true;

				if(null != m_g)
				{
					m_g.Dispose();
				}//if
				// The previous Graphics is disposed and a fresh one is taken from the canvas,
				// which is then cleared to black. When m_drawbool is off, the canvas is left
				// blank.
				m_g = m_picCanvas.CreateGraphics();

				int red = 0;
				int green = 0;
				int blue = 0;

				m_g.Clear(Color.Black);
				m_yPos = 60;
				m_xPos = 5;

				if(m_drawbool)
				{
					lock(m_transmitions.SyncRoot)
					{
						// Auto-scroll pins the canvas bottom to the panel bottom. For example,
						// with a 500-pixel canvas in a 270-pixel panel, Top becomes -230.
						if(m_chkAutoScroll.Checked && m_picCanvas.Height > m_pnlSequence.Height)
						{
							m_picCanvas.Top = m_pnlSequence.Height - m_picCanvas.Height;
						}//if
					

						foreach(clsBox box in m_boxes)
						{
							if(box.m_checked)
							{
								GetColors(m_boxes.IndexOf(box), m_boxes.Count,ref red, ref green, ref blue);

								box.m_clr = Color.FromArgb(red, green, blue);
								// Checked boxes are laid out left to right 120 pixels apart,
								// starting 5 pixels below the scrolled-off part of the canvas.
								// LifeLine is reset for the rows that follow.
								box.m_coord = new Point(m_xPos,Math.Abs(m_picCanvas.Top) + 5);
								box.LifeLine = 0;

								m_xPos += 120;
							}//if
						}//foreach

						foreach(clstransmition trans in m_transmitions)
						{
							if(!m_chkLines.Checked)
							{
								addTransmition(trans);
							}
							else
							{
								// With the line limit on, only the newest entries are drawn. For
								// 500 stored and a limit of 100, indices 400 to 499 qualify.
								if(m_transmitions.IndexOf(trans) >= m_transmitions.Count - m_nudLines.Value)
								{
									addTransmition(trans);
								}//if
							}//else							
						}//foreach

						// Boxes are drawn again after all rows so they carry the LifeLine of the
						// last row they took part in.
						foreach(clsBox box in m_boxes)
						{
							if(box.m_checked)
							{
								m_pen = new Pen(box.m_clr);
								box.Draw(m_g, m_pen);
							}//if
						}//foreach

						// The canvas grows to fit the columns and rows, so the panel can scroll to
						// them.
						if(m_xPos + 120 > m_pnlSequence.Width)
						{
							m_picCanvas.Width = m_xPos + 150;
						}//if

						// 100 pixels below the last row are left free.
						if(m_yPos + 130 > m_pnlSequence.Height)
						{
							m_picCanvas.Height = m_yPos + 150;
						}//if
					}//lock
				}//if
				
				m_isDrawing = false;
			}//if
		}//draw

		/// <summary>
		/// Clears only the transmissions. Boxes and list items stay, and nothing is redrawn here.
		/// </summary>
		public void Reset()
		{
			lock(m_transmitions.SyncRoot)
			{
				m_transmitions.Clear();		
			}//lock
		}//Reset

		public void Start()
		{
			m_drawbool = true;
			foreach(DataSinkClient dataSinkClient in m_sinkClientList)
			{
				if("string" == dataSinkClient.Format)
				{
					// Each string-format sink receives the XML declaration and the opening root
					// element, which Stop or Dispose later close.
					dataSinkClient.FlexPlugInBase.DataSink(this, new object[]{"<?xml version=\"1.0\" encoding=\"windows-1252\"?>"});
					dataSinkClient.FlexPlugInBase.DataSink(this, new object[]{"<items>"});
				}//if
			}//foreach
		}//Start

		public void Stop()
		{
			m_drawbool = false;

			foreach(DataSinkClient dataSinkClient in m_sinkClientList)
			{
				if("string" == dataSinkClient.Format)
				{
					dataSinkClient.FlexPlugInBase.DataSink(this, new object[]{"</items>"});
				}//if
			}//foreach
		}//Stop

		/// <summary>
		/// Pauses or resumes drawing and logging without writing any XML framing.
		/// </summary>
		public void Hold()
		{
			if(m_drawbool)
			{
				m_drawbool = false;
			}//if
			else
			{
				m_drawbool = true;
			}//else
		}//Hold

		public void ViewLogFile()
		{
			FileDialog openLogFile = new OpenFileDialog();
			openLogFile.RestoreDirectory = true;
			// Drawing is switched on before the dialog, so a loaded file is rendered even when no
			// session was started.
			m_drawbool = true;
			DialogResult result = openLogFile.ShowDialog();
			
			if(DialogResult.OK == result)
			{
				// Boxes, list items and transmissions are cleared together, which keeps the index
				// pairing used by list_ItemCheck.
				m_lsvBoxes.Clear();
				m_transmitions.Clear();
				m_boxes.Clear();



				string filename = openLogFile.FileName;

				if(File.Exists(filename))
				{
					try
					{
						//open log file and parse it
						XmlTextReader textReader = new XmlTextReader(filename);
						// With no resolver, the reader does not fetch external resources
						// referenced by the file.
						textReader.XmlResolver = null;

						clstransmition transmition = new clstransmition(null, null, "");
						lock(m_transmitions.SyncRoot)
						{
							while (textReader.Read()) 
							{
								switch (textReader.NodeType) 
								{
									case XmlNodeType.Element: // The node is an element.
										// Each item element starts a new transmission. Its from
										// and to attributes are resolved to shared boxes by the
										// same name lookup DataSink uses.
										if("item" == textReader.Name)
										{
											transmition = new clstransmition(null, null, "");
											while (textReader.MoveToNextAttribute()) 
											{
												switch (textReader.Name) 
												{
													case "from":
														bool exists = false;
														clsBox boxFrom = new clsBox(textReader.Value, false);
														foreach(ListViewItem box in m_lsvBoxes.Items)
														{
															if(box.Text == textReader.Value)
															{
																exists = true;
																foreach(clsBox myBox in m_boxes)
																{
																	if(myBox.m_name == box.Text)
																	{
																		boxFrom = myBox;
																	}//if
																}//foreach
															}//if
														}//foreach
													
														if(!exists)
														{
															m_lsvBoxes.Items.Add(new ListViewItem(textReader.Value));
															lock(m_boxes.SyncRoot)
															{
																m_boxes.Add(boxFrom);
															}//lock
														}//if

														transmition.m_from = boxFrom;

														break;
													case "to":
														bool exists_ = false;
														clsBox boxTo = new clsBox(textReader.Value, false);
														foreach(ListViewItem box in m_lsvBoxes.Items)
														{
															if(box.Text == textReader.Value)
															{
																exists_ = true;
																foreach(clsBox myBox in m_boxes)
																{
																	if(myBox.m_name == box.Text)
																	{
																		boxTo = myBox;
																	}//if
																}//foreach
															}//if
														}//foreach
													
														if(!exists_)
														{
															m_lsvBoxes.Items.Add(new ListViewItem(textReader.Value));
															lock(m_boxes.SyncRoot)
															{
																m_boxes.Add(boxTo);
															}//lock
														}//if

														transmition.m_to = boxTo;
														break;
												}
											}//while
										}//if
										break;
									case XmlNodeType.Text: //Display the text in each element.
										// Text content becomes the message of the transmission
										// currently being built.
										transmition.m_data = textReader.Value;
										break;
									case XmlNodeType.EndElement: //Display the end of the element.
										if("item" == textReader.Name)
										{
											// The transmission is stored when its item closes.
											// Loading does not apply the 500-entry cap.
											m_transmitions.Add(transmition);
										}//if
										break;
									case XmlNodeType.Attribute:
										break;
								}//switch
							}//while
						}//lock
						
						textReader.Close();
					}
					catch
					{
					}//catch

					draw();
				}
				else
				{
					MessageBox.Show("Path does not exist", "Error");
				}//if
			}//if
		}//ViewLogFile

		public class BufferedPictureBox: PictureBox
		{
			public BufferedPictureBox()
			{
				// Turns on double buffering and painting only in WM_PAINT for the canvas, with
				// UserPaint off.
				SetStyle(ControlStyles.UserPaint, false);
				SetStyle(ControlStyles.AllPaintingInWmPaint, true);
				SetStyle(ControlStyles.DoubleBuffer, true);
			}//BufferedPictureBox
		}//BufferedPictureBox
	}//FlexPlugInDataViewer
}//FlexPlugIn
