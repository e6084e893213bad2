// Stand-in for the MES framework MESF.Core.API (the maker's own, not served here):
// runs the MES database's stored procedures, here PostgreSQL set-returning functions.
using MESF.Core.API.Models;
using Microsoft.Extensions.Configuration;
using Npgsql;

namespace MESF.Core.API.Services
{
    /// <summary>
    /// Runs a stored procedure of the MES database.
    /// </summary>
    public interface IExecutionService
    {
        ExecuteResponse ExecuteWithoutUser(ExecuteRequest request);
    }

    /// <summary>
    /// Calls the function named by the request with its parameters as named arguments,
    /// on the database of the MesDatabase connection string.
    /// </summary>
    public class ExecutionService : IExecutionService
    {
        private readonly string _connectionString;

        public ExecutionService(IConfiguration configuration)
        {
            _connectionString = configuration.GetConnectionString("MesDatabase");
        }

        public ExecuteResponse ExecuteWithoutUser(ExecuteRequest request)
        {
            using var connection = new NpgsqlConnection(_connectionString);
            connection.Open();

            var arguments = string.Join(", ", request.Parameters.Select((p, i) => $"{p.Name} => ${i + 1}"));
            using var command = new NpgsqlCommand($"SELECT * FROM {request.Method}({arguments})", connection);
            foreach (var parameter in request.Parameters)
                command.Parameters.Add(new NpgsqlParameter { Value = parameter.Value });

            var response = new ExecuteResponse();
            using var reader = command.ExecuteReader();
            do
            {
                var table = new ResultTable();
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // Dates are handed on as DateTime, as the framework's callers read them.
                        var value = reader.GetValue(i);
                        row[reader.GetName(i)] = value is DateOnly date ? date.ToDateTime(TimeOnly.MinValue) : value;
                    }
                    table.Rows.Add(row);
                }
                response.Tables.Add(table);
            }
            while (reader.NextResult());

            return response;
        }
    }
}
