/*
 * Sends System.Diagnostics trace output and assertion failures to native functions exported by the
 * host executable. Plain writes go to DotNetTrace, and writes with a category go to DotNetLog.
 * Each WriteLine adds a newline and then calls the matching Write overload. Fail sends the
 * message, any details and a stack trace to DotNetAssertionFailedMessage, while Close and Flush do
 * nothing.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Common.NativeDebug
{
    public class NativeLogTraceListener : TraceListener
    {
        /// <summary>
        /// All three imports marshal strings as ANSI and use the cdecl calling convention.
        /// </summary>
        [DllImport("Muse.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern
        void DotNetAssertionFailedMessage(string message);

        [DllImport("Muse.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern
        void DotNetTrace(string message);

        [DllImport("Muse.exe", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern
        void DotNetLog(string category, string message);

        public override void Write(string message)
        {
            DotNetTrace(message);
        }

        public override void Write(object o)
        {
            // A null object throws NullReferenceException here, and the same holds in the other
            // object overloads.
            DotNetTrace(o.ToString());
        }

        public override void Write(string message, string category)
        {
            DotNetLog(category, message);
        }

        public override void Write(object o, string category)
        {
            DotNetLog(category, o.ToString());
        }

        public override void WriteLine(string message)
        {
            Write(message + "\n");
        }

        public override void WriteLine(object o)
        {
            Write(o.ToString() + "\n");
        }

        public override void WriteLine(string message, string category)
        {
            Write(message + "\n", category);
        }

        public override void WriteLine(object o, string category)
        {
            Write(o.ToString() + "\n", category);
        }

        public override void Fail(string message)
        {
            // This skips the three innermost frames, which include this method; true asks for file
            // and line info where symbols are available.
            int skip = 3;
            StackTrace trace = new StackTrace(skip, true);
            DotNetAssertionFailedMessage(message + "\n" + trace.ToString());
        }

        public override void Fail(string message, string detailMessage)
        {
            int skip = 3;
            StackTrace trace = new StackTrace(skip, true);
            // For example, Fail("x", "y") sends "x\nDetails:\ny\n" followed by the trace.
            DotNetAssertionFailedMessage(message + "\nDetails:\n" + detailMessage + "\n" + trace.ToString());
        }

        public override void Close()
        {
        }

        public override void Flush()
        {
        }
    }
}
