/*
 * Holds a voting agenda as an ArrayList of VotingItem objects, loaded from and saved to an XML
 * file whose titles, comments and option names carry one text per language. The constructor reads
 * the language list first and then fills per-language text lists whose positions match it, so
 * FindIsoIndex can turn an ISO code into a slot index for any of them. A cursor, m_itemIndex,
 * selects the current item and is moved by SetVotingItem and the previous/next helpers, which
 * clamp it into range. Save either writes the whole file from scratch or, when the file exists and
 * overwriting is off, merges into the existing XML by pairing list items with Item positions in
 * the file, guided by each item's State. GetFileData returns the saved file as Base64 text, and
 * CompairVotingResults compares results with another agenda.
 */
using System;
using System.IO;
using System.Xml;
using System.Net.Sockets;
using System.Collections;
using System.Data.Odbc;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Text;
using FlexPlugIn;
namespace FlexPlugIn
{
    /// <summary>
    /// An ArrayList whose elements are VotingItem objects in agenda order; that order is also the
    /// Item order that the merge in Save expects to find in an existing file.
    /// </summary>
    public class VotingAgenda:ArrayList
    {
        /// <summary>
        /// Reads the agenda from fileName, or starts an empty agenda when there is no such file.
        /// Any exception while parsing leaves the constructor, so a constructed object always has
        /// IsValid true. votingControlList supplies the voting controls attached to result options
        /// by control ID, optionColorList is passed to every VotingOption, and flexpPlugIn is kept
        /// in m_plugin.
        /// </summary>
        public VotingAgenda(String fileName, VotingControlList votingControlList, FlexPlugInVoting flexpPlugIn, IFlexPlugIn iFlexpPlugIn, OptionColorList optionColorList)
        {
            try
            {
                // Set to true only at the two successful exits below; because every failure is
                // rethrown, false is seen only while construction is still running.
                IsValid = false;
                // Stored before the checks below because the FileName property reads this field.
                m_fileName = fileName;
                m_fileData = null;
                m_itemIndex = 0;
                m_plugin = flexpPlugIn;
                int iN, iTa;
                string strTitle, strIso, strName, strTitleIso;
                XmlElement root;
                int iIter;
                XmlNode nodeTitle, nodeComment, nodeOption;
                VotingItem nodeItem;
                string strOptionList;

                // Start and stop default to the moment of loading. Year, month and day are joined
                // with '/' and hour, minute and second with ':', none zero-padded, so five past
                // nine in the morning gives the time 9:5:0. Hour runs 0 to 23.
                StartDate = String.Concat(DateTime.Now.Date.Year.ToString(), "/", DateTime.Now.Date.Month.ToString(), "/", DateTime.Now.Date.Day.ToString());
                StartTime = String.Concat(DateTime.Now.Hour.ToString(), ":", DateTime.Now.Minute.ToString(), ":", DateTime.Now.Second.ToString());
                // Stop begins equal to start. The file's own Start and Stop elements are not read
                // here, so both values stay at load time until a caller sets them.
                StopDate = StartDate;
                StopTime = StartTime;
                // These three lists are parallel: entry i of m_title and m_comment is the text for
                // language i of m_languages, which is what lets a FindIsoIndex result index all of
                // them.
                m_title = new ArrayList();
                m_comment = new ArrayList();
                m_languages = new ArrayList();
                // With no file to read, the agenda starts with one unnamed language with an empty
                // title and comment, and is valid.
                if((FileName == null)||(FileName == "")||(!File.Exists(FileName)))
                {
                    // The code is built from the list count, which is zero here, so the single
                    // language gets the code lang0 and an empty display name.
                    m_languages.Add(new Language("lang" + m_languages.Count.ToString(), ""));
                    m_title.Add(new LanguageText(((Language)m_languages[0]).ISO, ""));
                    m_comment.Add(new LanguageText(((Language)m_languages[0]).ISO, ""));
                    IsValid = true;
                    return;
                }

                XmlDocument loXMLDoc = new XmlDocument();
                // XmlDocument.Load throws on a malformed file, and that exception leaves the
                // constructor.
                loXMLDoc.Load(FileName);
                root = loXMLDoc.DocumentElement;
                // Paths are relative to the root element, whose name is not checked. Each
                // Translation must carry an ISO attribute; without one, Value is read on null and
                // the constructor throws.
                foreach(XmlNode nodeTranslation in root.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                {
                    strIso = nodeTranslation.Attributes[XPATH_TRANSLATION_ISO].Value;
                    // GetNodeText returns null when the Language child is missing, so a language's
                    // display name can be null.
                    strName = GetNodeText(nodeTranslation.SelectSingleNode(XPATH_LANGUAGE_STRING));
                    // FlowDirection is optional and defaults to LeftToRight.
                    if(nodeTranslation.SelectSingleNode(XPATH_LANGUAGE_FLOWDIRECTION) != null)
                    {
                        strTitleIso = GetNodeText(nodeTranslation.SelectSingleNode(XPATH_LANGUAGE_FLOWDIRECTION));
                    }
                    else
                    {
                        strTitleIso = "LeftToRight";
                    }
                    m_languages.Add(new Language(strIso, strName, strTitleIso));
                    // A title slot and a comment slot are opened for each language with empty
                    // text; ReadTranslationItem fills them afterwards.
                    m_title.Add(new LanguageText(strIso, ""));
                    m_comment.Add(new LanguageText(strIso, ""));
                }
                // A file without a language list still gets one language, ENG, so slot 0 exists
                // for the Title and Comment properties and for the ENG default used below when an
                // ISO attribute is missing.
                if(m_languages.Count == 0)
                {
                    m_languages.Add(new Language("ENG", "English"));
                    m_title.Add(new LanguageText("ENG", ""));
                    m_comment.Add(new LanguageText("ENG", ""));
                }

                // The agenda-level Title and Comment are read only after all languages are known,
                // because ReadTranslationItem resolves each ISO against m_languages.
                ReadTranslationItem(root, XPATH_TITLE, m_title);
                ReadTranslationItem(root, XPATH_COMMENT, m_comment);
                // Each Item under ItemList becomes one VotingItem, appended in file order; the
                // merge in Save relies on this order matching Item positions in the file.
                foreach (XmlNode items in root.SelectNodes(XPATH_ITEMLIST+"/"+XPATH_ITEM))
                {
                    // The item starts with no titles, comment or options passed in; the code below
                    // fills them from the Item element.
                    nodeItem = new VotingItem(null, null, null);
                    nodeItem.IsSecret = false;
                    // Secret only when the Voting element has a secret attribute whose value is
                    // exactly the text true; any other value, or a missing attribute or Voting
                    // element, leaves it false.
                    if((items.SelectSingleNode(XPATH_VOTING)!=null)&&(items.SelectSingleNode(XPATH_VOTING).Attributes["secret"]!=null))
                    {
                        nodeItem.IsSecret = (items.SelectSingleNode(XPATH_VOTING).Attributes["secret"].Value == "true");
                    }

                    // The item is added to the list before its fields are filled; it is the same
                    // object that the rest of this loop changes.
                    Add(nodeItem);
                    nodeTitle = items.SelectSingleNode(XPATH_TITLE);
                    if(nodeTitle != null)
                    {
                        // The language of the main text comes from the Title's ISO attribute and
                        // defaults to ENG.
                        strTitle = (nodeTitle.Attributes[XPATH_TRANSLATION_ISO] == null) ? "ENG" : nodeTitle.Attributes[XPATH_TRANSLATION_ISO].Value;
                        strName = GetNodeText(nodeTitle);
                        // The item's title list is rebuilt with one empty slot per agenda language
                        // in m_languages order, so item slots line up with FindIsoIndex results.
                        // Without a Title element the list stays as the VotingItem constructor
                        // made it.
                        nodeItem.m_title.Clear();
                        for (iIter = 0; iIter < m_languages.Count; iIter++)
                        {
                            nodeItem.m_title.Add(new LanguageText(((Language)m_languages[iIter]).ISO, ""));
                        }
                        // An unknown main ISO puts the text into slot 0. With languages ENG and
                        // FRA, a main ISO of DEU with text Budget sets slot 0 (ENG) to Budget,
                        // while ISO FRA would set slot 1.
                        iTa = FindIsoIndex(strTitle);
                        if(iTa > -1)
                        {
                            ((LanguageText)nodeItem.m_title[iTa]).Text = strName;
                        }
                        else
                        {
                            ((LanguageText)nodeItem.m_title[0]).Text= strName;
                        }
                        // Translations then overwrite the slot of their own ISO, and a translation
                        // whose ISO is not an agenda language is dropped. Unlike
                        // ReadTranslationItem, translations are still read here when the main ISO
                        // was unknown.
                        foreach(XmlNode nodeIterateTranslation in nodeTitle.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                        {
                            strTitle = nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value;
                            strName = GetNodeText(nodeIterateTranslation);
                            iTa = FindIsoIndex(strTitle);
                            if(iTa > -1)
                            {
                                ((LanguageText)nodeItem.m_title[iTa]).Text = strName;
                            }
                        }
                    }
                    // The item comment follows the same slot rules as the item title above.
                    nodeComment = items.SelectSingleNode(XPATH_COMMENT);
                    if(nodeComment != null)
                    {
                        strTitle = (nodeComment.Attributes[XPATH_TRANSLATION_ISO] == null) ? "ENG" : nodeComment.Attributes[XPATH_TRANSLATION_ISO].Value;
                        strName = GetNodeText(nodeComment);
                        nodeItem.m_comment.Clear();
                        for (iIter = 0; iIter < m_languages.Count; iIter++)
                        {
                            nodeItem.m_comment.Add(new LanguageText(((Language)m_languages[iIter]).ISO, ""));
                        }
                        iTa = FindIsoIndex(strTitle);
                        if(iTa > -1)
                        {
                            ((LanguageText)nodeItem.m_comment[iTa]).Text = strName;
                        }
                        else
                        {
                            ((LanguageText)nodeItem.m_comment[0]).Text= strName;
                        }
                        foreach(XmlNode nodeIterateTranslation in nodeComment.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                        {
                            strTitle = nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value;
                            strName = GetNodeText(nodeIterateTranslation);
                            iTa = FindIsoIndex(strTitle);
                            if(iTa > -1)
                            {
                                ((LanguageText)nodeItem.m_comment[iTa]).Text = strName;
                            }
                        }
                    }
                    // Options come from Voting/OptionList/Option. ID must parse as an integer and
                    // Name must be present, or parsing throws; ISO defaults to ENG. VotingOption
                    // receives the full language list and sorts the names into it.
                    foreach (XmlNode node1 in items.SelectNodes(XPATH_VOTING+"/"+XPATH_OPTIONLIST+"/"+XPATH_OPTION)) 
                    {
                        iN = Int32.Parse(node1.Attributes[XPATH_ID].Value);
                        // Reused as a scratch variable for the option name.
                        strOptionList = node1.Attributes[XPATH_NAME].Value;
                        strIso = (node1.Attributes[XPATH_TRANSLATION_ISO] == null) ? "ENG" : node1.Attributes[XPATH_TRANSLATION_ISO].Value;
                        nodeItem.OptionList.Add(new VotingOption(iN, strIso, strOptionList, m_languages, optionColorList));
                        // Each translation is added to the option just created, which is the last
                        // entry of OptionList at this point.
                        foreach(XmlNode nodeIterateTranslation in node1.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                        {
                            strIso = nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value;
                            strOptionList = nodeIterateTranslation.Attributes[XPATH_NAME].Value;
                            ((VotingOption)nodeItem.OptionList[nodeItem.OptionList.Count - 1]).AddNameLanguage(strIso, strOptionList);
                        }
                    }
                    // Results are read only when a ResultList exists; otherwise the item's and
                    // options' vote counts stay as their constructors set them.
                    nodeOption = items.SelectSingleNode(XPATH_VOTING + "/" + XPATH_RESULTLIST);
                    if(nodeOption != null)
                    {
                        // A missing total vote attribute counts as zero.
                        if(nodeOption.Attributes[XPATH_NUMBEROFVOTES] != null)
                        {
                            nodeItem.NumberOfVotes = Int32.Parse(
                                nodeOption.Attributes[XPATH_NUMBEROFVOTES].Value );
                        }
                        else
                        {
                            nodeItem.NumberOfVotes = 0;
                        }
                        // Result entries are matched to options by ID, not position. A result
                        // whose ID matches no option is ignored, and if several options share an
                        // ID each gets the same count and controls. Each matching result must
                        // carry a NumberOfVotes attribute.
                        foreach (XmlNode nodeResStr in items.SelectNodes(XPATH_VOTING+"/"+XPATH_RESULTLIST+"/"+XPATH_OPTION)) 
                        {
                            iN = Int32.Parse(nodeResStr.Attributes[XPATH_ID].Value);
                            foreach(VotingOption vo in nodeItem.OptionList)
                            {
                                if(iN == vo.ID)
                                {
                                    vo.NumberOfVotes = Int32.Parse(nodeResStr.Attributes[XPATH_NUMBEROFVOTES].Value);
                                    // The option's controls are cleared first, so it holds only
                                    // the controls listed in this result.
                                    vo.ClearVotingControls();
                                    foreach(XmlNode nodeVoting in nodeResStr.SelectNodes(XPATH_VOTINGCONTROL))
                                    {
                                        // Without a control list no controls are attached, though
                                        // vote counts are still loaded. Each ControlID must parse
                                        // as an integer; IDs not found in the list are skipped.
                                        if(votingControlList != null)
                                        {
                                            VotingControl vc = votingControlList.Find(Int32.Parse(nodeVoting.Attributes[XPATH_CONTROLID].Value));
                                            if(vc!=null)
                                                vo.AddVotingControl(vc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached only when the whole file was parsed without an exception.
                IsValid = true;
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Returns the first direct text child of node, or null when node is null or has no such
        /// child. Only XmlText children count, so CDATA sections are passed over and text inside
        /// child elements is ignored. For a Title element holding the text Budget followed by a
        /// TranslationList child, it returns Budget only; this is how a main text and its nested
        /// translations share one element.
        /// </summary>
        private String GetNodeText(XmlNode node)
        {
            try
            {
                if(node == null)
                {
                    return null;
                }
                foreach(XmlNode test in node.ChildNodes)
                {
                    if(test is XmlText)
                    {
                        XmlText xmlTest = (XmlText)test;
                        return xmlTest.InnerText;
                    }
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            return null;
        }
        /// <summary>
        /// Fills textList, a per-language list parallel to m_languages, from the first child of
        /// root named type; a missing element leaves the list untouched. When the main ISO is
        /// known, its slot gets the main text and each nested translation with a known ISO
        /// overwrites its own slot. When it is unknown, only slot 0 is set and the translations are
        /// not read: with languages ENG and FRA, a Title marked DEU with a FRA translation leaves
        /// slot 1 empty.
        /// </summary>
        private void ReadTranslationItem(XmlElement root, String type, ArrayList textList)
        {
            try
            {
                XmlNode node = root.SelectSingleNode(type);
                if(node == null)
                {
                    return;
                }
                // The main text's language defaults to ENG when the element has no ISO attribute.
                String strIso = (node.Attributes[XPATH_TRANSLATION_ISO] == null) ? "ENG" : node.Attributes[XPATH_TRANSLATION_ISO].Value;
                String strTitle = GetNodeText(node);
                int intTitle = FindIsoIndex(strIso);
                if(intTitle > -1)
                {
                    ((LanguageText)textList[intTitle]).Text = strTitle;
                    foreach(XmlNode nodeTranslation in node.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                    {
                        // Each nested Translation must carry an ISO attribute, or reading it
                        // throws.
                        strIso = nodeTranslation.Attributes[XPATH_TRANSLATION_ISO].Value;
                        intTitle = FindIsoIndex(strIso);
                        if(intTitle > -1)
                        {
                            ((LanguageText)textList[intTitle]).Text = GetNodeText(nodeTranslation);
                        }
                    }
                }
                else
                {
                    ((LanguageText)textList[0]).Text = strTitle;
                }
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Linear search of m_languages by exact, case-sensitive comparison, returning the first
        /// matching position or -1. That position is valid in m_title, m_comment and every item
        /// list built by the constructor. With ENG then FRA loaded, FRA gives 1 and fra gives -1.
        /// </summary>
        public int FindIsoIndex(String pIso)
        {
            for(int iIter = 0; iIter < m_languages.Count; iIter++)
            {
                if(((Language)m_languages[iIter]).ISO == pIso)
                {
                    return iIter;
                }
            }
            return -1;
        }
        /// <summary>
        /// Clamps index into the item range, stores it as the current item and returns it. With
        /// three items, 5 gives 2 and -1 gives 0. With no items the index becomes 0 although no
        /// item exists, and the VotingItem property then returns null.
        /// </summary>
        public int SetVotingItem(int index)
        {
            try
            {
                // An empty list is tested first so that Count-1, which would be -1, is never
                // stored.
                if((Count == 0) || (index < 0))
                {
                    m_itemIndex = 0;
                }
                else if(index > Count-1)
                {
                    m_itemIndex = Count-1;
                }
                else
                {
                    m_itemIndex=index;
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            return m_itemIndex;
        }
        /// <summary>
        /// Moves one item back; at the first item the clamp keeps the index at 0, so a caller can
        /// tell the start was reached from an unchanged return value.
        /// </summary>
        public int PreviousVotingItem()
        {
            try
            {
                return SetVotingItem( m_itemIndex - 1);
            }
            catch(Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Moves one item forward; at the last item the clamp returns the same index again, so with
        /// three items and index 2 the result is still 2.
        /// </summary>
        public int NextVotingItemIndex()
        {
            return SetVotingItem( m_itemIndex + 1);
        }
        /// <summary>
        /// Element and attribute names shared by reading and writing. The constructor uses them in
        /// XPath relative to the root, while the merge in Save builds paths starting at the Agenda
        /// root element, so a file read by one must use the same names the other writes.
        /// </summary>
        public const string XPATH_AGENDA = "Agenda";
        public const string XPATH_TRANSLATION = "Translation";
        public const string XPATH_TRANSLATION_LIST = "TranslationList";
        public const string XPATH_TITLE = "Title";
        public const string XPATH_COMMENT = "Comment";
        public const string XPATH_FILENAME = "FileName";
        public const string XPATH_FILEDATA = "FileData";
        public const string XPATH_ITEMLIST = "ItemList";
        public const string XPATH_ITEM = "Item";
        public const string XPATH_OPTIONLIST = "OptionList";
        public const string XPATH_OPTION = "Option";
        public const string XPATH_OPTIONID = "OptionID";
        public const string XPATH_OPTIONNAME = "OptionName";
        public const string XPATH_RESULTLIST = "ResultList";
        public const string XPATH_NUMBEROFVOTES = "NumberOfVotes";
        public const string XPATH_VOTING = "Voting";
        public const string XPATH_VOTINGCONTROL = "VotingControl";
        public const string XPATH_PERCENTAGE = "Percentage";
        public const string XPATH_PERCENTAGENORMALIZED = "PercentageNormalized";
        public const string XPATH_CONTROLID = "ControlID";
        public const string XPATH_CONTROLNAME = "ControlName";
        public const string XPATH_START = "Start";
        public const string XPATH_STOP = "Stop";
        public const string XPATH_ID = "ID";
        public const string XPATH_NAME = "Name";
        public const string XPATH_DATE = "Date";
        public const string XPATH_TIME = "Time";
        public const string XPATH_TRANSLATION_ISO = "ISO";
        public const string XPATH_LANGUAGE_STRING = "Language";
        public const string XPATH_LANGUAGE_FLOWDIRECTION = "FlowDirection";
	
        /// <summary>
        /// Backing field of IsValid.
        /// </summary>
        private bool m_b_valid;
	
        /// <summary>
        /// Path used by the constructor, Save and GetFileData; Save passes it to FileInfo, so it
        /// must be a path that FileInfo accepts.
        /// </summary>
        private String m_fileName;
        /// <summary>
        /// Base64 text cached by GetFileData; null until that method runs, and reset to null when
        /// the file is missing.
        /// </summary>
        private String m_fileData;
        /// <summary>
        /// Per-language title and comment of the agenda itself, parallel to m_languages; the Title
        /// and Comment properties use slot 0.
        /// </summary>
        public ArrayList m_title;
        public ArrayList m_comment;
        /// <summary>
        /// Start and stop strings written to the Start and Stop elements by Save; the constructor
        /// sets their default format.
        /// </summary>
        private String m_startDate;
        private String m_startTime;
        private String m_stopDate;
        private String m_stopTime;
	
        /// <summary>
        /// Voting item index
        /// </summary>
        private int m_itemIndex;
        /// <summary>
        /// The plug in
        /// </summary>
        private FlexPlugInVoting m_plugin;

        /// <summary>
        /// The agenda's languages in file order; index i here is the language of slot i in the
        /// agenda title and comment lists and in each item's title and comment lists rebuilt while
        /// loading.
        /// </summary>
        public ArrayList m_languages;
	
        public bool IsValid
        {
            get
            {
                return m_b_valid;
            }
            set
            {
                m_b_valid = value;
            }
        }

        public String FileName
        {
            get 
            {
                return m_fileName;
            }
            set
            {
                m_fileName = value;
            }
        }
        public String FileData
        {
            get 
            {
                return m_fileData;
            }
        }
        /// <summary>
        /// Gets the ToString value of the slot-0 entry and sets that entry's Text; both need slot
        /// 0, which the constructor creates on every path. Other languages are reached only through
        /// m_title.
        /// </summary>
        public String Title
        {
            get
            {
                return m_title[0].ToString();
            }
            set 
            {
                ((LanguageText)m_title[0]).Text=value;
            }
        }
        /// <summary>
        /// Works on m_comment the same way Title works on m_title.
        /// </summary>
        public String Comment
        {
            get
            {
                return m_comment[0].ToString();
            }
            set
            {
                ((LanguageText)m_comment[0]).Text=value;
            }
        }
        public String StartDate
        {
            get
            {
                return m_startDate;
            }
            set 
            {
                m_startDate=value;
            }
        }
        public String StartTime
        {
            get
            {
                return m_startTime;
            }
            set
            {
                m_startTime=value; 
            }
        }
        public String StopDate
        {
            get
            {
                return m_stopDate;
            }
            set 
            {
                m_stopDate=value;
            }
        }
        public String StopTime
        {
            get
            {
                return m_stopTime;
            }
            set
            {
                m_stopTime=value; 
            }
        }
	
        /// <summary>
	/// Get voting item index
        /// </summary>
        public int VotingItemIndex
        {
            get 
            {
                return m_itemIndex;
            }
        }

        /// <summary>
        /// Removes all items; the languages, agenda title and comment, dates and file name are
        /// kept.
        /// </summary>
        public void Dispose() 
        {
            this.Clear();
        }
	
        /// <summary>
        /// Get voting item
        /// </summary>
        public VotingItem VotingItem 
        {
            // Returns null instead of throwing when the list is empty or the cursor is out of
            // range, which can happen after items are removed without moving the cursor through
            // SetVotingItem.
            get 
            {
                if ((this.Count == 0) || (m_itemIndex < 0) || (m_itemIndex > this.Count - 1)) 
                {
                    return null;
                }
                return (VotingItem) this[m_itemIndex];
            }
        }
        /// <summary>
        /// The Save method
        /// </summary>
        public bool Save(bool b_individualVotes, bool b_overwriteFile)
        {
            // Writes the agenda to FileName and returns true; errors are rethrown, so false is
            // never returned. With b_overwriteFile false and an existing file the changes are
            // merged into it; otherwise the file is written from scratch. b_individualVotes adds
            // each option's voting controls for items that are not secret.
            XmlTextWriter writer;
            XmlNode node, nodeText, nodeIter, nodeOption, nodeComIterateTranslation, nodeOptionIterateTranslation, nodeTranslationList;
            int percentage, percentageNormalized;
            try
            {
                // get voting item index
                //
                m_itemIndex = VotingItemIndex;
                // The target directory is created when missing, so both write paths can open the
                // file.
                FileInfo fileInfo = new FileInfo(FileName);
                string dirName = fileInfo.DirectoryName;
				
                if(!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);

                // Merge path: the file keeps its language list, agenda title and comment, and
                // every item whose State is IDLE; only Start, Stop and items marked NEW, CHANGED
                // or DELETED are changed.
                if(File.Exists(FileName) && (!b_overwriteFile))
                {
                    XmlDocument firstDocument = new XmlDocument();
                    firstDocument.Load(FileName);
                    // The old Start and Stop are removed when Start exists, so the new pair below
                    // replaces them instead of adding a second pair.
                    if(firstDocument.SelectSingleNode(XPATH_AGENDA + "/" + XPATH_START) != null)
                    {
                        firstDocument.SelectSingleNode(XPATH_AGENDA).RemoveChild(firstDocument.SelectSingleNode(XPATH_AGENDA + "/" + XPATH_START));
                        firstDocument.SelectSingleNode(XPATH_AGENDA).RemoveChild(firstDocument.SelectSingleNode(XPATH_AGENDA + "/" + XPATH_STOP));
                    }
                    String path = XPATH_AGENDA+"/"+XPATH_ITEMLIST+"/"+XPATH_ITEM;
                    // Stop is inserted after Comment first and Start after Comment next, which
                    // leaves the order Comment, Start, Stop. With no Comment the reference node is
                    // null, and XmlNode.InsertAfter then puts each at the front, still giving
                    // Start before Stop.
                    XmlElement nodeAgendaStop = firstDocument.CreateElement(XPATH_STOP);
                    XmlAttribute Att = firstDocument.CreateAttribute(XPATH_DATE);
                    Att.Value = this.StopDate;
                    nodeAgendaStop.Attributes.Append(Att);
                    Att = firstDocument.CreateAttribute(XPATH_TIME);
                    Att.Value = this.StopTime;
                    nodeAgendaStop.Attributes.Append(Att);
                    firstDocument.SelectSingleNode(XPATH_AGENDA).InsertAfter(nodeAgendaStop, firstDocument.SelectSingleNode(XPATH_AGENDA + "/" + XPATH_COMMENT));
                    XmlElement nodeAgendaStart = firstDocument.CreateElement("Start");
                    Att = firstDocument.CreateAttribute(XPATH_DATE);
                    Att.Value = this.StartDate;
                    nodeAgendaStart.Attributes.Append(Att);
                    Att = firstDocument.CreateAttribute("Time");
                    Att.Value = this.StartTime;
                    nodeAgendaStart.Attributes.Append(Att);
                    firstDocument.SelectSingleNode(XPATH_AGENDA).InsertAfter(nodeAgendaStart, firstDocument.SelectSingleNode(XPATH_AGENDA + "/" + XPATH_COMMENT));
                    // iii is the 1-based XPath position of the current item among the file's Item
                    // elements. It advances with the list except after a deletion, where the next
                    // Item shifts up into the same position. With items A (IDLE), B (DELETED), C
                    // (CHANGED): A is Item[1], B removes Item[2] and skips the increment, so C is
                    // then found as Item[2].
                    int iii = 1;
                    foreach (VotingItem item in this)
                    {
                        // Items with no option list are skipped entirely, though their position is
                        // still counted.
                        if(item.OptionList != null)
                        {
                            // A NEW item is built in full and inserted, then marked CHANGED so
                            // that the CHANGED branch below fills its secret flag and results in
                            // the same pass.
                            if(item.State == VotingItem.VotingItemState.NEW)
                            {
                                // Add voting item node
                                //
                                XmlNode nodeItem = firstDocument.CreateNode(XmlNodeType.Element, XPATH_ITEM, "");
                                // The main title is slot 0 with its ISO; slots 1 and up become
                                // Translation elements with text content, matching what the
                                // constructor reads.
                                XmlNode nodeTitle = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TITLE, "");
                                Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                Att.Value = ((LanguageText)item.Title[0]).ISO;
                                nodeTitle.Attributes.Append(Att);
                                // InnerText is set before the TranslationList is appended because
                                // setting InnerText replaces all children of the node.
                                nodeTitle.InnerText = ((LanguageText)item.Title[0]).Text;
                                try
                                {
                                    nodeText = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION_LIST, "");
                                    for(int iIter = 1; iIter < item.Title.Count; iIter++)
                                    {
                                        nodeIter = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION, "");
                                        Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                        Att.Value = ((LanguageText)item.Title[iIter]).ISO;
                                        nodeIter.InnerText = ((LanguageText)item.Title[iIter]).Text;
                                        nodeIter.Attributes.Append(Att);
                                        nodeText.AppendChild(nodeIter);
                                    }
                                    nodeTitle.AppendChild(nodeText);
                                }
                                catch
                                {
                                }
                                nodeItem.AppendChild(nodeTitle);
                                XmlNode nodeComment = firstDocument.CreateNode(XmlNodeType.Element, XPATH_COMMENT, "");
                                Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                Att.Value = ((LanguageText)item.Comment[0]).ISO;
                                nodeComment.Attributes.Append(Att);
                                nodeComment.InnerText = ((LanguageText)item.Comment[0]).Text;
                                try
                                {
                                    nodeText = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION_LIST, "");
                                    for(int iIter = 1; iIter < item.Comment.Count; iIter++)
                                    {
                                        nodeComIterateTranslation = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION, "");
                                        Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                        Att.Value = ((LanguageText)item.Comment[iIter]).ISO;
                                        nodeComIterateTranslation.InnerText = ((LanguageText)item.Comment[iIter]).Text;
                                        nodeComIterateTranslation.Attributes.Append(Att);
                                        nodeText.AppendChild(nodeComIterateTranslation);
                                    }
                                    nodeComment.AppendChild(nodeText);
                                }
                                catch
                                {
                                }
                                nodeItem.AppendChild(nodeComment);
                                // The new Voting element gets an option list and an empty
                                // ResultList; the secret attribute and the result entries are
                                // added by the CHANGED branch.
                                XmlNode nodeVoting = firstDocument.CreateNode(XmlNodeType.Element, XPATH_VOTING, "");
                                XmlNode nodeOptionList = firstDocument.CreateNode(XmlNodeType.Element, XPATH_OPTIONLIST, "");
                                foreach (VotingOption option in item.OptionList) 
                                {
                                    nodeOption = firstDocument.CreateNode(XmlNodeType.Element, XPATH_OPTION, "");
                                    Att = firstDocument.CreateAttribute(XPATH_ID);
                                    Att.Value = option.ID.ToString();
                                    nodeOption.Attributes.Append(Att);
                                    Att = firstDocument.CreateAttribute(XPATH_NAME);
                                    // Option names are attributes: slot 0 as Name and ISO on the
                                    // Option, later slots as Name and ISO on Translation children.
                                    Att.Value = option.Name[0].Text;
                                    nodeOption.Attributes.Append(Att);
                                    Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                    Att.Value = option.Name[0].ISO;
                                    nodeOption.Attributes.Append(Att);
                                    try
                                    {
                                        XmlNode nodeOptionTranslationList = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION_LIST, "");
                                        for(int iIter = 1; iIter < option.Name.Count; iIter++)
                                        {
                                            nodeOptionIterateTranslation = firstDocument.CreateNode(XmlNodeType.Element, XPATH_TRANSLATION, "");
                                            Att = firstDocument.CreateAttribute(XPATH_NAME);
                                            Att.Value = option.Name[iIter].Text;
                                            nodeOptionIterateTranslation.Attributes.Append(Att);
                                            Att = firstDocument.CreateAttribute(XPATH_TRANSLATION_ISO);
                                            Att.Value = option.Name[iIter].ISO;
                                            nodeOptionIterateTranslation.Attributes.Append(Att);
                                            nodeOptionTranslationList.AppendChild(nodeOptionIterateTranslation);
                                        }
                                        nodeOption.AppendChild(nodeOptionTranslationList);
                                    }
                                    catch
                                    {
                                    }
                                    nodeOptionList.AppendChild(nodeOption);
                                }
                                nodeVoting.AppendChild(nodeOptionList);
                                nodeVoting.AppendChild(firstDocument.CreateNode(XmlNodeType.Element, XPATH_RESULTLIST, ""));
                                nodeItem.AppendChild(nodeVoting);
                                // The new Item is inserted before the one now at position iii.
                                // When iii is past the last Item that lookup is null and
                                // InsertBefore appends at the end; when the file has no Item at
                                // all, the new one is appended to Agenda/ItemList.
                                if (firstDocument.SelectSingleNode(path)!=null)
                                {
                                    firstDocument.SelectSingleNode(path).ParentNode.InsertBefore(nodeItem , firstDocument.SelectSingleNode(path+"["+iii+"]"));
                                }
                                else
                                    firstDocument.SelectSingleNode("Agenda/ItemList").AppendChild(nodeItem);
                                item.State = VotingItem.VotingItemState.CHANGED;
                            }
                            // A DELETED item's node at position iii is removed; continue skips
                            // both the position increment and the state change, so the item stays
                            // DELETED in the list.
                            if(item.State == VotingItem.VotingItemState.DELETED)
                            {
                                XmlNode n = firstDocument.SelectSingleNode(path+"["+iii+"]");
                                n.ParentNode.RemoveChild(n);
                                continue;
                            }
                            else if(item.State == VotingItem.VotingItemState.CHANGED)
                            {
                                node = firstDocument.SelectSingleNode(path+"["+iii+"]");
                                if(node.SelectSingleNode(XPATH_TITLE)!= null)
                                {
                                    foreach(LanguageText lang in item.Title)
                                    {
                                        // The main text is replaced by the text whose ISO matches
                                        // the Title's ISO attribute. Without that attribute every
                                        // language matches in turn and the last one wins: with ENG
                                        // then FRA, the French text becomes the main text.
                                        if((node.SelectSingleNode(XPATH_TITLE).Attributes[XPATH_TRANSLATION_ISO] == null)||
                                            (lang.ISO == node.SelectSingleNode(XPATH_TITLE).Attributes[XPATH_TRANSLATION_ISO].Value))
                                        {
                                            // The TranslationList is taken before InnerText wipes
                                            // the children and appended again afterwards, so the
                                            // nested translations survive the update.
                                            nodeTranslationList = node.SelectSingleNode(XPATH_TITLE + "/" + XPATH_TRANSLATION_LIST);
                                            node.SelectSingleNode(XPATH_TITLE).InnerText = lang.Text;
                                            if(nodeTranslationList != null)
                                            {
                                                node.SelectSingleNode(XPATH_TITLE).AppendChild(nodeTranslationList);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        // Each stored translation is refreshed from the item text
                                        // with the same ISO; languages with no Translation node in
                                        // the file are not added.
                                        foreach(XmlNode nodeIterateTranslation in node.SelectNodes(XPATH_TITLE+"/"+XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                                        {
                                            foreach(LanguageText langIter in item.Title)
                                            {
                                                if(langIter.ISO == nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value)
                                                {
                                                    nodeIterateTranslation.InnerText = langIter.Text;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                if(node.SelectSingleNode(XPATH_COMMENT) != null)
                                {
                                    foreach(LanguageText lang in item.Comment)
                                    {
                                        if((node.SelectSingleNode(XPATH_COMMENT).Attributes[XPATH_TRANSLATION_ISO] == null)||
                                            (lang.ISO == node.SelectSingleNode(XPATH_COMMENT).Attributes[XPATH_TRANSLATION_ISO].Value))
                                        {
                                            // As for the title, the comment's TranslationList is
                                            // kept across the InnerText change.
                                            nodeText = node.SelectSingleNode(XPATH_COMMENT + "/" + XPATH_TRANSLATION_LIST);
                                            node.SelectSingleNode(XPATH_COMMENT).InnerText = lang.Text;
                                            if(nodeText != null)
                                            {
                                                node.SelectSingleNode(XPATH_COMMENT).AppendChild(nodeText);
                                            }
                                        }
                                    }
                                    try
                                    {
                                        foreach(XmlNode nodeIterateTranslation in node.SelectNodes(XPATH_COMMENT+"/"+XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                                        {
                                            foreach(LanguageText langIter in item.Comment)
                                            {
                                                if(langIter.ISO == nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value)
                                                {
                                                    nodeIterateTranslation.InnerText = langIter.Text;
                                                }
                                            }
                                        }
                                    }
                                    catch
                                    {
                                    }
                                }
                                // Option names are updated only for Option nodes whose ID equals
                                // an option's ID; options missing from the file are not added, and
                                // file options missing from the list are left alone. The secret
                                // flag and results below are written only when this OptionList
                                // exists.
                                node = firstDocument.SelectSingleNode(path+"["+iii+"]/"+XPATH_VOTING+"/"+XPATH_OPTIONLIST);
                                if(node != null)
                                {
                                    foreach(VotingOption option in item.OptionList)
                                    {
                                        foreach (XmlNode nodeResStr in node.SelectNodes(XPATH_OPTION)) 
                                        {
                                            if(nodeResStr.Attributes[XPATH_ID].Value == option.ID.ToString())
                                            {
                                                foreach(LanguageText lang in option.Name)
                                                {
                                                    // Name is set from the name whose ISO equals the
                                                    // node's ISO attribute or, when the node has no ISO
                                                    // attribute, from the last name in the list.
                                                    if((nodeResStr.Attributes[XPATH_TRANSLATION_ISO] == null)||
                                                        (lang.ISO == nodeResStr.Attributes[XPATH_TRANSLATION_ISO].Value))
                                                    {
                                                        nodeResStr.Attributes[XPATH_NAME].Value = lang.Text;
                                                    }
                                                }
                                                try
                                                {
                                                    // The translations of every Option node with this ID
                                                    // are then refreshed by matching ISO.
                                                    foreach(XmlNode nodeOptionIter in node.SelectNodes(XPATH_OPTION))
                                                    {
                                                        if(nodeOptionIter.Attributes[XPATH_ID].Value == option.ID.ToString())
                                                        {
                                                            foreach(XmlNode nodeIterateTranslation in nodeOptionIter.SelectNodes(XPATH_TRANSLATION_LIST+"/"+XPATH_TRANSLATION))
                                                            {
                                                                foreach(LanguageText langIter in option.Name)
                                                                {
                                                                    if(langIter.ISO == nodeIterateTranslation.Attributes[XPATH_TRANSLATION_ISO].Value)
                                                                    {
                                                                        nodeIterateTranslation.Attributes[XPATH_NAME].Value = langIter.Text;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                catch
                                                {
                                                }
                                            }
                                        }
                                    }
                                    node = firstDocument.SelectSingleNode(path+"["+iii+"]/"+XPATH_VOTING);
                                    // The secret attribute is added when missing, as it is for
                                    // items built by the NEW branch, and overwritten otherwise.
                                    if (node.Attributes["secret"] == null) 
                                    {
                                        Att = firstDocument.CreateAttribute("secret");
                                        Att.Value = ((item.IsSecret)?"true":"false"); 
                                        node.Attributes.Append(Att);
                                    } 
                                    else 
                                    {
                                        node.Attributes["secret"].Value = ((item.IsSecret)?"true":"false");
                                    }
                                    XmlNode nodeResult;
                                    nodeResult = node.SelectSingleNode(XPATH_RESULTLIST);
                                    // A missing ResultList is created with an empty NumberOfVotes
                                    // attribute, which is filled just below.
                                    if(nodeResult == null)
                                    {
                                        nodeResult = firstDocument.CreateElement(XPATH_RESULTLIST);
                                        Att = firstDocument.CreateAttribute(XPATH_NUMBEROFVOTES);
                                        nodeResult.Attributes.Append(Att);
                                        node.AppendChild(nodeResult);
                                    } 
                                    if (nodeResult.Attributes[XPATH_NUMBEROFVOTES] != null) 
                                    {
                                        nodeResult.Attributes[XPATH_NUMBEROFVOTES].Value = 
                                            item.NumberOfVotes.ToString();
                                    } 
                                    else 
                                    {
                                        nodeResult.Attributes.Append( firstDocument.CreateAttribute(XPATH_NUMBEROFVOTES) );
                                        nodeResult.Attributes[XPATH_NUMBEROFVOTES].Value = 
                                            item.NumberOfVotes.ToString();
                                    }
                                    // maxVotes is the highest option count and the base of the
                                    // normalized percentage; it stays 0 when no option has a
                                    // positive count.
                                    int maxVotes = 0;
                                    foreach (VotingOption votingOption in item.OptionList) 
                                    {
                                        maxVotes = (votingOption.NumberOfVotes > maxVotes) 
                                            ? votingOption.NumberOfVotes 
                                            : maxVotes ;
                                    }
                                    int ii = 1;
                                    foreach (VotingOption votingOption in item.OptionList) 
                                    {
                                        // Integer percentages, truncated. With an item total of 7,
                                        // an option with 3 votes and a highest option of 4,
                                        // percentage is 300/7 = 42 and normalized is 300/4 = 75.
                                        // When the item total is 0 both are 0, even if options
                                        // hold votes.
                                        if(item.NumberOfVotes != 0)
                                        {
                                            percentage = votingOption.NumberOfVotes*100 / item.NumberOfVotes;
                                            if(maxVotes == 0)
                                            {
                                                percentageNormalized = 0;
                                            }
                                            else
                                            {
                                                percentageNormalized = votingOption.NumberOfVotes*100/maxVotes;
                                            }
                                        }
                                        else
                                        {
                                            percentage = 0;
                                            percentageNormalized = 0;
                                        }
                                        // Result entries are matched by position, not ID: the
                                        // ii-th option writes the ii-th Option under ResultList,
                                        // creating it when missing. Entries beyond the option
                                        // count stay in the file. An existing entry must carry all
                                        // five attributes, since each Value is set directly.
                                        XmlNode nodeResultOption = nodeResult.SelectSingleNode("Option["+ii+"]");
                                        if(nodeResultOption == null)
                                        {
                                            nodeResultOption = firstDocument.CreateNode(XmlNodeType.Element, XPATH_OPTION,"");
                                            Att = firstDocument.CreateAttribute(XPATH_ID);
                                            Att.Value = votingOption.ID.ToString(); 
                                            nodeResultOption.Attributes.Append(Att);
                                            Att = firstDocument.CreateAttribute(XPATH_NAME);
                                            Att.Value = votingOption.Name[0].Text;
                                            nodeResultOption.Attributes.Append(Att);
                                            Att = firstDocument.CreateAttribute(XPATH_NUMBEROFVOTES);
                                            Att.Value = votingOption.NumberOfVotes.ToString();
                                            nodeResultOption.Attributes.Append(Att);
                                            Att = firstDocument.CreateAttribute(XPATH_PERCENTAGE);
                                            Att.Value = percentage.ToString(); 
                                            nodeResultOption.Attributes.Append(Att);
                                            Att = firstDocument.CreateAttribute(XPATH_PERCENTAGENORMALIZED);
                                            Att.Value = percentageNormalized.ToString(); 
                                            nodeResultOption.Attributes.Append(Att);
                                            nodeResult.AppendChild(nodeResultOption);
                                        }
                                        else
                                        {
                                            nodeResultOption.Attributes[XPATH_ID].Value = votingOption.ID.ToString();
                                            nodeResultOption.Attributes[XPATH_NAME].Value = votingOption.Name[0].Text;
                                            nodeResultOption.Attributes[XPATH_NUMBEROFVOTES].Value = votingOption.NumberOfVotes.ToString();
                                            nodeResultOption.Attributes[XPATH_PERCENTAGE].Value = percentage.ToString();
                                            nodeResultOption.Attributes[XPATH_PERCENTAGENORMALIZED].Value = percentageNormalized.ToString();
                                        }
                                        // All VotingControl children are removed, last first and
                                        // re-selected each time, so the controls written below
                                        // replace earlier ones instead of adding to them.
                                        for(int iRemove=nodeResultOption.SelectNodes(XPATH_VOTINGCONTROL).Count-1; iRemove>=0; iRemove--) 
                                        {
                                            nodeResultOption.RemoveChild(nodeResultOption.SelectNodes(XPATH_VOTINGCONTROL)[iRemove]); 
                                        }
                                        // Individual controls are written only when requested and
                                        // the item is not secret; for a secret item the removal
                                        // above leaves no per-control data in the file.
                                        if (b_individualVotes && !item.IsSecret)
                                        {
                                            foreach(VotingControl votingControl in votingOption.VotingControlList)
                                            {
                                                XmlElement nodeVotingControl = firstDocument.CreateElement(XPATH_VOTINGCONTROL);
                                                Att = firstDocument.CreateAttribute(XPATH_CONTROLID);
                                                Att.Value = votingControl.ControlID.ToString();
                                                nodeVotingControl.Attributes.Append(Att);
                                                Att = firstDocument.CreateAttribute(XPATH_CONTROLNAME);
                                                Att.Value = votingControl.ControlName;
                                                nodeVotingControl.Attributes.Append(Att);
                                                nodeResultOption.AppendChild(nodeVotingControl);
                                            }
                                        }
                                        ii++;
                                    }
                                }
                                // Only this branch resets the state, so a NEW item ends as IDLE
                                // after passing through it.
                                item.State = VotingItem.VotingItemState.IDLE;
                            }
                        }
                        iii++;
                    }
                    // The document goes back to the same path; nothing is written if any step
                    // above threw.
                    firstDocument.Save(FileName);
                }
                else
                {
                    // Full write path: every item is written whatever its State, including DELETED
                    // ones. The writer uses UTF-16 (Encoding.Unicode) with indentation.
                    writer = new XmlTextWriter(FileName, System.Text.Encoding.Unicode);
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartDocument();
                    // A stylesheet processing instruction naming agenda.xsl follows the XML
                    // declaration; its href is relative, so it refers to a file beside the saved
                    // agenda.
                    writer.WriteRaw("\n<?xml-stylesheet type=\"text/xsl\" href=\"agenda.xsl\"?>");
                    writer.WriteStartElement(XPATH_AGENDA);// Agenda
                    // Languages go first, each with its ISO, display name and flow direction, in
                    // m_languages order; the constructor reads them back in the same order and so
                    // rebuilds the same slot layout.
                    writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                    for(int iIter = 0; iIter < m_languages.Count; iIter++)
                    {
                        writer.WriteStartElement(XPATH_TRANSLATION);
                        writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((Language)m_languages[iIter]).ISO);
                        writer.WriteElementString(XPATH_LANGUAGE_STRING, ((Language)m_languages[iIter]).Text);
                        writer.WriteElementString(XPATH_LANGUAGE_FLOWDIRECTION, ((Language)m_languages[iIter]).FlowDirection);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    // Title and Comment use mixed content: slot 0's text directly inside the
                    // element, then a TranslationList with slots 1 and up, which GetNodeText and
                    // ReadTranslationItem read back.
                    writer.WriteStartElement(XPATH_TITLE);// Title
                    writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)m_title[0]).ISO);
                    writer.WriteString(((LanguageText)m_title[0]).Text);
                    writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                    for(int i=1;i<m_title.Count;i++)
                    {
                        writer.WriteStartElement(XPATH_TRANSLATION);
                        writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)m_title[i]).ISO);
                        writer.WriteString(((LanguageText)m_title[i]).Text);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();// Title
                    writer.WriteStartElement(XPATH_COMMENT);// Comment
                    writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)m_comment[0]).ISO);
                    writer.WriteString(((LanguageText)m_comment[0]).Text);
                    writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                    for(int i=1;i<m_comment.Count;i++)
                    {
                        writer.WriteStartElement(XPATH_TRANSLATION);
                        writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)m_comment[i]).ISO);
                        writer.WriteString(((LanguageText)m_comment[i]).Text);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();

                    writer.WriteEndElement();// Comment
                    // Start and Stop follow Comment, the same place the merge path inserts them.
                    writer.WriteStartElement(XPATH_START);// Start
                    writer.WriteAttributeString(XPATH_DATE, StartDate);
                    writer.WriteAttributeString(XPATH_TIME, StartTime);
                    writer.WriteEndElement();// Start
                    writer.WriteStartElement(XPATH_STOP);// Stop
                    writer.WriteAttributeString(XPATH_DATE, StopDate);
                    writer.WriteAttributeString(XPATH_TIME, StopTime);
                    writer.WriteEndElement();// Stop
                    writer.WriteStartElement(XPATH_ITEMLIST);// ItemList
                    // ii is the 1-based item position, written as the title and comment text when
                    // an item's slot-0 text is null; a third item with no title is written as 3.
                    int ii = 0;
                    foreach (FlexPlugIn.VotingItem item in this) 
                    {
                        writer.WriteStartElement(XPATH_ITEM);// Item
                        ii++;
                        writer.WriteStartElement(XPATH_TITLE);// Title
                        writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)item.m_title[0]).ISO);
                        writer.WriteString(((((LanguageText)item.m_title[0]).Text) != null)?((LanguageText)item.m_title[0]).Text:ii.ToString());
                        writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                        for(int i=1; i<item.m_title.Count; i++)
                        {
                            writer.WriteStartElement(XPATH_TRANSLATION);
                            writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)item.m_title[i]).ISO);
                            writer.WriteString(((LanguageText)item.m_title[i]).Text);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();// Title
                        writer.WriteStartElement(XPATH_COMMENT);// Comment
                        writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)item.m_comment[0]).ISO);
                        writer.WriteString(((((LanguageText)item.m_comment[0]).Text) != null)?((LanguageText)item.m_comment[0]).Text:ii.ToString());
                        writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                        for(int i=1; i < item.m_comment.Count; i++)
                        {
                            writer.WriteStartElement(XPATH_TRANSLATION);
                            writer.WriteAttributeString(XPATH_TRANSLATION_ISO, ((LanguageText)item.m_comment[i]).ISO);
                            writer.WriteString(((LanguageText)item.m_comment[i]).Text);
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();// Comment
                        writer.WriteStartElement(XPATH_VOTING);// Voting
                        // secret is written for every item, as true or false.
                        writer.WriteAttributeString("secret", (item.IsSecret)?"true":"false");
                        if(item.OptionList != null)
                        {
                            writer.WriteStartElement(XPATH_OPTIONLIST);// OptionList
                            foreach (FlexPlugIn.VotingOption option in item.OptionList) 
                            {
                                writer.WriteStartElement(XPATH_OPTION);// Option
                                writer.WriteAttributeString(XPATH_ID, option.ID.ToString());
                                writer.WriteAttributeString(XPATH_NAME, option.Name[0].Text);
                                writer.WriteAttributeString(XPATH_TRANSLATION_ISO, option.Name[0].ISO);
                                writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                                for(int i=1; i<option.Name.Count; i++)
                                {
                                    writer.WriteStartElement(XPATH_TRANSLATION);
                                    writer.WriteAttributeString(XPATH_TRANSLATION_ISO, option.Name[i].ISO);
                                    writer.WriteAttributeString(XPATH_NAME, option.Name[i].Text);
                                    writer.WriteEndElement();
                                }
                                writer.WriteEndElement();
                                writer.WriteEndElement();// Option
                            }
                            writer.WriteEndElement();// OptionList
                        }
                        // The result block uses the same percentage rule as the merge path: with
                        // an item total of 10 and option counts 6 and 4, percentages are 60 and 40
                        // and normalized values 100 and 66.
                        writer.WriteStartElement(XPATH_RESULTLIST);
                        writer.WriteAttributeString(XPATH_NUMBEROFVOTES, item.NumberOfVotes.ToString());
                        int maxVotes = 0;
                        foreach (VotingOption votingOption in item.OptionList) 
                        {
                            maxVotes = (votingOption.NumberOfVotes > maxVotes) 
                                ? votingOption.NumberOfVotes 
                                : maxVotes ;
                        }
                        foreach (VotingOption votingOption in item.OptionList) 
                        {
                            if(item.NumberOfVotes != 0)
                            {
                                percentage = votingOption.NumberOfVotes*100/item.NumberOfVotes;
                                if(maxVotes == 0)
                                {
                                    percentageNormalized = 0;
                                }
                                else
                                {
                                    percentageNormalized = votingOption.NumberOfVotes*100/maxVotes;
                                }
                            }
                            else
                            {
                                percentage = 0;
                                percentageNormalized = 0;
                            }
                            // Each result entry carries ID, ISO, Name, the vote count and both
                            // percentages, then the option's translations and, when allowed, its
                            // voting controls; the constructor reads back only ID, NumberOfVotes
                            // and the control IDs.
                            writer.WriteStartElement(XPATH_OPTION);
                            writer.WriteAttributeString(XPATH_ID, votingOption.ID.ToString());
                            writer.WriteAttributeString(XPATH_TRANSLATION_ISO, votingOption.Name[0].ISO);
                            writer.WriteAttributeString(XPATH_NAME, votingOption.Name[0].Text);
                            writer.WriteAttributeString(XPATH_NUMBEROFVOTES, votingOption.NumberOfVotes.ToString());
                            writer.WriteAttributeString(XPATH_PERCENTAGE, percentage.ToString());
                            writer.WriteAttributeString(XPATH_PERCENTAGENORMALIZED, percentageNormalized.ToString());
                            writer.WriteStartElement(XPATH_TRANSLATION_LIST);
                            for(int i=1; i<votingOption.Name.Count; i++)
                            {
                                writer.WriteStartElement(XPATH_TRANSLATION);
                                writer.WriteAttributeString(XPATH_TRANSLATION_ISO, votingOption.Name[i].ISO);
                                writer.WriteAttributeString(XPATH_NAME, votingOption.Name[i].Text);
                                writer.WriteEndElement();
                            }
                            writer.WriteEndElement();
                            if (b_individualVotes && !item.IsSecret)
                            {
                                foreach(VotingControl votingControl in votingOption.VotingControlList)
                                {
                                    writer.WriteStartElement(XPATH_VOTINGCONTROL);
                                    writer.WriteAttributeString(XPATH_CONTROLID, votingControl.ControlID.ToString());
                                    writer.WriteAttributeString(XPATH_CONTROLNAME, votingControl.ControlName);
                                    writer.WriteEndElement();
                                }
                            }
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                        writer.WriteEndElement();// Voting
                        writer.WriteEndElement();// Item
                        // Written like the merge above, the item is now in the file as it is.
                        item.State = VotingItem.VotingItemState.IDLE;
                    }
                    writer.WriteEndElement();// ItemList
                    writer.WriteEndElement();// Agenda
                    // Close flushes the writer and releases the file.
                    writer.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
	
        /// <summary>
        /// Reads the saved file's bytes, Base64-encodes them and replaces every '=' padding
        /// character with the literal text shown, caching the result in m_fileData. Returns null
        /// when the file does not exist. Base64 uses '=' only as trailing padding, so at most two
        /// characters are replaced.
        /// </summary>
        public String GetFileData()
        {
            try
            {
                m_fileData = null;
                if( File.Exists(m_fileName) )
                {
                    // open file for binary reading
                    FileStream stream=new FileStream(m_fileName, FileMode.Open);
					if( stream != null)
					{
						// allocated requried space
						byte[] b=new byte[stream.Length];
						// read file
						stream.Read(b, 0, (int)stream.Length);
						// convert to base64 format string
						m_fileData=Convert.ToBase64String(b).Replace("=", "&#61;");
						// close stream
						stream.Close();
					}
                }
                return m_fileData;
            }
            catch( Exception e )
            {
                throw e;
            }
        }
		
        /// <summary>
        /// Compares results with another agenda item by item, pairing items by position. Returns -1
        /// when the item counts differ, 0 when IsEqual gives 0 for every pair, and otherwise 100
        /// times the first nonzero IsEqual value, so a result of 2 gives 200.
        /// </summary>
        public int CompairVotingResults(FlexPlugIn.VotingAgenda agenda)
        {
            try
            {
                if(Count != agenda.Count)
                {
                    // -1 cannot collide with the other results, which are 0 or multiples of 100.
                    return -1;
                }
                int diff;
                for(int i = 0; i < Count; i ++)
                {
                    diff = ((VotingItem)this[i]).IsEqual((VotingItem)agenda[i]);
                    if(diff != 0)
                    {
                        return 100*diff;
                    }
                }
            }
            catch(Exception e)
            {
                throw e;
            }
            return 0;
        }

        public void AppendItem(String title, String comment, String votingOptions)
        {
        }
    } // END: public class VotingAgenda
}
