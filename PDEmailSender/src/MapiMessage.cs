/*
 * Managed mirror of the Simple MAPI message structure, laid out in declaration order for
 * MAPISendMail; its counts and pointers must describe the unmanaged recipient and file arrays that
 * MapiSession allocates and frees.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

#region "MapiMailMessage"

/// <summary>
/// Structure representing Mapi Mail message
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public sealed class MapiMessage
{
    public int Reserved;
    public string Subject;
    public string NoteText;
    public string MessageType;
    public string DateReceived;
    public string ConversationId;
    public int Flags;
    public IntPtr Originator;
    public int RecipientCount;
    public IntPtr Recipients;
    public int FileCount;
    public IntPtr Files;

    public MapiMessage()
    {
    }
}

#endregion
