// Stand-in for a Windows piece: the type-library information library. It reads a type library
// (MSFT format) from a .tlb file, or from the "TYPELIB" resource of a .dll, .ocx or .exe, and
// counts its coclasses.
using System;
using System.IO;
using System.Text;

namespace TLI
{
    /// <summary>
    /// Opens type libraries.
    /// </summary>
    public interface _TLIApplication
    {
        /// <summary>
        /// Reads the type library held by a file; null when the file holds none.
        /// </summary>
        TypeLibInfo TypeLibInfoFromFile(string fileName);
    }

    /// <summary>
    /// Opens type libraries from .tlb files or from the resources of PE files.
    /// </summary>
    public class TLIApplicationClass : _TLIApplication
    {
        /// <summary>
        /// Reads the type library that the file is, or that it carries as its first "TYPELIB"
        /// resource; null when it holds none. A missing file throws.
        /// </summary>
        public TypeLibInfo TypeLibInfoFromFile(string fileName)
        {
            byte[] data = File.ReadAllBytes(fileName);
            if (data.Length >= 2 && data[0] == 'M' && data[1] == 'Z')
            {
                data = FindTypeLibResource(data);
            }
            return data != null && data.Length >= 0x54 && BitConverter.ToUInt32(data, 0) == TypeLibInfo.Magic ? new TypeLibInfo(data) : null;
        }

        /// <summary>
        /// Returns the bytes of the first "TYPELIB" resource of a PE image, or null.
        /// </summary>
        private static byte[] FindTypeLibResource(byte[] pe)
        {
            int header = BitConverter.ToInt32(pe, 0x3C);
            if (BitConverter.ToUInt32(pe, header) != 0x4550)
            {
                return null;
            }
            int sections = BitConverter.ToUInt16(pe, header + 6);
            int optional = header + 24;
            int optionalSize = BitConverter.ToUInt16(pe, header + 20);
            bool pe32Plus = BitConverter.ToUInt16(pe, optional) == 0x20B;
            int directories = optional + (pe32Plus ? 112 : 96);
            if (BitConverter.ToUInt32(pe, optional + (pe32Plus ? 108 : 92)) < 3)
            {
                return null;
            }
            Func<uint, int> toOffset = rva =>
            {
                for (int i = 0; i < sections; i++)
                {
                    int s = optional + optionalSize + i * 40;
                    uint va = BitConverter.ToUInt32(pe, s + 12);
                    uint size = Math.Max(BitConverter.ToUInt32(pe, s + 8), BitConverter.ToUInt32(pe, s + 16));
                    if (rva >= va && rva < va + size)
                    {
                        return (int)(rva - va + BitConverter.ToUInt32(pe, s + 20));
                    }
                }
                return -1;
            };
            int root = toOffset(BitConverter.ToUInt32(pe, directories + 2 * 8));
            if (root < 0)
            {
                return null;
            }

            // Three levels: type (named "TYPELIB"), then the library's id, then its language; the
            // first entry is taken on the last two.
            int entry = -1;
            int named = BitConverter.ToUInt16(pe, root + 12);
            for (int i = 0; i < named && entry < 0; i++)
            {
                int e = root + 16 + i * 8;
                int name = root + (int)(BitConverter.ToUInt32(pe, e) & 0x7FFFFFFF);
                if (Encoding.Unicode.GetString(pe, name + 2, BitConverter.ToUInt16(pe, name) * 2) == "TYPELIB")
                {
                    entry = e;
                }
            }
            for (int level = 0; entry >= 0; level++)
            {
                uint target = BitConverter.ToUInt32(pe, entry + 4);
                if ((target & 0x80000000) == 0)
                {
                    int data = root + (int)target;
                    int offset = toOffset(BitConverter.ToUInt32(pe, data));
                    byte[] bytes = new byte[BitConverter.ToUInt32(pe, data + 4)];
                    Array.Copy(pe, offset, bytes, 0, bytes.Length);
                    return bytes;
                }
                int directory = root + (int)(target & 0x7FFFFFFF);
                int count = BitConverter.ToUInt16(pe, directory + 12) + BitConverter.ToUInt16(pe, directory + 14);
                entry = level < 2 && count > 0 ? directory + 16 : -1;
            }
            return null;
        }
    }

    /// <summary>
    /// A type library read from its MSFT image.
    /// </summary>
    public class TypeLibInfo
    {
        /// <summary>
        /// The signature "MSFT" that opens the image.
        /// </summary>
        internal const uint Magic = 0x5446534D;

        private readonly CoClasses coClasses = new CoClasses();

        /// <summary>
        /// Reads the type infos of an MSFT image and counts those of kind coclass.
        /// </summary>
        internal TypeLibInfo(byte[] image)
        {
            // The 0x54-byte header holds the flags (0x14) and the type info count (0x20); one more
            // int follows it when flag 0x100 is set, then one offset per type info, then the
            // segment directory whose first segment is the type info table.
            int count = BitConverter.ToInt32(image, 0x20);
            int offsets = 0x54 + ((BitConverter.ToInt32(image, 0x14) & 0x100) != 0 ? 4 : 0);
            int table = BitConverter.ToInt32(image, offsets + count * 4);
            for (int i = 0; i < count; i++)
            {
                // TKIND_COCLASS is 5, in the low four bits of the type info's first int.
                if ((BitConverter.ToInt32(image, table + BitConverter.ToInt32(image, offsets + i * 4)) & 0xF) == 5)
                {
                    coClasses.Count++;
                }
            }
        }

        /// <summary>
        /// The coclasses the library declares.
        /// </summary>
        public CoClasses CoClasses
        {
            get { return coClasses; }
        }
    }

    /// <summary>
    /// The coclasses of a type library.
    /// </summary>
    public class CoClasses
    {
        /// <summary>
        /// How many coclasses the library declares.
        /// </summary>
        public short Count { get; internal set; }
    }
}
