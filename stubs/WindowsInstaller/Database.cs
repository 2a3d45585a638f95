// Stand-in for Microsoft.Deployment.WindowsInstaller: reads an MSI database through the Windows Installer engine (msi.dll); where there is no such engine the calls fail.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Unlike the library's InstallerException, which also carries the installer's numeric error
    /// code, this one holds only a message, and Check writes the code into that message text.
    /// </summary>
    public class InstallerException : Exception
    {
        public InstallerException(string message) : base(message)
        {
        }
    }

    public class Database : IDisposable
    {
        private const uint NoMoreItems = 259;
        private IntPtr _handle;

        /// <summary>Opens the database read-only.</summary>
        public Database(string filePath)
        {
            Check(MsiOpenDatabase(filePath, IntPtr.Zero, out _handle), filePath);
        }

        /// <summary>Runs the query (the format filled with args) and returns the first field of the first row as text; null when there is no row.</summary>
        public object ExecuteScalar(string sqlFormat, params object[] args)
        {
            var query = string.Format(CultureInfo.InvariantCulture, sqlFormat, args);
            Check(MsiDatabaseOpenView(_handle, query, out var view), query);
            try
            {
                Check(MsiViewExecute(view, IntPtr.Zero), query);
                var fetched = MsiViewFetch(view, out var record);
                if (fetched == NoMoreItems)
                {
                    return null;
                }
                Check(fetched, query);
                try
                {
                    uint size = 0;
                    MsiRecordGetString(record, 1, new StringBuilder(), ref size);
                    var value = new StringBuilder((int)++size);
                    Check(MsiRecordGetString(record, 1, value, ref size), query);
                    return value.ToString();
                }
                finally
                {
                    MsiCloseHandle(record);
                }
            }
            finally
            {
                MsiCloseHandle(view);
            }
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                MsiCloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }

        private static void Check(uint error, string subject)
        {
            if (error != 0)
            {
                throw new InstallerException(string.Format(CultureInfo.InvariantCulture, "Windows Installer error {0}: {1}", error, subject));
            }
        }

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiOpenDatabase(string databasePath, IntPtr persist, out IntPtr database);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiDatabaseOpenView(IntPtr database, string query, out IntPtr view);

        [DllImport("msi.dll")]
        private static extern uint MsiViewExecute(IntPtr view, IntPtr record);

        [DllImport("msi.dll")]
        private static extern uint MsiViewFetch(IntPtr view, out IntPtr record);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiRecordGetString(IntPtr record, uint field, StringBuilder value, ref uint size);

        [DllImport("msi.dll")]
        private static extern uint MsiCloseHandle(IntPtr handle);
    }
}
