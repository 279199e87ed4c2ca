/*
 * Wraps the System.IO calls the script commands use: existence checks, whole-file and line reads,
 * appending and creation. Write only appends to a file that already exists, so callers create the
 * file first, as File_c, File_w and the log setup do.
 */
using System.IO;
using System.Collections.Generic;


namespace IKunScriptLibrary
{
    public class FileManager
    {
        public static bool Exists(string pth)
        {
            return File.Exists(pth);
        }

        public static string[] ReadAllLines(string filePath)
        {
            List<string> lines = new List<string>();
            // Lines come back without their line terminators, and an empty file gives an empty
            // array.
            using (StreamReader reader = new StreamReader(filePath))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        public static string ReadAllText(string filePath)
        {
            return File.ReadAllText(filePath);
        }

        public static void Write(string filePath, string text)
        {
            if (File.Exists(filePath))
            {
                File.AppendAllText(filePath, text);
            }
        }

        public static FileStream Create(string filePath)
        {
            return File.Create(filePath);
        }
    }
}
