// Example host: does what the CAD host program does with the plug-in, on the built
// KompasImport.dll: finds its PluginFactory, reads ID and Name, creates the plug-in and
// disposes it on closing.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TFlex;

static class Program
{
	static void Main(string[] args)
	{
		string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "KompasImport.dll");
		Type factoryType = Assembly.LoadFrom(path).GetTypes().First(t => t.IsSubclassOf(typeof(PluginFactory)) && !t.IsAbstract);
		PluginFactory factory = (PluginFactory)Activator.CreateInstance(factoryType);
		Console.WriteLine("Name: " + factory.Name);
		Console.WriteLine("ID: " + factory.ID);
		using (Plugin plugin = factory.CreateInstance())
		{
			Console.WriteLine("Plug-in: " + plugin.GetType());
		}
	}
}
