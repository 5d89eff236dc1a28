/*
 * Records the last native return code and turns it into either a result or an exception.
 * GetLastMessage asks the code provider for the text of that stored code, copies it into a managed
 * string and only then frees the native buffer.
 */
using MassLynxRawSDK.Interfaces;
using System;

namespace MassLynxRawSDK.Handlers
{
    internal class MassLynxCodeHandler
    {
        private readonly IMassLynxCodeProvider _codeHandler;
        protected readonly MassLynxStringHandler _stringHandler = new MassLynxStringHandler();

        public MassLynxCodeHandler(IMassLynxCodeProvider codeHandler)
        {
            _codeHandler = codeHandler;
            Code = 0;
        }

        private int Code { get; set; }

        /// <summary>
        /// Zero means success. Any other code is stored and thrown as a MassLynxException with its
        /// text, unless bThrow is false, in which case the method returns false.
        /// </summary>
        public bool CheckReturnCode(int nCode, bool bThrow = true)
        {
            Code = nCode;
            if (Code == 0)
                return true;
            else
            {
                if (bThrow)
                {
                    throw new MassLynxException(GetLastCode(), GetLastMessage());
                }
                else
                {
                    return false;
                }
            }
        }

        public int GetLastCode()
        {
            return Code;
        }

        public string GetLastMessage()
        {
            var strMessage = "";
            var pMessage = IntPtr.Zero;
            _codeHandler.GetErrorMessage(Code, ref pMessage);
            strMessage = _stringHandler.ToString(ref pMessage);
            _codeHandler.ReleaseMemory(ref pMessage);
            return strMessage;
        }

    }
}
