/*
 * Checks the plug-in's export-library work against the Sandbox registry and folders: registering
 * and unregistering under user add-ins keys, reporting a failed registration, listing kernel
 * installs and picking the install whose version matches the running kernel. Each test makes its
 * own installs through the sandbox field, and Dispose clears them so that no install is left for
 * the next test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KompasImport;
using Microsoft.Win32;
using Xunit;

public class ExportLibTests : IDisposable
{
	const string AddIns = @"Software\ASCON\KOMPAS-3D\AddIns";

	const string HomeAddIns = @"Software\ASCON\KOMPAS-3D HOME\AddIns";

	static readonly string[] Libraries = { AppPathLoader._KompasExportLib11, AppPathLoader._KompasExportLib12 };

	readonly Sandbox sandbox = new Sandbox();

	public void Dispose()
	{
		sandbox.Dispose();
	}

	/// <summary>
	/// Setting m_sExportLibName picks the library that RegisterExportLib and UnregisterExportLib
	/// act on.
	/// </summary>
	static KompasImport.Application Plugin(string library)
	{
		return new KompasImport.Application(new Factory()) { m_sExportLibName = library };
	}

	[Fact]
	public void RegistersAndUnregistersTheExportLibraryOfTheMatchingInstall()
	{
		string folder = sandbox.Install(Sandbox.Vendor, "CAD 16", "16.0.52.0", Libraries);
		Sandbox.MakeKernel(sandbox.HostKernel, "16.0.52.0");
		KompasImport.Application plugin = Plugin(AppPathLoader._KompasExportLib11);

		Assert.True(plugin.RegisterExportLib(AddIns));
		// A stray value is added before registering again; the later check that only AutoConnect
		// and Path remain shows that re-registering replaces the key's values.
		Registry.CurrentUser.OpenSubKey(AddIns + "\\" + AppPathLoader._KompasExportLib11, true).SetValue("Stale", "x");
		Assert.True(plugin.RegisterExportLib(AddIns));
		Assert.True(plugin.RegisterExportLib(HomeAddIns));

		foreach (string addIns in new[] { AddIns, HomeAddIns })
		{
			RegistryKey key = Registry.CurrentUser.OpenSubKey(addIns);
			// The names are compared lower-cased, so a stored key name in another case still
			// passes.
			Assert.Equal(new[] { AppPathLoader._KompasExportLib11.ToLower() }, key.GetSubKeyNames().Select(n => n.ToLower()));
			RegistryKey library = key.OpenSubKey(AppPathLoader._KompasExportLib11);
			Assert.Equal(new[] { "AutoConnect", "Path" }, library.GetValueNames().OrderBy(n => n));
			Assert.Equal(folder + AppPathLoader._KompasExportLib11, library.GetValue("Path"));
			Assert.Equal(RegistryValueKind.DWord, library.GetValueKind("AutoConnect"));
			Assert.Equal(1, library.GetValue("AutoConnect"));
		}

		Assert.True(plugin.UnregisterExportLib());
		Assert.Null(Registry.CurrentUser.OpenSubKey(AddIns + "\\" + AppPathLoader._KompasExportLib11));
		Assert.Null(Registry.CurrentUser.OpenSubKey(HomeAddIns + "\\" + AppPathLoader._KompasExportLib11));
		// A second unregister, after both keys are gone, still returns true.
		Assert.True(plugin.UnregisterExportLib());
	}

	[Fact]
	public void RegistrationFailureIsShownAndReported()
	{
		// The vendor key is there but no kernel lies beside the host, so the search throws.
		sandbox.Install(Sandbox.Vendor, "CAD 16", "16.0.52.0", Libraries);
		// Here the search throws, so RegisterExportLib returns false, and the message box closed
		// by the sandbox carries the plug-in's name as its caption.
		bool registered = Plugin(AppPathLoader._KompasExportLib12).RegisterExportLib(AddIns);

		Assert.False(registered);
		Assert.Equal("Kompas Import", sandbox.Shown);
	}

	[Fact]
	public void ListsOnlyCadBuildsThatHoldTheKernelAndBothLibraries()
	{
		string plain = sandbox.Install(Sandbox.Vendor, "CAD 15", "15.1.10.0", Libraries);
		string with3D = sandbox.Install(Sandbox.Vendor, "CAD 16", "16.0.52.0", Libraries.Concat(new[] { "TF3Dobjects.dll" }).ToArray());
		sandbox.Install(Sandbox.Vendor, "CAD 16 x64", "16.0.52.1", Libraries);
		sandbox.Install(Sandbox.Vendor, "Viewer 16", "16.0.52.2", Libraries);
		sandbox.Install(Sandbox.Vendor, "CAD 17", "17.0.1.0", AppPathLoader._KompasExportLib11);
		// Only plain and with3D are expected in the list: the x64 product, the viewer, the CAD 17
		// build holding a single library and this build key without SetupHelpPath all drop out.
		Registry.LocalMachine.CreateSubKey(Sandbox.Vendor + @"CAD 17\17.0.2.0").SetValue("Other", plain);

		var kernels = AppPathLoader.EnumAllKernelInRegistryKey(Registry.LocalMachine.OpenSubKey(Sandbox.Vendor)).ToDictionary(k => k.Path, k => k.Has3DLib);

		// Has3DLib is true just for the install that also holds TF3Dobjects.dll.
		Assert.Equal(new Dictionary<string, bool> { { plain + "TFlexKernel.dll", false }, { with3D + "TFlexKernel.dll", true } }, kernels);
	}

	[Fact]
	public void FindsTheFirstInstallWhoseMajorAndBuildMatchTheRunningKernel()
	{
		Sandbox.MakeKernel(sandbox.HostKernel, "16.0.52.0");
		// An empty string means no matching install.
		Assert.Equal("", AppPathLoader.GetAlternativeCadX32Path());

		sandbox.Install(Sandbox.Vendor, "CAD 15", "15.0.52.0", Libraries);
		sandbox.Install(Sandbox.Vendor, "CAD 16", "16.0.53.0", Libraries);
		Assert.Equal("", AppPathLoader.GetAlternativeCadX32Path());

		string wow = sandbox.Install(Sandbox.WowVendor, "CAD 16", "16.0.52.0", Libraries);
		Assert.Equal(wow, AppPathLoader.GetAlternativeCadX32Path());

		// Major 16 and build 52 match though minor and revision differ, and this native-key
		// install is then returned in place of the Wow one.
		string native = sandbox.Install(Sandbox.Vendor, "CAD 16", "16.3.52.9", Libraries);
		Assert.Equal(native, AppPathLoader.GetAlternativeCadX32Path());
	}
}
