/*
 * Wraps the native host library ompp-chost.dll behind an instance owning one handle created from a
 * name and a frame size. Each public method skips the native call when the handle is zero,
 * returning false or null where it returns anything, and turns the library's nonzero int results
 * into true. The handle is freed only by the finalizer.
 */
using System.Drawing.Imaging;
using System;
using System.Drawing;
using System.Collections;
using System.Runtime.InteropServices;

namespace vstudio2
{
    class Ompp
    {
        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern IntPtr omppInit([MarshalAs(UnmanagedType.LPStr)] string name, int width, int height);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void omppFree(IntPtr handle);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppStart(IntPtr handle);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern void omppStop(IntPtr handle);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppProcessFrame(IntPtr handle, double time, double beat);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppGetNbMedia(IntPtr handle);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppGetMediaType(IntPtr handle, int nmedia);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr omppBitmapGetBits(IntPtr handle, int nmedia);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppSelectGetNbDesc(IntPtr handle, int nmedia);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern String omppSelectGetDesc(IntPtr handle, int nmedia, int n);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppSelectGetValue(IntPtr handle, int nmedia);

        [DllImport("ompp-chost.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int omppSelectSetValue(IntPtr handle, int nmedia, int value);

        /// <summary>
        /// Zero is treated as no instance; width and height size the bitmaps built over native
        /// frame memory.
        /// </summary>
        IntPtr handle;
        int width;
        int height;

        public Ompp(string name, int width, int height)
        {
            this.width = width;
            this.height = height;
            handle = omppInit(name, width, height);
        }

        ~Ompp()
        {
            omppFree(handle);
        }

        public bool start()
        {
            // && short-circuits, so omppStart is never called with a zero handle.
            return handle.ToInt32() != 0 && omppStart(handle) != 0;
        }

        public void stop()
        {
            if (handle.ToInt32() != 0)
                omppStop(handle);
        }

        public bool processFrame(double time, double beat)
        {
            return handle.ToInt32() != 0 && omppProcessFrame(handle, time, beat) != 0;
        }

        /// <summary>
        /// Builds a 32-bit ARGB Bitmap over the native buffer for media n with a stride of width *
        /// 4 bytes, for example 2560 for a width of 640, so rows are taken as unpadded. This
        /// constructor uses the memory in place rather than copying it, so the image stays valid
        /// only while the native side keeps that buffer.
        /// </summary>
        public Bitmap bitmapGet(int n)
        {
            if (handle.ToInt32() != 0)
            {
                IntPtr p = omppBitmapGetBits(handle, n);
                Bitmap btmp = new Bitmap(width, height, width * 4, PixelFormat.Format32bppArgb, p);
                return btmp;
            }
            return null;
        }

        /// <summary>
        /// Reads the description count for one media slot, then fetches each by index into a list
        /// in native order; a count of zero gives an empty list and a zero handle gives null.
        /// </summary>
        public ArrayList selectGetDesc(int nmedia)
        {
            if (handle.ToInt32() != 0)
            {
                int cnt = omppSelectGetNbDesc(handle, nmedia);
                ArrayList al = new ArrayList();
                for (int i = 0; i < cnt; i++)
                {
                    string ps = omppSelectGetDesc(handle, nmedia, i);
                    al.Add(ps);
                }
                return al;
            }
            return null;
        }

        public bool selectSet(int nmedia, int value)
        {
            return handle.ToInt32() != 0 && omppSelectSetValue(handle, nmedia, value) != 0;
        }
    }
}
