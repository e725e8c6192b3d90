/*
 * Wraps a native projector-search library so that the app can find projectors on the network and
 * pass the results to UI listeners. Initialize takes a cross-process mutex and registers a managed
 * callback with the library. The start methods clear earlier search targets and results, then
 * begin a search. The library reports each projector found, and the end of the search, through
 * that callback, which runs the handling on the UI dispatcher and turns it into PjInfo objects or
 * a result code. The expected call order is Initialize, SetSearchEventListener, a start method,
 * StopSearchPj, then UnInitialize.
 */
using System;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using System.Windows.Threading;


namespace ContentsManagementApp.Model
{
    public class CEconSearchMgr
    {
        /// <summary>
        /// Every DllImport below resolves its entry point from the library file with this name.
        /// </summary>
        protected const String DLL_NAME_MPP_CORE = "EMP_NMANG_WRAP.dll";

        /// <summary>
        /// Used as SizeConst for the name and IP strings in PROJECTOR_INFO; with CharSet.Unicode
        /// each is an inline buffer of 1024 UTF-16 characters, so changing it changes the struct
        /// layout the native side fills.
        /// </summary>
        protected const int BUFF_SIZE_STRING = 1024;
        //------------------------------------------------------------------------------
        // Callback define
        // define to DLL
        //------------------------------------------------------------------------------
        protected const int CMD_SEARCH_CALLBACK_END = 0;
        protected const int CMD_SEARCH_CALLBACK_PRJ_INFO = 1;

        //------------------------------------------------------------------------------
        // mes define
        // define to Dll
        //------------------------------------------------------------------------------
        protected const int ENGINE_ERROR_SUCCESS = 0;

        protected const int ENGINE_ERROR_CANCEL = 1;

        protected const int ENGINE_ERROR_UNKNOWN = -1;

        protected const int ENGINE_ERROR_INTERNAL = -2;

        protected const int ENGINE_ERROR_NOT_SUPPORT_OS = -3;

        protected const int ENGINE_ERROR_OUTOF_INDEX = -4;

        protected const int ENGINE_ERROR_PARAMETER = -5;

        protected const int ENGINE_ERROR_LOCK_MEMORY = -6;

        protected const int ENGINE_ERROR_GETREGVALUE = -7;

        protected const int ENGINE_ERROR_SETREGVALUE = -8;

        protected const int ENGINE_ERROR_UNINITIALIZE = -9;

        protected const int ENGINE_ERROR_NOT_EASY_MODE = -10;

        protected const int ENGINE_ERROR_INF_NOT_FOUND = -11;

        protected const int ENGINE_ERROR_FILE_NOT_FOUND = -12;

        protected const int ENGINE_ERROR_SOCKET = -13;

        protected const int ENGINE_ERROR_SOCKET_FINISH = -14;

        protected const int ENGINE_ERROR_SERVICE_ACCESS = -15;

        protected const int ENGINE_ERROR_ACCESS_DENIED = -16;

        protected const int ENGINE_ERROR_ENUMESSID = -200;

        protected const int ENGINE_ERROR_NIC_NOT_FOUND = -201;

        protected const int ENGINE_ERROR_NIC_IP_0 = -202;

        protected const int ENGINE_ERROR_ALREADY_OTHERTYPE_SEARCHINFO = -203;

        protected const int ENGINE_ERROR_ALREADY_SEARCH_INFO = -204;

        protected const int ENGINE_ERROR_CONNECTING = -205;

        protected const int ENGINE_ERROR_SEND_ECON_CMD = -206;

        protected const int ENGINE_ERROR_ALREADY_RUN_SEARCHING = -207;

        protected const int ENGINE_ERROR_CREATE_THREAD = -208;

