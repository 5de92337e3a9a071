namespace Zalrivex.Skyline.Upgrade
{
    using Zalrivex.Skyline.Upgrade;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class SkylineEntities : DbContext
    {
        public SkylineEntities(string connectionString)
            : base(connectionString)
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<Configuration> Configurations { get; set; }
        public virtual DbSet<DocumentBackCoverTracking> DocumentBackCoverTrackings { get; set; }
        public virtual DbSet<DocumentBodyTracking> DocumentBodyTrackings { get; set; }
        public virtual DbSet<DocumentFrontCoverTracking> DocumentFrontCoverTrackings { get; set; }
        public virtual DbSet<JobTicketTracking> JobTicketTrackings { get; set; }
        public virtual DbSet<PortalProduct> PortalProducts { get; set; }
        public virtual DbSet<Product> Products { get; set; }
        public virtual DbSet<ProductControlItem> ProductControlItems { get; set; }
        public virtual DbSet<ProductElement> ProductElements { get; set; }
        public virtual DbSet<ProductElementControl> ProductElementControls { get; set; }
        public virtual DbSet<ProductElementControlElement> ProductElementControlElements { get; set; }
    }
}
