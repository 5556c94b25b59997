/*
 * Keeps app files on the device: Save writes PDF bytes into the PDF folder under the Personal
 * directory, and GetLocalFilePath builds a path in a Library/Databases folder beside the
 * application data folder.
 */
using System;
using System.IO;
using VelneTia.Mobile.Droid;
using VelneTia.Mobile.Helpers;

namespace VelneTia.Mobile.Droid.Helpers
{
    public class LocalStorage : ILocalStorage
    {
        public void Save(string name, byte[] data)
        {
            try
            {
                string downloadsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                downloadsDirectory = Path.Combine(downloadsDirectory, "PDF");
                Directory.CreateDirectory(downloadsDirectory);
                string filePath = Path.Combine(downloadsDirectory, name);
                // FileMode.Create replaces any file with the same name.
                using (var os = new FileStream(filePath, FileMode.Create))
                {
                    os.Write(data, 0, data.Length);
                }
            }
            catch (Exception e)
            {
                // Errors are only printed; the caller gets no signal that the save failed.
                System.Console.WriteLine(e.Message);
            }


        }

        public string GetLocalFilePath(string fileName)
        {
            string applicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Path.Combine keeps ".." as written, e.g. "/a/b" gives "/a/b/../Library/Databases".
            string databaseFolder = Path.Combine(applicationDataPath, "..", "Library", "Databases");

            if (!Directory.Exists(databaseFolder))
            {
                Directory.CreateDirectory(databaseFolder);
            }

            return Path.Combine(databaseFolder, fileName);
        }
    }
}
