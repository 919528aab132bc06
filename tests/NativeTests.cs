/*
 * Checks the raw native blocks: unloading the server frees it and nulls the pointer, and Assign
 * and Destroy copy or zero a whole value block.
 */
using System;
using System.Runtime.InteropServices;
using KompasImport;
using Xunit;

public unsafe class NativeTests
{
	[Fact]
	public void UnloadingTheServerFreesTheBlockOnce()
	{
		KompasImport.Application plugin = new KompasImport.Application(new Factory());
		plugin.m_pKompasServer = (KompasServer*)Marshal.AllocHGlobal(sizeof(KompasServer));
		plugin.UnloadKompasServer();
		Assert.True(plugin.m_pKompasServer == null);
		// With the pointer already null, a second unload must simply return.
		plugin.UnloadKompasServer();
	}

	static void Fill(byte* block, int size, byte first)
	{
		for (int i = 0; i < size; i++)
		{
			// Bytes run first, first+1 and onward, so a 32-byte block filled from 1 holds 1 to 32,
			// unlike its copy filled from 100.
			block[i] = (byte)(first + i);
		}
	}

	static byte[] Bytes(void* block, int size)
	{
		byte[] bytes = new byte[size];
		Marshal.Copy((IntPtr)block, bytes, 0, size);
		return bytes;
	}

	[Fact]
	public void ValueBlocksCopyAndClearWhole()
	{
		Assert.Equal(32, sizeof(NativeStateBlock));
		NativeStateBlock state, stateCopy;
		Fill((byte*)&state, 32, 1);
		Fill((byte*)&stateCopy, 32, 100);
		NativeStateBlock.Assign(&stateCopy, &state);
		Assert.Equal(Bytes(&state, 32), Bytes(&stateCopy, 32));
		NativeStateBlock.Destroy(&stateCopy);
		Assert.Equal(new byte[32], Bytes(&stateCopy, 32));
		// A null destination gets no assertion; the test only needs the call to return without
		// throwing.
		NativeStateBlock.Assign(null, &state);

		_bstr_t text, textCopy;
		Fill((byte*)&text, 8, 1);
		Fill((byte*)&textCopy, 8, 100);
		_bstr_t.Assign(&textCopy, &text);
		Assert.Equal(Bytes(&text, 8), Bytes(&textCopy, 8));
		_bstr_t.Destroy(&textCopy);
		Assert.Equal(new byte[8], Bytes(&textCopy, 8));
		_bstr_t.Assign(null, &text);
	}
}
