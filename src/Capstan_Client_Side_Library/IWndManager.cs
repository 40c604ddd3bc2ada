/*
 * Exposes a single method returning a native frame handle as an IntPtr.
 */
using System;

namespace NetClientLib
{
	public interface IWndManager
	{
		IntPtr GetExternFrame();
	}
}
