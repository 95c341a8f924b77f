using System;
using System.Runtime.InteropServices;

namespace WelroMex
{
    /// <summary>
    /// Simple MAPI recipient (MapiRecipDesc); RecipClass is 1 for To, 2 for Cc, 3 for Bcc. The
    /// field order must match the native layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public sealed class MapiRecipDesc
    {
        public int Reserved;
        public int RecipClass;
        public string Name;
        public string Address;
        public int EIDSize;
        public IntPtr EntryID;
    }

    /// <summary>
    /// Simple MAPI attachment (MapiFileDesc); Position -1 leaves the placing to the mail program.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public sealed class MapiFileDesc
    {
        public int Reserved;
        public int Flags;
        public int Position;
        public string PathName;
        public string FileName;
        public IntPtr FileType;
    }
}
