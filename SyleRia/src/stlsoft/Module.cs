/*
 * Declares native entry points from kernel32, advapi32 and a "sec" library, plus small helpers
 * built on them: disposing and nulling references, formatting and trimming system error text, a
 * character buffer that uses inline space or the process heap, and a holder that keeps a string in
 * HGLOBAL memory. The empty structures fix only the sizes of native records, which callers read by
 * byte offset. Construct and Destroy helpers come in pairs that share a caller-owned block, so
 * each Destroy must follow its own Construct exactly once. ArrayListEnumerator is the enumerator
 * behind the list types of the security classes.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;


internal partial class Module
{
	/// <summary>
	/// SetLastError is the counterpart used by RestoreLastError. GetLastError is read by the SID
	/// constructor straight after its first LookupAccountSidW call, to tell a size probe that
	/// reports 122 from a real failure.
	/// </summary>
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static extern void SetLastError(uint dwErrCode);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();
	/// <summary>
	/// Returns nonzero on success. With a null buffer and zero size, pcbReturned still receives the
	/// size needed, which AccessToken._get_information uses to allocate its buffer.
	/// </summary>
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int GetTokenInformation(void *hToken, int infoClass, void *info, uint cbInfo, uint *pcbReturned);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *GetCurrentProcess();
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int OpenProcessToken(void *hProcess, uint desiredAccess, void **phToken);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *GetProcessHeap();
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *HeapAlloc(void *hHeap, uint dwFlags, uint dwBytes);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int HeapFree(void *hHeap, uint dwFlags, void *lpMem);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern uint FormatMessageW(uint dwFlags, void *lpSource, uint dwMessageId, uint dwLanguageId, char *lpBuffer, uint nSize, sbyte **arguments);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int CloseHandle(void *hObject);
	/// <summary>
	/// Sec_Free releases the copy that Sec_SidDup returns, and SID.Close relies on that pairing.
	/// </summary>
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void Sec_Free(void *pv);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *Sec_Alloc(uint cb);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void OutputDebugStringW(char *lpOutputString);
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int LookupPrivilegeNameW(char *lpSystemName, _LUID *lpLuid, char *lpName, uint *cchName);
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int LookupPrivilegeDisplayNameW(char *lpSystemName, char *lpName, char *lpDisplayName, uint *cchDisplayName, uint *lpLanguageId);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *Sec_AllocSidFromThreadContext(uint p0, uint *p1);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *Sec_AllocSidFromProcessContext(uint *p0);
	/// <summary>
	/// The name and domain lengths are counts of characters, not bytes. The SID constructor calls
	/// this twice: first to learn those counts, then to fill its stack buffers.
	/// </summary>
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int LookupAccountSidW(char *lpSystemName, void *psid, char *name, uint *cchName, char *domainName, uint *cchDomainName, int *peUse);
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int IsValidSid(void *psid);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *Sec_SidDup(void *psid);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern uint Sec_SidAsTextW(void *p0, char *p1, int *p2);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *Sec_AllocSidFromUserNameW(char *p0, uint *p1);
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int GetUserNameA(sbyte *lpBuffer, uint *pcbBuffer);
	[DllImport("sec")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int dh(void *p0, uint p1, void *p2);
	[DllImport("kernel32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern void *GetCurrentThread();
	/// <summary>
	/// A zero return means the token could not be opened, for example when the thread is not
	/// impersonating, and AccessToken.OpenThreadToken then returns null.
	/// </summary>
	[DllImport("advapi32")][MethodImplAttribute(MethodImplOptions.PreserveSig)][SuppressUnmanagedCodeSecurity]
	public static unsafe extern int OpenThreadToken(void *hThread, uint desiredAccess, int openAsSelf, void **phToken);
	/// <summary>
	/// Disposes item when it is non-null and then nulls the reference, so a second call does nothing.
	/// </summary>
	public static void DisposeAndNull<T>(ref T item) where T : class, IDisposable
	{
		if(null != item)
		{
			item.Dispose();
			// The reference is cleared through ref, so the caller's own field becomes null and a
			// later Close or Dispose skips it.
			item = null;
		}
	}
	/// <summary>
	/// Returns the length of the message in characters after trimming, or zero when FormatMessageW
	/// fails. For example, a text "Done.\r\n" of 7 characters becomes "Done" with a result of 4.
	/// </summary>
	public static unsafe uint FormatErrorMessage(uint dwErr, char *buffer, uint cchBuffer)
	{
		uint cch;
		// 0x1000 asks for system message text and 0xFF keeps it on one line. 0x400 requests the
		// user's default language. There is no argument array, so 0x200 leaves any inserts as written.
		cch = FormatMessageW(0x12FF, null, dwErr, 0x400, buffer, cchBuffer, null);
		if(0 != cch)
		{
			char *end;
			// When nothing is trimmed, end equals buffer + cch, which is where FormatMessageW
			// already put its terminator.
			end = TrimTrailing(buffer, buffer + cch);
			*end = '\0';
			cch = (uint)(end - buffer);
		}
		return cch;
	}
	/// <summary>
	/// Writes back the code held in the first 4 bytes of the scope as the thread's last error.
	/// </summary>
	public static unsafe void RestoreLastError(VellevioWin.LastErrorScope *scope)
	{
		SetLastError(*(uint *)scope);
	}
	/// <summary>
	/// Walks back from last and replaces each trailing tab, line feed, carriage return, space or
	/// period with a null, stopping at the first other character. It returns the new end. For "ok.
	/// \r" it returns a pointer just past "ok". An empty range is returned unchanged.
	/// </summary>
	public static unsafe char *TrimTrailing(char *first, char *last)
	{
		if(first != last)
		{
			do
			{
				int ch;
				char *prev;
				prev = last - 1;
				ch = *prev;
				if(9 <= ch && (ch <= 10 || ch == 13 || ch == 32 || ch == 46))
				{
					*prev = '\0';
					last = prev;
				}
				else
				{
					// Setting first to last is only a way to end the loop. first is not read
					// afterwards.
					first = last;
				}
			}
			while(first != last);
		}
		return last;
	}
	/// <summary>
	/// Hands every element to DisposeAndNull as IDisposable. Elements that do not implement it
	/// arrive as null through the as cast. The list itself is left intact, and clearing it is up to
	/// the caller.
	/// </summary>
	public static void DisposeAll(ArrayList pc)
	{
		int i;
		int count;
		i = 0;
		// Count is read once, before the loop. DisposeAndNull nulls only the local copy, so the
		// list still holds the disposed elements.
		count = pc.Count;
		if(i < count)
		{
			do
			{
				IDisposable item;
				item = pc[i] as IDisposable;
				DisposeAndNull(ref item);
				i = i + 1;
			}
			while(i < count);
		}
	}
	/// <summary>
	/// Layout of the buffer object: the heap handle at offset 0, 1024 bytes of inline space (512
	/// wide chars) at offset 8, the data pointer at 1032 and the item count at 1040.
	/// </summary>
	[SpecialName]
	public static unsafe stlsoft.AutoBuffer *AutoBufferConstruct(stlsoft.AutoBuffer *autoBuffer, uint cItems)
	{
		void *buffer;
		void *heap;
		// Requests of more than 0x200 items take 2 bytes per item from the process heap. Smaller
		// requests use the inline space at offset 8. For example, 600 items allocate 1200 bytes,
		// while 100 items stay inline. When HeapAlloc returns null, the stored count is zero.
		heap = GetProcessHeap();
		*(void **)autoBuffer = heap;
		if(0x200 < cItems)
		{
			buffer = HeapAlloc(heap, 0, cItems * 2);
		}
		else
		{
			buffer = (byte *)autoBuffer + 8;
		}
		*(void **)((byte *)autoBuffer + 1032) = buffer;
		*(int*)((byte *)autoBuffer + 1032 + 8) = buffer == null ? 0 : (int)cItems;
		return autoBuffer;
	}
	public static unsafe void AutoBufferDestroy(stlsoft.AutoBuffer *autoBuffer)
	{
		void *ptr;
		ptr = *(void **)((byte *)autoBuffer + 1032);
		// Comparing against the inline address is how heap storage is told apart from inline
		// storage, so inline storage is never handed to HeapFree.
		if(ptr != (byte *)autoBuffer + 8)
		{
			HeapFree(*(void **)autoBuffer, 0, ptr);
		}
	}
	[SpecialName]
	public static unsafe stlsoft.dotnetstl_project.StringHolder *StringHolderConstruct(stlsoft.dotnetstl_project.StringHolder *holder, string value)
	{
		IntPtr hglobal;
		// Copies value into unmanaged memory and stores that pointer in the holder. The memory
		// stays allocated until StringHolderDestroy frees it.
		hglobal = Marshal.StringToHGlobalUni(value);
		*(void **)holder = hglobal.ToPointer();
		return holder;
	}
	public static unsafe void StringHolderDestroy(stlsoft.dotnetstl_project.StringHolder *holder)
	{
		IntPtr hglobal;
		hglobal = new IntPtr(*(void **)holder);
		Marshal.FreeHGlobal(hglobal);
	}
}

/// <summary>
/// The native structures are read by offset, so most declare only their size.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct _LUID
{
}
/// <summary>
/// An 8-byte LUID, then the 4-byte attributes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)]
public struct _LUID_AND_ATTRIBUTES
{
}
/// <summary>
/// TokenStatistics reads LUIDs at offsets 0 and 8, six ints at 24 to 47 and the last LUID at 48.
/// The 56 bytes cover exactly that span.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 56)]
public struct _TOKEN_STATISTICS
{
}
/// <summary>
/// The 8-byte source name, then the source identifier LUID.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _TOKEN_SOURCE
{
}
/// <summary>
/// Unlike the other structures, this one declares real fields, so its size follows the pointer
/// size. It is 8 bytes in a 32-bit process and 16 bytes, with padding after Attributes, in a 64-bit
/// one. GroupList indexing depends on that.
/// </summary>
public unsafe struct _SID_AND_ATTRIBUTES
{
	public void *Sid;
	public uint Attributes;
}

namespace VellevioWin
{
	/// <summary>
	/// The saved error code is the field at offset 0.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct LastErrorScope
	{
	}
}

namespace stlsoft
{
	/// <summary>
	/// The layout is given in Module.AutoBufferConstruct's comment.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 1044)]
	internal struct AutoBuffer
	{
	}
	namespace dotnetstl_project
	{
		/// <summary>
		/// The HGLOBAL of the held string is the field at offset 0.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Size = 8)]
		internal struct StringHolder
		{
		}
		/// <summary>
		/// Holds the list itself, not a copy, so changes made to the list during enumeration show
		/// through. The index starts at -1, before the first element, and Current throws while it
		/// is there.
		/// </summary>
		public class ArrayListEnumerator : System.Collections.IEnumerator
		{
			private ArrayList m_objects;
			private int m_index;
			public ArrayListEnumerator(ArrayList objects)
			{
				m_objects = objects;
				m_index = -1;
			}
			object IEnumerator.Current
			{
				get
				{
					if(m_index >= 0 && m_index < m_objects.Count)
					{
						return m_objects[m_index];
					}
					else
					{
						throw new InvalidOperationException();
					}
				}
			}
			bool IEnumerator.MoveNext()
			{
				// For two items, MoveNext moves the index to 0 and then to 1, returning true each
				// time, and then returns false. On an empty list, Count - 1 is -1, so the first
				// call returns false.
				if(m_index < m_objects.Count - 1)
				{
					m_index = m_index + 1;
					return true;
				}
				return false;
			}
			void IEnumerator.Reset()
			{
				m_index = -1;
			}
		}
	}
}
