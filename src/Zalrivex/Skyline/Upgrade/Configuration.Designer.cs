namespace Zalrivex.Skyline.Upgrade
{
    using System;
    
    public class Configuration
    {
        public System.Guid ConfigurationId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public Nullable<System.Guid> PortalId { get; set; }
        public string DataType { get; set; }
        public string AvailableValues { get; set; }
        public bool HostCanView { get; set; }
        public bool PortalCanView { get; set; }
    }
}
