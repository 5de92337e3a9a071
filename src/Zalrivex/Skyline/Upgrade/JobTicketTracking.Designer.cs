namespace Zalrivex.Skyline.Upgrade
{
    using System;
    using System.Collections.Generic;
    
    public class JobTicketTracking
    {
        public JobTicketTracking()
        {
            this.DocumentBackCoverTrackings = new HashSet<DocumentBackCoverTracking>();
            this.DocumentBodyTrackings = new HashSet<DocumentBodyTracking>();
            this.DocumentFrontCoverTrackings = new HashSet<DocumentFrontCoverTracking>();
        }
    
        public System.Guid TrackingId { get; set; }
        public System.Guid OrderDetailId { get; set; }
        public System.DateTime DateChanged { get; set; }
        public System.Guid OrderDetailStatusId { get; set; }
        public Nullable<System.Guid> UserId { get; set; }
        public System.Guid PortalId { get; set; }
        public System.Guid OrderId { get; set; }
        public string PdfName { get; set; }
        public string DocumentName { get; set; }
        public string DescriptiveName { get; set; }
        public Nullable<int> NumberOfPages { get; set; }
        public Nullable<int> DocumentQuantity { get; set; }
        public Nullable<System.DateTime> DateRequired { get; set; }
        public string HoleType { get; set; }
        public string Scaling { get; set; }
        public string BindingType { get; set; }
        public string BindingSide { get; set; }
        public string BindingSaddleStitchStaples { get; set; }
        public string BindingSideStitchStaples { get; set; }
        public string BindingHoleType { get; set; }
        public string ServiceLevel { get; set; }
        public string DeliveryMethod { get; set; }
        public string BillingCode { get; set; }
        public string CustomerCompanyName { get; set; }
        public string DocumentUserNotes { get; set; }
        public string ChangeNotes { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostCode { get; set; }
        public Nullable<decimal> Price { get; set; }
        public string CustomerPrefix { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerFamilyName { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerEmail { get; set; }
        public string Folding { get; set; }
        public string Stapling { get; set; }
        public string HolePunch { get; set; }
        public string BillingCodeName { get; set; }
        public string BillingCodeDescription { get; set; }
        public string RoleNames { get; set; }
        public string RoleDescriptions { get; set; }
        public string EquitracPaperSizeDetails { get; set; }
        public string EquitracFinishingDetails { get; set; }
        public Nullable<int> TotalPages { get; set; }
    
        public virtual ICollection<DocumentBackCoverTracking> DocumentBackCoverTrackings { get; set; }
        public virtual ICollection<DocumentBodyTracking> DocumentBodyTrackings { get; set; }
        public virtual ICollection<DocumentFrontCoverTracking> DocumentFrontCoverTrackings { get; set; }
    }
}
