/*
 * Holds a proxy host and port, both kept as strings.
 */
namespace MantraRDAutoConfigProxy
{
    class ProxySettings
    {
        public string ProxyServer { get; set; }
        public string ProxyPort { get; set; }
    }
}
