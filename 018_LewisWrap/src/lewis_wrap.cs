/*
 * Wraps one native engine instance and turns its raw callbacks into calls on managed handler
 * delegates. The constructor stores the handlers. It allocates an unmanaged hook whose wrap field
 * holds a weak GCHandle to this wrapper, then passes that hook to lewis_create. Process hands a
 * caller's buffer to the native engine. Each Cb method turns an ANSI pointer and length into a
 * string, calls the matching handler and maps its bool back to ZALROREN_BOOL. Dispose and the
 * finalizer share one cleanup path, which destroys the instance, then frees the handle and the
 * hook, and runs only once.
 */
using System;
using System.Runtime.InteropServices;

namespace LewisWrap
{
    /// <summary>
    /// Wraps one native engine instance and relays its callbacks to handler delegates. Each
    /// callback reports ZALROREN_FALSE, or 0 for a length, when no handler is set.
    /// </summary>
    public class LewisWrap : IDisposable
    {
        public unsafe _iobuf* m_p_file;

        /// <summary>
        /// Native instance returned by lewis_create. Process checks it for null, and Dispose checks
        /// it so cleanup runs at most once.
        /// </summary>
        unsafe _LEWIS_INST * m_p_lewis;
        /// <summary>
        /// Unmanaged block of sizeof(LewisHook) bytes, owned by this wrapper and freed in Dispose.
        /// Its wrap field is the only link from the native side back to this object.
        /// </summary>
        unsafe LewisHook* m_p_lewisHook;

        /// <summary>
        /// Handlers are kept exactly as passed, and any may be null. The callbacks read these
        /// fields on every call.
        /// </summary>
        DelegateLewisTrace m_p_delegateLewisTrace;
        DelegateLewisSetParam m_p_delegateLewisSetParam;
        DelegateLewisSendFile m_p_delegateLewisSendFile;
        DelegateLewisSendText m_p_delegateLewisSendText;
        DelegateLewisGetFileLength m_p_delegateLewisGetFileLength;
        DelegateLewisGetFileText m_p_delegateLewisGetFileText;
        DelegateLewisClose m_p_delegateLewisClose;
        DelegateLewisScript m_p_delegateLewisScript;
        DelegateLewisSHTML m_p_delegateLewisSHTML;

        public unsafe LewisWrap(DelegateLewisTrace p_delegateLewisTrace, DelegateLewisSetParam p_delegateLewisSetParam,
                                DelegateLewisSendFile p_delegateLewisSendFile, DelegateLewisSendText p_delegateLewisSendText,
                                DelegateLewisGetFileLength p_delegateLewisGetFileLength, DelegateLewisGetFileText p_delegateLewisGetFileText,
                                DelegateLewisClose p_delegateLewisClose, DelegateLewisScript p_delegateLewisScript,
                                DelegateLewisSHTML p_delegateLewisSHTML)
        {
            this.m_p_delegateLewisTrace = p_delegateLewisTrace;
            this.m_p_delegateLewisSetParam = p_delegateLewisSetParam;
            this.m_p_delegateLewisSendFile = p_delegateLewisSendFile;
            this.m_p_delegateLewisSendText = p_delegateLewisSendText;
            this.m_p_delegateLewisGetFileLength = p_delegateLewisGetFileLength;
            this.m_p_delegateLewisGetFileText = p_delegateLewisGetFileText;
            this.m_p_delegateLewisClose = p_delegateLewisClose;
            this.m_p_delegateLewisScript = p_delegateLewisScript;
            this.m_p_delegateLewisSHTML = p_delegateLewisSHTML;

            // AllocHGlobal memory is never moved by the garbage collector, so the pointer handed
            // to native code stays valid until FreeHGlobal.
            this.m_p_lewisHook = (LewisHook*)Marshal.AllocHGlobal(sizeof(LewisHook));
            // A weak handle does not root the wrapper, so an undisposed instance can still be
            // collected and finalized, which runs the cleanup. The hook is filled before
            // lewis_create sees it.
            this.m_p_lewisHook->wrap = GCHandle.ToIntPtr(GCHandle.Alloc(this, GCHandleType.Weak));
            this.m_p_lewis = NativeMethods.lewis_create(this.m_p_lewisHook);
        }

