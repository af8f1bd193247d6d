// STAND-IN for the Windows shell COM library (Shell32, "Microsoft Shell Controls And Automation"),
// which cannot be referenced here. Only what FileBrowser calls to resolve shortcuts: a folder's
// item, whether it is a link (a .lnk file), and the link's target path, read from the shortcut
// file itself (Shell Link binary format, MS-SHLLINK: header, LinkTargetIDList, LinkInfo).
using System;
using System.IO;
using System.Text;

namespace Shell32
{
    public class Shell
    {
        public Folder NameSpace(string path)
        {
            return new Folder(path);
        }
    }

    public class Folder
    {
        private readonly string path;

        public Folder(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The item of that name in this folder, or null when there is none.
        /// </summary>
        public FolderItem ParseName(string name)
        {
            string full = System.IO.Path.Combine(path, name);
            if (File.Exists(full) || Directory.Exists(full))
                return new FolderItem(full);
            return null;
        }
    }

    public class FolderItem
    {
        private readonly string path;

        public FolderItem(string path)
        {
            this.path = path;
        }

        public bool IsLink
        {
            get { return string.Equals(System.IO.Path.GetExtension(path), ".lnk", StringComparison.OrdinalIgnoreCase); }
        }

        public object GetLink
        {
            get { return new ShellLinkObject(path); }
        }
    }

    public class ShellLinkObject
    {
        private const int HasLinkTargetIDList = 0x1;
        private const int HasLinkInfo = 0x2;
        private const int VolumeIDAndLocalBasePath = 0x1;

        private readonly string lnk_file;

        public ShellLinkObject(string lnk_file)
        {
            this.lnk_file = lnk_file;
        }

        /// <summary>
        /// The link target: LinkInfo's LocalBasePath followed by its CommonPathSuffix.
        /// </summary>
        public string Path
        {
            get
            {
                byte[] data = File.ReadAllBytes(lnk_file);

                //ShellLinkHeader: HeaderSize (0x4C), LinkCLSID, LinkFlags at 20
                int header_size = BitConverter.ToInt32(data, 0);
                int link_flags = BitConverter.ToInt32(data, 20);
                int pos = header_size;

                //LinkTargetIDList: IDListSize then the list
                if ((link_flags & HasLinkTargetIDList) != 0)
                    pos += 2 + BitConverter.ToUInt16(data, pos);

                if ((link_flags & HasLinkInfo) == 0)
                    throw new InvalidDataException("The shortcut has no LinkInfo.");

                //LinkInfo
                int info_header_size = BitConverter.ToInt32(data, pos + 4);
                int info_flags = BitConverter.ToInt32(data, pos + 8);
                if ((info_flags & VolumeIDAndLocalBasePath) == 0)
                    throw new InvalidDataException("The shortcut has no local base path.");

                if (info_header_size >= 0x24)
                {
                    int base_unicode = BitConverter.ToInt32(data, pos + 28);
                    int suffix_unicode = BitConverter.ToInt32(data, pos + 32);
                    return ReadUnicode(data, pos + base_unicode) + ReadUnicode(data, pos + suffix_unicode);
                }

                int base_offset = BitConverter.ToInt32(data, pos + 16);
                int suffix_offset = BitConverter.ToInt32(data, pos + 24);
                return ReadAnsi(data, pos + base_offset) + ReadAnsi(data, pos + suffix_offset);
            }
        }

        private static string ReadAnsi(byte[] data, int start)
        {
            int end = start;
            while (data[end] != 0) end++;
            return Encoding.Default.GetString(data, start, end - start);
        }

        private static string ReadUnicode(byte[] data, int start)
        {
            int end = start;
            while (data[end] != 0 || data[end + 1] != 0) end += 2;
            return Encoding.Unicode.GetString(data, start, end - start);
        }
    }
}
