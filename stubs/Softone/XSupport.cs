// Stands in for SoftOne's Softone.dll: the host's services, with SQL handed to
// the company's SQL Server database through System.Data.SqlClient.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Softone
{
    public class XConnectionInfo
    {
        public int CompanyId { get; set; }
    }

    public class XSupport
    {
        private readonly string connectionString;

        public XConnectionInfo ConnectionInfo { get; }

        public XSupport(string connectionString, int companyId)
        {
            this.connectionString = connectionString;
            ConnectionInfo = new XConnectionInfo { CompanyId = companyId };
        }

        public XTable GetSQLDataSet(string sql, object[] args)
        {
            DataTable table = new DataTable();
            using (SqlConnection connection = new SqlConnection(connectionString))
            using (SqlDataAdapter adapter = new SqlDataAdapter(Command(connection, sql, args)))
            {
                adapter.Fill(table);
            }
            return new XTable(table);
        }

        public void ExecuteSQL(string sql, object[] args)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Command(connection, sql, args).ExecuteNonQuery();
            }
        }

        //S1 has no forms here: the command is only written out.
        public void ExecS1Command(string command, object caller)
        {
            Console.WriteLine("S1 command: " + command);
        }

        //Binds S1's parameter marks :1, :2… to args in order.
        private static SqlCommand Command(SqlConnection connection, string sql, object[] args)
        {
            SqlCommand command = new SqlCommand(Regex.Replace(sql, @":(\d+)", "@p$1"), connection);
            for (int i = 0; args != null && i < args.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + (i + 1), args[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}
