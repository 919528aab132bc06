using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Test helper: the machine registry under MONO_REGISTRY_PATH and the user registry under HOME
/// are temporary folders that the README's test command makes. Made-up installs go into a folder
/// that is removed after each test, so that their keys, which Mono's registry keeps open, no longer
/// list them; a kernel put beside the test host is removed too. A message box that the plug-in
/// shows is closed, and its caption kept in Shown.
/// </summary>
public class Sandbox : IDisposable
{
	public const string Vendor = @"Software\Top Systems\";

	public const string WowVendor = @"Software\Wow6432Node\Top Systems\";

	public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

	public readonly string HostKernel = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "TFlexKernel.dll");

	public string Shown;

	readonly System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };

	public Sandbox()
	{
		string temp = Path.GetTempPath();
		if (!(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") ?? "").StartsWith(temp) || !Environment.GetFolderPath(Environment.SpecialFolder.Personal).StartsWith(temp))
		{
			throw new InvalidOperationException("Run the tests with the README's command: HOME and MONO_REGISTRY_PATH must name temporary folders.");
		}
		closer.Tick += (sender, e) =>
		{
			foreach (System.Windows.Forms.Form box in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToList())
			{
				Shown = box.Text;
				box.Close();
			}
		};
		closer.Start();
	}

	/// <summary>A PE file whose ProductVersion is the given version.</summary>
	public static void MakeKernel(string path, string version)
	{
		AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("TFlexKernel"), AssemblyBuilderAccess.Save, Path.GetDirectoryName(path));
		builder.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyInformationalVersionAttribute).GetConstructor(new[] { typeof(string) }), new object[] { version }));
		builder.DefineVersionInfoResource();
		builder.DefineDynamicModule(Path.GetFileName(path), Path.GetFileName(path));
		builder.Save(Path.GetFileName(path));
	}

	/// <summary>
	/// A folder under Root holding a kernel of the given version and the named files, listed as
	/// the build key vendor\product\build with SetupHelpPath pointing at it.
	/// </summary>
	public string Install(string vendor, string product, string version, params string[] files)
	{
		string dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		MakeKernel(Path.Combine(dir, "TFlexKernel.dll"), version);
		foreach (string file in files)
		{
			File.WriteAllText(Path.Combine(dir, file), "");
		}
		Registry.LocalMachine.CreateSubKey(vendor + product + "\\" + version).SetValue("SetupHelpPath", dir);
		return dir + Path.DirectorySeparatorChar;
	}

	public void Dispose()
	{
		closer.Dispose();
		File.Delete(HostKernel);
		if (Directory.Exists(Root))
		{
			Directory.Delete(Root, true);
		}
	}
}
