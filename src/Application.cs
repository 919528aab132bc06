/*
 * Registers and unregisters a plug-in export library under add-in keys in the current-user
 * registry, and holds a native server pointer that is handed back to NativeModule when unloaded.
 * RegisterExportLib first removes any old key for the library, then writes its "Path" and an
 * "AutoConnect" flag; UnregisterExportLib deletes the key under two fixed add-in paths. The
 * NativeModuleSupport types report module-load failures and run registered handlers when the
 * application domain unloads or the process exits. The remaining structs are fixed-size opaque
 * value types that native memory is passed through by pointer.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Threading;
using TFlex;

namespace KompasImport
{
	/// <summary>
	/// Plug-in entry object: it keeps the native server pointer and the export library name that
	/// the registry methods combine into key names.
	/// </summary>
	public class Application : Plugin, IDisposable
	{
		/// <summary>
		/// Only UnloadKompasServer writes this field here, and it sets it to null after handing the
		/// pointer to NativeModule.
		/// </summary>
		protected internal unsafe KompasServer* m_pKompasServer;

		/// <summary>
		/// Used as the last segment of every registry key name built here and passed to
		/// NativeModule.GetExportLibPath; if it is null, Path.Combine throws and the method reports
		/// failure.
		/// </summary>
		protected internal string m_sExportLibName;

		public Application(PluginFactory factory)
			: base(factory)
		{
		}

		private void Destruct()
		{
		}

		/// <summary>
		/// Hands the native server pointer back to NativeModule and then clears the field, so a
		/// later call passes null instead of a freed pointer.
		/// </summary>
		protected internal unsafe void UnloadKompasServer()
		{
			NativeModule.UnloadKompasServer(m_pKompasServer);
			m_pKompasServer = null;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected internal bool RegisterExportLib(string strKompasRegPathAddIns)
		{
			// Any failure after the old key is cleared, whether in path lookup, key creation or
			// value writing, lands in the outer catch, which shows a warning and returns false.
			try
			{
				// DeleteSubKeyTree throws ArgumentException when the key does not exist, so this
				// inner catch lets a first-time registration go on; removing the tree also drops
				// stale values from an earlier registration.
				try
				{
					Registry.CurrentUser.DeleteSubKeyTree(System.IO.Path.Combine(strKompasRegPathAddIns, m_sExportLibName));
				}
				catch (Exception)
				{
				}
				string exportLibPath = NativeModule.GetExportLibPath(m_sExportLibName);
				// Example: a base of "Software\\A\\AddIns" and a library name "Lib" give
				// "Software\\A\\AddIns\\Lib", the same key that was just deleted.
				string keyName = System.IO.Path.Combine(strKompasRegPathAddIns, m_sExportLibName);
				// CreateSubKey opens the key if it exists or creates it; the using block closes
				// the handle once both values are written.
				using (RegistryKey registryKey = Registry.CurrentUser.CreateSubKey(keyName))
				{
					registryKey.SetValue("Path", exportLibPath);
					// An int argument is stored as a DWORD registry value.
					registryKey.SetValue("AutoConnect", 1);
				}
			}
			catch (Exception ex)
			{
				// The localized error text is followed by the exception's own message, so the user
				// sees the cause.
				MsgBox(StringResources.Get("IDS_KompasAppRegError") + " " + ex.Message, System.Windows.Forms.MessageBoxIcon.Warning);
				return false;
			}
			// Keeps this instance reachable until registration has finished, so it cannot be
			// collected while the native call made through NativeModule is still using its fields.
			GC.KeepAlive(this);
			return true;
		}

		/// <summary>
		/// Shows the text in a message box with an OK button, under the plug-in's name.
		/// </summary>
		private static void MsgBox(string text, System.Windows.Forms.MessageBoxIcon icon)
		{
			// The caption is the localized application name and the only button is OK.
			System.Windows.Forms.MessageBox.Show(text, StringResources.Get("IDS_AppName"), System.Windows.Forms.MessageBoxButtons.OK, icon);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected internal bool UnregisterExportLib()
		{
			try
			{
				// DeleteSubKey with false does not fail when the key is absent, but throws
				// InvalidOperationException if the key has subkeys; in that case the second path
				// is not tried and false is returned.
				string keyName = System.IO.Path.Combine("Software\\ASCON\\KOMPAS-3D\\AddIns", m_sExportLibName);
				Registry.CurrentUser.DeleteSubKey(keyName, false);
				string homeKeyName = System.IO.Path.Combine("Software\\ASCON\\KOMPAS-3D HOME\\AddIns", m_sExportLibName);
				Registry.CurrentUser.DeleteSubKey(homeKeyName, false);
			}
			catch (Exception)
			{
				// Unlike RegisterExportLib, a failure here is silent: the caller only gets false.
				return false;
			}
			GC.KeepAlive(this);
			return true;
		}

		/// <summary>
		/// Standard dispose pattern: Destruct runs only when disposing is true, which is the case
		/// when the call comes from Dispose().
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Destruct();
			}
		}

		public sealed override void Dispose()
		{
			Dispose(true);
			// Tells the runtime not to finalize this object, because the cleanup has already run.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}

	/// <summary>
	/// Opaque 280-byte native layout set by the Size field of StructLayout; managed code only
	/// touches it through KompasServer pointers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 280)]
	[UnsafeValueType]
	[NativeCppClass]
	public struct KompasServer
	{
		private long _data;
	}
}
namespace NativeModuleSupport
{
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		/// <summary>
		/// Message prefix for the case where handling the original load failure itself throws a
		/// second exception.
		/// </summary>
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

		protected ModuleLoadException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		public ModuleLoadException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Carries both failures: InnerException is the primary exception and NestedException is the
	/// one thrown while handling it.
	/// </summary>
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		/// <summary>
		/// Placeholders: 0 is the exception type, 1 the message, 2 the primary exception text, 3
		/// the nested exception text.
		/// </summary>
		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";

		private Exception m_nestedException;

		public Exception NestedException
		{
			get
			{
				return this.m_nestedException;
			}
			set
			{
				this.m_nestedException = value;
			}
		}

		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Reads the value that GetObjectData stores under the same "NestedException" name; the
			// two names must match for the nested exception to round-trip.
			this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
			GC.KeepAlive(this);
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
			: base(message, innerException)
		{
			this.NestedException = nestedException;
		}

		public override string ToString()
		{
			// A missing inner or nested exception gives an empty section rather than a null
			// dereference.
			string innerText = ((base.InnerException != null) ? base.InnerException.ToString() : string.Empty);
			string nestedText = ((this.NestedException != null) ? this.NestedException.ToString() : string.Empty);
			return string.Format(formatString, new object[4]
			{
				base.GetType(),
				(Message != null) ? Message : string.Empty,
				innerText,
				nestedText
			});
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
			GC.KeepAlive(this);
		}
	}

	/// <summary>
	/// Singleton stack of handlers run at domain unload or process exit; because a Stack enumerates
	/// newest first, the handler added last runs first.
	/// </summary>
	internal class ModuleUninitializer : Stack
	{
		/// <summary>
		/// Guards both Push in AddHandler and the enumeration at unload, so a handler cannot be
		/// added while the stack is being run.
		/// </summary>
		private static object @lock;

		internal static ModuleUninitializer _ModuleUninitializer;

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				// Monitor.Enter sets lockTaken to true only once the lock is held, so the finally
				// block releases it only in that case.
				Monitor.Enter(@lock, ref lockTaken);
				// Prepares the handler ahead of time so that it can be called from the constrained
				// region at unload.
				RuntimeHelpers.PrepareDelegate(handler);
				Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}

		[SecurityCritical]
		static ModuleUninitializer()
		{
			// The lock is assigned before the instance is built, so it already exists when the
			// events the constructor subscribes can fire.
			@lock = new object();
			_ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler value = SingletonDomainUnload;
			// The same method handles both events.
			AppDomain.CurrentDomain.DomainUnload += value;
			AppDomain.CurrentDomain.ProcessExit += value;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				RuntimeHelpers.PrepareConstrainedRegions();
				Monitor.Enter(@lock, ref lockTaken);
				// Handlers are enumerated but not popped, so they stay on the stack; if one
				// throws, the rest are skipped and the exception propagates after the lock is
				// released.
				IEnumerator enumerator = GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						((EventHandler)enumerator.Current)(source, arguments);
					}
				}
				finally
				{
					// The enumerator is disposed only if it implements IDisposable, which the
					// checked cast tests.
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(@lock);
				}
			}
		}
	}

	/// <summary>
	/// An 8-byte opaque block; its size comes from StructLayout, not from the single field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct LanguageSupport
	{
		private long _data;
	}
}
/// <summary>
/// A 32-byte opaque block whose copy and destruction are done by NativeModule through the static
/// Assign and Destroy methods.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeStateBlock
{
	private long _data;

	[SpecialName]
	public unsafe static void Assign(NativeStateBlock* destination, NativeStateBlock* source)
	{
		// A null destination makes Assign do nothing; source is passed on without a check.
		if (destination != null)
		{
			NativeModule.NativeStateBlockAssign(destination, source);
		}
	}

	[SpecialName]
	public unsafe static void Destroy(NativeStateBlock* block)
	{
		NativeModule.NativeStateBlockDestroy(block);
	}
}
/// <summary>
/// An 8-byte opaque block with the same Assign and Destroy pattern, forwarded to the NativeModule
/// string helpers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct _bstr_t
{
	private long _data;

	[SpecialName]
	public unsafe static void Assign(_bstr_t* destination, _bstr_t* source)
	{
		if (destination != null)
		{
			NativeModule.BstrAssign(destination, source);
		}
	}

	[SpecialName]
	public unsafe static void Destroy(_bstr_t* block)
	{
		NativeModule.BstrDestroy(block);
	}
}
/// <summary>
/// In these blocks the declared Size sets the byte count, so a 33-byte struct holds more than its
/// one 8-byte field; managed code never reads the field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
internal struct OpaqueBlock33
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 34)]
[UnsafeValueType]
[NativeCppClass]
internal struct OpaqueBlock34
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
[UnsafeValueType]
internal struct OpaqueBlock36
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
internal struct OpaqueBlock47
{
	private long _data;
}
/// <summary>
/// The same opaque pattern with an int field; the byte size is still the Size given in
/// StructLayout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct OpaqueBlock28A
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct OpaqueBlock12A
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct OpaqueBlock20
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct OpaqueBlock28B
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 12)]
[NativeCppClass]
internal struct OpaqueBlock12B
{
	private int _data;
}
/// <summary>
/// A 4-byte opaque block.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
	private int _data;
}
/// <summary>
/// Like the 8-byte structs that follow, this one is only handled through pointers into native
/// memory.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IDispatch
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IUnknown
{
	private long _data;
}
/// <summary>
/// A 16-byte block.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _EXCEPTION_POINTERS
{
	private long _data;
}
/// <summary>
/// A 16-byte block built on a single int field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct _GUID
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct __s_GUID
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8A
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8B
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8C
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8D
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8E
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8F
{
	private long _data;
}
/// <summary>
/// A 36-byte opaque block, like the descriptor blocks that follow it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct _s__CatchableType
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct _s__RTTIBaseClassDescriptor
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
internal struct _s__RTTIClassHierarchyDescriptor
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
internal struct _s__RTTICompleteObjectLocator2
{
	private int _data;
}
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
internal struct _s__ThrowInfo
{
	private int _data;
}
/// <summary>
/// A 24-byte block, the same size as tagVARIANT below.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct _variant_t
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct OpaqueBlock8G
{
	private long _data;
}
[StructLayout(LayoutKind.Sequential, Size = 24)]
[NativeCppClass]
internal struct tagVARIANT
{
	private long _data;
}
namespace KompasAPI7
{
	/// <summary>
	/// Each of these 8-byte structs is opaque and used only by pointer; the field is never read
	/// from managed code.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IApplication
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IDocuments
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IKompasAPIObject
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IKompasCollection
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IKompasDocument
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct ILibrary
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct ILibraryManager
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IProceduresLibraries
	{
		private long _data;
	}

	[StructLayout(LayoutKind.Sequential, Size = 8)]
	[NativeCppClass]
	internal struct IProceduresLibrary
	{
		private long _data;
	}
}
