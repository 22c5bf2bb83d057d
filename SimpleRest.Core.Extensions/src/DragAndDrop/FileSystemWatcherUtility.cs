/*
 * Watches one folder for new .dll files and registers the services in each as it appears.
 * EnableServiceWatch starts a FileSystemWatcher only if none is active and the folder exists;
 * DisableServiceWatch stops and disposes it and clears the state, so watching can be enabled
 * again. When a file appears, the assembly is loaded; if it contains REST bootstrappers they are
 * initialized, otherwise its services are scanned and registered with a fresh configuration from
 * ConfigurationFactory. All state is static and shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace SimpleRest.Core.Extensions.DragAndDrop
{
    public static class FileSystemWatcherUtility
    {
        public static bool IsWatching { get; private set; }
        private static FileSystemWatcher Watcher { get; set; }
        public static string TargetFolder { get; set; }

        /// <summary>
        /// Returns false and changes nothing when already watching or when the folder does not
        /// exist; returns true once the watcher is running.
        /// </summary>
        public static bool EnableServiceWatch(string targetFolder)
        {
            if (IsWatching)
                return false;
            if (!Directory.Exists(targetFolder))
                return false;

            TargetFolder = targetFolder;
            // The "*.dll" filter matches only DLL files, and only in this folder, since
            // subdirectories are not included.
            Watcher = new FileSystemWatcher(targetFolder, "*.dll");
            Watcher.Created += new FileSystemEventHandler(Watcher_Created);
            Watcher.Deleted += new FileSystemEventHandler(Watcher_Deleted);
            // Handlers are attached before events are enabled, so no Created event is raised
            // without a handler.
            Watcher.EnableRaisingEvents = true;

            IsWatching = true;

            return true;
        }

        public static void DisableServiceWatch()
        {
            // May be called when not watching: the null check skips disposal and the fields are
            // just reset.
            if (Watcher != null)
            {
                Watcher.EnableRaisingEvents = false;
                Watcher.Dispose();
            }
            Watcher = null;
            IsWatching = false;
            TargetFolder = null;
        }

        private static void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            // Runs on a thread-pool thread. The file may still be being written when Created
            // fires, so loading can fail; a file that fails to load or register is skipped, since
            // an exception left uncaught here would end the process. LoadFile locks the file for
            // the life of the AppDomain.
            try
            {
                Assembly newAssembly = Assembly.LoadFile(e.FullPath);
                // Bootstrappers take priority; the assembly's services are scanned directly only
                // when it has none.
                var list = RestBootstrapperUtility.GetAllRestBootstrappers(new Assembly[] { newAssembly });

                if (list.Count > 0)
                {
                    RestBootstrapperUtility.InitializeAllRestBootstrappers(list.ToArray());
                }
                else
                {
                    // CreateConfiguration with its defaults gives each dropped assembly its own
                    // configuration, marked XSD-enabled and carrying a correlation handler.
                    ServiceDiscoveryFactory.ScanAndRegisterServices(ConfigurationFactory.CreateConfiguration(), new Assembly[] { newAssembly });
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Starts from a fixed 4096-byte buffer instead of the stream's Length. Example: a
        /// 5000-byte stream fills 4096 bytes, the probe reads byte 4097, the buffer doubles to
        /// 8192, the loop reads the remaining 903 bytes, and the result is trimmed to 5000. A
        /// stream of exactly 4096 bytes fails the probe and is returned untrimmed; an empty stream
        /// gives an empty array.
        /// </summary>
        public static byte[] ReadToEnd(System.IO.Stream stream)
        {
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        private static object _queueLock = new object();
        private static List<Assembly> AssembiliesToRegister = new List<Assembly>();


        private static void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            
        }
        
    }
}
