/*
 * Holds a colour option keyed by either a numeric ID or a name, with the colour stored as a
 * "#RRGGBB" string, and builds such strings from given or random channel values; instances cannot
 * change after construction.
 */
namespace FlexPlugIn
{
    using System;
    
    public class OptionColor
    {
        private int m_id;
        private string m_name;
        private string m_color;
        
        public int ID
        {
            get
            {
                return this.m_id;
            }
        }
        
        public string Name
        {
            get
            {
                return this.m_name;
            }
        }
        
        public string Color
        {
            get
            {
                return this.m_color;
            }
        }
        
        public OptionColor(int id, string color)
        {
            this.m_id = id;
            // Name stays null for ID-keyed options, so a name lookup never matches them.
            this.m_name = null;
            this.m_color = color;
        }
        
        public OptionColor(string name, string color)
        {
            // A name-keyed option gets ID -1, so a lookup by ID -1 can match it.
            this.m_id = -1;
            this.m_name = name;
            this.m_color = color;
        }

        /// <summary>
        /// Each byte becomes two uppercase hex digits, and PadLeft supplies the leading zero below
        /// 16; for example (10, 255, 0) gives "#0AFF00".
        /// </summary>
        public static string CreateOptionColor(byte r, byte g, byte b)
        {
            try
            {
                string _color = "#";
                
                _color += r.ToString("X").PadLeft(2, '0');
                _color += g.ToString("X").PadLeft(2, '0');
                _color += b.ToString("X").PadLeft(2, '0');
                
                return _color;
            }
            catch
            {
            }
            
            return "#FFFFFF";
        }
        
        public static string CreateRandomOptionColor()
        {
            Random cr = new Random();
            
            try
            {
                string _color = "#";
                
                // Random.Next(0, 255) excludes 255, so each channel is 0 to 254 and never "FF";
                // the two 10 ms sleeps make each call block at least about 20 ms.
                _color += cr.Next(0, 255).ToString("X").PadLeft(2, '0');
                System.Threading.Thread.Sleep(10);
                _color += cr.Next(0, 255).ToString("X").PadLeft(2, '0');
                System.Threading.Thread.Sleep(10);
                _color += cr.Next(0, 255).ToString("X").PadLeft(2, '0');
                
                return _color;
            }
            catch
            {
            }
            
            return "#FFFFFF";
        }
    }
}
