/*
 * Keeps a proxy settings XML file and an append-only log under a mantra/crd folder in the common
 * application data directory. Writing and removing the file report success as a bool and send any
 * exception text to the log. The log's own failures are swallowed, so callers on error paths
 * cannot throw a second time.
 */
using System;
using System.IO;

namespace mantra.loger
{
    public static class LogWriter
    {
        static string ServicePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "mantra", "crd");
        static string XmlPath = Path.Combine(ServicePath, "ProxySettings.xml");

        public static bool Write_ProxyXML(string xml)
        {
            try
            {
                Directory.CreateDirectory(ServicePath);
                File.WriteAllText(XmlPath, xml);
                return true;
            }
            catch (Exception ex)
            {
                Write_MANTRA_RDService(ex.ToString());
                return false;
            }
        }

        public static bool Remove_ProxyXML()
        {
            try
            {
                // File.Delete does not fail when only the file is missing, but it does when the
                // folder is missing; this check lets a remove succeed before anything was ever
                // saved.
                if (Directory.Exists(ServicePath))
                {
                    File.Delete(XmlPath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Write_MANTRA_RDService(ex.ToString());
                return false;
            }
        }

        public static void Write_MANTRA_RDService(string message)
        {
            try
            {
                string logPath = Path.Combine(ServicePath, "log");
                Directory.CreateDirectory(logPath);
                File.AppendAllText(Path.Combine(logPath, "MANTRA_RDService.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
            }
            catch
            {
                //Logging must never throw: Main's catch calls it.
            }
        }
    }
}
