/*
 * Keeps Port objects in an untyped ArrayList and adds a typed Add, a bounds-checked indexer and
 * lookups by port number or ID. An index out of range returns null on read and is ignored on write
 * instead of throwing. Exceptions raised inside these members go to the IMatrix given to the
 * constructor through its Error method, and the member then returns null or does nothing. Each
 * Port has a fixed ID, number and name, and a user data object and background colour that can be
 * changed.
 */
namespace ralririx.src {
    using System.Collections;
    using System.Drawing;

    public class PortList : ArrayList {
        /// <summary>
        /// Receives every exception caught by the indexer and the lookups.
        /// </summary>
        private IMatrix m_iMatrix;

        public PortList (IMatrix iMatrix){
            m_iMatrix = iMatrix;
        }

        /// <summary>
        /// Builds the Port, then appends it, so the caller gets the stored instance back.
        /// </summary>
        public Port Add (int id, int portNumber, string name, object userData) {
            Port p = new Port(id, portNumber, name, userData);
            base.Add(p);
            return p;
        }
        
        /// <summary>
        /// Hides the ArrayList indexer, so reads through a PortList come back typed as Port.
        /// </summary>
        public new Port this [int index] {
            get {
                try {
                    if (index < 0 || index >= Count) {
                        return null;
                    } else {
                        // The cast fails if a non-Port was added through the base Add(object); the
                        // catch then reports it and the getter returns null.
                        return (Port)base[index];
                    }
                } catch (System.Exception e) {
                    m_iMatrix.Error(e);
                }
                return null;
            }
            set {
                try {
                    if (index < 0 || index >= Count) {
                        // A write at an out-of-range index is dropped without any error, so the
                        // list never grows this way.
                        return;
                    } else {
                        base[index] = value;
                    }
                } catch (System.Exception e) {
                    m_iMatrix.Error(e);
                }
            }
        }
        
        public Port GetPortByNumber (int portNumber) {
            try {
                // A linear scan that returns the first match, so if two ports share a number the
                // later one is never found.
                foreach (Port port in this) {
                    if (portNumber == port.PortNumber) {
                        return port;
                    }
                }
            } catch (System.Exception e) {
                m_iMatrix.Error(e);
            }
            return null;
        }

        public Port GetPortByID (int id) {
            try {
                foreach (Port port in this) {
                    if (id == port.ID) {
                        return port;
                    }
                }
            } catch (System.Exception e) {
                m_iMatrix.Error(e);
            }
            return null;
        }
    }
    
    public class Port {
        private int m_id;
        private int m_portNumber;
        private string m_name;
        private object m_userData;
        private Color m_backgroundColor;
        
        public int ID {
            get {
                return m_id;
            }
        }

        public int PortNumber {
            get {
                return m_portNumber;
            }
        }
        
        public string Name {
            get {
                return m_name;
            }
        }

        public object UserData {
            get {
                return m_userData;
            }
            set {
                m_userData = value;
            }
        }
        
        public Color BackgroundColor {
            get {
                return m_backgroundColor;
            }
            set {
                m_backgroundColor = value;
            }
        }

        /// <summary>
        /// The background colour is not set here, so it starts as the default Color until assigned.
        /// </summary>
        public Port (int id, int portNumber, string name, object userData) {
            m_id = id;
            m_portNumber = portNumber;
            m_name = name;
            m_userData = userData;
        }
    }
}
