namespace FlexPlugIn
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Threading;
	using Microsoft.Win32;
	using FlexInterop;
	using System.Windows.Forms;

	/// <summary>
	/// Streams a file to sink clients line by line or in binary blocks, appends incoming sink data
	/// to a file, and dumps a folder tree as XML. Reads and writes are independent; each reader
	/// runs on its own thread.
	/// </summary>
	public class FlexPlugInFileIO : FlexPlugInBase
	{
		private object[] m_dataSinkByte;
		private object[] m_dataSinkString;
		private bool m_mayWriteLines;
		private bool m_mayWriteBinary;
		private Thread m_readLinesThread;
		private Thread m_readBinaryThread;
		private bool m_mayRead;
		private FileStream m_file;
		private StreamWriter m_sw;
		private int m_timeout;
		private int m_buffersize;
		private byte[] m_byte;
		private int m_bytes;
		private string m_pathToWriteTo = "";
		private string m_pathToReadFrom = "";

		public FlexPlugInFileIO(IFlexPlugIn iFlexPlugIn, Control parentControl) : base(iFlexPlugIn, parentControl)
		{
		}

		public override string Type()
		{
			return "FlexPlugInFileIO";
		}

		public override string Version()
		{
			return "0.01 - 2006/05/02";
		}

		public override string Author()
		{
			return "RT";
		}

		public override string Description()
		{
			return "Flex plugin - FlexPlugInFileIO";
		}

		/// <summary>
		/// Stops writing before reading so the output file and writer are closed even if the reader
		/// thread is still running; ReadFileStop only clears a flag, so the reader ends at its next
		/// loop check.
		/// </summary>
		public override bool Dispose()
		{
			try
			{
				WriteFileStop();
				ReadFileStop();

				return true;
			}
			catch(Exception r_e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "FlexPlugInFileIO exception error", r_e.ToString());
			}
			return false;
		}

		/// <summary>
		/// Returns false only for input it rejects outright; any exception is reported to the host
		/// and still returns true.
		/// </summary>
		public override bool DataSink(FlexPlugInBase flexPlugIn, object[] data)
		{
			try
			{
			 	if(m_pathToWriteTo == "")
				{
					return false;
				}

				// Binary mode wins when both flags are set, because the line branch is only an
				// else.
				if(m_mayWriteBinary)
				{
					if (data == null || data.Length == 0)
					{
						return false;
					}

					// Binary data must be {bytes, "byte[]", offset, count} with offset and count
					// as uint, e.g. {buf, "byte[]", 0u, 512u} writes 512 bytes from the start of
					// buf.
					if ("byte[]" == (string) data[1])
					{
						if (data.Length == 4 && data[0] is byte[] && data[3] is uint && data[2] is uint)
						{
							m_file.Write((byte[])data[0], Convert.ToInt32((uint)data[2]), Convert.ToInt32((uint)data[3]));
						}
						else
						{
							return false;
						}
					}
				}
				else if(m_mayWriteLines)
				{
					// A one-element array is taken as a bare line; otherwise the second element
					// must be "string". Unlike the binary branch, data is not checked for null
					// here, so a null array reaches the outer catch.
					if (data.Length == 1  ||  "string" == (string) data[1])
					{
						if (!(data[0] is string))
						{
							return false;
						}

						// A failed line write is swallowed so one bad line does not stop later
						// writes.
						try
						{
							m_sw.WriteLine((string) data[0]);
						}
						catch
						{
						}
					}
				}
			}
			catch(Exception r_e)
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", r_e.ToString());
			}
			return true;
		}

		/// <summary>
		/// Each start spawns a new thread without stopping an earlier one; both share m_mayRead and
		/// m_timeout, so a second start changes the delay used by a running reader.
		/// </summary>
		public void ReadFileLinesStart(int timeout)
		{
			m_mayRead = true;
			m_timeout = timeout;
			
			m_readLinesThread = new Thread(new ThreadStart(readFileLines));
			m_readLinesThread.Start();		
		}

		/// <summary>
		/// buffersize sets the block size sent per read; timeout is the pause in milliseconds
		/// between blocks.
		/// </summary>
		public void ReadFileBinaryStart(int timeout, int buffersize)
		{
			m_mayRead = true;
			m_buffersize = buffersize;
			m_timeout = timeout;
			
			m_readBinaryThread = new Thread(new ThreadStart(readFileBinary));
			m_readBinaryThread.Start();		
		}

		/// <summary>
		/// Only requests a stop; the reader sees it after its current sleep, so the stop can lag by
		/// up to one timeout.
		/// </summary>
		public void ReadFileStop()
		{
			m_mayRead = false;
		}
				
		private void readFileBinary()
		{
			if (File.Exists(m_pathToReadFrom))
			{
				m_byte = new byte[m_buffersize];
				// One array is reused for every block and client, and m_byte is refilled on the
				// next read, so a receiver must copy the bytes before returning if it keeps them.
				m_dataSinkByte = new object[4];
				
				try
				{
					using(FileStream file = new FileStream(m_pathToReadFrom, FileMode.Open, FileAccess.Read))
					{
						try
						{
							m_bytes = file.Read(m_byte, 0, m_byte.Length);
							// Read returns 0 only at end of file; a short last block is sent with
							// its real count in element 3, not the buffer length.
							while((m_bytes != 0) && m_mayRead)
							{
								foreach (DataSinkClient client in (ArrayList)m_sinkClientList)
								{
									if ("byte[]"== client.Format)
									{
										m_dataSinkByte[0] = m_byte;
										m_dataSinkByte[1] = "byte[]";
										m_dataSinkByte[2] = (uint) 0;
										m_dataSinkByte[3] = (uint) m_bytes;
										client.FlexPlugInBase.DataSink(this, m_dataSinkByte);
									}
								}
						
								// Throttles delivery so receivers get one block per timeout
								// interval.
								Thread.Sleep(m_timeout);
								m_bytes = file.Read(m_byte, 0, m_byte.Length);
							}
						}
						catch
						{
						}
						finally
						{
							file.Close();
							// Raised in finally, so DoneFileReading fires after end of file, a
							// stop request or a swallowed read error alike.
							m_iFlexPlugIn.FlexPlugInEvent(this, "DoneFileReading", null, "File is read");
						}
					}
				}
				catch(Exception r_e)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Exception error", r_e.ToString());
				}
			}
			else
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", "File to read from does not exist");
			}
		}

		private void readFileLines()
		{
			if (File.Exists(m_pathToReadFrom))
			{
				// Like the binary reader, one array is shared by every line and client.
				m_dataSinkString = new object[2];
				
				try
				{
					// Opened outside a using block; the inner finally is what closes both reader
					// and stream.
					FileStream file = new FileStream(m_pathToReadFrom, FileMode.Open, FileAccess.Read);
					StreamReader sr = new StreamReader(file);

						try
						{
							string textline = sr.ReadLine();
							while(textline != null && m_mayRead)
							{
								foreach (DataSinkClient client in (ArrayList)m_sinkClientList)
								{
									if ("string"== client.Format)
									{
										m_dataSinkString[0] = textline;
										m_dataSinkString[1] = "string";
										client.FlexPlugInBase.DataSink(this, m_dataSinkString);
									}
								}
						
								Thread.Sleep(m_timeout);
								textline = sr.ReadLine();
							}
						}
						catch
						{
						}
						finally
						{
							sr.Close();
							file.Close();
							m_iFlexPlugIn.FlexPlugInEvent(this, "DoneFileReading", null, "File is read");
						}
					
				}
				catch(Exception r_e)
				{
					m_iFlexPlugIn.FlexPlugInError(this, "Exception error", r_e.ToString());
				}				
			}
			else
			{
				m_iFlexPlugIn.FlexPlugInError(this, "Exception error", "File to read from does not exist");
			}
		}

		
		public string SetPathToWriteTo
		{
			get {return m_pathToWriteTo;}
			set {m_pathToWriteTo = value;}
		}

		public string SetPathToReadFrom
		{
			get {return m_pathToReadFrom;}
			set {m_pathToReadFrom = value;}
		}
				
		/// <summary>
		/// Opens for append, creating the file if absent; the path must be set first or the stream
		/// constructor throws on the empty string.
		/// </summary>
		public void WriteFileLinesStart()
		{			
			m_file = new FileStream(m_pathToWriteTo, FileMode.Append, FileAccess.Write);		
			m_sw = new StreamWriter(m_file);
			m_mayWriteLines = true;						
		}

        public void WriteFileBinaryStart()
		{			
			m_file = new FileStream(m_pathToWriteTo, FileMode.Append, FileAccess.Write);		
			m_mayWriteBinary = true;						
		}

		/// <summary>
		/// The writer is flushed and closed before the stream beneath it, so buffered lines reach
		/// the file. Calling this twice closes the same stream again.
		/// </summary>
		public void WriteFileStop()
		{
			if(m_mayWriteLines)
			{
				m_sw.Flush();
				m_sw.Close();
			}

			m_mayWriteLines = false;
			m_mayWriteBinary = false;
			if (m_file != null)
			{
				m_file.Close();
			}
		}
		    
		/// <summary>
		/// Returns the initial fileName unchanged if the user cancels, since the dialog result is
		/// not checked.
		/// </summary>
		public string DlgFileOpen(string fileName, string title, string initialDirectory, string filter, int filterIndex, string defaultExt, bool b_restoreDirectory)
		{
			OpenFileDialog r_op = new OpenFileDialog();

			r_op.FileName = fileName;
			r_op.Title = title;
			r_op.InitialDirectory = initialDirectory;
			r_op.Filter = filter;
			r_op.FilterIndex = filterIndex;
			r_op.DefaultExt = defaultExt;
			r_op.RestoreDirectory = b_restoreDirectory;
			r_op.ShowDialog(m_parentControl);
			return r_op.FileName;
		}

        /// <summary>
		/// This function traverses the directory tree and sends a text file
		/// to the requested file name in XML format.
		/// </summary>
		/// <param name="rootPath">The root path for the traverse.</param>
		/// <param name="outputFile">The file to which the result should be sent.</param>
		/// <param name="xsltFileName">The XSL file that should be used to take care of the styling.</param>
		/// <param name="extFilter">The extension that have to mataches to get a file included in the dump.</param>
		/// <returns>1 if - Completed successfully.</returns>
		public static int DirectoryDump(string rootPath, string outputFile, string xsltFileName, string extFilter)
		{
			// Builds the whole document in memory before writing, so a large tree means a large
			// string; names are inserted without XML escaping.
			string result = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<?xml-stylesheet type=\"text/xsl\" href=\"" + xsltFileName +"\"?>\n\n";
			result += DirectoryElement(new DirectoryInfo(rootPath), "root", rootPath);
			// InsertNewFolder at depth 0 closes the root element opened on the line above.
			result += InsertNewFolder(0, rootPath, rootPath, extFilter);

			// Write the file
			StreamWriter textFile = new StreamWriter(outputFile);
			textFile.Write(result);
			textFile.Close();
			
			return 1;
		}

		/// <summary>
		/// This function takes a DirectoryInfo object in as parameter and
		/// produces the opening element that represents it.
		/// </summary>
		/// <param name="dir">The DirectoryInfo.dir to be processed.</param>
		/// <param name="rootPath">The root path.</param>
		/// <param name="element">The element name.</param>
		/// <returns>The opening element for the directory.</returns>
		private static string DirectoryElement(DirectoryInfo dir, string element, string rootPath)
		{
			// folder holds the path relative to rootPath, e.g. C:\data\a\b under C:\data gives
			// a\b.
			return "<" + element + " name=\"" + dir.Name + "\" path=\"" + dir.FullName + "\" folder=\"" + SetRelativePath(dir.FullName, rootPath) + "\">\n";
		}

		/// <summary>
		/// This function takes a FileInfo object in as parameter and produces the opening element that represents it.
		/// </summary>
		/// <param name="file">The FileInfo.dir to be processed.</param>
		/// <returns>The element.</returns>
		private static string FileElement(FileInfo file)
		{
			// Dates use the current culture's format, so the text differs between machines.
			return "<file name=\"" + file.Name + "\" extension=\"" + file.Extension + "\" created=\"" + file.CreationTime + "\" modified=\"" + file.LastWriteTime + "\" size=\"" + file.Length + "\" />\n";
		}

		
		/// <summary>
		/// This function takes the path passed in as parameter and opens up a XML subtree that represents it.
		/// This is a recursive function and does a post-order traverse to produce the subtree.
		/// </summary>
		/// <param name="depth">The depth used to set the tabs in the output.</param>
		/// <param name="newPath">The new path for which the subtree should be produced.</param>
		/// <param name="rootPath">The path for the folder representing the root.</param>
		/// <param name="extFilter">The extended filter </param>
		/// <returns>The subtree of XML for the new path.</returns>
		private static string InsertNewFolder(int depth, string newPath, string rootPath, string extFilter)
		{
			// Init the directory and the drawing content
			DirectoryInfo newDir = new DirectoryInfo(newPath);
			string result = "";

			// Remember the current entering depth
			int current = depth;
			string content = "";
			string tabs = AddTabs(depth + 1);

			// Insert file info 
			FileInfo[] files = newDir.GetFiles();
			int pos;
			foreach(FileInfo file in files)
			{
				// Matches by substring of the filter text, without the dot: with filter "txt,cs",
				// ".cs" and ".t" both match. Files without an extension are excluded unless the
				// filter is null or empty.
				pos = (extFilter == null || file.Extension.Length == 0) ? -1 : extFilter.IndexOf(file.Extension.Substring(1));
				if (extFilter == null || extFilter == "" || pos != -1)
				{
					content += tabs + FileElement(file);
				}
			}

			// Now add new directories
			current++;

			DirectoryInfo[] dirs = newDir.GetDirectories();
			foreach(DirectoryInfo dir in dirs)
			{
				// Subfolders are written before this folder's files, so each element lists child
				// directories first and files last.
				result += tabs + DirectoryElement(dir,"directory", rootPath);

				// Recursive call
				result += InsertNewFolder(current, dir.FullName, rootPath, extFilter) ;
			}

			// Finally add possible files in the folder
			result += content;

			// Set the folder to the preferred depth and then close the folder.
			tabs = AddTabs(depth);
			// Depth 0 is the root call and closes the root element; every deeper call closes a
			// directory element.
			if (depth > 0)
			{
				result += tabs + "</directory>\n";
			}
			else
			{
				result += tabs + "</root>\n";
			}
			
			return result;
		}
		
		/// <summary>
		/// This function sets the relative path.
		/// </summary>
		/// <param name="tempPath">The temporary path.</param>
		/// <param name="rootPath">The root path.</param>
		/// <returns>The relative path.</returns>
		private static string SetRelativePath(string tempPath, string rootPath)
		{
			char[] trim = {'\\',  '/'};
			
			// Replace removes rootPath wherever it occurs, not only as a prefix.
			string result = tempPath.Replace(rootPath, "");
			return result.TrimStart(trim);
		}

		/// <summary>
		/// This function adds the number of tabs requested.
		/// </summary>
		/// <param name="depth">The number of tabs to be added to the string.</param>
		/// <returns>The string containing the tabs.</returns>
		private static string AddTabs(int depth)
		{
			// Each level adds two spaces, despite the name.
			string retValue = "";
			for (int i = 0; i < depth; i++)
				retValue += "  ";

			return retValue;
		}
	}
}
