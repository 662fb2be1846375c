namespace FlexPlugIn
{
	using System;
	using System.IO;
	using System.Text.RegularExpressions;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for FlexPlugInHashMatrix.
	/// </summary>
	public class FlexPlugInHashMatrix : FlexPlugInBase
	{
		// The hash table holding the data.
		private Hashtable m_hashTable;

		public Hashtable HashTable
		{
			get
			{
                return m_hashTable;
			}
		}

		// The table names.
		private string[] m_tableNames;

		public string[] TableNames
		{
			get
			{
                return m_tableNames;
			}
		}

		// List of controls that are bound to the data.
		private ArrayList m_controlList;


		public FlexPlugInHashMatrix(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
			try
			{
				this.m_hashTable = new Hashtable();
				this.m_controlList = new ArrayList();
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Flex plugin - FlexPlugInHashMatrix exception error", e.ToString());
			}
		}

		public override string Type()
		{
			return "FlexPlugInHashMatrix";
		}

		public override string Version()
		{
			return "0.01 - 2007/06/12";
		}

		public override string Author()
		{
			return "MPQ";
		}

		public override string Description()
		{
			return "Flex plugin - FlexPlugInHashMatrix";
		}

		public override bool Dispose()
		{
			try
			{
				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInHashMatrix exception error", e.ToString());
			}
		return false;
		}

		public override bool DataSink(FlexPlugInBase flexPlugIn, Object[] data)
		{
			return true;
		}

		/// <summary>
		/// Fill the hashtable from a text file, using a regexp.
		/// </summary>
		/// <param name="fileName">The file to read from.</param>
		/// <param name="regexp">The reqular expression to use for tokenizing the strings.</param>
		/// <param name="hashTableKey">The key of the tokenized string, that will be 
		/// used as key for the hash table.</param>
		public bool DeSerializeFromTextFile(string fileName, string regexp, string hashTableKey)
		{
			FileStream file = null;
			StreamReader sr = null;

			// Clear the table names.
			m_tableNames = null;

			try
			{
				// Clear the hash table.
				m_hashTable.Clear();

				if (File.Exists(fileName))
				{
					try
					{
						file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
						sr = new StreamReader(file);

						// Get the first line.
						string textline = sr.ReadLine();
						// Parse through all line.
						while (textline != null)
						{
							// Parse and populate a string array representing
							// one row of data.
							Match match = Regex.Match(textline, regexp);
							if (match.Success)
							{
								Regex r = new Regex(regexp);
								// Group 0 is the whole match and is left out of the column names,
								// e.g. (?<id>\d+)\t(?<name>\w+) gives columns id and name.
								string[] result = r.GetGroupNames();

								// First match determines the table size.
								if (m_tableNames == null)
								{
									m_tableNames = new string[result.Length - 1];

									int k = 0;
									for (int i=1; i < result.Length; i++)
									{
										m_tableNames[k] = result[i];
										k++;
									}
								}
								// Find the proper index of where the key is located.
								string hashKey = null;
								foreach(string s in result)
								{
									if (s == hashTableKey)
									{
										// Get the string with that index.
										hashKey = match.Groups[s].Value;
										break;
									}
								}

								// Every line uses the same pattern, so this count always matches
								// the first line's.
								if (result.Length - 1 != m_tableNames.Length)
								{
									m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Number of entries in the table is wrong for line '" + textline + "'.");
								}
								else
								{
									string[] hashRow = new string[m_tableNames.Length];
				
									for(int i=0; i < m_tableNames.Length; i++)
									{
										hashRow[i] = match.Groups[m_tableNames[i]].Value;
									}

									// Add the row to the table.
									m_hashTable.Add(hashKey, hashRow);

									// Update all bound controls
									foreach(HashControl hashControl in m_controlList)
									{
										for(int i=0; i < m_tableNames.Length; i++)
										{
											if (m_tableNames[i] == hashControl.TableName && hashKey == hashControl.TableKey)
											{
												hashControl.Control.Text = hashRow[i];
											}		
										}
									}
								}
							}
							
							// Get next line.
							textline = sr.ReadLine();
						}
						return true;
					}
					catch(Exception e)
					{
						m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
					}
					finally
					{
						if (sr != null)
						{
							sr.Close();
						}
						if (file != null)
						{
							file.Close();
						}
					}
				}
				else
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Can't read file '" + fileName +"'.");
				}
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
			}
		return false;
		}

		/// <summary>
		/// Serialize the hashtable to file.
		/// </summary>
		/// <param name="fileName">The file to write to.</param>
		public bool SerializeToTextFile(string fileName)
		{
			FileStream file = null;
			StreamWriter sw = null;
			
			try
			{
				file = new FileStream(fileName, FileMode.Create, FileAccess.Write);
				sw = new StreamWriter(file);

				string[] hashRow;
				string sLine;

				// Keys come out in hash order, not file order, and rows are tab-joined without the
				// key or column names, so reloading needs a pattern for that layout.
				foreach(String key in m_hashTable.Keys)
				{
					hashRow = (string[]) m_hashTable[key];

					sLine = "";
					for (int i=0;i<hashRow.Length;i++)
					{
						sLine += (string) hashRow[i];
						if(i != hashRow.Length-1)
						{
							sLine += "\t";
						}
					}
					sw.WriteLine(sLine);
				}
				sw.Close();
				file.Close();
				return true;
			}
			catch(Exception e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Returns null for an unknown key or column. Needs a loaded table, since m_tableNames is
		/// null before the first successful load.
		/// </summary>
		public string GetData(string hashTableName, string hashTableKey)
		{
			if (m_hashTable != null && m_hashTable.ContainsKey(hashTableKey))
			{
				for (int index=0; index<m_tableNames.Length; index++)
				{
					if (hashTableName == m_tableNames[index])
					{
						string[] hashRow = (string[]) m_hashTable[hashTableKey];
						return hashRow[index];
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Bind a control to certain data in the hashtable.
		/// </summary>
		/// <param name="control">The control</param>
		/// <param name="hashTableName">The name of the data.</param>
		/// <param name="hashTableKey">The key to locate the hashtable row.</param>
		public void BindControl(Control control, string hashTableName, string hashTableKey)
		{
			// Bind control and fill text.
			HashControl.BindControl(m_controlList, control, hashTableName, hashTableKey, new EventHandler(this.FlexPlugInHashTable_TextChanged));
			// Filled only when the row exists, so binding before a load leaves the text untouched.
			if (m_hashTable.ContainsKey(hashTableKey))
			{
				control.Text = GetData(hashTableName, hashTableKey);

			}
		}

		/// <summary>
		/// Populate a control from data in the hashtable.
		/// </summary>
		/// <param name="control">The control</param>
		/// <param name="hashTableName">The name of the data.</param>
		/// <param name="hashTableKey">The key to locate the hashtable row.</param>
		public void PopulateControl(Control control, string hashTableName, string hashTableKey)
		{
			if (control is TextBox)
			{
				TextBox textBox = (TextBox) control;
				if (hashTableName == null || hashTableKey == null)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Error while populating textbox '" + textBox.Name + "' with data from hashtable. Need both the table name and the key.");
					return;
				}
				control.Text = GetData(hashTableName, hashTableKey);
			}
			// With both names one cell is added; with only a column every row's value is added;
			// with only a key every column of that row. Items are appended, never cleared.
			if (control is ComboBox)
			{
				ComboBox comboBox = (ComboBox) control;
				// Support the different variations depending on bound data and parameters.
				if(hashTableName != null && hashTableKey != null)
				{
					comboBox.Items.Add(GetData(hashTableName, hashTableKey));
				}
				else if (hashTableName != null)
				{
					int index = -1;
					for (int i=0; i<m_tableNames.Length;i++)
					{
						if (hashTableName == m_tableNames[i])
						{
							index = i;
							break;
						}
					}
					if (-1 == index)
					{
						m_iFlexPlugIn.FlexPlugInError(this, "Application error", "Error while populating combobox '" + comboBox.Name + "' with data from hashtable. Unknown hashtable name.");
						return;
					}
					
					foreach(string s in m_hashTable.Keys)
					{
						string[] hashRow = (string[]) m_hashTable[s];
						comboBox.Items.Add(hashRow[index]);
					}
				}
				else if (hashTableKey != null)
				{
					string[] hashRow = (string[]) m_hashTable[hashTableKey];
					if (hashRow != null)
					{
						for (int i=0; i<m_tableNames.Length;i++)
						{
							comboBox.Items.Add(GetData(m_tableNames[i], hashTableKey));
						}
					}
				}
			}
		}

		/// <summary>
		/// Helper method to update data, depending on bound controls.
		/// </summary>
		private void FlexPlugInHashTable_TextChanged(object sender, EventArgs e)
		{
			// Loop throug the lists of bound controls, to see if the sender
			// is there, only update data related to those controls.
			foreach(HashControl hashControl in m_controlList)
			{
				if (sender == hashControl.Control)
				{
					// Edits change the stored row array in place; a key with no row is skipped.
					string[] hashRow = (string[]) m_hashTable[hashControl.TableKey];
					if (hashRow == null)
					{
						continue;
					}

					// Update the data to the hashtable
					for(int i=0; i < m_tableNames.Length; i++)
					{
						if (hashControl.TableName == m_tableNames[i])
						{
							hashRow[i] = hashControl.Control.Text;
						}		
					}
				}
			}
		}

		/// <summary>
		/// Unbind a control from the data.
		/// </summary>
		/// <param name="control">The control to unbind.</param>
		public void UnBindControl(Control control)
		{
			// A new delegate over the same method and instance is equal to the bound one, so
			// removal finds it.
			HashControl.UnBindControl(m_controlList, control, new EventHandler(this.FlexPlugInHashTable_TextChanged));
		}

		/// <summary>
		/// Unbind all controls from the data.
		/// </summary>
		public void UnBindAllControls()
		{
			HashControl.UnBindAllControls(m_controlList, new EventHandler(this.FlexPlugInHashTable_TextChanged));
		}
	}
}
