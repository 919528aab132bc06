/*
 * Checks that Factory gives the host its fixed ID and name, and that each CreateInstance call
 * returns a new Application.
 */
using System;
using KompasImport;
using TFlex;
using Xunit;

public class FactoryTests
{
	[Fact]
	public void HostLoadsThePluginThroughTheFactory()
	{
		PluginFactory factory = new Factory();
		Assert.Equal(new Guid("DACDB697-BCF1-4820-9A78-31219EE3BCF4"), factory.ID);
		Assert.Equal("Kompas Import", factory.Name);
		Plugin first = factory.CreateInstance();
		Plugin second = factory.CreateInstance();
		Assert.IsType<Application>(first);
		Assert.NotSame(first, second);
		first.Dispose();
		second.Dispose();
	}
}