        ~LewisWrap()
        {
            // Runs the same cleanup as Dispose(), because Dispose(bool) never reads its argument.
            this.Dispose(false);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Process(void* p_data, Int32 dataLen, [MarshalAs(UnmanagedType.U1)] bool b_parseAllFileTypes)
        {
            // Null after Dispose, or if lewis_create returned null. In that case false is returned
            // without calling native code.
            _LEWIS_INST* p_lewis = this.m_p_lewis;

            if (null == p_lewis)
            {
                return false;
            }

            byte main;

            // Any native result other than ZALROREN_FALSE counts as success.
            if (ZALROREN_BOOL.ZALROREN_FALSE != NativeMethods.lewis_process(p_lewis, p_data, dataLen, b_parseAllFileTypes ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE))
            {
                main = 1;
            }
            else
            {
                main = 0;
            }

            // main is 1 or 0, so the result is true exactly when lewis_process did not report
            // ZALROREN_FALSE.
            return 0 != main;
        }


        /// <summary>
        /// Treats p_trace as NUL-terminated, with no length supplied. For "abc\0" the scan stops
        /// after three steps, giving a length of 3. The text is marshaled even when no handler is
        /// set.
        /// </summary>
        public unsafe void CbLewisTrace(sbyte* p_trace)
        {
            sbyte* pMarshalBase = p_trace;

            // Dereferences p_trace before any null check, so the caller must pass a valid
            // terminated string.
            for (; 0 != *p_trace; ++p_trace)
            {
            }

            string marshaledData;
            // Pointer difference counts the bytes before the terminator, not including it.
            UInt32 marshaledDataLen = (UInt32)(p_trace - pMarshalBase);

            marshaledData = Marshal.PtrToStringAnsi((IntPtr)pMarshalBase, (Int32)marshaledDataLen);

            DelegateLewisTrace del = this.m_p_delegateLewisTrace;

            if (null != del)
            {
                del(marshaledData);
            }
        }

        /// <summary>
        /// Each length is passed as given to PtrToStringAnsi. A null pointer yields an empty string
        /// whatever its length.
        /// </summary>
        public unsafe ZALROREN_BOOL CbSetParam(sbyte* p_paramName, Int32 paramNameLen, sbyte* p_paramValue, Int32 paramValueLen)
        {
            if (null != this.m_p_delegateLewisSetParam)
            {
                string paramName;
                string paramValue;

                if (null != p_paramValue)
                {
                    paramValue = Marshal.PtrToStringAnsi((IntPtr)p_paramValue, paramValueLen);
                }
                else
                {
                    paramValue = string.Empty;
                }

                if (null != p_paramName)
                {
                    paramName = Marshal.PtrToStringAnsi((IntPtr)p_paramName, paramNameLen);
                }
                else
                {
                    paramName = string.Empty;
                }

                // The handler's bool maps to ZALROREN_TRUE or ZALROREN_FALSE.
                return this.m_p_delegateLewisSetParam(paramName, paramValue) ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE;
            }

            return ZALROREN_BOOL.ZALROREN_FALSE;
        }

        public unsafe ZALROREN_BOOL CbSendFile(sbyte* p_fileName, Int32 fileNameLen, ZALROREN_BOOL b_base64)
        {
            if (null != this.m_p_delegateLewisSendFile)
            {
                bool c_base64;
                string fileName;

                // Any value other than ZALROREN_FALSE counts as true.
                if (ZALROREN_BOOL.ZALROREN_FALSE != b_base64)
                {
                    c_base64 = true;
                }
                else
                {
                    c_base64 = false;
                }

                if (null != p_fileName)
                {
                    fileName = Marshal.PtrToStringAnsi((IntPtr)p_fileName, fileNameLen);
                }
                else 
                {
                    fileName = string.Empty;
                }
                
                return this.m_p_delegateLewisSendFile(fileName, c_base64) ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE;
            }

            return ZALROREN_BOOL.ZALROREN_FALSE;
        }

        public unsafe ZALROREN_BOOL CbSendText(sbyte* p_text, Int32 textLen)
        {
            if (null != this.m_p_delegateLewisSendText)
            {
                string text;

                if (null != p_text)
                {
                    text = Marshal.PtrToStringAnsi((IntPtr)p_text, textLen);
                }
                else
                {
                    text = string.Empty;
                }

                return this.m_p_delegateLewisSendText(text) ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE;
            }

            return ZALROREN_BOOL.ZALROREN_FALSE;
        }

        /// <summary>
        /// Returns the handler's Int32 cast to UInt32. In an unchecked context a handler result of
        /// -1 becomes 4294967295.
        /// </summary>
        public unsafe UInt32 CbGetFileLength(sbyte* p_fileName, Int32 fileNameLen)
        {
            if (null != this.m_p_delegateLewisGetFileLength)
            {
                string fileName;
                if (null != p_fileName)
                {
                    fileName = Marshal.PtrToStringAnsi((IntPtr)p_fileName, fileNameLen);
                }
                else 
                {
                    fileName = string.Empty;
                }

                return (UInt32)this.m_p_delegateLewisGetFileLength(fileName);
            }

            return 0;
        }

        /// <summary>
        /// Unlike the bool callbacks, this returns null rather than a false value when no handler
        /// is set. The file name goes through MarshalString, so a null pointer arrives as an empty
        /// string.
        /// </summary>
        public unsafe string CbGetFileText(sbyte* p_fileName, Int32 fileNameLen)
        {
            return null != this.m_p_delegateLewisGetFileText ? this.m_p_delegateLewisGetFileText(MarshalString(p_fileName, fileNameLen)) : null;
        }

        /// <summary>
        /// Follows the same pattern as CbGetFileText: null without a handler, otherwise the
        /// handler's string for the marshaled tag.
        /// </summary>
        public unsafe string CbSHTML(sbyte* p_shtmlTag, Int32 shtmlTagLen)
        {
            return null != this.m_p_delegateLewisSHTML ? this.m_p_delegateLewisSHTML(MarshalString(p_shtmlTag, shtmlTagLen)) : null;
        }

        /// <summary>
        /// Reads nothing from p_text and reports ZALROREN_TRUE on every call.
        /// </summary>
        public unsafe ZALROREN_BOOL CbReleaseFileText(sbyte* p_text)
        {
            return ZALROREN_BOOL.ZALROREN_TRUE;
        }

        /// <summary>
        /// Takes no arguments. It reports ZALROREN_FALSE when no close handler is set.
        /// </summary>
        public ZALROREN_BOOL CbClose()
        {
            DelegateLewisClose del = this.m_p_delegateLewisClose;

            if (null != del)
            {
                return del() ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE;
            }

            return ZALROREN_BOOL.ZALROREN_FALSE;
        }

        public unsafe ZALROREN_BOOL CbScript(sbyte* p_script, Int32 scriptLen)
        {
            if (null != this.m_p_delegateLewisScript)
            {
                string script;

                if (null != p_script)
                {
                    script = Marshal.PtrToStringAnsi((IntPtr)p_script, scriptLen);
                }
                else 
                {
                    script = string.Empty;
                }

                return this.m_p_delegateLewisScript(script) ? ZALROREN_BOOL.ZALROREN_TRUE : ZALROREN_BOOL.ZALROREN_FALSE;
            }

            return ZALROREN_BOOL.ZALROREN_FALSE;
        }

        /// <summary>
        /// Shared by CbGetFileText and CbSHTML. It reads len bytes as ANSI text, or returns an
        /// empty string for a null pointer.
        /// </summary>
        private unsafe string MarshalString(sbyte* unmanagedString, Int32 len)
        {
            if (null != unmanagedString)
            {
                return Marshal.PtrToStringAnsi((IntPtr)unmanagedString, len);
            }

            return string.Empty;
        }

        /// <summary>
        /// Destroys the native instance before freeing the handle and hook, so those outlive the
        /// instance they were given to. Nulling both pointers makes later calls, and Process, see a
        /// disposed wrapper.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool bFinalize)
        {
            if (null != this.m_p_lewis)
            {
                NativeMethods.lewis_destroy(this.m_p_lewis);
                GCHandle.FromIntPtr(this.m_p_lewisHook->wrap).Free();
                Marshal.FreeHGlobal((IntPtr)this.m_p_lewisHook);
                this.m_p_lewis = null;
                this.m_p_lewisHook = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// U1 marshals this bool as a single byte when the delegate crosses to native code. The same
    /// applies to the other bool handlers below.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool DelegateLewisClose();
    /// <summary>
    /// The result reaches native code through CbGetFileLength as an unsigned 32-bit length.
    /// </summary>
    public delegate Int32 DelegateLewisGetFileLength(string p_fileName);
    public delegate string DelegateLewisGetFileText(string p_fileName);
    public delegate string DelegateLewisSHTML(string p_shtmlTag);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool DelegateLewisScript(string p_script);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool DelegateLewisSendFile(string p_fileName, [MarshalAs(UnmanagedType.U1)] bool b_base64);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool DelegateLewisSendText(string p_text);
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool DelegateLewisSetParam(string p_paramName, string p_paramValue);
    /// <summary>
    /// Receives the text CbTrace read up to its NUL terminator.
    /// </summary>
    public delegate void DelegateLewisTrace(string p_trace);
}
