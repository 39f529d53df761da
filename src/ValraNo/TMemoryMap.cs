/*
 * Gives processes a named block of shared memory backed by the system paging file, plus a watcher
 * that reports writes to one file. TSharedMemory prefixes the block with an 8-byte header holding
 * an attach count and the usable size. It serialises create, attach and detach through a named
 * UnmanagedMutex whose name is the block name plus "_mutex". Its Read and Write methods take
 * offsets measured from the end of that header and do no locking themselves, so callers wrap
 * multi-step access in LockRW and UnLock. TCheckUpdateFile latches a flag on each change and
 * clears it when polled.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace ValraNo
{
	/// <summary>
	/// CreateSharedMemory must be called before any read or write, because every accessor uses
	/// lpvMem, which is zero until then.
	/// </summary>
	internal class TSharedMemory
	{
		
		[DllImport("kernel32", SetLastError=true, CharSet=CharSet.Auto)]
		private static extern IntPtr CreateFileMapping(
										IntPtr hFile,    // handle to file
										IntPtr lpAttributes,
										int flProtect,
										int dwMaximumSizeLow,
										int dwMaximumSizeHigh,
										string lpName
			);
		[DllImport("kernel32", SetLastError=true)]
		private static extern IntPtr MapViewOfFile(
										IntPtr hFileMappingObject, // handle to file-mapping object
										int dwDesiredAccess,   // access mode
										int dwFileOffsetHigh,  // high-order 32 bits of file offset
										int dwFileOffsetLow,   // low-order 32 bits of file offset
										int dwNumBytesToMap    // number of bytes to map
										);
									
		[DllImport("kernel32", SetLastError=true)]
		private static extern bool UnmapViewOfFile(IntPtr lpBaseAddress);
		
		[DllImport("kernel32", SetLastError=true)]
		private static extern bool CloseHandle (IntPtr handle);

		/// <summary>
		/// Header layout: offset 0 holds the count of attached instances and offset 4 the usable
		/// size; data starts at offset 8.
		/// </summary>
		private const int TSharedMemoryHeaderSize = 8; //4: attached processes, 4: size
		
		private IntPtr lpvMem = IntPtr.Zero;
		private IntPtr hMapObject = IntPtr.Zero;
		private UnmanagedMutex Mutex = new UnmanagedMutex();
		
		
		/// <summary>
		/// Win32 error code left by CreateFileMapping when a mapping with the same name already
		/// exists; the handle returned is still valid.
		/// </summary>
		private const int ERROR_ALREADY_EXISTS	= 183;
		
		private const int FILE_MAP_WRITE = 0x0002;
		
		
		private int MaxSize;
		
		
		/// <summary>
		/// The finalizer detaches, so the attach count drops even if Free is never called.
		/// </summary>
		~TSharedMemory()
		{
			Free();
		}
		
		public bool isConnected()
		{
			return (hMapObject != IntPtr.Zero);
		}
		
		public void CreateSharedMemory(string cName, int iSize)
		{
			Free();
			
			// Usable size as requested; an attaching instance replaces it with the size stored by
			// the creator.
			MaxSize = iSize;
			
			//if multiple instance of this software are opened, only the first one
			//create the shared memory, the others attach to it
			iSize += TSharedMemoryHeaderSize;
			
			Mutex.Create(cName+"_mutex", false);
			// The lock is held across create-or-open and the header update, so no other instance
			// touches the header between zeroing and counting.
			LockRW();
			
			// A handle of -1 requests a mapping backed by the paging file rather than a disk file,
			// and 0x04 requests read/write pages. The size is the header plus MaxSize, so 1024
			// becomes 1032.
			hMapObject = CreateFileMapping(new IntPtr(-1), IntPtr.Zero, 0x04, 0, iSize, cName);
			
			if (hMapObject != IntPtr.Zero)
			{
			
				// Must be read straight after CreateFileMapping, before any other call can
				// overwrite the last error.
				bool iCreate = (Marshal.GetLastWin32Error()!=ERROR_ALREADY_EXISTS);
				
				// A length of 0 maps the whole mapping.
				lpvMem = MapViewOfFile(hMapObject, FILE_MAP_WRITE, 0, 0, 0);
				if (lpvMem != IntPtr.Zero)
				{
					
					int iProcesses = 0;
					
					if (iCreate)
					{
						// The creator zeroes the header and data, then records its size for later
						// attachers.
						for (int i=0;i<iSize;i++) Marshal.WriteByte(lpvMem, i, 0);
						Marshal.WriteInt32(lpvMem, 4, MaxSize);
					}
					else
					{
						//attach
						iProcesses = GetAttachedProcesses();
						MaxSize = Marshal.ReadInt32(lpvMem, 4);
					}
					
					iProcesses++;
					// The count becomes 1 for the creator and the old count plus 1 for each
					// attacher.
					Marshal.WriteInt32(lpvMem, 0, iProcesses);
				
				}
			}
			
			UnLock();
		}
		
		
		public void Free()
		{
			int iProcesses;
			
			// Has no effect when not connected, so repeated calls and the finalizer after Free do
			// nothing.
			if (hMapObject == IntPtr.Zero) return;
			
			LockRW();
			
			
			iProcesses = GetAttachedProcesses();
			iProcesses--;
			Marshal.WriteInt32(lpvMem, 0, iProcesses);
			
			iProcesses = GetAttachedProcesses();
			
			UnmapViewOfFile(lpvMem);
			
			CloseHandle(hMapObject);
			// Cleared so that isConnected, GetMaxSize and GetAttachedProcesses report disconnected
			// afterward.
			hMapObject = IntPtr.Zero;
			
			UnLock();
			

			// The mutex is closed only after the header is updated and the lock is released.
			Mutex.Free();
		}
		
		public int GetMaxSize()
		{
			if (hMapObject == IntPtr.Zero) return 0;
			
			return MaxSize;
		}
		
		public int GetAttachedProcesses()
		{
			int iProcesses;
				
			if (hMapObject == IntPtr.Zero) return 0;
			
			iProcesses = Marshal.ReadInt32(lpvMem, 0);
			
			return iProcesses;
		}
		
		public void LockRW()
		{
			Mutex.Lock();
		}
		
		public void UnLock()
		{
			Mutex.Release();
		}
		
		public int ReadInt32(int iAddr)
		{
			// Offsets skip the header, so ReadInt32(0) reads bytes 8 to 11 of the mapping. No
			// check against MaxSize is made, so iAddr plus the value's width must stay within
			// GetMaxSize().
			return Marshal.ReadInt32(lpvMem, TSharedMemoryHeaderSize + iAddr);
		}
		
		public Int16 ReadInt16(int iAddr)
		{
			return Marshal.ReadInt16(lpvMem, TSharedMemoryHeaderSize + iAddr);
		}
		
		
		public sbyte ReadInt8(int iAddr)
		{
			 // Signed and unsigned readers share one raw read and reinterpret its bits; for
			 // example, byte 0xFF reads as 255 unsigned and -1 signed.
			 return (sbyte)this.ReadUInt8(iAddr);
		}
		
		public UInt32 ReadUInt32(int iAddr)
		{
			return (UInt32)this.ReadInt32(iAddr);
		}
		
		public UInt16 ReadUInt16(int iAddr)
		{
			return (UInt16)this.ReadInt16(iAddr);
		}
		
		public byte ReadUInt8(int iAddr)
		{
			return Marshal.ReadByte(lpvMem, TSharedMemoryHeaderSize + iAddr);
		}
		
		public void WriteInt32(int iAddr, int iVal)
		{
			Marshal.WriteInt32(lpvMem, TSharedMemoryHeaderSize + iAddr, iVal);
		}
		
		public void WriteInt16(int iAddr, int iVal)
		{
			// Values are truncated to the target width, so WriteInt16 with 70000 stores 4464
			// (70000 minus 65536).
			Marshal.WriteInt16(lpvMem, TSharedMemoryHeaderSize + iAddr, (Int16)iVal);
		}
		
		public void WriteInt8(int iAddr, int iVal)
		{
			WriteUInt8(iAddr, (byte)iVal);
		}
		
		public void WriteUInt32(int iAddr, UInt32 iVal)
		{
			WriteInt32(iAddr, (int)iVal);
		}
		
		public void WriteUInt16(int iAddr, int iVal)
		{
			WriteInt16(iAddr, iVal);
		}
		
		public void WriteUInt8(int iAddr, int iVal)
		{
			Marshal.WriteByte(lpvMem, TSharedMemoryHeaderSize + iAddr, (byte)iVal);
		}
	}
	
	/// <summary>
	/// Wraps a named Win32 mutex, so separate processes using the same name share one lock.
	/// </summary>
	internal class UnmanagedMutex
	{
		
	       
	       [DllImport ("kernel32", CharSet=CharSet.Unicode,SetLastError=true)]
	       internal static extern uint WaitForSingleObject (IntPtr hHandle, int dwMilliseconds);

	       [DllImport ("kernel32", SetLastError=true)]
	       private static extern bool CloseHandle (IntPtr handle);
	       
	       [DllImport ("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
	       private static extern Microsoft.Win32.SafeHandles.SafeWaitHandle CreateMutex (IntPtr lpMutexAttributes, 
		            [MarshalAs(UnmanagedType.Bool)] bool bInitialOwner, string lpName);

	       [DllImport ("kernel32.dll")]
	      [return: MarshalAs (UnmanagedType.Bool)]
	       private static extern bool ReleaseMutex (Microsoft.Win32.SafeHandles.SafeWaitHandle hMutex);

	      private Microsoft.Win32.SafeHandles.SafeWaitHandle handleValue;
	      ~UnmanagedMutex() 
	      { 
	          Free();
	      }
		public void Create(string cName, bool iLock)
		{
			if ((cName == null) || (cName.Length == 0))
			    {
				// Null or empty names are rejected, because an unnamed mutex could not be shared
				// with another process.
				throw new System.ArgumentNullException("nameValue");
			    }

			Free();
			// If the name already exists, CreateMutex opens that mutex instead of creating a new
			// one; iLock requests ownership only when it creates it.
			handleValue = CreateMutex(IntPtr.Zero, iLock, cName);
			if(handleValue.IsInvalid)
				Marshal.ThrowExceptionForHR(System.Runtime.InteropServices.Marshal.GetHRForLastWin32Error());
		}
		
		
		
		public void Release()
		{
			if(handleValue!=null)
			    ReleaseMutex(handleValue);
		}
		
		
		public void Lock()
		{
			if (handleValue!=null)
				WaitForSingleObject(handleValue.DangerousGetHandle(), -1);
		}
		
		public void Free()
		{
			    // Release is tried first; ReleaseMutex returns false when the caller does not own
			    // the mutex, and that result is ignored.
			    Release();

			    if (handleValue != null) 
			    { 
				CloseHandle(handleValue.DangerousGetHandle());
				handleValue.SetHandleAsInvalid();
				handleValue=null;
			    }
		}
	}

	
	public class TCheckUpdateFile : FileSystemWatcher
	{
		
		
		/// <summary>
		/// Set to true in SetFileName, so the first poll after setup reports a change.
		/// </summary>
		private bool FileHaveBeenChanged;
		
		public void SetFileName(string cFileName)
		{
			FileInfo fileInfo = new FileInfo(cFileName);
			FileHaveBeenChanged = true;
			
			this.Path = fileInfo.DirectoryName;
			this.Filter = fileInfo.Name;
			this.NotifyFilter = NotifyFilters.LastWrite;
			this.Changed += new FileSystemEventHandler(OnChanged);
			// Only last-write changes to the one file matched by Filter raise Changed.
			this.EnableRaisingEvents = true;
		}

		public bool HaveBeenChanged()
		{
			// Reading the flag clears it, so each batch of changes is reported once, however many
			// writes occurred.
			if (FileHaveBeenChanged)
			{
				FileHaveBeenChanged = false;
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// This static handler finds its watcher through source, which is the TCheckUpdateFile that
		/// raised the event.
		/// </summary>
		private static void OnChanged(Object source, FileSystemEventArgs e)
		{
			((TCheckUpdateFile)source).FileHaveBeenChanged = true;
		}
		
	}
}
