using System;
using System.Collections;

namespace tccp
{
    #region TCCP communiaction Event Classes

    /// <summary>
    /// Carries one outgoing data string, which is fixed at construction.
    /// </summary>
    public class OnSendDataEventArgs : EventArgs
    {
        private string m_data;
        public string Data { get { return m_data; } }

        public OnSendDataEventArgs( string data )
        {
            m_data = data;
        }

    }
    #endregion
    #region Basic Classes

    /// <summary>
    /// A single name/value pair. Either part may be null, for example when the list creates a
    /// parameter on lookup.
    /// </summary>
    public class TCCPParam
    {
        string m_name, m_value;

        public string Name { get { return m_name; } set { m_name = value; } }
        public string Value { get { return m_value; } set { m_value = value; } }

        public TCCPParam( string name, string value )
        {
            m_name = name;
            m_value = value;
        }
    }

    /// <summary>
    /// A list to handle collections of parameter
    /// </summary>
    public class TCCPParamList : ArrayList
    {
        /// <summary>
        /// Defaults to false, so lookups of unknown names return null unless a caller enables
        /// auto-creation.
        /// </summary>
        bool m_b_createNewParameterIfNonExistant;
        /// <summary>
        /// Controls whether a name lookup that misses adds an empty parameter instead of returning
        /// null.
        /// </summary>
        public bool CreateNewParameterIfNonExistant
        {
            get { return m_b_createNewParameterIfNonExistant; }
            set { m_b_createNewParameterIfNonExistant = value; }
        }
        /// <summary>
        /// empty list
        /// </summary>
        public TCCPParamList() { }

        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name, string value )
        {
            Add( new TCCPParam( name, value ) );
        }
        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name1, string value1, string name2, string value2 )
        {
            Add( new TCCPParam( name1, value1 ) );
            Add( new TCCPParam( name2, value2 ) );
        }
        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name1, string value1, string name2, string value2, string name3, string value3 )
        {
            Add( new TCCPParam( name1, value1 ) );
            Add( new TCCPParam( name2, value2 ) );
            Add( new TCCPParam( name3, value3 ) );
        }
        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name1, string value1, string name2, string value2, string name3, string value3, string name4, string value4 )
        {
            Add( new TCCPParam( name1, value1 ) );
            Add( new TCCPParam( name2, value2 ) );
            Add( new TCCPParam( name3, value3 ) );
            Add( new TCCPParam( name4, value4 ) );
        }
        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name1, string value1, string name2, string value2, string name3, string value3, string name4, string value4, string name5, string value5 )
        {
            Add( new TCCPParam( name1, value1 ) );
            Add( new TCCPParam( name2, value2 ) );
            Add( new TCCPParam( name3, value3 ) );
            Add( new TCCPParam( name4, value4 ) );
            Add( new TCCPParam( name5, value5 ) );
        }
        /// <summary>
        /// filled list
        /// </summary>
        public TCCPParamList( string name1, string value1, string name2, string value2, string name3, string value3, string name4, string value4, string name5, string value5, string name6, string value6 )
        {
            Add( new TCCPParam( name1, value1 ) );
            Add( new TCCPParam( name2, value2 ) );
            Add( new TCCPParam( name3, value3 ) );
            Add( new TCCPParam( name4, value4 ) );
            Add( new TCCPParam( name5, value5 ) );
            Add( new TCCPParam( name6, value6 ) );
        }

        /// <summary>
        /// return TCCP parameter by name
        /// </summary>
        public TCCPParam this[string name]
        {
            get
            {
                try
                {
                    foreach ( TCCPParam p in this )
                    {
                        if ( name == p.Name )
                        {
                            return p;
                        }
                    }
                }
                catch ( Exception ex )
                {
                    throw ex;
                }
                // The first parameter with a matching name wins, because duplicates are allowed by
                // the plain Add. The comparison is ordinal and case-sensitive.
                if ( !CreateNewParameterIfNonExistant )
                {
                    return null;
                }
                else
                {
                    // With CreateNewParameterIfNonExistant set, a lookup miss appends a new
                    // parameter with a null value. Reading a name therefore changes the list and
                    // never returns null.
                    return Add( name, null );
                }
            }
        }


        /// <summary>
        /// add additional parameter to the list
        /// </summary>
        public TCCPParam Add( string name, string value, bool b_has2BeUnique, bool b_overwriteIfNotUnique )
        {
            try
            {
                // The uniqueness check goes through the indexer with auto-creation switched off
                // for the lookup.
                bool b_create = m_b_createNewParameterIfNonExistant;
                m_b_createNewParameterIfNonExistant = false;
                TCCPParam existing = b_has2BeUnique ? this[name] : null;
                m_b_createNewParameterIfNonExistant = b_create;
                if ( existing == null )
                {
                    TCCPParam pa = new TCCPParam( name, value );
                    Add( pa );
                    return pa;
                }
                else
                {
                    if ( b_overwriteIfNotUnique )
                    {
                        existing.Value = value;
                    }
                    // With a duplicate name and no overwrite, the existing parameter is returned
                    // unchanged and nothing is added.
                    return existing;
                }
            }
            catch
            {
            }
            // Any exception in the lookup or insertion ends up here and yields null instead of
            // propagating.
            return null;
        }


        public TCCPParam Add( string name, string value )
        {
            try
            {
                // Appends without a uniqueness check, so the same name can appear several times.
                return Add( name, value, false, false );
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns def only when the name is missing or the lookup fails. An existing parameter
        /// with a null value returns null, not def.
        /// </summary>
        public string GetValue( string name, string def )
        {
            try
            {
                TCCPParam par = this[name];
                if ( par != null )
                {
                    return par.Value;
                }
            }
            catch
            {
            }
            return def;
        }
    }
    #endregion
    #region TCCPPacket management

    /// <summary>
    /// Handels TCCPPacketHeader
    /// </summary>
    public class TCCPPacketHeader
    {
        private int m_protocolID;
        /// <summary>
        /// get or sets the current TCCP protocol
        /// </summary>
        public int ProtocolID { get { return m_protocolID; } set { m_protocolID = value; } }
        private string m_type;
        /// <summary>
        /// Getor sets the packet type
        /// </summary>
        public string Type { get { return m_type; } set { m_type = value; } }
        /// <summary>
        /// Whether this packet is a reply on a request
        /// </summary>
        public bool IsReply { get { return ( m_type == "rep" || m_type == "ren" || m_type == "reo" ); } }
        private int m_id;
        /// <summary>
        /// gets or sets the packet ID
        /// </summary>
        public int ID { get { return m_id; } set { m_id = value; } }
        private BODY_TYPE m_bodyType;
        /// <summary>
        /// gets or sets the packet body type --> how the body is encoded
        /// </summary>
        public BODY_TYPE BodyType { get { return m_bodyType; } set { m_bodyType = value; } }
        private int m_qos;
        /// <summary>
        /// gets or sets the packet quality of service (how frequently it is to be sent)
        /// </summary>
        public int QOS { get { return m_qos; } set { m_qos = value; } }

        /// <summary>
        /// ProtocolID is not a constructor argument and starts at 0 until it is set.
        /// </summary>
        public TCCPPacketHeader( string type, int id, BODY_TYPE bodyType, int qos )
        {
            m_type = type;
            m_id = id;
            m_bodyType = bodyType;
            m_qos = qos;
        }
    }
    /// <summary>
    /// Handles a TCCPPacket
    /// </summary>
    public class TCCPPacket
    {
        /// <summary>
        /// stores the TCCPPacketHeader of the packet
        /// </summary>
        private TCCPPacketHeader m_header;
        public TCCPPacketHeader Header { get { return m_header; } }
        /// <summary>
        /// stores the body string of the packet
        /// </summary>
        private string m_bodyString;
        public string BodyString { get { return m_bodyString; } }
        bool m_b_isValid;
        public bool IsValid { get { return m_b_isValid; } }

        /// <summary>
        /// Parses a protocol-1 packet string. The header starts as "xxx", ID 0, UNSPECIFIED, QOS 0,
        /// and IsValid stays false on any early return or exception, so callers should check
        /// IsValid before trusting the header. Any other protocolID leaves the packet invalid.
        /// Example: "01:rep0042013:hello" gives ID 42, body type 1, QOS 3 and body "hello".
        /// </summary>
        public TCCPPacket( string packetString, int protocolID )
        {
            try
            {
                m_header = new TCCPPacketHeader( "xxx", 0, BODY_TYPE.UNSPECIFIED, 0 );
                int bodyStart, i, val;

                // hecks for protocol version 1 only
                // --------------------------------------
                if ( protocolID == 1 )
                {
                    // with protocol version 1 the core packet must has at least 6 charakter
                    if ( packetString.Length < 6 ) return;
                    // after 2 charakter a double point must follow
                    if ( packetString[2] != ':' ) return;
                    // set version number
                    int.TryParse( packetString.Substring( 0, 2 ), out i );
                    m_header.ProtocolID = i;
                    // The two leading digits must equal the requested protocol. A non-numeric
                    // prefix parses as 0 and is rejected here.
                    if ( m_header.ProtocolID != protocolID ) return;
                    // get the type from bytes 3, 4 and 5
                    m_header.Type = packetString.Substring( 3, 3 );
                    
                    // find out where the body starts
                    bodyStart = 5 + packetString.Substring( 5 ).IndexOf( ':' );
                    // if we find the next double point, the body starts after it
                    if ( bodyStart >= 5 )
                    {
                        // Substring(5) returns -1 when there is no colon, so bodyStart becomes 4
                        // and fails the check above. Otherwise it points at the colon, and the
                        // increment moves it to the first body character. In the example the colon
                        // is at 13, so the body starts at 14.
                        bodyStart++;
                        // extract from there the body string
                        m_bodyString = packetString.Substring( bodyStart );
                    }
                    else
                    {
                        // no double point found -->
                        // we can assume that the packet has no body at all
                        bodyStart = packetString.Length + 1;
                    }
                    // from here we can extract the header info
                    // ------------------------------------------
                    // header format :
                    // [HeaderSize][Type][Id][BodyType][QOS][Body]

                    // we don't have an ID, bodyType or QOS packet:
                    if ( bodyStart <= 7 )
                    {
                        // do nothing anymore
                    }
                    // we don't have an bodyType or QOS packet:
                    else if ( bodyStart <= 11 )
                    {
                        // from byte 6 we can get the ID
                        int.TryParse( packetString.Substring( 6, 4 ), out val );
                        // A colon at index 7 to 9 still reads four characters from index 6. A
                        // failed parse leaves 0, and a string shorter than 10 throws, which leaves
                        // the packet invalid.
                        m_header.ID = val;
                    }
                    // we don't have an QOS packet:
                    else if ( bodyStart <= 13 )
                    {
                        // from byte 6 we can get the ID
                        int.TryParse( packetString.Substring( 6, 4 ), out val );
                        m_header.ID = val;
                        // and from byte 10 the bodyType
                        int.TryParse( packetString.Substring( 10, 2 ), out val );
                        // The two characters at 10 and 11 are cast to BODY_TYPE without a range
                        // check, so an undefined number is kept as is.
                        m_header.BodyType = (BODY_TYPE)val;
                    }
                    // we have everything:
                    else
                    {
                        // from byte 6 we can get the ID
                        int.TryParse( packetString.Substring( 6, 4 ), out val );
                        m_header.ID = val;
                        // and from byte 10 the bodyType
                        int.TryParse( packetString.Substring( 10, 2 ), out val );
                        m_header.BodyType = (BODY_TYPE)val;
                        // at byte 12 we find the quality of service
                        int.TryParse( packetString.Substring( 12, 1 ), out val );
                        // Only one digit is read for QOS. Any further header characters before the
                        // colon are ignored.
                        m_header.QOS = val;
                    }

                    // mark as valid
                    m_b_isValid = true;
                }


            }
            catch ( Exception )
            {
            }
        }

        /// <summary>
        /// Assumes Type is not null. QOS is written out but BodyType is not, and a packet without a
        /// body shows an empty Body.
        /// </summary>
        public override string ToString()
        {
            // Appending to a null string treats it as empty, so the result starts with
            // "ProtocolID=".
            string str = null;
            str += "ProtocolID=" + m_header.ProtocolID.ToString() + ",";
            str += "Type=" + m_header.Type.ToString() + ",";
            str += "ID=" + m_header.ID.ToString() + ",";
            str += "QOS=" + m_header.QOS.ToString() + ",";
            str += "Body=" + BodyString;
            return str;
        }
    }

    public class TCCPIdentification
    {
        public string Type { get { return m_type; } set { m_type = value; } }
        public string Name { get { return m_name; } set { m_name = value; } }
        public string Info { get { return m_info; } set { m_info = value; } }
        public string VPR { get { return m_vpr; } set { m_vpr = value; } }
        public string VAP { get { return m_vap; } set { m_vap = value; } }
        public string VER { get { return m_ver; } set { m_ver = value; } }

        private string m_type, m_name, m_info, m_vpr, m_vap, m_ver;
        

        public TCCPIdentification( string type, string name, string info, string vpr, string vap, string ver )
        {
            m_vpr = vpr;
            m_vap = vap;
            m_ver = ver;
            m_type = type;
            m_name = name;
            m_info = info;
        }

        /// <summary>
        /// Overwrites all six fields of idy. The strings are shared, not cloned, and idy must not
        /// be null.
        /// </summary>
        public void CopyTo( TCCPIdentification idy )
        {
            idy.VPR = m_vpr;
            idy.VAP = m_vap;
            idy.VER = m_ver;
            idy.Type = m_type;
            idy.Name = m_name;
            idy.Info = m_info;
        }
    }
    #endregion
}
