/*
 * Wraps one native StarIOPort handle. The constructor opens it with retries, WriteData sends
 * bytes, and BeginCheckedBlock and EndCheckedBlock bracket output and return printer status.
 * Close, Dispose or the finalizer releases the handle once, and every operation throws after that.
 * Each public method is marked Synchronized, so calls on one instance run one at a time.
 */
using System;
using System.Runtime.InteropServices;

namespace FenraLor
{
    class PrinterPort : IDisposable
    {
        /// <summary>
        /// Native port handle; IntPtr.Zero means it was never opened or has been released.
        /// </summary>
        IntPtr h;

        [DllImport("StarIOPort.DLL", CharSet = CharSet.Unicode)]
        static extern IntPtr OpenPortW(string portName, string emulation, uint timeout);

        [DllImport("StarIOPort.DLL")]
        static extern int ClosePort(IntPtr handle);

        [DllImport("StarIOPort.DLL")]
        static extern int WritePort(IntPtr handle, byte[] buffer, uint size, ref uint written);
        [DllImport("StarIOPort.DLL")]
        static extern int BeginCheckedBlockEx(IntPtr handle, ref StarPrinterStatus status, uint level);
        [DllImport("StarIOPort.DLL")]
        static extern int EndCheckedBlockEx(IntPtr handle, ref StarPrinterStatus status, uint level);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public PrinterPort(string portName, string emulation, uint timeout)
        {
            int i;

            // Attempts run with i from 0 to 4, so the port is tried five times. A 200 ms pause
            // follows each of the first four failures, and the fifth failure throws.
            for (i = 0; ; i++)
            {
                h = OpenPortW(portName, emulation, timeout);

                if (h != IntPtr.Zero)
                {
                    break;
                }
                else
                {
                    if (i >= 4)
                    {
                        throw new Exception(StringResources.ld(8852));
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(200);
                        continue;
                    }
                }
            }
        }

        ~PrinterPort()
        {
            ReleasePort(false);
        }

        void IDisposable.Dispose()
        {
            ReleasePort(true);
            GC.SuppressFinalize(this);
        }
        protected void ReleasePort(bool disposing)
        {
            if (h != IntPtr.Zero)
            {
                try
                {
                    ClosePort(h);
                }
                catch { }
                // Clearing the handle makes a later Close, Dispose or finalizer skip ClosePort.
                // Any exception from ClosePort is swallowed.
                h = IntPtr.Zero;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public uint WriteData(byte[] buffer, uint offset, uint size)
        {
            uint ret = 0;
            byte[] tmpBuffer;
            int i;

            if (h == IntPtr.Zero) throw new Exception(StringResources.ld(8886));
            // The range offset to offset+size must lie inside buffer. With a 10-byte buffer,
            // offset 6 and size 4 pass, but size 5 throws.
            if ((offset + size) > buffer.Length) throw new Exception(StringResources.ld(8875));

            // Only the requested slice is copied into a fresh array, because the native call reads
            // from the start of the array it is given.
            tmpBuffer = new byte[size];
            for (i = 0; i < size; i++)
            {
                tmpBuffer[i] = buffer[offset+i];
            }

            if (WritePort(h, tmpBuffer, size, ref ret) == 0)
            {
                throw new Exception(StringResources.ld(8921));
            }

            // Returns the written count that the native call stored in ret.
            return ret;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public StarPrinterStatus BeginCheckedBlock()
        {
            if (h == IntPtr.Zero) throw new Exception(StringResources.ld(8886));
            StarPrinterStatus status = new StarPrinterStatus();
            // The native call fills the status struct, and a zero return becomes an exception.
            // Level 2 is passed here and in EndCheckedBlockEx alike.
            if (BeginCheckedBlockEx(h, ref status, 2) == 0)
            {
                throw new Exception(StringResources.ld(8954));
            }

            return status;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public StarPrinterStatus EndCheckedBlock()
        {
            if (h == IntPtr.Zero) throw new Exception(StringResources.ld(8886));
            StarPrinterStatus status = new StarPrinterStatus();
            if (EndCheckedBlockEx(h, ref status, 2) == 0)
            {
                throw new Exception(StringResources.ld(8975));
            }

            return status;
        }
    }
}
