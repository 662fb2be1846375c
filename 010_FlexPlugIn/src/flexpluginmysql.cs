/*
 * Wraps a MySQLConnection as a host plugin that keeps one query result, shows it in a DataGridView
 * and reports it to the host as events. Start opens the connection, and executeQuery loads a
 * result into m_data, binds it to the grid and loads the table's "describe" output into
 * m_datadescription, which later supplies key, type and extra flags. A row cursor (counter) is
 * moved by the get*Record methods, and each move sends the current row's values to the host.
 * Update and insert build SQL in m_query and raise a "fieldRequest" event per column;
 * setFieldValue appends to m_query, so it must run while those events are raised, before the
 * builder cuts the trailing character. Connection callbacks come back through IMySQLConnection and
 * become host errors or "state" events.
 */
using System;
using System.Text;
using System.Data;
using System.Windows.Forms;
using System.Drawing;
using FlexPlugIn;
using FlexInterop;
using System.Xml;
namespace FlexPlugIn
{
    /// <summary>
    /// Plugin object shared by the grid, the cursor and the statement builders; every public method
    /// reads the result and description left by the last query.
    /// </summary>
    public class FlexPlugInMySQL : FlexPlugInBase, IMySQLConnection
    {
        /// <summary>
        /// Built with this object as its callback target, so connection errors and state changes
        /// reach the IMySQLConnection members below.
        /// </summary>
        private MySQLConnection m_mySQLConnection;
        /// <summary>
        /// Host control that drawDataGrid adds the grid to.
        /// </summary>
        private Control parentControl;
        /// <summary>
        /// Created hidden; it appears only after drawDataGrid adds it to the parent control.
        /// </summary>
        private DataGridView view;
        /// <summary>
        /// Zero-based index of the current row in m_data; executeQuery resets it to 0, and the
        /// record events report it plus one.
        /// </summary>
        private int counter;
        /// <summary>
        /// Current result table, replaced through the out argument of every query; its TableName,
        /// taken from the query text, is where delete, update, insert and refresh aim.
        /// </summary>
        private DataTable m_data;
        /// <summary>
        /// Rows of "describe &lt;table&gt;" read by their Field, Type, Key and Extra columns; only
        /// executeQuery refreshes it, and executeQueryWithoutEvents leaves it as it was.
        /// </summary>
        private DataTable m_datadescription;
        /// <summary>
        /// Statement being built by update or insert; its first word tells setFieldValue whether to
        /// append "col='value'," or just "'value',".
        /// </summary>
        private string m_query;

