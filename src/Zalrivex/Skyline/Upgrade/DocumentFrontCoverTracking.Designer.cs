namespace Zalrivex.Skyline.Upgrade
{
    using System;
    
    public class DocumentFrontCoverTracking
    {
        public System.Guid FrontCoverTrackingId { get; set; }
        public System.Guid TrackingId { get; set; }
        public string FrontCoating { get; set; }
        public string BackCoating { get; set; }
        public string PrintedSides { get; set; }
        public string PrinterType { get; set; }
        public string DescriptiveName { get; set; }
        public string MediaName { get; set; }
        public string MediaType { get; set; }
        public string MediaColour { get; set; }
        public string MediaOpacity { get; set; }
        public string MediaWeight { get; set; }
        public string FinishedSize { get; set; }
        public string NumUp { get; set; }
        public string ProductionType { get; set; }
        public string Laminated { get; set; }
        public string PrePunchedHoles { get; set; }
    
        public virtual JobTicketTracking JobTicketTracking { get; set; }
    }
}
