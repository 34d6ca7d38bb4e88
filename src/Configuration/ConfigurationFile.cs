/*
 * Loads and saves one settings object of type T as indented JSON, with an optional fallback file
 * for reading and a factory for default content. The constructor either reads the file at once or
 * starts from the factory's default, and Reset returns to that default. LoadFromFile tries the
 * main path, then the fallback, and otherwise uses the default without error. SaveToFile writes
 * only to the main path, so content read from the fallback is saved to the main location. Read and
 * write failures are logged and rethrown with a German message that wraps the original exception.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace RALRAREX.Application.Configuration
{
    public class ConfigurationFile<T> where T : class, new()
    {
        public ConfigurationFile(string logicalName, string filePath, string fallbackFilePath = null, bool loadFromFile = false, Func<T> defaultConfigFactory = null)
        {
            mLogicalName = logicalName;
            mFilePath = filePath;
            mFallbackFilePath = fallbackFilePath;
            // Without a factory, the parameterless constructor required by the new() constraint
            // supplies the default object.
            mDefaultConfigFactory = defaultConfigFactory ?? (() => new T());
            if (loadFromFile)
                LoadFromFile();
            else
                Content = mDefaultConfigFactory();
        }

        private readonly string mLogicalName;
        private readonly string mFilePath;
        private readonly string mFallbackFilePath;
        private readonly Func<T> mDefaultConfigFactory;

        public T Content { get; set; }

        public void Reset()
        {
            Content = mDefaultConfigFactory();
        }

        public void LoadFromFile()
        {
            // Example: with the main file missing and the fallback present, the fallback is read;
            // with both missing, the default is used and nothing is thrown.
            string actualFilePath = mFilePath;
            if (File.Exists(mFilePath))
                actualFilePath = mFilePath;
            else if (mFallbackFilePath != null && File.Exists(mFallbackFilePath))
                actualFilePath = mFallbackFilePath;
            else
            {
                App.LOG.InfoFormat(mLogicalName + " configuration file " + mFilePath + " not found. Default configuration is used.");
                Content = mDefaultConfigFactory();
                return;
            }

            try
            {
                Content = JsonConvert.DeserializeObject<T>(File.ReadAllText(actualFilePath));
                App.LOG.InfoFormat(mLogicalName + " configuration file " + actualFilePath + " was successfully loaded.");
            }
            catch (Exception e)
            {
                App.LOG.ErrorFormat($"{mLogicalName} configuration file {actualFilePath} could not be deserialized: {e}");
                // A malformed file is not replaced by defaults: the caller gets an exception, and
                // Content keeps its previous value because the assignment never happens.
                throw new Exception($"Datei '{actualFilePath}' konnte nicht geladen werden: {e.Message}", e);
            }
        }

        /// <summary>
        /// Only the main path is checked, so this returns false while the settings come from the
        /// fallback file.
        /// </summary>
        public bool Exists()
        {
            return File.Exists(mFilePath);
        }

        public void SaveToFile(bool createDirectory = false)
        {
            if (createDirectory)
            {
                var dir = Path.GetDirectoryName(mFilePath);
                try
                {
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                        App.LOG.InfoFormat("Created directory {0}.", dir);
                    }
                }
                catch (Exception e)
                {
                    App.LOG.InfoFormat("Creating directory {0} failed: {1}", dir, e);
                    throw new Exception($"Einstellungen wurden nicht gespeichert. Verzeichnis '{dir}' konnte nicht erstellt werden: {e.Message}", e);
                }
            }

            try
            {
                // If createDirectory is false and the folder does not exist, WriteAllText throws
                // and the failure is rethrown with the German message.
                string json = JsonConvert.SerializeObject(Content, Formatting.Indented);
                File.WriteAllText(mFilePath, json);
                App.LOG.InfoFormat(mLogicalName + " configuration file save to " + mFilePath + ".");
            }
            catch (Exception e)
            {
                App.LOG.ErrorFormat($"{mLogicalName} configuration file {mFilePath} could not be saved: {e}");
                throw new Exception($"Einstellungen wurden nicht gespeichert. Datei '{mFilePath}' konnte nicht geschrieben werden: {e.Message}", e);
            }
        }
    }
}
