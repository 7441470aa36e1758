/*
 * Re-encodes a file in place: each line is read from the file and written to a fixed temp file in
 * the chosen encoding, then the original is deleted and the temp file is copied over it. Any
 * exception is caught and logged with the arguments, so callers see no error.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;


namespace FSCore4
{
    public class FSUtils
    {
            public void SaveasUTF8(string sFileName, string Encod)
            {
                string err = "0";
                string sFileName2 = Path.Combine(FSCore.GetTempPath(), @"~FSConvert.tmp");
                try
                {
                    Encoding enc;
                    // Names match case-sensitively, and "Unicode" and any unmatched name both give
                    // UTF-16, so "utf-8" produces UTF-16 output.
                    switch (Encod)
                    {
                        case "UTF-8":
                            enc = Encoding.UTF8;
                            break;
                        case "Unicode":
                            enc = Encoding.Unicode;
                            break;
                        case "UTF32":
                            enc = Encoding.UTF32;
                            break;
                        default:
                            enc = Encoding.Unicode;
                            break;
                    }
                    // OpenOrCreate creates an empty file when none exists, so that file is
                    // replaced with an empty one.
                    FileStream outstream = File.Open(sFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    StreamWriter sw = new StreamWriter(sFileName2, false, enc);

                    // The reader uses the system code page. If the input has a byte
                    // order mark, the reader follows the mark instead.
                    using (StreamReader sr = new StreamReader(outstream, Encoding.Default, true))
                    {
                        string line;
                        // Read and display lines from the file until the end of 
                        // the file is reached.
                        while ((line = sr.ReadLine()) != null)
                        {
                            Console.WriteLine(line);
                            sw.WriteLine(line);
                        }
                    }
                    // Both streams are closed before the delete and copy, so the temp file is
                    // complete and the original is no longer open.
                    outstream.Close();
                    sw.Close();
                    File.Delete(sFileName);
                    // The temp file stays in the temp folder and is overwritten on the next call.
                    File.Copy(sFileName2, sFileName);
                }
                catch (Exception ex)
                {
                    Logging.LoglineS("sFileName= " + sFileName, "FSCore4.Utils.SaveasUTF8");
                    Logging.LoglineS("sFileName2= " + sFileName2, "FSCore4.Utils.SaveasUTF8");
                    Logging.LoglineS("Encod=" + Encod,"FSCore4.Utils.SaveasUTF8");
                    Logging.LoglineS(err + ": " + ex.Message, "FSCore4.Utils.SaveasUTF8");
                }
            }
    }
}
