/*
 * Writes diagnostic output to disk. ToText writes one line to a .log file in the directory of the
 * executing assembly's first module. Both AddToFile overloads write each float with four decimals,
 * one per line, to Business.txt in the current working directory. Any exception inside AddToFile
 * is caught and discarded.
 */
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;

namespace BrameRo.Indicators
{
    static class FileOut
    {
        /// <summary>
        /// Writes the log next to the executing assembly; append is passed as StreamWriter's append
        /// flag, so true appends and false overwrites.
        /// </summary>
        public static void ToText(string s, string name, bool append)
        {
            // The folder comes from the first module's full path, so the log lands beside the
            // assembly whatever the working directory is.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);

            using (StreamWriter w = new StreamWriter(path + "\\" + name + ".log", append))
            {
                w.WriteLine(s);
            }
        }

        public static void AddToFile(List<float> Values)
        {
            FileStream fs;
            try
            {
                // FileMode.Create truncates an existing Business.txt, so each call replaces the
                // previous contents.
                fs = new FileStream(@"Business.txt", FileMode.Create);                 
                using (StreamWriter w = new StreamWriter(fs))
                {
                    // Each line is flushed as it is written, so lines written before an exception
                    // stay in the file.
                    w.AutoFlush = true;
                    float f;
                    foreach (object o in Values)
                    {
                        f = (float) o;
                        w.WriteLine(f.ToString("F4"));
                    }
                }
            }
            catch { }
        }

        public static void AddToFile(ArrayList Values)
        {
            FileStream fs;
            try
            {
                fs = new FileStream(@"Business.txt", FileMode.Create);                 
                using (StreamWriter w = new StreamWriter(fs))
                {
                    w.AutoFlush = true;
                    // foreach casts each ArrayList element to float; a non-float element throws
                    // InvalidCastException, which ends the loop and is caught below.
                    foreach (float f in Values)
                    {
                        w.WriteLine(f.ToString("F4"));
                    }
                }
            }
            catch { }
        }
    }
}
