/*
 * Exposes a native routine to managed callers, where Process forwards two raw pointers to
 * Module1.Shuma_main and Dispose performs no cleanup.
 */
#pragma warning disable 1591

namespace ShumaCLRLib {
	using global::System;
	using global::System.Runtime.InteropServices;

	public class ShumaCLR : IDisposable {
		public unsafe ShumaCLR() {
		}

		private void Noop() {
		}

		public static string GetVersion() {
			return "3.26";
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool Process(void* input, void* output) {
			// Any nonzero return from the native call becomes false, and only zero means success.
			return Module1.Shuma_main(input, output) == 0;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing) {
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
#pragma warning restore 1591
