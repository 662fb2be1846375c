using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace LewisWrap
{
    public enum ZALROREN_BOOL : int
    {
        ZALROREN_FALSE = 0,
        ZALROREN_TRUE = 1
    }

    /// <summary>
    /// The C stream type behind LewisWrap.m_p_file; the request processor writes no file.
    /// </summary>
    public struct _iobuf
    {
    }

    /// <summary>
    /// Ties an engine instance to the wrapper whose callbacks it calls: wrap is a GCHandle of the LewisWrap.
    /// </summary>
    public struct LewisHook
    {
        public IntPtr wrap;
    }

    /// <summary>
    /// One engine instance: its hook and the bytes of the request received so far.
    /// </summary>
    public unsafe struct _LEWIS_INST
    {
        public LewisHook* p_hook;
        public byte* p_request;
        public Int32 requestLen;
    }

    /// <summary>
    /// The request processor of a connection. It collects the bytes of an HTTP request until its header
    /// is complete, passes the query parameters to the set-parameter callback, runs "/script/..." requests
    /// through the script callback, and answers a file through the send callbacks with a header. Text
    /// pages (.shtml, .shtm, or every file when all file types are parsed) have their
    /// &lt;!--#echo var="tag" --&gt; tags replaced through the SHTML callback. The result is
    /// ZALROREN_TRUE when the request was answered and the connection can be closed.
    /// </summary>
    public static unsafe class NativeMethods
    {
        // The wrapper reads every text it is handed with Marshal.PtrToStringAnsi, in the platform's
        // ANSI encoding (UTF-8 under Mono). A page and a reply are byte strings, one char a byte, as
        // the plug-in reads its files and sends its text.
        static readonly Encoding s_ansi = Encoding.Default;
        static readonly Encoding s_latin1 = Encoding.GetEncoding(28591);
        static readonly Regex s_shtmlTag = new Regex("<!--#echo\\s+var=\"([^\"]*)\"\\s*-->");

        public static _LEWIS_INST* lewis_create(LewisHook* p_hook)
        {
            _LEWIS_INST* p_lewis = (_LEWIS_INST*)Marshal.AllocHGlobal(sizeof(_LEWIS_INST));
            p_lewis->p_hook = p_hook;
            p_lewis->p_request = null;
            p_lewis->requestLen = 0;
            return p_lewis;
        }

        public static void lewis_destroy(_LEWIS_INST* p_lewis)
        {
            if (null != p_lewis->p_request)
                Marshal.FreeHGlobal((IntPtr)p_lewis->p_request);
            Marshal.FreeHGlobal((IntPtr)p_lewis);
        }

        public static ZALROREN_BOOL lewis_process(_LEWIS_INST* p_lewis, void* p_data, Int32 dataLen, ZALROREN_BOOL b_parseAllFileTypes)
        {
            p_lewis->p_request = (byte*)(null == p_lewis->p_request
                ? Marshal.AllocHGlobal(p_lewis->requestLen + dataLen)
                : Marshal.ReAllocHGlobal((IntPtr)p_lewis->p_request, (IntPtr)(p_lewis->requestLen + dataLen)));
            Buffer.MemoryCopy(p_data, p_lewis->p_request + p_lewis->requestLen, dataLen, dataLen);
            p_lewis->requestLen += dataLen;

            string request = s_ansi.GetString(p_lewis->p_request, p_lewis->requestLen);
            if (request.IndexOf("\r\n\r\n") < 0 && request.IndexOf("\n\n") < 0)
                return ZALROREN_BOOL.ZALROREN_FALSE;    // the header is not complete yet
            p_lewis->requestLen = 0;

            LewisWrap wrap = (LewisWrap)GCHandle.FromIntPtr(p_lewis->p_hook->wrap).Target;
            string[] requestLine = request.Substring(0, request.IndexOf('\n')).Trim().Split(' ');
            Trace(wrap, "Request: " + string.Join(" ", requestLine));
            if (requestLine.Length < 2 || requestLine[1].Length == 0 || requestLine[1][0] != '/')
            {
                SendText(wrap, "HTTP/1.0 400 Bad Request\r\nContent-Length: 0\r\n\r\n");
                return ZALROREN_BOOL.ZALROREN_TRUE;
            }

            string path = requestLine[1];
            int queryIndex = path.IndexOf('?');
            if (queryIndex >= 0)
            {
                foreach (string pair in path.Substring(queryIndex + 1).Split('&'))
                {
                    if (pair.Length == 0)
                        continue;
                    int equalIndex = pair.IndexOf('=');
                    byte[] name = Bytes(Decode(equalIndex < 0 ? pair : pair.Substring(0, equalIndex)));
                    byte[] value = Bytes(Decode(equalIndex < 0 ? "" : pair.Substring(equalIndex + 1)));
                    fixed (byte* p_name = name)
                    fixed (byte* p_value = value)
                        wrap.CbSetParam((sbyte*)p_name, name.Length, (sbyte*)p_value, value.Length);
                }
                path = path.Substring(0, queryIndex);
            }
            path = Decode(path);

            if (path.StartsWith("/script/"))
            {
                byte[] script = Bytes(path.Substring("/script/".Length));
                fixed (byte* p_script = script)
                    wrap.CbScript((sbyte*)p_script, script.Length);
                SendText(wrap, "HTTP/1.0 204 No Content\r\n\r\n");
                return ZALROREN_BOOL.ZALROREN_TRUE;
            }

            if (path.EndsWith("/"))
                path += "index.html";
            string extension = Path.GetExtension(path).ToLowerInvariant();
            byte[] fileName = Bytes(path);
            fixed (byte* p_fileName = fileName)
            {
                UInt32 length = wrap.CbGetFileLength((sbyte*)p_fileName, fileName.Length);
                if (0 == length)
                {
                    Trace(wrap, "Not found: " + path);
                    SendText(wrap, "HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\n\r\n");
                }
                else if (extension == ".shtml" || extension == ".shtm" || ZALROREN_BOOL.ZALROREN_FALSE != b_parseAllFileTypes)
                {
                    string text = wrap.CbGetFileText((sbyte*)p_fileName, fileName.Length) ?? "";
                    text = s_shtmlTag.Replace(text, delegate (Match match)
                    {
                        byte[] tag = s_latin1.GetBytes(match.Groups[1].Value);
                        fixed (byte* p_tag = tag)
                            return s_latin1.GetString(Bytes(wrap.CbSHTML((sbyte*)p_tag, tag.Length) ?? ""));
                    });
                    SendText(wrap, Header(extension, text.Length) + text);
                }
                else if (ZALROREN_BOOL.ZALROREN_FALSE != SendText(wrap, Header(extension, (long)length)))
                {
                    wrap.CbSendFile((sbyte*)p_fileName, fileName.Length, ZALROREN_BOOL.ZALROREN_FALSE);
                }
            }

            return ZALROREN_BOOL.ZALROREN_TRUE;
        }

        static string Decode(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }

        static byte[] Bytes(string text)
        {
            return s_ansi.GetBytes(text);
        }

        static string Header(string extension, long length)
        {
            string contentType;
            switch (extension)
            {
                case ".html": case ".htm": case ".shtml": case ".shtm": contentType = "text/html"; break;
                case ".txt": contentType = "text/plain"; break;
                case ".css": contentType = "text/css"; break;
                case ".js": contentType = "application/javascript"; break;
                case ".png": contentType = "image/png"; break;
                case ".gif": contentType = "image/gif"; break;
                case ".jpg": case ".jpeg": contentType = "image/jpeg"; break;
                default: contentType = "application/octet-stream"; break;
            }
            return "HTTP/1.0 200 OK\r\nContent-Type: " + contentType + "\r\nContent-Length: " + length + "\r\n\r\n";
        }

        static void Trace(LewisWrap wrap, string trace)
        {
            fixed (byte* p_trace = Bytes(trace + "\0"))
                wrap.CbLewisTrace((sbyte*)p_trace);
        }

        static ZALROREN_BOOL SendText(LewisWrap wrap, string text)
        {
            byte[] bytes = Bytes(text);
            fixed (byte* p_text = bytes)
                return wrap.CbSendText((sbyte*)p_text, bytes.Length);
        }
    }
}
