namespace Zalrivex.Skyline.Upgrade
{
    using System;
    using System.Collections.Generic;
    
    public class ProductElement
    {
        public ProductElement()
        {
            this.ProductElementControlElements = new HashSet<ProductElementControlElement>();
        }
    
        public System.Guid ElementId { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
        public string CustomXpath { get; set; }
        public Nullable<System.Guid> PortalId { get; set; }
        public string ElementLocXml { get; set; }
        public int order { get; set; }
    
        public virtual ICollection<ProductElementControlElement> ProductElementControlElements { get; set; }
    }
}
