namespace Zalrivex.Skyline.Upgrade
{
    using System;
    using System.Collections.Generic;
    
    public class Product
    {
        public Product()
        {
            this.PortalProducts = new HashSet<PortalProduct>();
        }
    
        public System.Guid ProductId { get; set; }
        public string Image { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ProductXml { get; set; }
        public Nullable<System.Guid> PortalId { get; set; }
        public bool Deleted { get; set; }
        public bool TemplateProduct { get; set; }
        public bool EquitracProduct { get; set; }
        public string PresetQty { get; set; }
        public Nullable<System.Guid> ProductCategoryId { get; set; }
    
        public virtual ICollection<PortalProduct> PortalProducts { get; set; }
    }
}
