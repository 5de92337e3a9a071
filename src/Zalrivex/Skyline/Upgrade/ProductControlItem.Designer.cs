namespace Zalrivex.Skyline.Upgrade
{
    using System;
    
    public class ProductControlItem
    {
        public System.Guid ControlItemId { get; set; }
        public string Name { get; set; }
        public string ItemLocXML { get; set; }
        public Nullable<System.Guid> PortalId { get; set; }
    }
}
