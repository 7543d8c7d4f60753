/*
 * Copies one file at a time onto a network share. CopyFile connects with the stored account
 * through the Windows networking API, copies the file under its own name into the share's root,
 * and disconnects whatever the outcome. Results come back as a study status (Sent, SendFail or
 * SendAborted) rather than as exceptions. Only I/O and access errors become SendFail; other
 * exceptions still reach the caller. No connection is kept between calls.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using CommonLibs;

namespace ECG.FileFormat
{
    /// <summary>
    /// Copies files into a shared folder (the EMR share), connecting to it with the account it
    /// was given.
    /// </summary>
    public class SmbFileContainer
    {
        /// <summary>
        /// Sequential layout keeps the fields in the order of the native NETRESOURCE structure; as
        /// a class it is marshalled by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public ResourceScope Scope;
            public ResourceType ResourceType;
            public ResourceDisplaytype DisplayType;
            public int Usage;
            public string LocalName;
            public string RemoteName;
            public string Comment;
            public string Provider;
        }

        [DllImport("mpr.dll", EntryPoint = "WNetAddConnection2A", CharSet = CharSet.Ansi)]
        private static extern int WNetAddConnection2(NetResource netResource, string password, string username, int flags);

        [DllImport("mpr.dll", EntryPoint = "WNetCancelConnection2A", CharSet = CharSet.Ansi)]
        private static extern int WNetCancelConnection2(string name, int flags, bool force);

        private readonly string _url;
        private readonly string _id;
        private readonly string _passwd;

        public SmbFileContainer(string url, string id, string passwd)
        {
            _url = url;
            _id = id;
            _passwd = passwd;
        }

        public StudyStatusEnum CopyFile(string file, CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                return StudyStatusEnum.SendAborted;
            }
            var share = new NetResource { Scope = ResourceScope.GlobalNetwork, ResourceType = ResourceType.Disk, DisplayType = ResourceDisplaytype.Share, RemoteName = _url };
            // The native signature takes the password before the user name; a nonzero result is a
            // Windows error code, logged as is.
            var result = WNetAddConnection2(share, _passwd, _id, 0);
            if (result != 0)
            {
                Log.Write($"Connecting to {_url} failed ({result}).");
                return StudyStatusEnum.SendFail;
            }
            try
            {
                File.Copy(file, Path.Combine(_url, Path.GetFileName(file)), true);
                Log.Write("Copied record file " + file + " to " + _url);
                return StudyStatusEnum.Sent;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Log.Write("Copying to " + _url + " failed: " + e.Message);
                return StudyStatusEnum.SendFail;
            }
            finally
            {
                // Runs after the return value is set, so every path that connected also
                // disconnects; force false does not drop the connection while files on it are
                // open.
                WNetCancelConnection2(_url, 0, false);
            }
        }
    }
}
