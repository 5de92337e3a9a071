// Stand-in for the Red Gate SQL Compare engine (not the real product): the kinds of objects and of
// differences that a comparison reports.
namespace RedGate.Shared.SQL
{
    /// <summary>Kind of a schema object. Views are read and compared; only tables and stored procedures are scripted.</summary>
    public enum ObjectType
    {
        Table,
        StoredProcedure,
        View
    }
}

namespace RedGate.Shared.ComparisonInterfaces
{
    /// <summary>How an object of the first database relates to the second.</summary>
    public enum DifferenceType
    {
        /// <summary>Only in the first database (the one CompareWith was called on).</summary>
        OnlyIn1,
        /// <summary>Only in the second database (the argument of CompareWith).</summary>
        OnlyIn2,
        Different
    }
}
