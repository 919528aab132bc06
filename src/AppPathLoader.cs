/*
 * Finds an installation folder whose kernel DLL has the same major and build numbers as the kernel
 * DLL beside the running executable. GetAlternativeCadX32Path reads two vendor roots under
 * HKEY_LOCAL_MACHINE and passes each to EnumAllKernelInRegistryKey, which collects every build
 * folder holding the kernel and both export libraries. CompareVersionInfo then picks the first
 * match. Path, file-name and registry-name strings come from the shared static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Resources;
using System.Windows.Forms;
using TFlex;
using TFlex.ComponentModel;
using TFlex.Configuration;
using TFlex.DesignParts;
using TFlex.Math;
using TFlex.Model;
using TFlex.Model.Data;
using TFlex.Model.Macro3D;
using TFlex.Tables;
using TFlex.UI;
using TFlex.Utils;
using TFlex.ZMotionAnalysis;
using TFlex.Model.Direct;
using TFlex.Model.Direct.Edges;
using TFlex.Model.Direct.Faces;
using TFlex.UI.Views.Manufacturing;
using System.IO;
using Microsoft.Win32;
using System.Security.AccessControl;

namespace KompasImport
{
	class AppPathLoader : System.IDisposable
	{
		/// <summary>
		/// Name of the value under each build subkey that holds that build's installation folder.
		/// </summary>
		public static string _setupPathKey = "SetupHelpPath";

		public static string _kernelFileName = "TFlexKernel.dll";

		public static string _3dObjectsFileName = "TF3Dobjects.dll";

		/// <summary>
		/// A folder counts as an installation only if both export libraries exist next to the
		/// kernel.
		/// </summary>
		public static string _KompasExportLib11 = "TFKompasExportLib11.rtw";

		public static string _KompasExportLib12 = "TFKompasExportLib12.rtw";
		public AppPathLoader()
		{
		}
		
		/// <summary>
		/// Returns the matching folder with a trailing separator, for example
		/// "C:\\App\\Program\\TFlexKernel.dll" becomes "C:\\App\\Program\\", or an empty string if
		/// nothing matches.
		/// </summary>
		public static string GetAlternativeCadX32Path()
		{
			int index;
			System.Collections.Generic.List<string> vendorKeyPaths = new System.Collections.Generic.List<string>();
			string alternativePath = string.Empty;
			RegistryKey vendorKey;
			// Cleared on the first match so the Wow6432Node root is not searched once the native
			// root has produced a result.
			bool searching = true;
			vendorKeyPaths.Add(@"Software\Top Systems\");
			vendorKeyPaths.Add(@"Software\Wow6432Node\Top Systems\");
			for (index = 0; index < vendorKeyPaths.Count; index++)
			{
				if (!searching)
				{
					break;
				}
				string vendorKeyPath = vendorKeyPaths[index];
				// A missing root gives null and is skipped, so a machine with only one of the two
				// roots still works.
				vendorKey = Registry.LocalMachine.OpenSubKey(vendorKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
				if (vendorKey != null)
				{
					System.Collections.Generic.List<AppPathLoader.CadPathInfo> allKernels = AppPathLoader.EnumAllKernelInRegistryKey(vendorKey);
					string dir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
					// The running kernel is expected beside the host executable; its version is
					// the reference every candidate is compared with.
					FileVersionInfo runningKernelInfo = FileVersionInfo.GetVersionInfo(dir + "\\" + AppPathLoader._kernelFileName);
					foreach (AppPathLoader.CadPathInfo kernel in allKernels)
					{
						// Candidates are taken in registry enumeration order, so the first match
						// wins and later ones are ignored.
						if (!AppPathLoader.CompareVersionInfo(FileVersionInfo.GetVersionInfo(kernel.Path), runningKernelInfo))
						{
							continue;
						}
						alternativePath = kernel.Path.Replace(AppPathLoader._kernelFileName, "");
						searching = false;
						break;
					}
					vendorKey.Close();
				}
			}
			return alternativePath;
		}
		
		public static bool CompareVersionInfo(FileVersionInfo info1, FileVersionInfo info2)
		{
			// The Version constructor throws if ProductVersion is null or not a dotted numeric
			// string, and that exception reaches the caller.
			Version version1 = new Version(info1.ProductVersion);
			Version version2 = new Version(info2.ProductVersion);
			if (version1.Build != version2.Build || version1.Major != version2.Major)
			{
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// Walks two levels, version subkeys and then build subkeys, and returns a possibly empty
		/// list with one entry per qualifying build.
		/// </summary>
		public static System.Collections.Generic.List<AppPathLoader.CadPathInfo> EnumAllKernelInRegistryKey(RegistryKey registryKey)
		{
			AppPathLoader.CadPathInfo kernelInfo;
			System.Collections.Generic.List<AppPathLoader.CadPathInfo> kernels = new System.Collections.Generic.List<AppPathLoader.CadPathInfo>();
			string[] subKeyNames = registryKey.GetSubKeyNames();
			for (int index = 0; index < subKeyNames.Length; index++)
			{
				string subKeyName = subKeyNames[index];
				string keyName = subKeyName.ToLower();
				// Skips version subkeys whose lowercased names contain "x64", so only 32-bit
				// installations are listed; the match is case-insensitive because of ToLower.
				if (keyName.Contains("cad") && !keyName.Contains("x64"))
				{
					RegistryKey cadVersionKey = registryKey.OpenSubKey(subKeyName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
					if (cadVersionKey != null)
					{
						string[] subSubKeyNames = cadVersionKey.GetSubKeyNames();
						for (int i = 0; i < subSubKeyNames.Length; i++)
						{
							string cadBuildName = subSubKeyNames[i];
							if (!string.IsNullOrEmpty(cadBuildName))
							{
								RegistryKey cadBuildKey = cadVersionKey.OpenSubKey(cadBuildName, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
								if (cadBuildKey != null)
								{
									// A missing value falls back to an empty string, and such
									// builds are passed over.
									string setupPath = cadBuildKey.GetValue(AppPathLoader._setupPathKey, string.Empty).ToString();
									if (!string.IsNullOrEmpty(setupPath))
									{
										FileInfo kernelFileInfo = new FileInfo(Path.Combine(setupPath, AppPathLoader._kernelFileName));
										FileInfo kompasExportLib1FileInfo = new FileInfo(Path.Combine(setupPath, AppPathLoader._KompasExportLib11));
										FileInfo kompasExportLib2FileInfo = new FileInfo(Path.Combine(setupPath, AppPathLoader._KompasExportLib12));
										if (kernelFileInfo.Exists && kompasExportLib1FileInfo.Exists && kompasExportLib2FileInfo.Exists)
										{
											kernelInfo = new AppPathLoader.CadPathInfo(kernelFileInfo.FullName);
											FileInfo f3DobjectFileInfo = new FileInfo(Path.Combine(setupPath, AppPathLoader._3dObjectsFileName));
											// The 3D objects library is optional: it sets a flag
											// but never keeps a build out of the list.
											if (f3DobjectFileInfo.Exists)
											{
												kernelInfo.Has3DLib = true;
											}
											kernels.Add(kernelInfo);
										}
									}
									cadBuildKey.Close();
								}
							}
						}
						cadVersionKey.Close();
					}
				}
			}
			return kernels;
		}
		
		/// <summary>
		/// Nothing is held that needs releasing, so both Dispose overloads do no work.
		/// </summary>
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Path holds the full path of the kernel DLL, not its folder.
		/// </summary>
		public class CadPathInfo
		{
			public string Path;
			public bool Has3DLib;
			public CadPathInfo(string path)
			{
				this.Path = path;
			}
			public CadPathInfo()
			{
			}
		}
	}
}
