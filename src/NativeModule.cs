using System;
using System.Runtime.InteropServices;
using KompasImport;

/// <summary>
/// The native module's functions that Application and the global value blocks call.
/// </summary>
internal static class NativeModule
{
	/// <summary>
	/// Frees the native server block; a null pointer does nothing.
	/// </summary>
	public unsafe static void UnloadKompasServer(KompasServer* server)
	{
		if (server != null)
		{
			Marshal.FreeHGlobal((IntPtr)server);
		}
	}

	/// <summary>
	/// The folder of the matching 32-bit install, with its trailing separator, followed by the
	/// library's file name.
	/// </summary>
	public static string GetExportLibPath(string libName)
	{
		return AppPathLoader.GetAlternativeCadX32Path() + libName;
	}

	public unsafe static void NativeStateBlockAssign(NativeStateBlock* dst, NativeStateBlock* src)
	{
		*dst = *src;
	}

	public unsafe static void NativeStateBlockDestroy(NativeStateBlock* block)
	{
		*block = default(NativeStateBlock);
	}

	public unsafe static void BstrAssign(_bstr_t* dst, _bstr_t* src)
	{
		*dst = *src;
	}

	public unsafe static void BstrDestroy(_bstr_t* block)
	{
		*block = default(_bstr_t);
	}
}
