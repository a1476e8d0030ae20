/*
 * Builds a Simple MAPI message and passes it to MAPISendMail with the logon and dialog flags, so
 * the default mail program opens a compose window with the subject, body and attachments already
 * filled in. Callers give the subject and body to the constructor, add full file paths to Files,
 * then call ShowDialog. ShowDialog marshals one MapiFileDesc per file into a single unmanaged
 * block, points the message at that block and frees it afterwards. Errors are shown in a message
 * box rather than passed to the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZalneLia
{
    /// <summary>
    /// A mail with attached files, opened in the user's mail program through Simple MAPI (MAPISendMail
    /// with its dialog), where the user adds the recipients and sends it.
    /// </summary>
    public class MapiMailMessage
    {
        /// <summary>
        /// Marshalled field by field in declaration order, so the order and types must match the
        /// native MapiMessage layout; strings are passed as ANSI.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        /// <summary>
        /// Each descriptor is copied into the unmanaged block with StructureToPtr, so this layout
        /// must also match the native MapiFileDesc.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            /// <summary>
            /// A position of -1 tells MAPI not to place the attachment at a character position in
            /// the body text.
            /// </summary>
            public int Position = -1;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// MAPI_LOGON_UI lets MAPI show a logon dialog when needed, which is what lets ShowDialog
        /// pass a zero session.
        /// </summary>
        const int MAPI_LOGON_UI = 0x1;
        const int MAPI_DIALOG = 0x8;
        /// <summary>
        /// MAPISendMail returns 0 on success and MAPI_USER_ABORT when the user cancels, and
        /// ShowDialog treats both as no error.
        /// </summary>
        const int MAPI_USER_ABORT = 1;

        string subject = "";
        string body = "";
        List<string> files = new List<string>();

        public MapiMailMessage(string Subject, string Body)
        {
            subject = Subject;
            body = Body;
        }

        /// <summary>
        /// Full paths of the files to attach
        /// </summary>
        public List<string> Files
        {
            get { return files; }
        }

        /// <summary>
        /// Opens the mail program's window with the message; errors are shown to the user.
        /// </summary>
        public void ShowDialog()
        {
            // Size of one marshalled descriptor; descriptor i starts at filesPtr + i * size, so
            // the third one sits 2 * size bytes in.
            int size = Marshal.SizeOf(typeof(MapiFileDesc));
            // With no files nothing is allocated, the pointer stays IntPtr.Zero and the message
            // gets FileCount 0.
            IntPtr filesPtr = files.Count > 0 ? Marshal.AllocHGlobal(size * files.Count) : IntPtr.Zero;
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    // PathName is the full path that MAPI reads the file from, and FileName is
                    // only the name shown for the attachment.
                    MapiFileDesc file = new MapiFileDesc { PathName = files[i], FileName = System.IO.Path.GetFileName(files[i]) };
                    // The last argument is false because the newly allocated memory holds no
                    // earlier structure whose strings would need freeing.
                    Marshal.StructureToPtr(file, new IntPtr(filesPtr.ToInt64() + i * size), false);
                }
                // FileCount and Files must agree, because MAPI reads FileCount descriptors
                // starting at Files.
                MapiMessage message = new MapiMessage { Subject = subject, NoteText = body, FileCount = files.Count, Files = filesPtr };
                // The message lists no recipients, so MAPI_DIALOG is what lets the user add them
                // in the compose window before sending.
                int error = MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MAPI_LOGON_UI | MAPI_DIALOG, 0);
                // Return values above MAPI_USER_ABORT count as errors; a return of 2, for example,
                // gives the text "MAPI error 2".
                if (error > MAPI_USER_ABORT)
                    throw new ApplicationException("The mail could not be sent (MAPI error " + error + ")");
            }
            catch (Exception exp)
            {
                // The exception thrown just above is caught here, so these failures reach the user
                // only as a message box.
                MessageBox.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // DestroyStructure frees the ANSI strings that StructureToPtr allocated for each
                // descriptor; this has to happen before the block that holds their pointers is
                // freed.
                for (int i = 0; i < files.Count; i++)
                    Marshal.DestroyStructure(new IntPtr(filesPtr.ToInt64() + i * size), typeof(MapiFileDesc));
                // Freed only when a block was allocated, which matches the IntPtr.Zero case at
                // allocation.
                if (filesPtr != IntPtr.Zero) Marshal.FreeHGlobal(filesPtr);
            }
        }
    }
}
