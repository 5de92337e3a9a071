namespace Zalrivex.Skyline.Upgrade
{
    using System;
    
    public class ProductElementControlElement
    {
        public System.Guid ElementControlId { get; set; }
        public System.Guid ElementId { get; set; }
        public int order { get; set; }
    
        public virtual ProductElement ProductElement { get; set; }
        public virtual ProductElementControl ProductElementControl { get; set; }
        public System.Guid ProductElementControlElementId { get; set; }
    }
}
