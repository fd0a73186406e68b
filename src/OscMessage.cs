/*
 * Encodes and decodes OSC messages framed for a stream. Write builds the pattern, the type tag
 * string and the arguments in memory, fills a size prefix into the first four bytes, and writes
 * everything in one call. Read takes the size, reads exactly that many bytes, and walks them with
 * an offset p that ReadInt and ReadString advance. Ints and float bits go big-endian through
 * IPAddress's order conversions. Strings and blobs are padded to 4-byte boundaries so p stays
 * aligned.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;

namespace vstudio2
{
    /// <summary>
    /// One OSC 1.0 message: a pattern and its arguments, float 'f', int 'i', string 's' and Color
    /// 'r', plus image bytes 'j' read as a Bitmap. On a stream each message is preceded by its size
    /// as a big-endian int32.
    /// </summary>
    class OscMessage
    {
        public string pattern;
        /// <summary>
        /// Arguments in order. Write casts any value that is not a float, int or Color to string,
        /// which throws for other types.
        /// </summary>
        public ArrayList values;

        public OscMessage(string pattern)
        {
            this.pattern = pattern;
            values = new ArrayList();
        }

        public void Write(Stream s)
        {
            string tags = ",";
            MemoryStream args = new MemoryStream();
            foreach (object o in values)
            {
                if (o is float)
                {
                    tags += "f";
                    // The float's bits are reinterpreted as an int so they get swapped like an
                    // int: 0.25f is 0x3E800000, written as 62 128 0 0.
                    WriteInt(args, BitConverter.ToInt32(BitConverter.GetBytes((float)o), 0));
                }
                else if (o is int)
                {
                    tags += "i";
                    WriteInt(args, (int)o);
                }
                else if (o is Color)
                {
                    tags += "r";
                    Color c = (Color)o;
                    // Written R, G, B, A; Read rebuilds the Color from the same order.
                    args.Write(new byte[] { c.R, c.G, c.B, c.A }, 0, 4);
                }
                else
                {
                    tags += "s";
                    WriteString(args, (string)o);
                }
            }
            MemoryStream m = new MemoryStream();
            // A four-byte placeholder for the size, filled once the total length is known.
            m.Write(new byte[4], 0, 4);
            WriteString(m, pattern);
            WriteString(m, tags);
            args.WriteTo(m);
            byte[] b = m.ToArray();
            // The size counts everything after itself: a 40-byte message gets a prefix of 36.
            BitConverter.GetBytes(IPAddress.HostToNetworkOrder(b.Length - 4)).CopyTo(b, 0);
            s.Write(b, 0, b.Length);
        }

        /// <summary>
        /// Reads the next message, or returns null when the stream ends.
        /// </summary>
        public static OscMessage Read(Stream s)
        {
            // ReadBytes gives null if the stream ends anywhere, including partway through a
            // message, so a partial message is dropped.
            byte[] b = ReadBytes(s, 4);
            if (b == null) return null;
            b = ReadBytes(s, IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, 0)));
            if (b == null) return null;
            int p = 0;
            OscMessage msg = new OscMessage(ReadString(b, ref p));
            string tags = ReadString(b, ref p);
            // Starts at 1 to skip the leading comma. An unlisted tag adds nothing and leaves p
            // where it is.
            for (int t = 1; t < tags.Length; t++)
            {
                switch (tags[t])
                {
                    case 'f':
                        msg.values.Add(BitConverter.ToSingle(BitConverter.GetBytes(ReadInt(b, ref p)), 0));
                        break;
                    case 'i':
                        msg.values.Add(ReadInt(b, ref p));
                        break;
                    case 's':
                        msg.values.Add(ReadString(b, ref p));
                        break;
                    case 'r':
                        // The bytes are R, G, B, A, matching Write; FromArgb takes alpha first.
                        msg.values.Add(Color.FromArgb(b[p + 3], b[p], b[p + 1], b[p + 2]));
                        p += 4;
                        break;
                    case 'j':
                        // Read like a blob: a byte count, the image bytes, padding to 4.
                        int n = ReadInt(b, ref p);
                        // The Bitmap is decoded from a MemoryStream over n bytes of the message
                        // buffer itself, starting at p.
                        msg.values.Add(new Bitmap(new MemoryStream(b, p, n)));
                        // Rounds n up to a multiple of 4: 5 gives 8, and 8 stays 8.
                        p += (n + 3) & ~3;
                        break;
                }
            }
            return msg;
        }

        static void WriteInt(Stream s, int i)
        {
            s.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder(i)), 0, 4);
        }

        static void WriteString(Stream s, string str)
        {
            // NUL-terminated and padded to a multiple of 4 bytes.
            byte[] b = Encoding.UTF8.GetBytes(str);
            s.Write(b, 0, b.Length);
            // Adds 4 - len % 4 zero bytes, which is 1 to 4, so at least one NUL always ends the
            // string. A 4-byte string gets 4, and a 5-byte one gets 3. The length is in UTF-8
            // bytes.
            s.Write(new byte[4], 0, 4 - b.Length % 4);
        }

        static int ReadInt(byte[] b, ref int p)
        {
            int i = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(b, p));
            p += 4;
            return i;
        }

        static string ReadString(byte[] b, ref int p)
        {
            // A buffer with no zero byte after p gives -1, which makes GetString throw.
            int end = Array.IndexOf(b, (byte)0, p);
            string str = Encoding.UTF8.GetString(b, p, end - p);
            // Moves past the NUL and its padding, matching WriteString. A string starting at 0
            // whose NUL is at 4 gives 8; a NUL at 5 also gives 8.
            p = (end + 4) & ~3;
            return str;
        }

        static byte[] ReadBytes(Stream s, int count)
        {
            byte[] b = new byte[count];
            // Stream.Read may return fewer bytes than asked, so this loops until count bytes
            // arrive. A return of 0 means the stream ended.
            for (int n = 0; n < count; )
            {
                int r = s.Read(b, n, count - n);
                if (r <= 0) return null;
                n += r;
            }
            return b;
        }
    }
}
