/*
 * Wraps the native NVMDebugDLL.dll library behind instance methods. The constructor starts a
 * session with Init and registers status and log callbacks. The Invoke methods forward calls for
 * loading a binary, running, breakpoints, watchpoints, memory, variables, backtraces and history
 * data, and the finalizer ends the session with Done. Several wrappers turn native return codes
 * into bools, where zero means success for some calls and failure for others. Native callbacks
 * come back through UpdateAppStatus and LogWriteFn, which raise the statusChangedHandler and
 * LogWriteHandler events.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace MCXSimulator
{
    internal class MCXSimulatorInterface
    {
        /// <summary>
        /// All imports use the cdecl convention, matching the callback delegates below. bCommOnly
        /// reaches the library as 1 or 0.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention= CallingConvention.Cdecl)]
        private static extern void Init(CallbackDelegateUpdateAppStatus callbackForUpdateAppStatus, int iSessionID, byte bCommOnly);
        
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void SetLog(CallbackDelegateLogWrite callbackForLogWrite, string LogFile, short iDetailsLevel);
        
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Done();

		[DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBiosVer();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int LoadBin(string binFileName);
        
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void Reset();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetThreadID();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetThreadID(int iThreadID);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetBreakpoint(int index, int task, int romAddress);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetMaxBreakpoints();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ClearAllBreakpoints();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetAppStatus();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetAppPC();

       /// <summary>
       /// retBuff is filled by the native side and must hold at least len bytes.
       /// </summary>
       [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadMemory(int memType, int address, int len, [Out] byte[] retBuff);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WriteMemory(int memType, int address, int len, byte[] writeBuff);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Run(int runMode, int romAddress, int len);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetWatchpoint(int index, int task, int memType, int address, int len);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetMaxWatchpoints();

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern void ClearAllWatchpoints();

        /// <summary>
        /// InvokeGetBacktrace always passes 100-entry arrays, matching SizeConst, and gives their
        /// length as maxLen.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetBacktrace(int maxLen, [MarshalAs(UnmanagedType.LPArray, SizeConst = 100)] int[] pc, [MarshalAs(UnmanagedType.LPArray, SizeConst = 100)] int[] sf);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadBacktraceStack(int memType, int address, int len, [Out]byte[] retBuff, [Out] int sp0);

	    [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int GetNodeID();

        /// <summary>
        /// iValue is passed by reference, so the native side writes the value read into the
        /// caller's variable.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadVar(int iNodeID, int iAddress, ref int iValue);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int WriteVar(int iNodeID, int iAddress, int iValue);

        /// <summary>
        /// The result buffer is marshalled back into OutputBuffer, which InvokeReadHisData sizes.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int ReadHisData(string FileName, uint FileID, uint StartDate, uint EndDate, uint NSamples, uint NPeriod, uint ScanMode, byte VarListLen, uint[] VarList, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 10240)] int[] OutputBuffer);
        
        /// <summary>
        /// This and the virtual COM and CAN functions below are public and are called directly,
        /// without an Invoke wrapper.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadFromVCom(byte iPort, int MaxLen, [Out] byte[] buff);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteToVCom(byte iPort, int Len, byte[] buff);        
        
        /// <summary>
        /// CAN frame fields come back through out parameters, and the payload goes into a buffer
        /// marshalled with a size of 64 bytes.
        /// </summary>
        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ReadFromVCAN(out uint iCobID, out byte Ext, out byte Len, [Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 64)] byte[] buff);

        [DllImport("NVMDebugDLL.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int WriteToVCAN(uint iCobID, byte Ext, byte Len, byte[] buff);
               

        /// <summary>
        /// The StringBuilder receives the native message buffer; LogWriteFn turns it into a string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate void  CallbackDelegateLogWrite(StringBuilder cMsg, short iDetail);
        
        /// <summary>
        /// The native side calls this delegate on status changes; its int result is what
        /// UpdateAppStatus returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        protected delegate int CallbackDelegateUpdateAppStatus(int ThreadID, AppStatusEvent appEvent);
        

        /// <summary>
        /// Kept in a field so the delegate handed to Init stays reachable. A delegate collected by
        /// the garbage collector would leave the library calling freed code.
        /// </summary>
        private CallbackDelegateUpdateAppStatus m_del;
        public delegate void DllEventHandler(int ThreadID, AppStatusEvent eventReceived);
        public event DllEventHandler statusChangedHandler;

        public delegate void DllLogWriteHandler(string cMsg, int iDetail);
        public event DllLogWriteHandler LogWriteHandler;

        /// <summary>
        /// Kept in a field for the same reason as m_del, because it is registered with SetLog.
        /// </summary>
        private  CallbackDelegateLogWrite m_log = null;

        /// <summary>
        /// Creates both callback delegates before Init and SetLog, then registers them with an
        /// empty log file name and detail level 80.
        /// </summary>
        public MCXSimulatorInterface(int SessionID, DllLogWriteHandler LogFn, bool bCommOnly)
        {
            m_del = new CallbackDelegateUpdateAppStatus(this.UpdateAppStatus);
            m_log = new CallbackDelegateLogWrite(this.LogWriteFn);
            // The caller's handler receives every log message that LogWriteFn forwards.
            LogWriteHandler+= LogFn;

			if (bCommOnly == true)
				Init(m_del, SessionID, 1);
			else 
				Init(m_del, SessionID, 0);
			
            if (m_log == null)
                SetLog(null, "", 80);
            else
                SetLog(m_log, "", 80);
        }

        /// <summary>
        /// Same as the three-argument constructor, with communication-only mode off.
        /// </summary>
        public MCXSimulatorInterface(int SessionID, DllLogWriteHandler LogFn)
            : this(SessionID, LogFn, false)
        {
        }

        /// <summary>
        /// Calls Done when the object is collected.
        /// </summary>
        ~MCXSimulatorInterface()
        {
            InvokeDone();
        }
        
        public virtual void InvokeDone()
        {
            Done();
        }

        public virtual int InvokeGetBiosVer()
        {
            return GetBiosVer();
        }
        
        public virtual bool InvokeLoadBin(string binFileName)
        {
            // A native result of 0 means the load succeeded.
            return LoadBin(binFileName) == 0;
        }
        
        /// <summary>
        /// Forwards to SetLog with a null callback, but only when no managed log delegate is held.
        /// </summary>
        public virtual void InvokeSetLog(string LogFile, short DetailLevel)
        {
            if (this.m_log == null)
            {
                SetLog(null, LogFile, DetailLevel);
            }
        }

        public virtual bool InvokeReset()
        {
            // Reset returns nothing, and this wrapper reports false.
            Reset();
            return false;
        }

        public virtual int InvokeGetThreadID()
        {
            return GetThreadID();
        }
        
        public virtual int InvokeSetThreadID(int iThreadID)
        {
            return SetThreadID(iThreadID);
        }
        
        public virtual bool InvokeSetBreakpoint(int index, int Task, long romAddress)
        {
            // The address is cast to int, so values outside the int range are truncated. A native
            // result of 0 means success.
            return SetBreakpoint(index, Task, (int)romAddress) == 0;
        }

        public virtual int InvokeGetMaxBreakpoints()
        {
            return GetMaxBreakpoints();
        }

        public virtual bool InvokeClearAllBreakpoints()
        {
            // ClearAllBreakpoints returns nothing, so true is reported without a check.
            ClearAllBreakpoints();
            return true;
        }

        public virtual AppStatusEvent InvokeGetAppStatus()
        {
            // The raw status integer is cast straight to AppStatusEvent.
            return (AppStatusEvent)GetAppStatus();
        }

        public virtual int InvokeGetAppPC()
        {
            return GetAppPC();
        }

        public virtual bool InvokeReadMemory(MemoryType memType, int address, int len, [Out] byte[] retBuff)
        {
            // Unlike WriteMemory, a non-zero native result counts as success here.
            return (ReadMemory((int)memType, address, len, retBuff) != 0);
        }

        public virtual bool InvokeWriteMemory(MemoryType memType, int address, int len, byte[] writeBuff)
        {
            // Here a native result of 0 means success.
            return WriteMemory((int)memType,address, len, writeBuff) == 0;
        }        

        public virtual bool InvokeRun(RunMode runMode, int romAddress, int len)
        {
            // A non-zero native result counts as success.
            return (Run((int)runMode, romAddress, len) != 0);
        }

        public virtual bool InvokeSetWatchpoint(int index, int Task, int memType, int address, int len)
        {
            // A non-zero native result counts as success, as with ReadMemory and Run.
            return (SetWatchpoint(index, Task, memType, address, len)!= 0);
        }

        public virtual int InvokeGetMaxWatchpoints()
        {
            return GetMaxWatchpoints();
        }

        public virtual bool InvokeClearAllWatchpoints()
        {
            ClearAllWatchpoints();
            return true;
        }

        /// <summary>
        /// Allocates fresh 100-entry program counter and frame arrays and returns the native count,
        /// which tells how many entries are valid.
        /// </summary>
        public virtual int InvokeGetBacktrace(out int[] pc, out int[] sf)
        {
            pc = new int[100];
            sf = new int[100];
            return GetBacktrace(pc.Length, pc, sf);
        }

        public virtual bool InvokeReadBacktraceStack(MemoryType memType, int address, int len, [Out] byte[] retBuff, [Out] int sp0)
        {
            // An sp0 of -1 selects a plain memory read.
            if (sp0 == -1)
                return (ReadMemory((int)memType, address, len, retBuff) != 0);
            // The native result is ignored, and true is returned.
            ReadBacktraceStack((int)memType, address, len, retBuff, sp0);
            return true;
        }

        /// <summary>
        /// Raises statusChangedHandler when handlers are attached, and always returns 0 to the
        /// library.
        /// </summary>
        public int UpdateAppStatus(int ThreadID, AppStatusEvent appEvent)
        {
            if (this.statusChangedHandler != null)
                this.statusChangedHandler(ThreadID, appEvent);
            return 0;
        }

        /// <summary>
        /// Converts the native buffer to a string and passes the detail level on as an int.
        /// </summary>
        public void LogWriteFn(StringBuilder cMsg, short iDetail)
        {
            if (this.LogWriteHandler != null)
                this.LogWriteHandler(cMsg.ToString(), iDetail);
        }
        
        public virtual int InvokeGetNodeID()
        {
            return GetNodeID();
        }

        public virtual int InvokeReadVar(int iNodeID, int iAddress, ref int iValue)
        {
            return ReadVar(iNodeID, iAddress, ref iValue);

        }

        public virtual int InvokeWriteVar(int iNodeID, int iAddress, int iValue)
        {
            return WriteVar(iNodeID, iAddress, iValue);
        }

        /// <summary>
        /// The output buffer holds NSamples × VarID.Length ints, e.g. 10 samples of 3 variables
        /// gives 30. The variable count is passed as a byte, so lists longer than 255 wrap, and the
        /// dates, period and scan mode are narrowed by casts.
        /// </summary>
        public virtual int InvokeReadHisData(String cFileName, int iFileID, long StartDate, long EndDate, int NSamples, int NPeriod, int ScanMode, uint[] VarID, out int[] OutputBuffer)
        {
            OutputBuffer = new int[NSamples * VarID.Length];

            return ReadHisData(cFileName, (uint)iFileID, (uint)StartDate, (uint)EndDate, (ushort)NSamples, (uint)NPeriod, (byte)ScanMode, (byte)VarID.Length, VarID, OutputBuffer);
        }
    }
}
