/*
 * Finds the system proxy that applies to a configured URL and stores its host and port as XML
 * through LogWriter, or removes that stored setting when run with the argument "remove". Main
 * picks one of these two paths from the first argument. Both paths report failure only through a
 * boolean status; on failure they print a log folder path and pause. Any exception is written to
 * the service log, not the console.
 */
using System;
using System.Linq;
using System.Net;

using mantra.loger;
using Newtonsoft.Json;
using System.Xml.Linq;

namespace MantraRDAutoConfigProxy
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                Console.WriteLine("Welcome to Mantra RD Service Auto Configuration Proxy.");

                //Read Proxy setting from system, if any
                Console.WriteLine("Please wait while we are check for proxy setting if any.");
                Console.WriteLine("");

                //Remove proxy setting key flag if exists.
                if (args != null && args.Length > 0 && args[0] != null && args[0].ToLower() == "remove")
                {
                    bool status = LogWriter.Remove_ProxyXML();
                    if (!status)
                    {
                        // Builds the log folder path shown to the user, under the common
                        // application data folder.
                        string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                        if (!appDataPath.EndsWith("/"))
                        {
                            appDataPath += "/";
                        }
                        appDataPath += @"mantra\crd\log";

                        Console.WriteLine("Failed to remove proxy setting.");
                        Console.WriteLine("See logs for more detail at " + appDataPath);
                        // Pauses for two seconds before exit so the console message can be read.
                        System.Threading.Thread.Sleep(2000);
                    }
                }
                else
                {
                    //check for proxy setting in system.
                    string url = GetSetting.gsvr("25962");
                    HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(url);
                    // The request is never sent; it is created only to read the proxy the system
                    // assigns to its URI.
                    IWebProxy proxy = request.Proxy;

                    //Check if proxy server not found.
                    if (proxy != null)
                    {
                        string proxyuri = proxy.GetProxy(request.RequestUri)?.ToString();

                        //Check if proxy server not found.
                        if (proxyuri != null && proxyuri.Trim().Length > 0 && !proxyuri.ToLower().Contains("rdhost.example"))
                        {
                            //proxy server found.
                            ProxySettings proxySetting = new ProxySettings();

                            string server = "";
                            string port = "";
                            // Only the first comma-separated entry is used.
                            string[] proxyArr = proxyuri.Split(',');

                            var address = proxyArr[0].Replace("http://", "").Replace("https://", "").Replace("tcp://", "").Replace("/", "");

                            var portArray = address.Split(':');
                            if (portArray.Length == 2)
                            {
                                server = portArray[0];
                                port = portArray[1];
                            }
                            else if (portArray.Length == 1)
                            {
                                server = portArray[0];
                                port = proxyArr[0].StartsWith("https://") ? "443" : "80";
                            }

                            proxySetting.ProxyServer = server;
                            proxySetting.ProxyPort = port;

                            string json = JsonConvert.SerializeObject(proxySetting);

                            // Converting through JSON yields XML rooted at ProxySettings, with one
                            // child element for each serialized property.
                            XNode node = JsonConvert.DeserializeXNode(json, "ProxySettings");
                            string xml = node.ToString();

                            bool status = LogWriter.Write_ProxyXML(xml);
                            if (!status)
                            {
                                string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                                if (!appDataPath.EndsWith("/"))
                                {
                                    appDataPath += "/";
                                }
                                appDataPath += @"mantra\crd\log";

                                Console.WriteLine("Failed to write proxy setting.");
                                Console.WriteLine("See logs for more detail at " + appDataPath);
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWriter.Write_MANTRA_RDService(ex.ToString());
            }
        }
    }
}
