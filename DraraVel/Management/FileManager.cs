using System;
using System.IO;
using UnityEngine;

namespace DraraVel.Management
{
    public class FileManager
    {
        /// <summary>
        /// Returns null when the file is missing and "" for an empty file. The reader is not closed
        /// if ReadToEnd throws.
        /// </summary>
        public static string Read(string folder, string fileName)
        {
            // the return value
            string rValue = "";

            // create the full path
            var filePath = Path.Combine(folder, fileName);
            if (File.Exists(filePath))
            {
                // Create an instance of StreamReader to read from a file.
                var sr = File.OpenText(filePath);

                // Read the whole file and close the reader.
                rValue = sr.ReadToEnd();
                sr.Close();
            }
            else
            {
                // signal that the file doesn't exist
                rValue = null;
            }

            return rValue;
        }

        /// <summary>
        /// Returns null when the file is missing or on any error, after logging the message.
        /// </summary>
        public static byte[] ReadBytes(string folder, string fileName)
        {
            // the return value
            byte[] rValue = null;

            try
            {
                // create the full path
                var filePath = Path.Combine(folder, fileName);
                if (File.Exists(filePath))
                {
                    using (var fs = File.OpenRead(filePath))
                    {
                        rValue = new byte[fs.Length];
                        // A single Read call may return fewer bytes than requested; the return
                        // value is not checked, so any unread tail of the array stays zero.
                        fs.Read(rValue, 0, rValue.Length);
                        fs.Close();
                    }
                }
                else
                {
                    // signal that the file doesn't exist
                    rValue = null;
                }
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }

            return rValue;
        }
    }
}
