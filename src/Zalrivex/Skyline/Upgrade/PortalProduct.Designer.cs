namespace Zalrivex.Skyline.Upgrade
{
    using System;
    
    public class PortalProduct
    {
        public System.Guid PortalId { get; set; }
        public System.Guid ProductId { get; set; }
        public int Order { get; set; }
    
        public virtual Product Product { get; set; }
    }
}