        /// <summary>
        /// Any failure while building the connection or the grid is sent to the host as an error
        /// instead of being thrown.
        /// </summary>
        public FlexPlugInMySQL(IFlexPlugIn iFlexPlugIn, Control parentControl)
            : base(iFlexPlugIn, parentControl)
		{
            try
            {
                m_mySQLConnection = new MySQLConnection(this);
                this.parentControl=parentControl;
                view = new DataGridView();
                view.Name = "view";
                view.AccessibleName="view";
                // Starting with an empty table lets navigation and generateXml see zero rows
                // before the first query.
                m_data = new DataTable();

            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInSecurity exception error", exc.ToString());
            }
        }
		//=========================================================================================================
		/// <summary>
		///		Gets the plugin type.
		///  	The plugin type can be used to identify the purpose of the plugin ie. platform plugins,
		/// database plugins and so on...
		/// </summary>
		/// <returns>plugin type</returns>
		//=========================================================================================================
		public override String Type()
		{
			return("mysql client");
		}
		//=========================================================================================================
		/// <summary>
		///		Gets the plugin version.
		/// </summary>
		/// <returns>plugin version</returns>
		//=========================================================================================================
		public override String Version()
		{
			return("0.01 - 2007/07/13");
		}
		//=========================================================================================================
		/// <summary>
		///		Gets the plugin author.
		/// </summary>
		/// <returns>plugin author</returns>
		//=========================================================================================================
		public override String Author()
		{
			return("ZENDATIX");
		}
		//=========================================================================================================
		/// <summary>
		///		Gets the plugin description.
		/// </summary>
		/// <returns>plugin description</returns>
		//=========================================================================================================
		public override String Description()
		{
			return("Flex plugin - mysql plugin");
		}
		//=========================================================================================================
		/// <summary>
		///		Dispose the plugin.
		/// </summary>
		/// <returns>true if the dispose was successful</returns>
		//=========================================================================================================
		public override Boolean Dispose()
		{
			try
			{
				// The connection's threads are foreground threads: they end only here.
				m_mySQLConnection.close();
				m_mySQLConnection.Dispose();
				return(true);
			}
			catch(Exception exc)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInSecurity exception error", exc.ToString());
			}
			// Reached only after an exception, so false tells the host that closing or disposing
			// failed.
			return(false);
		}
        /// <summary>
        /// Adds the grid to the parent through bindView, then brings it in front of the parent's
        /// other controls.
        /// </summary>
        public void drawDataGrid()
        {
            bindView(delegate { parentControl.Controls.Add((System.Windows.Forms.Control)view); });
            view.BringToFront();
        }
        /// <summary>
        /// Mono's grid fails to bind its columns while they size themselves to their cells, so the
        /// binding (a new data source, or the grid's first parent) is done with that sizing off.
        /// </summary>
        private void bindView(MethodInvoker bind)
        {
            DataGridViewAutoSizeColumnsMode mode = view.AutoSizeColumnsMode;
            view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            bind();
            view.AutoSizeColumnsMode = mode;
        }
        /// <summary>
        /// Applies layout and colours in one call; a width or height of 0 keeps the current size,
        /// the location is always set, and a null colour leaves that setting untouched.
        /// </summary>
        public bool setDataGridProperties(int width,int height,int X, int Y,string backcolor,bool autosizecolumns,string gridcolor,string columnheaderbackcolor,string columnheaderforecolor,string rowheaderbackcolor,string rowheaderforecolor,string rowbackcolor,string rowforecolor,string alternatingrowbackcolor,string alternatingrowforecolor)
        {
            try
            {
                if (width != 0)
                {
                    view.Width = width;
                }
                if (height != 0)
                {
                    view.Height = height;
                }
                view.Location = new Point(X, Y);
                int red, green, blue;
                if (backcolor != null)
                {
                    // Colours are read as six hex digits RRGGBB, so "FF8000" gives red 255, green
                    // 128, blue 0; a shorter string throws from Substring, and the catch reports
                    // it and returns false, with the settings made before it already applied.
                    red = int.Parse(backcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(backcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(backcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    view.BackgroundColor = Color.FromArgb(red, green, blue);
                }
                // This sets the mode that bindView saves and restores around later bindings.
                if (autosizecolumns)
                {
                    view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
                }
                else
                {
                    view.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                }
                if (gridcolor != null)
                {
                    red = int.Parse(gridcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(gridcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(gridcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    view.GridColor = Color.FromArgb(red, green, blue);
                }
                // Each header or row style is built in a new object and assigned only when at
                // least one of its two colours is given; it replaces the grid's whole default
                // style for that area.
                DataGridViewCellStyle cellstyle=new DataGridViewCellStyle();
                if (columnheaderbackcolor != null)
                {
                    red = int.Parse(columnheaderbackcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(columnheaderbackcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(columnheaderbackcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.BackColor = Color.FromArgb(red, green, blue);
                }
                if (columnheaderforecolor != null)
                {
                    red = int.Parse(columnheaderforecolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(columnheaderforecolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(columnheaderforecolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.ForeColor = Color.FromArgb(red, green, blue);
                }
                if (columnheaderbackcolor != null || columnheaderforecolor != null)
                {
                    view.ColumnHeadersDefaultCellStyle = cellstyle;
                }


                // New object so the row-header style does not inherit the column-header colours
                // just set.
                cellstyle = new DataGridViewCellStyle();
                if (rowheaderbackcolor != null)
                {
                    red = int.Parse(rowheaderbackcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(rowheaderbackcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(rowheaderbackcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.BackColor = Color.FromArgb(red, green, blue);
                }
                if (rowheaderforecolor != null)
                {
                    red = int.Parse(rowheaderforecolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(rowheaderforecolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(rowheaderforecolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.ForeColor = Color.FromArgb(red, green, blue);
                }
                if (rowheaderforecolor != null || rowheaderbackcolor != null)
                {
                    view.RowHeadersDefaultCellStyle = cellstyle;
                }


                // Style for ordinary rows, built the same way from rowbackcolor and rowforecolor.
                cellstyle = new DataGridViewCellStyle();
                if (rowbackcolor != null)
                {
                    red = int.Parse(rowbackcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(rowbackcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(rowbackcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.BackColor = Color.FromArgb(red, green, blue);
                }
                if (rowforecolor != null)
                {
                    red = int.Parse(rowforecolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(rowforecolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(rowforecolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.ForeColor = Color.FromArgb(red, green, blue);
                }
                if (rowforecolor != null || rowbackcolor != null)
                {
                    view.RowsDefaultCellStyle = cellstyle;
                }


                // Style for alternating rows, which the grid applies over the ordinary row style
                // on every second row.
                cellstyle = new DataGridViewCellStyle();
                if (alternatingrowbackcolor != null)
                {
                    red = int.Parse(alternatingrowbackcolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(alternatingrowbackcolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(alternatingrowbackcolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.BackColor = Color.FromArgb(red, green, blue);
                }
                if (alternatingrowforecolor != null)
                {
                    red = int.Parse(alternatingrowforecolor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                    green = int.Parse(alternatingrowforecolor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                    blue = int.Parse(alternatingrowforecolor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
                    cellstyle.ForeColor = Color.FromArgb(red, green, blue);
                }
                if (alternatingrowforecolor != null || alternatingrowbackcolor != null)
                {
                    view.AlternatingRowsDefaultCellStyle = cellstyle;
                }
               
                return true;
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInMySQL exception error", exc.ToString());
            }        
            return false;
        }
      
        /// <summary>
        /// Passes the settings to the connection, then opens it; true only when open reports
        /// success, false on failure or on an exception, which is reported to the host.
        /// </summary>
        public bool Start(string location,string username,string password, string databaseName,int port)
        {
            try
            {
                m_mySQLConnection.start(location, username, password, databaseName, port);
                bool retVal=m_mySQLConnection.open();
                if (retVal)
                    return true;                
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.Start()", exc.ToString());
            }   
            return false;
        }
        /// <summary>
        /// Closes the connection and reports any exception to the host rather than throwing it.
        /// </summary>
        public bool Stop()
        {
            try
            {
                m_mySQLConnection.close();
                return true;
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.Stop()", exc.ToString());
            }
            return false;
        }
        /// <summary>
        /// Runs a query, shows its result in the grid, loads the table description and raises
        /// "queryExecuted"; it sends no record events, so the host calls getFirstRecord to show a
        /// row.
        /// </summary>
        public bool executeQuery(string query)
        {
            try
            {
                // Because m_data is an out argument, the connection replaces it even when the call
                // reports failure.
                bool retVal = m_mySQLConnection.executeQuery(query,out m_data,true);
                if (retVal)
                {
                    FlexInterop.FlexArgList argument= new FlexInterop.FlexArgList();
                    // When the connection returns no table, the grid keeps its old source and the
                    // event carries no numberOfRecords.
                    if (m_data != null)
                    {
                        bindView(delegate { view.DataSource = m_data; });
                        // Only a query of the form "select * from <table>" yields a table name, so
                        // only such a query loads a description that deleteRecord, update, insert
                        // and setFieldValue can use.
                        m_data.TableName = retrieveTableNameFromQuery(query);
                        retVal=m_mySQLConnection.executeQuery("describe " + m_data.TableName, out m_datadescription, true);
                        argument.Add("numberOfRecords", m_data.Rows.Count.ToString());
                    }
                    m_iFlexPlugIn.FlexPlugInEvent(this, "queryExecuted", argument, "Query has been executed");
                    // The cursor goes back to the first row because the old position has no
                    // meaning in the new result.
                    counter = 0;                    
                    return true;
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.executeQuery()", exc.ToString());
            } 
            return false;
        }
        /// <summary>
        /// Same load as executeQuery but with no event, no new description and no cursor reset;
        /// used for refreshes after changes and for getTables.
        /// </summary>
        private void executeQueryWithoutEvents(string query)
        {
            try
            {
                bool retVal = m_mySQLConnection.executeQuery(query, out m_data, true);
                if (retVal)
                {
                    bindView(delegate { view.DataSource = m_data; });
                    m_data.TableName = retrieveTableNameFromQuery(query);
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.executeQuery()", exc.ToString());
            } 
        }
        /// <summary>
        /// Case-insensitive prefix test; 14 is the length of "select * from ", so the name runs
        /// from there to the next space or to the end.
        /// </summary>
        private string retrieveTableNameFromQuery(string query)
        {
            if (query.StartsWith("select * from ", true, null))
            {
                // Example: "SELECT * FROM users where id=1" finds a space at index 19 and returns
                // "users"; "select * from users" has no later space (IndexOf gives -1) and also
                // returns "users"; anything else returns "".
                if (query.IndexOf(' ', 14) > 0)
                {
                    return query.Substring(14, query.IndexOf(' ', 14) - 14);
                }
                else
                {
                    return query.Substring(14);
                }
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Doubles backslashes and single quotes for use inside a quoted SQL literal, so O'Brien
        /// becomes O''Brien and a\b becomes a\\b; null comes back as null.
        /// </summary>
        private static string escapeValue(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// Writes a UTF-16, indented form description: for each column of m_data, a label with the
        /// column name and a colon at col 0, and a disabled textbox named after the column at col
        /// 1, both on row nb.
        /// </summary>
        public void generateXml(string filename, int rowNumber)
        {
            try
            {
                XmlTextWriter xmlout = new XmlTextWriter(filename, System.Text.Encoding.Unicode);
                xmlout.Formatting = Formatting.Indented;

                xmlout.WriteStartDocument();
                xmlout.WriteStartElement("flexgui");
                xmlout.WriteStartElement("gui");
                // With no columns the file holds only the empty flexgui and gui elements.
                if (m_data.Columns.Count > 0)
                {
                    object[] rowDataTable=null;
                    // With no rows, every textbox gets empty text; otherwise rowNumber must be a
                    // valid row index, or the exception is caught and reported.
                    if (m_data.Rows.Count > 0)
                    {
                        rowDataTable = m_data.Rows[rowNumber].ItemArray;
                    }
                    for (int nb = 0; nb < m_data.Columns.Count; nb++)
                    {
                        xmlout.WriteStartElement("cell");
                        xmlout.WriteAttributeString("height", "20");
                        xmlout.WriteAttributeString("width", "200");
                        xmlout.WriteStartElement("label");
                        xmlout.WriteAttributeString("text", m_data.Columns[nb].ColumnName+":");
                        xmlout.WriteAttributeString("row", nb.ToString());
                        xmlout.WriteAttributeString("col", "0");
                        xmlout.WriteAttributeString("width", "195");
                        xmlout.WriteEndElement();

                        xmlout.WriteStartElement("cell");
                        xmlout.WriteAttributeString("height", "20");
                        xmlout.WriteAttributeString("width", "450");
                        xmlout.WriteStartElement("textbox");
                        xmlout.WriteAttributeString("name", m_data.Columns[nb].ColumnName);
                        if (rowDataTable != null)
                        {
                            xmlout.WriteAttributeString("text", (string)rowDataTable[nb]);
                        }
                        else
                        {
                            xmlout.WriteAttributeString("text", "");
                        }
                        xmlout.WriteAttributeString("row", nb.ToString());
                        xmlout.WriteAttributeString("col", "1");
                        xmlout.WriteAttributeString("enabled", "false");
                        xmlout.WriteAttributeString("width", "445");
                        xmlout.WriteEndElement();
                        xmlout.WriteEndElement();

                        xmlout.WriteEndElement();
                    }
                }

                xmlout.WriteEndElement();
                xmlout.WriteEndElement();

                // Closing the writer flushes the text to the file and releases it.
                xmlout.Close(); //close the XML writer file
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.generateXml()", exc.ToString());
            }
        }

        /// <summary>
        /// Moves to row 0 and reports it; with no rows nothing is sent.
        /// </summary>
        public void getFirstRecord()
        {
            try
            {                
                if (m_data.Rows.Count > 0)
                {   
                    counter = 0;
                    generateEvents();
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.getFirstRecord()", exc.ToString());
            }            
        }
        /// <summary>
        /// Stops at the last row: with 3 rows the cursor goes 0, 1, 2 and then stays, sending no
        /// events once it can no longer move.
        /// </summary>
        public void getNextRecord()
        {
            try
            {
                if (counter < m_data.Rows.Count-1)
                {
                    counter++;
                    generateEvents();
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.getFirstRecord()", exc.ToString());
            }
        }
        /// <summary>
        /// Stops at row 0, and sends no events once it can no longer move.
        /// </summary>
        public void getPreviousRecord()
        {
            try
            {                
                if (counter > 0)
                {
                    counter--;
                    generateEvents();
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.getFirstRecord()", exc.ToString());
            }
        }
        /// <summary>
        /// Moves to the last row (index Count - 1) and reports it; with no rows nothing is sent.
        /// </summary>
        public void getLastRecord()
        {
            try
            {
                if (m_data.Rows.Count > 0)
                {
                    counter = m_data.Rows.Count-1;
                    generateEvents();
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.getFirstRecord()", exc.ToString());
            }
        }
        /// <summary>
        /// Sends the current row to the host: one "recordElementRetrieved" per column, whose
        /// objectname is the column name and matches the textbox names that generateXml writes,
        /// then "recordCounterUpdated" with the one-based position, so counter 0 is sent as "1".
        /// </summary>
        private void generateEvents()
        {
            try
            {
                if (m_data.Columns.Count > 0)
                {
                    
                    FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                    // Starts as an array of nulls sized to the columns, so with no rows each text
                    // argument is null.
                    object[] record=new string[m_data.Columns.Count];
                    record.Initialize();
                    if (m_data.Rows.Count > 0)
                    {
                        record = m_data.Rows[counter].ItemArray;
                    }
                    for (int nb = 0; nb < m_data.Columns.Count; nb++)
                    {
                        argument = new FlexInterop.FlexArgList();
                        argument.Add("objectname", m_data.Columns[nb].ColumnName);
                        argument.Add("text", (string)record[nb]);
                        m_iFlexPlugIn.FlexPlugInEvent(this, "recordElementRetrieved", argument, "Record element received");                    
                    }
                    argument = new FlexInterop.FlexArgList();
                    argument.Add("numberOfRecord",""+(counter+1));
                    m_iFlexPlugIn.FlexPlugInEvent(this, "recordCounterUpdated", argument, "Record counter was updated"); 
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.generateEvents()", exc.ToString());
            }
        }
        /// <summary>
        /// Runs SHOW TABLES, which replaces m_data and the grid's contents with the table list, and
        /// sends one "tableRetrieved" event for each table name in the first column.
        /// </summary>
        public void getTables()
        {
            try
            {
                executeQueryWithoutEvents("SHOW TABLES");
                if (m_data != null)
                {
                    FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                    object[] record=null;
                    // Later record navigation and statement building work on this list, because it
                    // is now m_data and its TableName is "".
                    for (int counterx = 0; counterx < m_data.Rows.Count; counterx++)
                    {
                        record = m_data.Rows[counterx].ItemArray;
                        argument = new FlexInterop.FlexArgList();
                        argument.Add("tablename", (string)record[0]);
                        m_iFlexPlugIn.FlexPlugInEvent(this, "tableRetrieved", argument, "Record element received");
                    }
                }
            }
            catch (Exception exc)
            {
                m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.getFirstRecord()", exc.ToString());
            }
        }
        /// <summary>
        /// Deletes the current row by matching every primary-key column of the description against
        /// the current row's values, then reloads the table and shows a row near the old position.
        /// </summary>
        public void deleteRecord()
        {
            if (m_data.Rows.Count > 0)
            {
                string query = "delete from " + m_data.TableName + " where ";
                string typeString, keyString;
                int writtenKey = 0;
                string fieldString;
                bool retVal;
                for (int counterx = 0; counterx < m_datadescription.Rows.Count; counterx++)
                {
                    typeString = (string)m_datadescription.Rows[counterx]["Type"];
                    keyString = (string)m_datadescription.Rows[counterx]["Key"];
                    fieldString= (string)m_datadescription.Rows[counterx]["Field"];
                    // Keys are joined with " and ": keys id (int) and code (varchar) on a row with
                    // id 7 and code A'1 give "delete from t where id='7' and code='A''1'".
                    if (keyString == "PRI")
                    {
                        if (writtenKey > 0)
                            query += " and ";
                        writtenKey = writtenKey + 1;
                        if (typeString.Contains("varchar") || typeString.Contains("date"))
                        {
                            query = query + fieldString + "='" + escapeValue((string)m_data.Rows[counter][fieldString]) + "'";
                        }
                        if (typeString.Contains("int") || typeString.Contains("double") || typeString.Contains("decimal") || typeString.Contains("float") || typeString.Contains("numeric"))
                        {
                            query = query + fieldString + "='" + escapeValue((string)m_data.Rows[counter][fieldString]) + "'";
                        }
                    }
                }
                DataTable Data;
                // A result table with rows is taken as an error, and its first cell is reported;
                // an empty result counts as success and leads to the refresh.
                retVal = m_mySQLConnection.executeQuery(query, out Data, true);
                if (retVal)
                {
                    if (Data.Rows.Count > 0)
                    {
                        m_iFlexPlugIn.FlexPlugInError(this, "Exception error in FlexPluginMySQL.deleteRecord()", (string)Data.Rows[0][0]);
                    }
                    else
                    {
                        // refresh
                        executeQueryWithoutEvents("select * from " + m_data.TableName);
                        FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                        argument.Add("numberOfRecords", m_data.Rows.Count.ToString());
                        m_iFlexPlugIn.FlexPlugInEvent(this, "queryExecuted", argument, "Query has been executed");
                        // The cursor keeps its old index across the refresh; at 0 the first row is
                        // shown, otherwise previous then next: from counter 3 with three rows
                        // left, previous moves to 2 and next cannot move, so the new last row is
                        // shown.
                        if (counter == 0) //we are at the first record
                        {
                            getFirstRecord();
                        }
                        else if (m_data.Rows.Count > 0)//there are more
                        {
                            getPreviousRecord();
                            getNextRecord();

                        }
                        else
                        {
                            getFirstRecord();
                        }                        
                    }
                }
                // Sends the current row again, whether or not the delete succeeded.
                generateEvents();// '<- send the record data;

            }
        }
        /// <summary>
        /// Sends one "fieldFound" per column of the current result; purpose is passed back
        /// unchanged so the host can tell which request the events answer.
        /// </summary>
        public void getAllFields(string purpose)
        {
            if (m_data.Columns.Count > 0)
            {
                
                FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                for (int nb = 0; nb < m_data.Columns.Count; nb++)
                {
                    argument = new FlexInterop.FlexArgList();
                    argument.Add("purpose", purpose);
                    argument.Add("fieldname", m_data.Columns[nb].ColumnName);
                    m_iFlexPlugIn.FlexPlugInEvent(this, "fieldFound", argument, "A field has been found!");
                }                
            }     
        }
        /// <summary>
        /// Builds an update for the current row: "fieldRequest" events let setFieldValue append "
        /// col='value'," for changed fields, the last character is cut, and a where clause on the
        /// primary keys is added as in deleteRecord.
        /// </summary>
        public void update()
        {
            if (m_data.Rows.Count > 0)
            {
                FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                this.m_query = "update " + m_data.TableName + " set";
                for (int nb = 0; nb < m_data.Columns.Count; nb++)
                {
                    argument = new FlexInterop.FlexArgList();
                    argument.Add("fieldname", m_data.Columns[nb].ColumnName);
                    m_iFlexPlugIn.FlexPlugInEvent(this, "fieldRequest", argument, "A field value is required!");                    
                }
                // Cuts the trailing comma: "update t set name='Bob'," becomes "update t set
                // name='Bob' where ", then "id='7'" is added.
                this.m_query = this.m_query.Substring(0, this.m_query.Length - 1) + " where ";
                string typeString, keyString;
                int writtenKey = 0;
                string fieldString;
                for (int nb = 0; nb < m_datadescription.Rows.Count; nb++)
                {
                    typeString = (string)m_datadescription.Rows[nb]["Type"];
                    keyString = (string)m_datadescription.Rows[nb]["Key"];
                    fieldString = (string)m_datadescription.Rows[nb]["Field"];
                    if (keyString == "PRI")
                    {
                        if (writtenKey>0)
                            this.m_query = m_query + " and ";
                        writtenKey = writtenKey + 1;
                        if (typeString.Contains("varchar") || typeString.Contains("date"))
                        {
                            this.m_query = this.m_query + fieldString + "='" + escapeValue((string)m_data.Rows[counter][fieldString])+"'";
                        }
                        if (typeString.Contains("int") || typeString.Contains("double") || typeString.Contains("decimal") || typeString.Contains("float") || typeString.Contains("numeric"))
                        {
                            this.m_query = this.m_query + fieldString + "='" + escapeValue((string)m_data.Rows[counter][fieldString]) + "'";
                        }                        
                        
                    }
                }
                // The finished statement is shown in a message box, which blocks until closed,
                // before it runs.
                MessageBox.Show(m_query);
                DataTable Data;
                bool retVal = m_mySQLConnection.executeQuery(m_query, out Data, true);
                // Reloads the table without events, so the grid shows the change while the cursor
                // keeps its index.
                executeQueryWithoutEvents("select * from " + m_data.TableName);
            }
        }
        /// <summary>
        /// Answers a "fieldRequest" by appending to m_query; fieldname must be a column in the
        /// description, whose columns are named here in lower case and found through DataTable's
        /// case-insensitive lookup.
        /// </summary>
        public void setFieldValue(string fieldname, string value)
        {
            // This local counter only scans the description; this.counter is still the row cursor.
            int counter = 0;
            for (counter = 0; counter < m_datadescription.Rows.Count; counter++)
            {
                if ((string)m_datadescription.Rows[counter]["field"] == fieldname)
                    break;
            }
            string typeString=(string)m_datadescription.Rows[counter]["type"];
            if (m_query.StartsWith("update"))
            {
                // In an update, a value equal to the current row's string value is left out of the
                // set list.
                if (((string)m_data.Rows[this.counter][fieldname]) != value)
                {
                    if (typeString.Contains("varchar") || typeString.Contains("date"))
                    {
                        this.m_query = this.m_query + " " + fieldname + "='" + escapeValue(value) + "',";
                    }
                    if (typeString.Contains("int") || typeString.Contains("double") || typeString.Contains("decimal") || typeString.Contains("float") || typeString.Contains("numeric"))
                    {
                        this.m_query = this.m_query + " " + fieldname + "='" + escapeValue(value) + "',";
                    }
                }
            }
            // In an insert, only the value is appended, so the calls must arrive in the order that
            // insert raised its requests.
            if (m_query.StartsWith("insert"))
            {
                if (typeString.Contains("varchar") || typeString.Contains("date"))
                {

                    this.m_query = this.m_query + "'" + escapeValue(value) + "',";
                }
                if (typeString.Contains("int") || typeString.Contains("double") || typeString.Contains("decimal") || typeString.Contains("float") || typeString.Contains("numeric"))
                {

                    this.m_query = this.m_query + "'" + escapeValue(value) + "',";
                }
            }
        }
        /// <summary>
        /// Builds an insert that leaves out auto_increment columns, asks the host for the remaining
        /// values, runs it, reloads the table and raises "queryExecuted" with the new row count.
        /// </summary>
        public void insert()
        {
            if (m_data.Columns.Count > 0)
            {
                FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
                this.m_query = "insert into " + m_data.TableName + "(";
                string extraString;
                for (int nb = 0; nb < m_data.Columns.Count; nb++)
                {
                    // Reads description row nb for column nb, which relies on "select * from"
                    // returning the columns in describe order.
                    extraString = (string)m_datadescription.Rows[nb]["extra"];
                    if (!extraString.Contains("auto_increment"))
                    {
                        this.m_query = this.m_query + m_data.Columns[nb].ColumnName+",";
                    }
                }
                // Example: with id (auto_increment), name and age this gives "insert into
                // t(name,age) values(", and two setFieldValue calls then add "'Bob','42',".
                this.m_query = this.m_query.Substring(0, this.m_query.Length - 1) + ") values(";
                
                for (int nb = 0; nb < m_data.Columns.Count; nb++)
                {
                    extraString = (string)m_datadescription.Rows[nb]["extra"];
                    if (!extraString.Contains("auto_increment"))
                    {
                        argument = new FlexInterop.FlexArgList();
                        argument.Add("fieldname", m_data.Columns[nb].ColumnName);
                        m_iFlexPlugIn.FlexPlugInEvent(this, "fieldRequest", argument, "A field value is required!");
                    }                    
                }
                // Cuts the last comma and closes the list, giving "...values('Bob','42')".
                this.m_query = this.m_query.Substring(0, this.m_query.Length - 1) + ")";
                MessageBox.Show(m_query);
                DataTable Data;
                bool retVal = m_mySQLConnection.executeQuery(m_query, out Data, true);
                executeQueryWithoutEvents("select * from " + m_data.TableName);
                argument = new FlexInterop.FlexArgList();                
                argument.Add("numberOfRecords", m_data.Rows.Count.ToString());
                m_iFlexPlugIn.FlexPlugInEvent(this, "queryExecuted", argument, "Query has been executed");

            }
        }
        /// <summary>
        /// Informational messages from the connection are ignored.
        /// </summary>
        void IMySQLConnection.Info(string info) { }
        /// <summary>
        /// Sends the exception text and the connection's message to the host together, each in
        /// brackets: "[exception][message]".
        /// </summary>
        void IMySQLConnection.Exception(Exception exc, string error)
        {
            m_iFlexPlugIn.FlexPlugInError(this, "Exception error in database connection.", "[" + exc.ToString() + "][" + error + "]");
        }
        void IMySQLConnection.Error(string error)
        {
            m_iFlexPlugIn.FlexPlugInError(this, "Error in database connection.", error);
        }
        /// <summary>
        /// Forwards each connection state change as a "state" event carrying the enum name, with
        /// the connection's info as the event text.
        /// </summary>
        void IMySQLConnection.State(MySQLConnectionState state, string info)
        {
            FlexInterop.FlexArgList argument = new FlexInterop.FlexArgList();
            argument.Add("state", state.ToString());
            m_iFlexPlugIn.FlexPlugInEvent(this, "state", argument, info);            
        }
        /// <summary>
        /// Watchdog reports from the connection are ignored.
        /// </summary>
        void IMySQLConnection.Watchdog(string[] watchdogKeys, int[] watchdogValues)
        {
        }
    }

    /// <summary>
    /// Base for connection notifications; it holds the info text, and the subclasses below add an
    /// exception or a state.
    /// </summary>
    public class Notification
    {
        public String m_info;

        public Notification(String info)
        {
            m_info = info;
        }
    }

    public class NotificationInfo : Notification
    {
        public NotificationInfo(String info)
            : base(info)
        {
        }
    }

    public class NotificationError : Notification
    {
        public NotificationError(String info)
            : base(info)
        {
        }
    }

    /// <summary>
    /// Notification that also carries the exception that caused it.
    /// </summary>
    public class NotificationException : Notification
    {
        public Exception m_exception;

        public NotificationException(Exception exc, String info)
            : base(info)
        {
            m_exception = exc;
        }
    }

    /// <summary>
    /// Notification that also carries the connection state it reports.
    /// </summary>
    public class NotificationState : Notification
    {
        public MySQLConnectionState m_state;

        public NotificationState(MySQLConnectionState state, String info)
            : base(info)
        {
            m_state = state;
        }
    }

 }