        protected const int ENGINE_ERROR_END_SEARCH_THREAD = -209;
        #region library enum holder
        /// <summary>
        /// Result codes that the public methods return as int and that are passed to the search-end
        /// listener.
        /// </summary>
        public enum _e_EconSearchRet : int
        {
            _e_EconSearchRetSuccess = 0,
            _e_EconSearchRetErrorAlreadyMyProcess = -1,
            _e_EconSearchRetErrorAlreadyOtherProcess = -2,
            _e_EconSearchRetErrorParameter = -3,
            _e_EconSearchRetErrorRunning = -4,
            _e_EconSearchRetErrorNotNicFound = -5,
            _e_EconSearchRetErrorInternal = -100,
        }

        /// <summary>
        /// Value returned by NMW_CreateMutex; Initialize treats None as free, EconWrapping as this
        /// product already running, and any other value as another process holding it.
        /// </summary>
        protected enum _e_Run_Product : int
        {
            Run_Product_None = 0,
            Run_Product_EconWrapping = 1,
            Run_Product_MPC = 2,        //MPC
            Run_Product_NSC = 3,        
            Run_Product_QW = 4,
            Run_Product_UD = 5
        }

        /// <summary>
        /// Values of PROJECTOR_INFO.nStatus; entries with notfound or search are not forwarded to
        /// the listener.
        /// </summary>
        protected enum _e_projector_status : int
        {

            e_proj_status_notfound = 0,// no search information
            e_proj_status_nouse = 1,//ready for using
            e_proj_status_using_np = 2,
            e_proj_status_using_notinterruption = 3,//using no interruption
            e_proj_status_using_mpc = 4,//using MPC
            e_proj_status_using_mpc_mirror = 5,//using MPC mirror
            e_proj_status_using_mpc_max = 6, // using MPC mode
            e_proj_status_using_mpc_mirror_max = 7,//using MPC mirror mode
            e_proj_status_using_other = 8, // using other application mode
            e_proj_status_search = 9,// Now status is searching
            e_proj_status_update = 10, // update firmware
        }
        #endregion library enum holder

        /// <summary>
        /// Field order, types and sizes must match the native struct exactly, because
        /// Marshal.PtrToStructure copies it byte for byte from the callback pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        protected struct PROJECTOR_INFO
        {
            // Projector ID
            public int nProjectorID;
            // Projector name
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BUFF_SIZE_STRING)]
            public String szPjName;

