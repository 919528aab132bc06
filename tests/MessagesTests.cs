/*
 * Checks the Messages window's caption and size, and that disposing the window disposes what its
 * private components container holds.
 */
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using KompasImport;
using Xunit;

public class MessagesTests
{
	[Fact]
	public void OpensAsMessagesWindowAndDisposesItsComponents()
	{
		Messages window = new Messages();
		Assert.Equal("Messages", window.Text);
		Assert.Equal(new Size(300, 300), window.Size);
		window.Show();
		Component component = new Component();
		((Container)typeof(Messages).GetField("components", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window)).Add(component);
		bool disposed = false;
		component.Disposed += (sender, e) => disposed = true;
		window.Dispose();
		Assert.True(disposed);
		Assert.True(window.IsDisposed);
	}
}
