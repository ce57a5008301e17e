// Stand-in for the Android framework: Java.Lang.Object, the root of the framework's types.
using System;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