            // projector's ip address
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = BUFF_SIZE_STRING)]
            public String szIPAddr;

            // Unique information
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
            public byte[] pucUniqInfo;
            /// <summary>
            /// Without MarshalAs these bool fields marshal as 4-byte Win32 BOOL values, which is
            /// part of the layout the native struct must match.
            /// </summary>
            public bool isSignageSupported;
            public bool isSignageModeOn;

            // projecter's width
            public int nPrjPanelWidth;

            // projecter's height
            public int nPrjPanelHeight;

            // projecter's status
            public int nStatus;
        }

        /// <summary>
        /// Callback payload whose Data meaning depends on nCmd: on search end it holds the engine
        /// error code as an integer, and on projector info it points to a PROJECTOR_INFO.
        /// </summary>
        protected struct CALLBACK_DLL_INFO
        {
            // Command Kind
            public int nCmd;

            // For extension
            public IntPtr Data;
        }

        protected delegate int PFUNC_CALLBACK_DLL(ref CALLBACK_DLL_INFO pInfo);



        #region common variables of CEconSearchMgr
        /// <summary>
        /// Keeps the delegate passed to NMW_Initialize reachable so the garbage collector does not
        /// free it while the library still holds its function pointer.
        /// </summary>
        private PFUNC_CALLBACK_DLL pFuncCallBackDll; //must-be-variable!

        /// <summary>
        /// These three are set together by SetSearchEventListener; if any is null, _CallBackDll
        /// ignores the callback.
        /// </summary>
        DelegateOnSearchEnd _delegateOnSearchEnd = null;
        DelegateOnPjInfo _delegateOnPjInfo = null;

        Dispatcher _dispatcherUI = null;

        #endregion

        #region constructor/destructor

        public CEconSearchMgr()
        {
            //nothing additional process
        }

        ~CEconSearchMgr()
        {
            //nothing additional process
        }
        #endregion

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_CreateMutex();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void NMW_CloseMutex();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_Initialize(PFUNC_CALLBACK_DLL callback);

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern void NMW_UnInitialize();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_AddSearchProjector(string szName, string szIPAddr);

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_DeleteSearchProjector(bool bAll, string strName, string strIPAddr);

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_StartSearchProjector(bool bUpdate);

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_EndSearchProjector();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_CreateProjectorInfoList();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_GetProjectorInfoCount();

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern bool NMW_GetProjectorInfo(int nIndex, ref PROJECTOR_INFO stInfo);

        [DllImport(DLL_NAME_MPP_CORE, CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        protected static extern int NMW_DeleteProjectorInfo(int nProjectorID);

        #region private functions of CEconSearchMgr
        /// <summary>
        /// Runs on the UI thread and returns a code to the library. On search end it reports a
        /// result, and on projector info it forwards one PjInfo. Any exception, including one
        /// thrown by a listener, becomes ENGINE_ERROR_UNKNOWN.
        /// </summary>
        private int _CallBackDllCore(CALLBACK_DLL_INFO stCallBackInfoTmp)
        {
            int nRet = ENGINE_ERROR_UNKNOWN;
            try {
                int nCmdNo = stCallBackInfoTmp.nCmd;

                switch (nCmdNo) {
                    case CMD_SEARCH_CALLBACK_END:
                        {
                            // ToInt32 throws OverflowException if a 64-bit value is outside the
                            // int range; the catch below turns that into ENGINE_ERROR_UNKNOWN.
                            int nEconSearchDllError = (stCallBackInfoTmp.Data).ToInt32();
                            _e_EconSearchRet _errCode = ConvertErrorCode(nEconSearchDllError);
                            // Only a missing NIC is reported as an error; for example -207 maps to
                            // ErrorRunning (-4) but reaches the listener as 0.
                            if ((_errCode != _e_EconSearchRet._e_EconSearchRetSuccess) && (_errCode != _e_EconSearchRet._e_EconSearchRetErrorNotNicFound)) {
                                _errCode = _e_EconSearchRet._e_EconSearchRetSuccess;
                            }
                            @_delegateOnSearchEnd.Invoke((int)_errCode);
                            nRet = ENGINE_ERROR_SUCCESS;

                            break;
                        }
                    case CMD_SEARCH_CALLBACK_PRJ_INFO:
                        {
                            PROJECTOR_INFO stProjStructInfo;
                            stProjStructInfo = new PROJECTOR_INFO();
                            // Copies the native struct into managed memory, including the two
                            // strings and the 6-byte unique-info array.
                            stProjStructInfo = (PROJECTOR_INFO)(Marshal.PtrToStructure(stCallBackInfoTmp.Data, typeof(PROJECTOR_INFO)));

                            // A projector with status 1 is forwarded, while one with status 0 or 9
                            // is dropped and nRet stays ENGINE_ERROR_UNKNOWN for that callback.
                            if (!(stProjStructInfo.nStatus == (int)_e_projector_status.e_proj_status_notfound || stProjStructInfo.nStatus == (int)_e_projector_status.e_proj_status_search)) {
                                PjInfo stProjInfo = new PjInfo();

                                stProjInfo.id = stProjStructInfo.nProjectorID;
                                stProjInfo.name = stProjStructInfo.szPjName;
                                stProjInfo.ipaddress = stProjStructInfo.szIPAddr;
                                stProjInfo.uniqueInfo = stProjStructInfo.pucUniqInfo;
                                stProjInfo.PanelWidth = stProjStructInfo.nPrjPanelWidth;
                                stProjInfo.PanelHeight = stProjStructInfo.nPrjPanelHeight;
                                stProjInfo.isSignageModeOn = stProjStructInfo.isSignageModeOn;
                                stProjInfo.isSignageSupported = stProjStructInfo.isSignageSupported;
                                @_delegateOnPjInfo.Invoke(stProjInfo);

                                nRet = ENGINE_ERROR_SUCCESS;
                            }
                            break;
                        }
                }
            }
            catch (System.Exception) {
                nRet = ENGINE_ERROR_UNKNOWN;
            }
            return nRet;
        }
        #region DLL interfaces
        /// <summary>
        /// Entry point called by the library on its own thread. The ref argument is copied to a
        /// local because a lambda cannot capture a ref parameter. Dispatcher.Invoke blocks this
        /// thread until the UI-thread handler finishes, so nRet holds its result when it is
        /// returned.
        /// </summary>
        private int _CallBackDll(ref CALLBACK_DLL_INFO pInfo)
        {
            int nRet = ENGINE_ERROR_UNKNOWN;
            CALLBACK_DLL_INFO stCallBackInfoTmp = pInfo;
            try {
                // Without listeners and a dispatcher, the callback does nothing and reports
                // ENGINE_ERROR_UNKNOWN.
                if (_dispatcherUI == null || _delegateOnSearchEnd == null || _delegateOnPjInfo == null) {
                    return nRet;
                }

                _dispatcherUI.Invoke(() =>
                {
                    nRet = _CallBackDllCore(stCallBackInfoTmp);  //スレッドセーフな呼出
                });
            }
            catch (System.Exception) {
                nRet = ENGINE_ERROR_UNKNOWN;
            }

            return nRet;
        }

        /// <summary>
        /// Maps engine codes to _e_EconSearchRet. CANCEL counts as success, and any unlisted code
        /// becomes ErrorInternal; for example ENGINE_ERROR_SOCKET (-13) becomes -100.
        /// </summary>
        private _e_EconSearchRet ConvertErrorCode(int nDLLErrorCode)
        {
            _e_EconSearchRet _errCode = _e_EconSearchRet._e_EconSearchRetSuccess;
            switch (nDLLErrorCode) {
                case (ENGINE_ERROR_PARAMETER):
                    _errCode = _e_EconSearchRet._e_EconSearchRetErrorParameter;
                    break;
                case (ENGINE_ERROR_ALREADY_RUN_SEARCHING):
                    _errCode = _e_EconSearchRet._e_EconSearchRetErrorRunning;
                    break;
                case (ENGINE_ERROR_NIC_NOT_FOUND):
                    _errCode = _e_EconSearchRet._e_EconSearchRetErrorNotNicFound;
                    break;
                case (ENGINE_ERROR_SUCCESS):
                case (ENGINE_ERROR_CANCEL):
                    _errCode = _e_EconSearchRet._e_EconSearchRetSuccess;
                    break;
                default:
                    _errCode = _e_EconSearchRet._e_EconSearchRetErrorInternal;
                    break;
            }
            return _errCode;
        }
        #endregion
        #endregion

        #region public functions of CEconSearchMgr
        /// <summary>
        /// Returns -1 or -2 without initializing the library if the mutex reports a product already
        /// running. Otherwise it stores the callback delegate in a field and initializes the
        /// library. An exception such as a failure to load the DLL yields -100.
        /// </summary>
        public int Initialize()
        {
            _e_EconSearchRet _errCode = _e_EconSearchRet._e_EconSearchRetErrorInternal;
            try {
                _e_Run_Product _nRunning = (_e_Run_Product)NMW_CreateMutex();
                if (_nRunning != _e_Run_Product.Run_Product_None) {
                    if (_nRunning == _e_Run_Product.Run_Product_EconWrapping) {
                        return (int)_e_EconSearchRet._e_EconSearchRetErrorAlreadyMyProcess;
                    }
                    return (int)_e_EconSearchRet._e_EconSearchRetErrorAlreadyOtherProcess;
                }

                pFuncCallBackDll = new PFUNC_CALLBACK_DLL(_CallBackDll);
                // The delegate must be stored in the field before this call, so it stays alive for
                // as long as the library can call back.
                _errCode = ConvertErrorCode(NMW_Initialize(pFuncCallBackDll));
                if (_errCode != _e_EconSearchRet._e_EconSearchRetSuccess) {
                    // Releases the mutex after a failed initialization so that a later Initialize
                    // call is not blocked by this process.
                    NMW_CloseMutex();
                }
            }
            catch (System.Exception) {
                _errCode = _e_EconSearchRet._e_EconSearchRetErrorInternal;
            }

            return (int)_errCode;
        }

        /// <summary>
        /// Shuts down the library first and releases the mutex afterwards; any exception is
        /// swallowed, so the caller gets no failure signal.
        /// </summary>
        public void UnInitialize()
        {
          
            try {
                NMW_UnInitialize();
                NMW_CloseMutex();
            }
            catch (System.Exception) {
                //nothing process
            }
        }

        // コールバック関数内で呼び出されるため、ここで設定してはいけない。
        public void SetSearchEventListener(DelegateOnSearchEnd delegateOnSearchEnd, DelegateOnPjInfo delegateOnPjInfo, Dispatcher dispatcherUI)
        {
            // All three must be non-null for callbacks to be handled; the dispatcher decides which
            // thread the listeners run on.
            _delegateOnSearchEnd = delegateOnSearchEnd;
            _delegateOnPjInfo = delegateOnPjInfo;
            _dispatcherUI = dispatcherUI;
        }
        //コールバック関数内で呼び出されるため、ここで解除してはいけない。
        public void ClearSearchEventListener()
        {
            // After clearing, callbacks still arriving from the library become no-ops that return
            // ENGINE_ERROR_UNKNOWN.
            _delegateOnSearchEnd = null;
            _delegateOnPjInfo = null;
            _dispatcherUI = null;
        }
        /// <summary>
        /// Clears every search target (bAll true) and every stored projector record (ID -1). In
        /// manual mode it then adds the one IP as a target before starting the search. The first
        /// step that fails returns its converted code at once, so later steps are skipped.
        /// </summary>
        private int StartSearch(bool isFixed, string ipAddr = "")
        {
            int nDLLRet = ENGINE_ERROR_SUCCESS;
            try {
                nDLLRet = NMW_DeleteSearchProjector(true, "", "");
                if (nDLLRet != ENGINE_ERROR_SUCCESS) {
                    return (int)ConvertErrorCode(nDLLRet);
                }

                nDLLRet = NMW_DeleteProjectorInfo(-1);
                if (nDLLRet != ENGINE_ERROR_SUCCESS) {
                    return (int)ConvertErrorCode(nDLLRet);
                }

                if (isFixed == true) {
                    // The name is passed empty, so the manual target is identified only by its IP
                    // address.
                    nDLLRet = NMW_AddSearchProjector("", ipAddr);
                    if (nDLLRet != ENGINE_ERROR_SUCCESS) {
                        return (int)ConvertErrorCode(nDLLRet);
                    }
                }
                // Passes false for bUpdate; the result, including a failure to start, goes through
                // ConvertErrorCode below.
                nDLLRet = NMW_StartSearchProjector(false);
            }

            catch (System.Exception) {
                nDLLRet = ENGINE_ERROR_INTERNAL;
            }

            return (int)ConvertErrorCode(nDLLRet);
        }
        /// <summary>
        /// Searches without a fixed target, so the default empty ipAddr is never passed to the
        /// library.
        /// </summary>
        public int StartAutoSearchPj()
        {
            return StartSearch(false);
        }

        /// <summary>
        /// Limits the search to the given IP address as its one target.
        /// </summary>
        public int StartManualSearchPj(String ipAddr)
        {
            return StartSearch(true, ipAddr);
        }
        /// <summary>
        /// Ends the running search; because CANCEL maps to success, a cancelled search returns 0.
        /// </summary>
        public int StopSearchPj()
        {
            int nDllRet = ENGINE_ERROR_SUCCESS;
            try {
                nDllRet = NMW_EndSearchProjector();
            }
            catch (System.Exception) {
                nDllRet = ENGINE_ERROR_INTERNAL;
            }
            return (int)ConvertErrorCode(nDllRet);
        }
        #endregion
    }
}
