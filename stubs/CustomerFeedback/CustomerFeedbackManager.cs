// STAND-IN: replaces the installed customer-feedback component and its analytics consumer,
// which cannot be had here. It writes the request that the consumer would post to the
// analytics server as one line of a local file instead of sending it; there is no network.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Evritra.TVT.CustomerFeedback.Manager
{
    /// <summary>
    /// Stand-in for the customer-feedback manager: hands each event to the named consumer,
    /// which here appends it to CustomerFeedback\&lt;consumer&gt;.xml beside the program.
    /// </summary>
    public static class CustomerFeedbackManager
    {
        private static readonly Object m_fileLock = new Object();

        /// <summary>
        /// Stable id of this machine, made from the machine name.
        /// </summary>
        public static String MachineId
        {
            get { return MakeId(Environment.MachineName); }
        }

        /// <summary>
        /// Stable id of this user, made from the machine and user names.
        /// </summary>
        public static String UserId
        {
            get { return MakeId(Environment.MachineName + "\\" + Environment.UserName); }
        }

        /// <summary>
        /// Builds the request that the consumer would post to data["serverUrl"], one element
        /// per entry, and appends it as one line to the consumer's file.
        /// </summary>
        public static void LogEvent(String consumerAssembly, Dictionary<String, String> data)
        {
            XElement request = new XElement("request", data.Select(entry => new XElement(entry.Key, entry.Value)));
            String folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CustomerFeedback");
            lock (m_fileLock)
            {
                Directory.CreateDirectory(folder);
                // Shared for reading and writing, so that a reader holding the file open does not
                // make the append fail and the event get lost; Mono refuses it otherwise.
                using (StreamWriter writer = new StreamWriter(new FileStream(Path.Combine(folder, consumerAssembly + ".xml"),
                    FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
                {
                    writer.WriteLine(request.ToString(SaveOptions.DisableFormatting));
                }
            }
        }

        private static String MakeId(String name)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(name))).ToString();
            }
        }
    }
}
