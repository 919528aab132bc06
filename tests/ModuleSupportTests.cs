/*
 * Checks how ModuleLoadExceptionHandlerException lays out its text and survives binary
 * serialization, and that handlers given to ModuleUninitializer run, newest first, when their
 * application domain unloads.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using NativeModuleSupport;
using Xunit;

public class ModuleSupportTests
{
	[Fact]
	public void HandlerExceptionLaysOutItsSectionsAndSerialisesTheNestedException()
	{
		var primary = new InvalidOperationException("primary");
		var nested = new ArgumentException("nested");
		var exception = new ModuleLoadExceptionHandlerException("failed", primary, nested);
		Assert.Equal("\nNativeModuleSupport.ModuleLoadExceptionHandlerException: failed\n--- Start of primary exception ---\n" + primary + "\n--- End of primary exception ---\n\n--- Start of nested exception ---\n" + nested + "\n--- End of nested exception ---\n", exception.ToString());
		// With both exceptions null, each section's start and end markers enclose an empty line.
		Assert.Contains("--- Start of primary exception ---\n\n--- End of primary exception ---\n\n--- Start of nested exception ---\n\n--- End", new ModuleLoadExceptionHandlerException("failed", null, null).ToString());

		var formatter = new BinaryFormatter();
		var stream = new MemoryStream();
		formatter.Serialize(stream, exception);
		stream.Position = 0;
		var copy = (ModuleLoadExceptionHandlerException)formatter.Deserialize(stream);
		// After the round trip the nested exception is in NestedException and the primary one in
		// InnerException.
		Assert.Equal("nested", copy.NestedException.Message);
		Assert.Equal("primary", copy.InnerException.Message);
	}

	[Serializable]
	class Recorder
	{
		readonly string name;

		public Recorder(string name)
		{
			this.name = name;
		}

		public void Record(object source, EventArgs arguments)
		{
			// The handler runs inside the child domain, so it finds the log path in that domain's
			// data, set before DoCallBack.
			File.AppendAllText((string)AppDomain.CurrentDomain.GetData("log"), name + ";");
		}
	}

	static void AddHandlers()
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(new Recorder("first").Record);
		ModuleUninitializer._ModuleUninitializer.AddHandler(new Recorder("second").Record);
	}

	[Fact]
	public void HandlersRunNewestFirstWhenTheDomainUnloads()
	{
		string log = Path.GetTempFileName();
		// A separate domain lets the handlers fire on its unload without ending the test run.
		AppDomain domain = AppDomain.CreateDomain("module", null, AppDomain.CurrentDomain.SetupInformation);
		domain.SetData("log", log);
		domain.DoCallBack(AddHandlers);
		// Nothing is written until the domain unloads.
		Assert.Equal("", File.ReadAllText(log));
		AppDomain.Unload(domain);
		Assert.Equal("second;first;", File.ReadAllText(log));
		File.Delete(log);
	}
}
