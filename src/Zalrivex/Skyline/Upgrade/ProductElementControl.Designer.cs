namespace Zalrivex.Skyline.Upgrade
{
    using System;
    using System.Collections.Generic;
    
    public class ProductElementControl
    {
        public ProductElementControl()
        {
            this.ProductElementControlElements = new HashSet<ProductElementControlElement>();
        }
    
        public System.Guid ElementControlId { get; set; }
        public string Caption { get; set; }
        public string ControlType { get; set; }
        public string ElementType { get; set; }
        public string Name { get; set; }
        public Nullable<System.Guid> PortalId { get; set; }
        public string ControlXML { get; set; }
    
        public virtual ICollection<ProductElementControlElement> ProductElementControlElements { get; set; }
    }
}
