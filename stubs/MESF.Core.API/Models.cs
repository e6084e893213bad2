// Stand-in for the MES framework MESF.Core.API (the maker's own, not served here):
// the request and response of a stored-procedure call.
namespace MESF.Core.API.Models
{
    /// <summary>
    /// A stored procedure to run, as SCHEMA.Name, with its named parameters.
    /// </summary>
    public class ExecuteRequest
    {
        public string Method { get; set; }
        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
    }

    /// <summary>
    /// One named argument of a stored procedure.
    /// </summary>
    public class Parameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// The result sets of a stored procedure, one table each.
    /// </summary>
    public class ExecuteResponse
    {
        public List<ResultTable> Tables { get; set; } = new List<ResultTable>();
    }

    /// <summary>
    /// One result set: a row is a dictionary keyed by column name, case-insensitively.
    /// </summary>
    public class ResultTable
    {
        public List<Dictionary<string, object>> Rows { get; set; } = new List<Dictionary<string, object>>();
    }
}
