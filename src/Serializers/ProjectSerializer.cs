/*
 * Loads and saves project data as JSON. Saving writes a fixed byte header followed by
 * AES-encrypted JSON, while loading accepts either that format or plain UTF-8 JSON without the
 * header. Path, read, parse and write failures are rethrown as an Exception whose message names
 * the full file path and the inner message.
 */
using System;
using System.IO;
using System.Text;

using RALRAREX.Application.License;
using RALRAREX.Application.Model.Persistence;

using Newtonsoft.Json;

namespace RALRAREX.Application.Serializers
{
    internal static class ProjectSerializer
    {
        /// <summary>
        /// Written at the start of each saved file and compared byte by byte on load to choose
        /// between decryption and plain text.
        /// </summary>
        private static readonly byte[] MAGIC_BINARY_HEADER = new byte[] { 66, 83, 83, 52, 68 }; // "RALRAREX4D"

        /// <summary>
        /// Resolves relative names against the current directory, so later checks and messages use
        /// the absolute path. An invalid path becomes an Exception with a German message.
        /// </summary>
        private static string GetFullPath(string fileName)
        {
            try
            {
                return Path.GetFullPath(fileName);
            }
            catch (Exception e)
            {
                throw new Exception($"Dateipfad '{fileName}' zur Projektdatei ist ungültig ({e.Message}).");
            }
        }

        /// <summary>
        /// Content shorter than the header cannot carry it, so it counts as plain text.
        /// </summary>
        private static bool HasMagicHeader(byte[] binaryContents)
        {
            if (binaryContents.Length < MAGIC_BINARY_HEADER.Length)
            {
                return false;
            }

            for (var index = 0; index < MAGIC_BINARY_HEADER.Length; ++index)
            {
                if (binaryContents[index] != MAGIC_BINARY_HEADER[index])
                {
                    return false;
                }
            }

            return true;
        }

        public static ProjectData Load(string fileName)
        {
            fileName = GetFullPath(fileName);
            if (!File.Exists(fileName))
            {
                throw new Exception($"Projektdatei '{fileName}' wurde nicht gefunden.");
            }

            string content;

            try
            {
                var binaryContents = File.ReadAllBytes(fileName);
                if (!HasMagicHeader(binaryContents))
                {
                    // legacy project without header is assumed to be a plain json string => pass contents directly to parser
                    content = UTF8Encoding.UTF8.GetString(binaryContents);
                }
                else
                {
                    // project contents following the header are AES encrypted
                    content = ProjectEncryption.DecryptStringFromBytes_Aes(binaryContents, MAGIC_BINARY_HEADER.Length);
                }

            }
            catch (Exception e)
            {
                throw new Exception($"Projektdatei '{fileName}' konnte nicht gelesen werden ({e.Message}).");
            }

            try
            {
                return JsonConvert.DeserializeObject<ProjectData>(content);
            }
            catch (Exception e)
            {
                // The text that failed to parse is logged at debug level before throwing, so what
                // was actually read can be inspected.
                App.LOG.Debug(content);
                throw new Exception($"Projektdatei '{fileName}' ist beschädigt oder ist kein RALRAREX4D Projekt ({e.Message}).");
            }
        }

        public static void Write(string fileName, ProjectData projectData)
        {
            fileName = GetFullPath(fileName);
            // Serializing before the file is opened means a serialization failure leaves any
            // existing file intact. File.Create then creates the file or truncates an existing
            // one.
            var serialized = JsonConvert.SerializeObject(projectData, Formatting.Indented);

            try
            {
                using (var fileHandle = File.Create(fileName))
                {
                    // The header must come before the ciphertext because Load starts decrypting
                    // right after it.
                    fileHandle.Write(MAGIC_BINARY_HEADER, 0, MAGIC_BINARY_HEADER.Length);
                    ProjectEncryption.EncryptStringToBytes_Aes(serialized, fileHandle);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Projektdatei '{fileName}' konnte nicht geschrieben werden ({e.Message}).");
            }
        }
    }
}
